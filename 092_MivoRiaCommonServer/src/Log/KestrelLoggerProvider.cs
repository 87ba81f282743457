using System;
using Microsoft.Extensions.Logging;

namespace MivoRia.Common.Server.Log
{
    /// <summary>
    /// Attaches to Kestrel HTTP server and forwards log messages
    /// </summary>
    /// <remarks>
    /// This implementation is based on the `MockLogger` and `MockLoggerProvider` classes
    /// found in `server_tests/TestLogger.cs` in the dotnet-websockets GitHub repository.
    /// </remarks>
    public class KestrelLoggerProvider : ILoggerProvider
    {
        private bool _isDisposed;
        private KestrelLogger _logger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger"></param>
        public KestrelLoggerProvider(KestrelLogger logger) 
        {
            _logger = logger;
        }

        /// <summary>
        /// Every category shares the same logger instance.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => _logger;

        public void Dispose() 
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) 
        {
            // Repeated Dispose calls return early; the shared logger is not disposed here.
            if (_isDisposed) 
            {
                return;
            }
            _isDisposed = true;
        }
    } // class KestrelLoggerProvider
} // namespace MivoRia.Common.Server.Log
