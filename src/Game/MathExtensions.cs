/*
 * Returns the largest of several float arguments using LINQ Max, which throws on empty input.
 */
using UnityEngine;
using System.Linq;

namespace Game
{
    namespace Extensions
    {
        public static class MathExtensions
        {
            public static float Max(params float[] values)
            {
                return values.Max();
            }
        }
    }
}
