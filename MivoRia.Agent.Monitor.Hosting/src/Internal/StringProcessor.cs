/*
 * Provides small string helpers: Base64 text from a byte list, a character count, and conversion
 * of bytes in a named encoding to a .NET string.
 */
using MivoRia.Agent.Foundation.String;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MivoRia.Agent.Monitor.Hosting.Internal
{
    internal class StringProcessor : IStringProcessor
    {
        public string GetBase64String(IList<byte> bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException(nameof(bytes));
            return Convert.ToBase64String(bytes.ToArray());
        }

        public int GetByteCount(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return 0;

            // Counts UTF-16 chars, not encoded bytes: "héllo" gives 5, and null, empty or
            // whitespace-only input gives 0.
            return input.Length;
        }

        public string GetUtf16String(byte[] bytes, string encodingName)
        {
            if(bytes==null)
                throw new ArgumentNullException(nameof(bytes));
            if(string.IsNullOrWhiteSpace(encodingName))
                throw new ArgumentNullException(nameof(encodingName));
            // Encoding.GetEncoding throws ArgumentException for an unknown name; the bytes are
            // converted to UTF-16 and then decoded with that same encoding.
            Encoding originalEncoding = Encoding.GetEncoding(encodingName);
            byte[] asBytes = Encoding.Convert(originalEncoding, Encoding.Unicode, bytes);
            return Encoding.Unicode.GetString(asBytes);
        }
    }
}
