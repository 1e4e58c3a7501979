// Stand-in for the game server ("Mayhem"), written from the client's calls: tile sets and board squares.
using System.Collections.Generic;

namespace MayhemServer
{
	/// <summary>
	/// The tile pool of one language as the client builds it (Utils/LetterUtils.cs): letters in listed
	/// order, each repeated by its count; a tile id is the index in that pool. ' ' is the blank.
	/// </summary>
	public sealed class TileSet
	{
		public readonly string Language;
		public readonly char[] Letters;
		public readonly int[] Points;

		private TileSet(string language, string letters, int[] counts, int[] points)
		{
			Language = language;
			List<char> pool = new List<char>();
			List<int> poolPoints = new List<int>();
			for (int i = 0; i < letters.Length; ++i)
			{
				for (int n = 0; n < counts[i]; ++n)
				{
					pool.Add(letters[i]);
					poolPoints.Add(points[i]);
				}
			}
			Letters = pool.ToArray();
			Points = poolPoints.ToArray();
		}

		public int Count { get { return Letters.Length; } }

		public bool IsValidId(int tileId) { return tileId >= 0 && tileId < Letters.Length; }

		private static readonly TileSet English = new TileSet("ENGLISH", "ABCDEFGHIJKLMNOPQRSTUVWXYZ ",
			new[] { 9, 2, 2, 4, 12, 2, 3, 2, 9, 1, 1, 4, 2, 6, 8, 2, 1, 6, 4, 6, 4, 2, 2, 1, 2, 1, 2 },
			new[] { 1, 3, 3, 2, 1, 4, 2, 4, 1, 8, 5, 1, 3, 1, 1, 3, 10, 1, 1, 1, 1, 4, 4, 8, 4, 10, 0 });
		private static readonly TileSet French = new TileSet("FRENCH", "ABCDEFGHIJKLMNOPQRSTUVWXYZ ",
			new[] { 9, 2, 2, 3, 15, 2, 2, 2, 8, 1, 1, 5, 3, 6, 6, 2, 1, 6, 6, 6, 6, 2, 1, 1, 1, 1, 2 },
			new[] { 1, 3, 3, 2, 1, 4, 2, 4, 1, 8, 10, 1, 2, 1, 1, 3, 8, 1, 1, 1, 1, 4, 10, 10, 10, 10, 0 });
		private static readonly TileSet Italian = new TileSet("ITALIAN", "ABCDEFGHIJKLMNOPQRSTUVWXYZ ",
			new[] { 14, 3, 6, 3, 11, 3, 2, 2, 12, 0, 0, 5, 5, 5, 15, 3, 1, 6, 6, 6, 5, 3, 0, 0, 0, 2, 2 },
			new[] { 1, 5, 2, 5, 1, 5, 8, 8, 1, 0, 0, 3, 3, 3, 1, 5, 10, 2, 2, 2, 3, 5, 0, 0, 0, 8, 0 });
		private static readonly TileSet German = new TileSet("GERMAN", "ABCDEFGHIJKLMNOPQRSTUVWXYZ\u00C4\u00D6\u00DC ",
			new[] { 5, 2, 2, 4, 15, 2, 3, 4, 6, 1, 2, 3, 4, 9, 3, 1, 1, 6, 7, 6, 6, 1, 1, 1, 1, 1, 1, 1, 1, 2 },
			new[] { 1, 3, 4, 1, 1, 4, 2, 2, 1, 6, 4, 2, 3, 1, 2, 4, 10, 1, 1, 1, 1, 6, 3, 8, 10, 3, 6, 8, 6, 0 });
		// '}' = CH, ']' = LL, '[' = RR, as in the client's LetterDefines.
		private static readonly TileSet Spanish = new TileSet("SPANISH", "ABCDEFGHIJLMNOPQRSTUVXYZ}]\u00D1[ ",
			new[] { 12, 2, 4, 5, 12, 1, 2, 2, 6, 1, 4, 2, 5, 9, 2, 1, 5, 6, 4, 5, 1, 1, 1, 1, 1, 1, 1, 1, 2 },
			new[] { 1, 3, 3, 2, 1, 4, 2, 4, 1, 8, 1, 3, 1, 1, 3, 5, 1, 1, 1, 1, 4, 8, 4, 10, 5, 8, 8, 8, 0 });
		private static readonly TileSet Portuguese = new TileSet("PORTUGUESE", "ABCDEFGHIJLMNOPQRSTUVXZ\u00C7 ",
			new[] { 14, 3, 4, 5, 11, 2, 2, 2, 10, 2, 5, 6, 4, 10, 4, 1, 6, 8, 5, 7, 2, 1, 1, 2, 3 },
			new[] { 1, 3, 2, 2, 1, 4, 4, 4, 1, 5, 2, 1, 3, 1, 2, 6, 1, 1, 1, 1, 4, 8, 8, 3, 0 });

		/// <summary>The client's dictionary strings (StringUtils.GetDictionaryString); unknown ones are English, as there.</summary>
		public static TileSet ForDictionary(string dictionary)
		{
			switch (dictionary)
			{
				case "FRENCH_FWL": return French;
				case "SPANISH": return Spanish;
				case "ITALIAN": return Italian;
				case "GERMAN": return German;
				case "PORTUGUESE": return Portuguese;
				default: return English;
			}
		}
	}

	/// <summary>The 15x15 board's bonus squares, as the client's Elements/Board.cs lays them out (index = row * 15 + column).</summary>
	public static class BoardSquares
	{
		public const int Size = 15;
		private static readonly HashSet<int> DoubleLetter = new HashSet<int> { 3, 11, 36, 38, 45, 52, 59, 92, 96, 98, 102, 108, 116, 122, 126, 128, 132, 165, 172, 179, 186, 188, 213, 221 };
		private static readonly HashSet<int> TripleLetter = new HashSet<int> { 20, 24, 76, 80, 84, 88, 136, 140, 144, 148, 200, 204 };
		private static readonly HashSet<int> DoubleWord = new HashSet<int> { 16, 28, 32, 42, 48, 56, 64, 70, 112, 154, 160, 168, 176, 182, 192, 196, 208 };
		private static readonly HashSet<int> TripleWord = new HashSet<int> { 0, 7, 14, 105, 119, 210, 217, 224 };

		public static int LetterMultiplier(int row, int col)
		{
			int index = row * Size + col;
			return DoubleLetter.Contains(index) ? 2 : TripleLetter.Contains(index) ? 3 : 1;
		}

		public static int WordMultiplier(int row, int col)
		{
			int index = row * Size + col;
			return DoubleWord.Contains(index) ? 2 : TripleWord.Contains(index) ? 3 : 1;
		}
	}
}
