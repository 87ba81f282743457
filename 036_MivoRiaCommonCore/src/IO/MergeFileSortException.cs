/*
 * Declares a serializable exception type whose three constructors each pass their arguments
 * unchanged to Exception.
 */
using System;

namespace MivoRia.Common.Core.IO
{
    [Serializable]
    public class MergeFileSortException : Exception
    {
        public MergeFileSortException()
        {
        }

        public MergeFileSortException(string msg)
            : base(msg)
        {
        }

        /// <summary>
        /// The causing exception is kept as InnerException.
        /// </summary>
        public MergeFileSortException(string msg, Exception innerEx)
            : base(msg, innerEx)
        {
        }
    }
}
