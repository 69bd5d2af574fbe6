/*
 * Copies length elements of data, starting at index, into a new array; Array.Copy throws when that
 * range runs past data's end.
 */
using System;
using System.Runtime.CompilerServices;

namespace torsaTix.Model
{
    public static class SubArrayHelper
    {
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
