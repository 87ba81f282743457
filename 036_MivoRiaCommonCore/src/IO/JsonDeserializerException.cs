/*
 * An exception type whose only constructor hands its message to Exception.
 */
using System;

namespace MivoRia.Common.Core.IO
{
    public class JsonDeserializerException : Exception
    {
        public JsonDeserializerException(string message) : base(message)
        {
        }
    }
}
