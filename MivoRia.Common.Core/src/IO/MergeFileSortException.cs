/*
 * Declares a serializable exception whose four constructors pass a message, an inner exception or
 * serialization data straight to System.Exception, adding no members of its own.
 */
using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.Core.IO
{
    [Serializable]
    public class MergeFileSortException : Exception
    {
        #region Constructor
        public MergeFileSortException() : base()
        {
        }

        public MergeFileSortException(string msg) : base(msg)
        {
        }

        public MergeFileSortException(string msg, Exception innerEx) : base(msg, innerEx)
        {
        }

        protected MergeFileSortException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        #endregion
    } // class MergeFileSortException
}
