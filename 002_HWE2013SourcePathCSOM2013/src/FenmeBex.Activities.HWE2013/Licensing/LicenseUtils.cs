using System;
using System.Collections.Generic;

namespace FenmeBex.Activities.HWE2013.Licensing
{
    /// <summary>
    /// Provides a set of classes, structures and tools for license management
    /// </summary>
    public static class LicenseUtils
    {

        /// <summary>
        /// Compares two sets A and B and returns parts of A and B that contain unique items, and one part where the items of both are equal
        /// O(nlogn) time complexity, where n is count of all elements
        /// </summary>
        /// <typeparam name="T">Type of the elements in the set</typeparam>
        /// <param name="a">First set</param>
        /// <param name="b">Second set</param>
        /// <param name="common">Elements in both sets</param>
        /// <param name="justInA">Elements found only in the first set</param>
        /// <param name="justInB">Elements found only in the second set</param>
        public static void CompareSets<T>(T[] a, T[] b, out List<T> common, out List<T> justInA, out List<T> justInB) where T : IComparable<T>
        {

            // Sorts the caller's arrays in place.
            Array.Sort(a);
            Array.Sort(b);
            common = new List<T>();
            justInA = new List<T>();
            justInB = new List<T>();

            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                while (i < a.Length - 1 && a[i].CompareTo(a[i + 1]) == 0) i++;
                while (j < b.Length - 1 && b[j].CompareTo(b[j + 1]) == 0) j++;
                switch (Math.Sign(a[i].CompareTo(b[j])))
                {
                    case -1: justInA.Add(a[i++]); break;
                    case 0: common.Add(a[i]); i++; j++; break;
                    case 1: justInB.Add(b[j++]); break;
                }
            }
            while (i < a.Length) justInA.Add(a[i++]);
            while (j < b.Length) justInB.Add(b[j++]);
        }
    }
}
