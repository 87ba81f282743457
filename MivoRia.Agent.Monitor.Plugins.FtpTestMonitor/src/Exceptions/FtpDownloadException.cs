/*
 * Pairs a download failure with the partly filled download result, so its size, timing and error
 * code can still be read.
 */
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions
{
    /// <summary>
    /// Download exception
    /// </summary>
    /// <seealso cref="MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions.FtpExceptionBase{FtpDownloadResult}" />
    internal class FtpDownloadException : FtpExceptionBase<FtpDownloadResult>
    {
        /// <summary>
        /// The cause comes first here but second in the base call, and the exception message is
        /// empty.
        /// </summary>
        public FtpDownloadException(System.Exception originalException, FtpDownloadResult incrementalResult) : base(incrementalResult, originalException) { }
    }
}
