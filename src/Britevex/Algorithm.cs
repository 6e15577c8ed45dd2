/*
 * Generic helpers for swapping values, shuffling a list in place, picking random items, rotating
 * 32-bit values left and running an action on each item. All randomness comes from Unity's Random.
 */
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

namespace Britevex
{
    public static class Algorithm
    {
        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = rhs;
            rhs = lhs;
            lhs = temp;
        }

        /// <summary>
        /// Puts lhs into rhs and returns rhs's old value, so a = a.Swap(ref b) exchanges two
        /// variables.
        /// </summary>
        public static T Swap<T>(this T lhs, ref T rhs)
        {
            T temp = rhs;
            rhs = lhs;
            return temp;
        }

        public static void Shuffle<T>(this IList<T> list)
        {
            int count = list.Count;
            while (count > 1)
            {
                --count;
                // Integer Range excludes its maximum, so r covers 0..count and each element may
                // stay in place.
                var r = Random.Range(0, count + 1);
                var t = list[r];
                list[r] = list[count];
                list[count] = t;
            }
        }

        public static T PickRandom<T>(this IList<T> list)
        {
            if (list.Count == 0) return default(T);
            return list[Random.Range(0, list.Count)];
        }

        public static List<T> PickRandom<T>(this IList<T> list, int count, bool isUnique)
        {
            if (list.Count == 0 || count == 0) return new List<T>();
            // When every element would be needed, the whole list is copied in its original order
            // instead of being sampled.
            if (isUnique && list.Count <= count) return new List<T>(list);

            var pickIdxList = new List<int>(count);
            for (var i = 0; i < count; ++i)
            {
                while (true)
                {
                    var v = Random.Range(0, list.Count);

                    // Rejection sampling retries until it draws an index not yet picked; without
                    // isUnique, indices may repeat.
                    if (isUnique && pickIdxList.Contains(v))
                        continue;

                    pickIdxList.Add(v);
                    break;
                }
            }

            var pickList = new List<T>(count);
            pickIdxList.ForEach(idx => pickList.Add(list[idx]));
            return pickList;
        }

        public static int RotateLeft(this int value, int count)
        {
            // For example, 3.RotateLeft(4) is 48: the bits shifted off the top come back in at the
            // bottom.
            return (value << count) | (int)((uint)value >> (32 - count));
        }

        public static void ForEachItem<T>(this IList<T> list, Action<T> action)
        {
            for (var i = 0; i < list.Count; ++i)
            {
                action(list[i]);
            }
        }

        public static void ForEachItem<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach(var item in items)
            {
                action(item);
            }
        }
    }
}
