/*
 * Copies a string into a new char array of exactly len slots, truncating longer text. Unused slots
 * stay '\0', e.g. "abc" with len 5 gives a,b,c,\0,\0.
 */
using System;
using MvvmCross.Converters;

namespace torsaTix.Shared.Helpers
{
    public static class StringToArray
    {
        public static char[] ToArray(this string str, int len)
        {
            char[] chs = new char[len];
            if (!string.IsNullOrEmpty(str))
            {
                var strChs = str.ToCharArray();
                Array.Copy(strChs, chs, Math.Min(len, strChs.Length));
            }
            return chs;
        }
    }
}
