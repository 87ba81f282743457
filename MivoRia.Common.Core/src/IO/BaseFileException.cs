using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.Core.IO
    {
    /// <summary>
    /// Represents an exception related to a <see cref="BaseFile"/> instance.
    /// </summary>
    [Serializable]
    public class BaseFileException : Exception
        {
        /// <summary>Initializes a new instance of the <see cref="BaseFileException"/> class.</summary>
        public BaseFileException()
            {
            }

        /// <summary>Initializes a new instance of the <see cref="BaseFileException"/> class.</summary>
        /// <param name="msg">The exception message.</param>
        public BaseFileException(string msg)
            : base(msg)
            {
            }

        /// <summary>Initializes a new instance of the <see cref="BaseFileException"/> class.</summary>
        /// <param name="msg">The exception message.</param>
        /// <param name="innerEx">A <see cref="Exception" /> object.</param>
        public BaseFileException(string msg, Exception innerEx)
            : base(msg, innerEx)
            {
            }

        /// <summary>
        /// Initializes a new instance of the class with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected BaseFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
            {
            }
        }
    }
