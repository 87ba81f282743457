using System;
using System.Text;
using System.Text.RegularExpressions;

namespace MivoRia.Common.Core.Utility
{
    public static partial class StringUtility
    {
        /// <summary>
        /// Replaces each whole-word occurrence of word (not part of a longer word) in input with replacement;
        /// input is returned unchanged when either is null or empty.
        /// </summary>
        public static string WholeWordReplace(string input, string word, string replacement)
        {
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(word))
            {
                return input;
            }
            return Regex.Replace(input, @"(?<!\w)" + Regex.Escape(word) + @"(?!\w)", (replacement ?? string.Empty).Replace("$", "$$"),
                RegexOptions.None, TimeSpan.FromSeconds(1));
        }

        /// <summary>The bits of data as '0'/'1' characters, 8 per byte, most significant first.</summary>
        public static string ConvertBinaryToBinaryString(byte[] data)
        {
            var buffer = new StringBuilder(8 * (data?.Length ?? 0));
            foreach (byte value in data ?? Array.Empty<byte>())
            {
                buffer.Append(Convert.ToString(value, 2).PadLeft(8, '0'));
            }
            return buffer.ToString();
        }
    }
}
