/*
 * Carries a DeserializationError out of SerializationContext, using its ToString text as the
 * exception message.
 */
using System;

namespace MivoRia.Common.Core.IO
{
    public class SerializationException : Exception
    {
        public DeserializationError Error { get; private set; }

        public SerializationException(DeserializationError error) : base(error.ToString())
        {
            Error = error;
        }
    }
}
