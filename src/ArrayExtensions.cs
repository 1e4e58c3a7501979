using System;

/// <summary>
/// Add some magic to arrays
/// </summary>
public static class ArrayExtensions {
	/// <summary>
	/// Finds the index of the first item matching an expression in an array.
	/// </summary>.
	/// <returns>The index of the first matching item, or -1 if no item matches.</returns>
	/// <param name="array">The array to search.</param>
	/// <param name="predicate">The expression to test the items against.</param>.
	/// <typeparam name="T">The type of the items in the array.</typeparam>
	public static int FindIndex<T>(this T[] array, Predicate<T> predicate) {
		for (int i = 0; i < array.Length; ++i) {
			if(predicate(array[i])){
				return i;
			}
		}
		return -1;
	}
	/// <summary>
	/// Calls Equals on each element, so every element before the match must be non-null.
	/// </summary>
	public static int FindIndex<T>(this T[] array, T value) {
		for (int i = 0; i < array.Length; ++i) {
			if(array[i].Equals(value)){
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Writes two lowercase hex characters per byte, high nibble first. A nibble of 10 becomes
	/// 10+55+32 = 97 ('a') and 7 becomes 7+48 ('7'), so {0x3C} gives "3c". An empty array gives an
	/// empty string.
	/// </summary>
	public static string ToHex(this byte[] bytes)
	{
		char[] c = new char[bytes.Length * 2];
		
		byte b;
		
		int bx = 0;
		int cx = 0;
		
		while (bx < bytes.Length) {
			b = ((byte) (bytes[bx] >> 4));
			c[cx] = ((char) ((b > 9) ? ((b + 55) + 32)	: (b + 48)));
			b = ((byte) (bytes[bx] & 15));
			c[++cx] = ((char) ((b > 9) ? ((b + 55) + 32)	: (b + 48)));
			bx++;
			cx++;
		}
		
		return new string(c);
	}
}
