using System;

namespace MivoRia.Agent.Foundation.String
{
    /// <summary>
    /// Span helpers for building fixed-width text without allocating.
    /// </summary>
    public static class StringUtility
    {
        /// <summary>
        /// Writes the value right-aligned and zero-padded into the whole destination span, e.g. 7 into
        /// two chars gives "07". Digits beyond the span's width are dropped from the left.
        /// </summary>
        public static void AppendToCharSpan(int value, Span<char> destination)
        {
            for (int i = destination.Length - 1; i >= 0; i--)
            {
                destination[i] = (char)('0' + value % 10);
                value /= 10;
            }
        }

        /// <summary>
        /// Upper-case hex text of the bytes, two digits per byte ("0A1B"); null gives null.
        /// </summary>
        public static string ConvertByteArrayToHexString(byte[] data)
        {
            return data == null ? null : Convert.ToHexString(data);
        }

        /// <summary>
        /// Bytes of a hex text (either case, two digits per byte); null gives null, and an odd
        /// length or a non-hex digit throws FormatException.
        /// </summary>
        public static byte[] ConvertHexStringToByteArray(this string hex)
        {
            return hex == null ? null : Convert.FromHexString(hex);
        }
    }
}
