/*
 * Returns the one KestrelLogger it was constructed with for every category, and disposal only
 * records a flag.
 */
using Microsoft.Extensions.Logging;
using System;

namespace MivoRia.Common.Server.Log
{
    public class KestrelLoggerProvider : ILoggerProvider
    {
        private bool _isDisposed;
        KestrelLogger _logger;
        public KestrelLoggerProvider(KestrelLogger logger)
        {
            _logger = logger;
        }

        public ILogger CreateLogger(string categoryName)
        {
            // categoryName is ignored.
            return _logger;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            // Only the flag changes; the shared logger is not disposed or released.
            _isDisposed = true;
        }
    }
}
