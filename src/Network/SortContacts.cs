/*
 * Sorting helpers for User lists. GetSorted copies the list and sorts the copy with one of three
 * comparers, so the input list keeps its order. The two comparers that are not alphabetical fall
 * back to AlphabeticalComparer on ties.
 */
using System.Collections.Generic;
using System;

namespace Network
{
	public static class SortContacts
	{
		public enum Order
		{
			Alphabetical,
			NewUsersFirst,
			HasScrabbleFirst
		}

		public static List<User> GetSorted(this List<User> usersList, Order sortOrder)
		{
			// List.Sort is not stable, so users that compare equal may come out in any relative
			// order.
			List<User> sortedUsersList = new List<User>(usersList);
			switch (sortOrder)
			{
				case Order.Alphabetical:
					{
						sortedUsersList.Sort((a, b) => AlphabeticalComparer(a, b));
					}
					break;
				case Order.NewUsersFirst:
					{
						sortedUsersList.Sort((a, b) => NewUsersFirstComparer(a, b));
					}
					break;
				case Order.HasScrabbleFirst:
					{
						sortedUsersList.Sort((a, b) => HasScrableFirstComparer(a, b));
					}
					break;
			}
			return sortedUsersList;
		}

		/// <summary>
		/// Users who signed up 14 days ago or less sort before older users; ties fall back to
		/// alphabetical order.
		/// </summary>
		public static int NewUsersFirstComparer(User a, User b)
		{
			bool isUserA = a.SignupNBDays <= 14;
			bool isUserB = b.SignupNBDays <= 14;

			if (!isUserA && isUserB)
			{
				return 1;
			}

			if (!isUserB && isUserA)
			{
				return -1;
			}
			return AlphabeticalComparer(a, b);
		}

		public static int HasScrableFirstComparer(User a, User b)
		{
			// A return of -1 puts a before b, so Scrabble users lead.
			if (a.HasScrabble && !b.HasScrabble)
			{
				return -1;
			}

			if (!a.HasScrabble && b.HasScrabble)
			{
				return 1;
			}
			return AlphabeticalComparer(a, b);
		}

		public static int AlphabeticalComparer(User a, User b)
		{
			// Usernames are compared ignoring case; when they are equal, DisplayName decides, also
			// ignoring case.
			int nameComparisonResult = string.Compare(a.Username, b.Username, true);
			if (nameComparisonResult == 0)
			{
				nameComparisonResult = string.Compare(a.DisplayName, b.DisplayName, true);
			}
			return nameComparisonResult;
		}
	}
}
