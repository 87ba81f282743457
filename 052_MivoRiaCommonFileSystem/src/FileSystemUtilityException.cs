/*
 * Exception type for file-system utility errors, deriving from BaseFileException and passing each
 * constructor to its base, including the serialization constructor that rebuilds the exception
 * from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.FileSystem {
    
    [Serializable]
    public class FileSystemUtilityException : MivoRia.Common.Core.IO.BaseFileException {
        
        public FileSystemUtilityException() {
        }
        
        public FileSystemUtilityException(string msg) : 
                base(msg) {
        }
        
        public FileSystemUtilityException(string msg, Exception innerEx) : 
                base(msg, innerEx) {
        }
        
        protected FileSystemUtilityException(SerializationInfo info, StreamingContext context) : 
                base(info, context) {
        }
    }
}
