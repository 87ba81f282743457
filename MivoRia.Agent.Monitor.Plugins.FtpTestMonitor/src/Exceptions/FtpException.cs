/*
 * Pairs a failure with a partly filled FtpResult, the type that FtpMetrics.Accept turns into
 * metrics.
 */
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions
{
    /// <summary>
    /// FTP exception
    /// </summary>
    /// <seealso cref="MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions.FtpExceptionBase{FtpResult}" />
    internal class FtpException : FtpExceptionBase<FtpResult>
    {
        /// <summary>
        /// The cause comes first here but second in the base call, and the message is empty.
        /// </summary>
        public FtpException(System.Exception originalException, FtpResult incrementalResult) : base(incrementalResult, originalException) { }
    }
}
