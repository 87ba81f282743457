using System;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;


namespace MivoRia.Common.FileSystem
{
    /// <summary>
    /// Serializable with a protected serialization constructor so the exception can be rebuilt from
    /// SerializationInfo when it crosses a serialization boundary.
    /// </summary>
    [Serializable()]
    public class BaseFileSystemException : BaseFileException
    {
        public BaseFileSystemException()
        {
        }

        public BaseFileSystemException(string msg) : 
            base(msg)
        {
        }

        public BaseFileSystemException(string msg, Exception innerEx) : 
            base(msg, innerEx)
        {
        }

        protected BaseFileSystemException(SerializationInfo info, StreamingContext context) : 
            base(info, context)
        {
        }
    }
}
