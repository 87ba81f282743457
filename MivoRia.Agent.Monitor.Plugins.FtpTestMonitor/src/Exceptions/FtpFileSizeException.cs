/*
 * Pairs a file size failure with the partly filled file size result, so its size, timing and error
 * code can still be read.
 */
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions
{
    /// <summary>
    /// File size exception
    /// </summary>
    /// <seealso cref="MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions.FtpExceptionBase{FtpFileSizeResult}" />
    internal class FtpFileSizeException : FtpExceptionBase<FtpFileSizeResult>
    {
        /// <summary>
        /// The cause comes first here but second in the base call, and the exception message is
        /// empty.
        /// </summary>
        public FtpFileSizeException(System.Exception originalException, FtpFileSizeResult incrementalResult) : base(incrementalResult, originalException) { }
    }
}
