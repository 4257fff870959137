using System;
using System.Collections.Generic;

namespace ZaldeZo
{
    public static class ArrayUtilities
    {
        /// <summary>
        /// Mixes all elements contained in the list
        /// </summary>
        /// <typeparam name="T">Type of element</typeparam>
        /// <param name="list">List of elements</param>
        public static void Shuffle<T>(IList<T> list)
        {
            // Fisher–Yates: each position from the end swaps with a random index at or before it.
            Random random = new Random();
            int count = list.Count;
            while (count > 1)
            {
                count--;
                // The upper bound is exclusive, so the range is 0..count and an element may stay
                // put. Lists with 0 or 1 elements are unchanged.
                int next = random.Next(count + 1);
                T value = list[next];
                list[next] = list[count];
                list[count] = value;
            }
        }
    }
}
