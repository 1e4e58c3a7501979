/*
 * Picks a points multiplier for a word by testing it against comma-separated regular expressions.
 * No filters gives 1. Otherwise the result is wordMultiplier when any filter matches, or when all
 * match with matchAll; else it is unMatchMultiplier. Spaces around commas stay part of each
 * pattern.
 */
using System.Text.RegularExpressions;


namespace AI
{
    public static class WordFilter
    {
        public static int GetPointsModifierFromWordFilter(string wordToCheck, string filters, int wordMultiplier, int unMatchMultiplier, bool matchAll = false)
        {
            bool wordMatchedAll = true;

            if (string.IsNullOrEmpty(filters))
            {
                return 1;
            }

            string[] filterArray = filters.Split(',');
            for (int i = 0; i < filterArray.Length; ++i)
            {
                // A new Regex is built for each filter on every call. A pattern that is not valid
                // throws here instead of counting as unmatched.
                System.Text.RegularExpressions.Regex wordFilterRe = new System.Text.RegularExpressions.Regex(filterArray[i]);
                if (wordFilterRe.IsMatch(wordToCheck))
                {
                    if (!matchAll)
                    {
                        return wordMultiplier;
                    }
                }
                else
                {
                    wordMatchedAll = false;
                }
            }

            // Without matchAll, this point is reached only when no filter matched, so the flag is
            // false. For example, filters "^a,^b" on "cat" return unMatchMultiplier.
            if (wordMatchedAll)
            {
                return wordMultiplier;
            }
            else
            {
                return unMatchMultiplier;
            }
        }
    }
}
