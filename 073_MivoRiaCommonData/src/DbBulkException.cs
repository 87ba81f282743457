using System;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Represents errors that occur while performing a Db Bulk operation.
    /// </summary>
    [Serializable]
    public class DbBulkException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DbBulkException"/> class.
        /// </summary>
        public DbBulkException() {}

        /// <summary>
        /// Initializes a new instance of the <see cref="DbBulkException"/> class with a specified <param name="msg">error message.</param>
        /// </summary>
        public DbBulkException(string msg) : base(msg) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="DbBulkException"/> class with a specified <param name="msg">error message</param> and a <param name="innerEx">reference to the inner exception.</param>.
        /// </summary>
        public DbBulkException(string msg, Exception innerEx) : base(msg, innerEx) {}
    }
}
