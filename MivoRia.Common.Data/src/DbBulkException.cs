/*
 * Defines the exception type for db-bulk data errors, with the standard message, inner-exception
 * and serialization constructors that pass straight through to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.Data
{
    [Serializable]
    public class DbBulkException : Exception
    {
        public DbBulkException()
        {
        }

        public DbBulkException(String msg) : base(msg)
        {
        }

        public DbBulkException(String msg, Exception innerEx) : base(msg, innerEx)
        {
        }

        protected DbBulkException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
