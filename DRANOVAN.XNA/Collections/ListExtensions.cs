/*
 * Adds an in-place Fisher–Yates shuffle to any IList, drawing from one shared Random.
 */
using System;
using System.Collections.Generic;

namespace DRANOVAN.XNA.Collections
{
    public static class ListExtensions
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// Shuffles the list in place.
        /// </summary>
        public static void Randomize<T>(this IList<T> list)
        {
            // Walks from the end, swapping each item with one at or below its index, so every
            // order is equally likely. Lists of 0 or 1 items are unchanged.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = _random.Next(i + 1);
                T item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }
    }
}
