using MivoRia.Common.Core.Configuration;

namespace MivoRia.Common.FileSystem
{
    /// <summary>
    /// Member setters of the request/response classes.
    /// </summary>
    internal static class Helpers
    {
        /// <summary>
        /// ConfigParameter.SetMember for a member without a property name of its own (no name in the messages).
        /// </summary>
        public static void SetMemberCustomized(ref string member, string input, int maxLength, ConfigParameter.SetMemberOptions options)
        {
            ConfigParameter.SetMember(ref member, input, maxLength, null, options);
        }
    }

    /// <summary>
    /// HTML fragments of the monitor pages.
    /// </summary>
    internal static class HtmlBuilder
    {
        /// <summary>
        /// An empty table cell's content.
        /// </summary>
        public const string NoEntity = "&nbsp;";
    }

    /// <summary>
    /// Check-sums of file chunks.
    /// </summary>
    internal static class CheckSumUtility
    {
        private const uint Adler32Modulo = 65521;
        // Largest n with 255n(n+1)/2 + (n+1)(Modulo-1) <= 2^32-1, so the sums are reduced only every NMax bytes.
        private const int Adler32NMax = 5552;

        /// <summary>
        /// Adler-32 (RFC 1950) of the data; 1 for null or empty data.
        /// </summary>
        public static uint CalculateAdler32Optimized(byte[] data)
        {
            uint a = 1, b = 0;
            int length = data?.Length ?? 0, index = 0;

            while (length > 0)
            {
                int n = length < Adler32NMax ? length : Adler32NMax;
                length -= n;
                while (n-- > 0)
                {
                    a += data[index++];
                    b += a;
                }
                a %= Adler32Modulo;
                b %= Adler32Modulo;
            }
            return (b << 16) | a;
        }
    }
}
