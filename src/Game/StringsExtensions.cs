/*
 * Converts between a string list and one delimited string for saved settings. ToDelimitedString
 * puts the separator after every item, so ["a","b"] becomes "a;b;". ToList drops empty pieces, so
 * that trailing separator and an empty string both produce no extra items.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	static class StringsExtensions
	{
		public static string ToDelimitedString(this List<string> list, char separator)
		{
			string result = string.Empty;

			foreach (string item in list)
			{
				result += item + separator;
			}

			return result;
		}

		public static List<string> ToList(this string str, char separator)
		{
			string[] arr = str.Split(separator);
			List<string> list = new List<string>();

			foreach (var item in arr)
			{
				if (!string.IsNullOrEmpty(item))
				{
					list.Add(item);
				}
			}

			return list;
		}
	}
}
