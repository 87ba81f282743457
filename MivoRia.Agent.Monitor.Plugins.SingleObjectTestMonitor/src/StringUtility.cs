/*
 * Turns bytes into lowercase hex text and shortens log text, keeping no state between calls.
 */
using System;
using System.Text;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    internal static class StringUtility
    {
        public static string ConvertByteArrayToHexString(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data.Length == 0)
            {
                throw new ArgumentException(
                    "The 'StringUtility.ConvertByteArrayToHexString' method does not accept a zero-length byte-array.");
            }

            // Each byte yields exactly two characters, so a capacity of Length * 2 means the
            // builder never has to grow. For example, {0x0A, 0xFF} becomes "0aff".
            var stringBuilder = new StringBuilder(data.Length * 2);

            for (int i = 0, n = data.Length; i < n; i++)
            {
                // The invariant culture keeps the output the same whatever the thread's locale is.
                stringBuilder.Append(data[i].ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Cuts log text to maxLength characters and marks the cut with "..."; a negative limit (-1) keeps it whole.
        /// </summary>
        public static string TruncateAndEllipsize(this string value, int maxLength)
        {
            if (value == null || maxLength < 0 || value.Length <= maxLength)
            {
                return value;
            }

            // The suffix is added after the cut, so the result is maxLength + 3 characters long.
            // For example, "abcdef" with a limit of 4 gives "abcd...".
            return value.Substring(0, maxLength) + "...";
        }
    }
}
