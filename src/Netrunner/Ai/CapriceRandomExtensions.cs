using System;
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Ai
{
    /// <summary>
    /// Random picks for the AI. The generator is shared by the search's parallel tasks, so it is
    /// the thread-safe shared one.
    /// </summary>
    public static class CapriceRandomExtensions
    {
        public static readonly Random mRng = Random.Shared;

        /// <summary>
        /// A number from min to max, both included.
        /// </summary>
        public static int RandomInclusive(int min, int max)
        {
            return mRng.Next(min, max + 1);
        }

        /// <summary>
        /// One entry, each equally likely; throws on an empty list.
        /// </summary>
        public static T RandomEntry<T>(this List<T> list)
        {
            if (list.Count == 0)
            {
                throw new ArgumentException("RandomEntry needs a non-empty list");
            }
            return list[mRng.Next(list.Count)];
        }

        /// <summary>
        /// Between min and max entries (never more than the list holds), no entry taken twice.
        /// </summary>
        public static List<T> RandomUniqueList<T>(this List<T> list, int min, int max)
        {
            int count = RandomInclusive(min, Math.Min(max, list.Count));
            return list.OrderBy(entry => mRng.Next()).Take(count).ToList();
        }

        /// <summary>
        /// Between min and max entries, each drawn from the whole list, so entries may repeat.
        /// </summary>
        public static List<T> RandomNonUniqueList<T>(this List<T> list, int min, int max)
        {
            int count = RandomInclusive(min, max);
            return Enumerable.Range(0, count).Select(i => list.RandomEntry()).ToList();
        }
    }
}
