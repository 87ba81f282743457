using System.Data;
using System.Threading;

namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// A pool of database connections; each acquired connection must be passed back to
    /// ReleaseConnection.
    /// </summary>
    public interface IDatabaseConnectionPool : System.IDisposable
    {
        IDbConnection AcquireConnection();
        /// <summary>
        /// Timeout gives the longest time to wait for a free connection.
        /// </summary>
        IDbConnection AcquireConnection(int timeout);
        string ConnectionString { get; set; }
        /// <summary>
        /// When set, this event signals waiting callers that the pool is terminating.
        /// </summary>
        ManualResetEvent EventTerminate { get; set; }

        /// <summary>
        /// Initialize the connection pool
        /// </summary>
        void Initialize();

        /// <summary>
        /// Gets the kind of connections in the pool
        /// </summary>
        DatabaseKind Kind { get; set; }

        ILogger Log { get; set; }

        void ReleaseConnection(IDbConnection connection);

        /// <summary>
        /// The number of connections in the pool
        /// </summary>
        int Size { get; set; }

        /// <summary>
        /// Shutdown the connection pool
        /// </summary>
        void Terminate();

        /// <summary>
        /// Shutdown the connection pool
        /// </summary>
        void Terminate(int timeout);
    }
}
