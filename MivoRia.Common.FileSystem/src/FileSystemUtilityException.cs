/*
 * Exception type that GetFileSystem throws when a machine's connectivity is down; it only forwards
 * BaseFileException's constructors.
 */
using System;
using System.Runtime.Serialization;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;

#nullable disable

namespace MivoRia.Common.FileSystem
{

    [Serializable()]
    public class FileSystemUtilityException : BaseFileException
    {
        public FileSystemUtilityException() { }

        public FileSystemUtilityException(string msg) : base(msg) { }

        public FileSystemUtilityException(string msg, Exception innerEx) : base(msg, innerEx) { }

        /// <summary>
        /// Used when an instance is deserialized.
        /// </summary>
        protected FileSystemUtilityException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

}
#nullable restore
