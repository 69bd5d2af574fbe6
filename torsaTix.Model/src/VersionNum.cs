/*
 * Parses a version string into dotted numbers plus a revision, and compares two versions part by
 * part.
 */
using System;
using System.Linq;

namespace torsaTix.Model
{
    /// <summary>
    /// A firmware version such as "v1.4.0r245": dotted numbers, then an optional revision after 'r'.
    /// Missing parts count as 0.
    /// </summary>
    public class VersionNum
    {
        private readonly int[] _parts;
        private readonly int _revision;

        public VersionNum(string version)
        {
            var text = (version ?? "").Trim().TrimStart('v', 'V');
            var r = text.IndexOfAny(new[] { 'r', 'R' });
            // Each dotted part keeps only its leading digits, so "4b" counts as 4 and an empty
            // part counts as 0.
            _parts = (r < 0 ? text : text.Substring(0, r)).Split('.').Select(Number).ToArray();
            _revision = r < 0 ? 0 : Number(text.Substring(r + 1));
        }

        private static int Number(string s)
        {
            var digits = new string(s.Trim().TakeWhile(char.IsDigit).ToArray());
            return digits.Length == 0 ? 0 : int.Parse(digits);
        }

        public bool GreaterOrEqual(VersionNum other)
        {
            // Parts are compared in order, with the shorter list padded with 0, so "1.4" equals
            // "1.4.0". The revision decides only on a tie, e.g. "v1.4.0r245" is at least
            // "1.4r200".
            for (int i = 0; i < Math.Max(_parts.Length, other._parts.Length); i++)
            {
                int a = i < _parts.Length ? _parts[i] : 0, b = i < other._parts.Length ? other._parts[i] : 0;
                if (a != b) return a > b;
            }
            return _revision >= other._revision;
        }

        public bool GreaterOrEqual(string other) => GreaterOrEqual(new VersionNum(other));

        public static bool CompareGE(string version, string required) => new VersionNum(version).GreaterOrEqual(required);
    }
}
