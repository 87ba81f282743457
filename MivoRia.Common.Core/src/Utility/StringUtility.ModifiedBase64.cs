using System;

namespace MivoRia.Common.Core.Utility
{
    public static partial class StringUtility
    {
        // base64 digits without '-' and '.', which callers use as separators in tokens
        private const string ModifiedBase64Digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_~";

        /// <summary>
        /// The 64 bits of value as base-64 digits, most significant first, without leading zero digits ("A" for 0).
        /// </summary>
        public static string ConvertIntegerToModifiedBase64String(this long value)
        {
            ulong bits = (ulong)value;
            char[] digits = new char[11];
            int start = digits.Length;
            do
            {
                digits[--start] = ModifiedBase64Digits[(int)(bits & 63)];
                bits >>= 6;
            }
            while (0 != bits);
            return new string(digits, start, digits.Length - start);
        }

        /// <summary>
        /// Reverses ConvertIntegerToModifiedBase64String; throws FormatException on a character outside the digits.
        /// </summary>
        public static long ConvertModifiedBase64StringToInteger(this string text)
        {
            if (string.IsNullOrEmpty(text) || 11 < text.Length)
            {
                throw new FormatException("Not a modified base64 number: " + text);
            }
            ulong bits = 0;
            foreach (char c in text)
            {
                int digit = ModifiedBase64Digits.IndexOf(c);
                if (0 > digit)
                {
                    throw new FormatException("Not a modified base64 number: " + text);
                }
                bits = (bits << 6) | (uint)digit;
            }
            return (long)bits;
        }
    }
}
