/*
 * Extension helpers for List<T> and IList<T>: bounds checks, swapping, in-place shuffling, guarded
 * first and last access, conditional adds and linear min and max searches. The checked accessors
 * share Empty and throw ListEmptyException on an empty list, while Swap and AtIndexOrDefalut
 * ignore or default bad indices instead. The min and max methods call First, and for a List<T>
 * receiver this First is chosen over LINQ's because List<T> is the more specific parameter type.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public static class ListExtensions
{
    /// <summary>
    /// True only for 0 through Count - 1, so Count 3 accepts 0, 1 and 2 and rejects -1 and 3, and
    /// an empty list accepts nothing.
    /// </summary>
    public static bool IsValidIndex<T>(this List<T> list, int index)
    {
        return 0 <= index && index < list.Count;
    }

    /// <summary>
    /// Returns without error when the list is null, the indices are equal or either index is out of
    /// range; otherwise it exchanges the two elements through a temporary.
    /// </summary>
    public static void Swap<T>(this List<T> list, int firstIndex, int secondIndex)
    {
        if (list == null)
        {
            return;
        }
        else if (firstIndex == secondIndex)
        {
            return;
        }
        else if (IsValidIndex(list, firstIndex) == false)
        {
            return;
        }
        else if (IsValidIndex(list, secondIndex) == false)
        {
            return;
        }
        else
        {
            T temp = list[firstIndex];
            list[firstIndex] = list[secondIndex];
            list[secondIndex] = temp;
        }
    }

    /// <summary>
    /// Rebuilds the list in random order: each original element in turn claims a random slot from
    /// those not yet taken, so every permutation is reachable. With A, B, C: A may take slot 2, B
    /// then picks from 0 and 1 and takes 0, and C gets slot 1, giving B, C, A.
    /// </summary>
    public static void Shuffle<T>(this List<T> list)
    {
        T[] temp = list.ToArray();
        list.Clear();
        T[] array = new T[temp.Length];
        List<int> randomIndex = new List<int>(temp.Length);

        System.Random r = new System.Random();

        for (int var = 0; var < temp.Length; ++var)
        {
            randomIndex.Add(var);
        }

        foreach (T e in temp)
        {
            int i = r.Next(randomIndex.Count);
            int newIndex = randomIndex[i];
            array[newIndex] = e;
            // Remove deletes by value; slot numbers are unique, so this drops exactly the slot
            // just filled.
            randomIndex.Remove(newIndex);
        }

        list.AddRange(array);
    }

    public static T First<T>(this List<T> list)
    {
        if(list.Empty() == true)
        {
            throw new ListEmptyException();
        }
        else
        {
            return list[0];
        }
    }

    public static T Last<T>(this IList<T> list)
    {
        if (list.Empty() == true)
        {
            throw new ListEmptyException();
        }
        else
        {
            return list[list.Count - 1];
        }
    }

    public static bool Empty<T>(this IList<T> list)
    {
        return list.Count == 0;
    }

    /// <summary>
    /// Adds value only when the predicate accepts it; the overload below tests a condition that
    /// ignores the value.
    /// </summary>
    public static void AddIf<T>(this List<T> list, T value, Predicate<T> predicate)
    {
        if(predicate.Invoke(value) == true)
        {
            list.Add(value);
        }
    }

    public static void AddIf<T>(this List<T> list, T value, Func<bool> predicate)
    {
        if (predicate.Invoke() == true)
        {
            list.Add(value);
        }
    }

    /// <summary>
    /// Out-of-range indices, negatives included, yield default(T), such as null for reference types
    /// or 0 for int, instead of throwing.
    /// </summary>
    public static T AtIndexOrDefalut<T>(this List<T> list, int index)
    {
        if(0 <= index && index < list.Count)
        {
            return list[index];
        }
        else
        {
            return default(T);
        }
    }

    /// <summary>
    /// Every Min and Max overload scans once from the first element and replaces the candidate only
    /// on a strict comparison, so ties keep the earliest element: Max over 3, 7, 7 returns the 7 at
    /// index 1.
    /// </summary>
    public static T Min<T>(this List<T> list, Comparison<T> comparison)
    {
        if (list.Empty() == true)
        {
            throw new ListEmptyException();
        }
        else
        {
            T min = list.First();

            for (int var = 1; var < list.Count; ++var)
            {
                T temp = list[var];

                if (comparison.Invoke(temp, min) < 0)
                {
                    min = temp;
                }
            }

            return min;
        }
    }

    public static T Min<T>(this List<T> list, IComparer<T> comparer)
    {
        if (list.Empty() == true)
        {
            throw new ListEmptyException();
        }
        else
        {
            T min = list.First();

            for (int var = 1; var < list.Count; ++var)
            {
                T temp = list[var];

                if (comparer.Compare(temp, min) < 0)
                {
                    min = temp;
                }
            }

            return min;
        }
    }

    public static T Min<T>(this List<T> list) where T : IComparable<T>
    {
        if (list.Empty() == true)
        {
            throw new ListEmptyException();
        }
        else
        {
            T min = list.First();

            for (int var = 1; var < list.Count; ++var)
            {
                T temp = list[var];

                if (temp.CompareTo(min) < 0)
                {
                    min = temp;
                }
            }

            return min;
        }
    }

    public static T Max<T>(this List<T> list, Comparison<T> comparison)
    {
        if (list.Empty() == true)
        {
            throw new ListEmptyException();
        }
        else
        {
            T max = list.First();

            for (int var = 1; var < list.Count; ++var)
            {
                T temp = list[var];

                if (comparison.Invoke(temp, max) > 0)
                {
                    max = temp;
                }
            }

            return max;
        }
    }

    public static T Max<T>(this List<T> list, IComparer<T> comparer)
    {
        if (list.Empty() == true)
        {
            throw new ListEmptyException();
        }
        else
        {
            T max = list.First();

            for (int var = 1; var < list.Count; ++var)
            {
                T temp = list[var];

                if (comparer.Compare(temp, max) > 0)
                {
                    max = temp;
                }
            }

            return max;
        }
    }

    public static T Max<T>(this List<T> list) where T : IComparable<T>
    {
        if (list.Empty() == true)
        {
            throw new ListEmptyException();
        }
        else
        {
            T max = list.First();

            for (int var = 1; var < list.Count; ++var)
            {
                T temp = list[var];

                if (temp.CompareTo(max) > 0)
                {
                    max = temp;
                }
            }

            return max;
        }
    }
}
