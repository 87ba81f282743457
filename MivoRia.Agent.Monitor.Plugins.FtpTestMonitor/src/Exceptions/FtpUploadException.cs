/*
 * Pairs an upload failure with the partly filled upload result, which IncrementalResult exposes
 * once the exception is caught.
 */
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions
{
    /// <summary>
    /// Upload exception
    /// </summary>
    /// <seealso cref="MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions.FtpExceptionBase{FtpUploadResult}" />
    internal class FtpUploadException : FtpExceptionBase<FtpUploadResult>
    {
        /// <summary>
        /// The cause comes first here but second in the base call, and the exception message is
        /// empty.
        /// </summary>
        public FtpUploadException(System.Exception originalException, FtpUploadResult incrementalResult) : base(incrementalResult, originalException) { }
    }
}
