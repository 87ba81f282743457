/*
 * Converts bytes to Base64 or to a UTF-16 string through a named encoding, and counts the bytes of
 * a string.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Hosting.Internal
{
    internal interface IStringProcessor
    {
        string GetBase64String(IList<byte> bytes);

        int GetByteCount(string input);

        string GetUtf16String(byte[] bytes, string encodingName);
    }
}
