/*
 * Replaces each occurrence of a substring and reports through an out flag whether any occurred;
 * empty input, an empty needle or a null replacement return the input unchanged.
 */
using System;
using System.Linq;

namespace MivoRia.Common.Core.Utility
{
    public static partial class StringUtility
    {
        public static string Replace(string hayStack, string needle, string replaceNeedle, out bool needleFound)
        {
            if (string.IsNullOrEmpty(hayStack) || string.IsNullOrEmpty(needle) || replaceNeedle is null)
            {
                needleFound = false;
                return hayStack;
            }

            // An identical replacement leaves the text unchanged, so the comparison below would
            // always report false; Contains is used to detect a match instead.
            if (needle.Equals(replaceNeedle))
            {
                needleFound = hayStack.Contains(needle);
                return hayStack;
            }

            var result = hayStack.Replace(needle, replaceNeedle);
            // The needle and replacement differ here, so the text changes only if a match was
            // replaced.
            needleFound = !result.Equals(hayStack);
            return result;
        }
    }
}
