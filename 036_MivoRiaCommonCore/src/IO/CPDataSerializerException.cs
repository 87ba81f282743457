using System;

namespace MivoRia.Common.Core.IO
{
    // Serialization Tools for CPData.
    // This class does not inherit from 'ExceptionHelper'.
    //
    public class CPDataSerializerException : Exception
    {
        /// <summary>
        /// Carries only a message; there is no constructor that wraps an inner exception.
        /// </summary>
        public CPDataSerializerException(string message) : base(message)
        {
        }
    }
}
