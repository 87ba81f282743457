using System;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Exceptions
{
    /// <summary>
    /// A failed client step: the original exception, with the result gathered up to the failure.
    /// </summary>
    internal abstract class PortExceptionBase<TResult> : Exception
    {
        protected PortExceptionBase(TResult incrementalResult, Exception originalException)
            : base(originalException?.Message, originalException)
        {
            IncrementalResult = incrementalResult;
        }

        public TResult IncrementalResult { get; }
    }
}
