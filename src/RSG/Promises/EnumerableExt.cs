/*
 * Extension helpers: Each runs an action on every element in enumeration order, optionally with a
 * zero-based index, and FromItems yields a params array as a lazy sequence.
 */
using System;
using System.Collections.Generic;

namespace RSG.Promises
{
    public static class EnumerableExt
    {
        public static void Each<T>(this IEnumerable<T> source, Action<T> fn)
        {
            foreach (var t in source)
            {
                fn(t);
            }
        }

        public static void Each<T>(this IEnumerable<T> source, Action<T, int> fn)
        {
            var i = 0;
            foreach (var t in source)
            {
                fn(t, i);
                i++;
            }
        }

        /// <summary>
        /// Because it is an iterator, it reads items only when enumerated.
        /// </summary>
        public static IEnumerable<T> FromItems<T>(params T[] items)
        {
            foreach (var t in items)
            {
                yield return t;
            }
        }
    }
}
