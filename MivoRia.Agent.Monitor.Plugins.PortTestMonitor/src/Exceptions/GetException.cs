/*
 * Carries an exception together with the partial PortGetResult collected so far, passing both to
 * PortExceptionBase in swapped argument order.
 */
namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Exceptions {
    using System;
    using Entities;

    /// <inheritdoc cref="PortExceptionBase{TResult}" />
    internal class GetException : PortExceptionBase<PortGetResult> {
        public GetException(Exception originalException, PortGetResult incrementalResult)
            : base(incrementalResult, originalException) { }
    }
}
