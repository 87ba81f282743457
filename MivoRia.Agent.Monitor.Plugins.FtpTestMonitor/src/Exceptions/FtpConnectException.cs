/*
 * Pairs a connect failure with the partly filled connect result, so timings and logs gathered
 * before the error can still be read.
 */
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions
{
    /// <summary>
    /// Connect exception
    /// </summary>
    /// <seealso cref="MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions.FtpExceptionBase{FtpConnectResult}" />
    internal class FtpConnectException : FtpExceptionBase<FtpConnectResult>
    {
        /// <summary>
        /// The cause comes first here but second in the base call, and the exception message is
        /// empty.
        /// </summary>
        public FtpConnectException(System.Exception originalException, FtpConnectResult incrementalResult) : base(incrementalResult, originalException) { }
    }
}
