/*
 * Pairs a delete failure with the partly filled delete result, so its timing and error code can
 * still be read.
 */
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions
{
    /// <summary>
    /// Delete exception
    /// </summary>
    /// <seealso cref="MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions.FtpExceptionBase{FtpDeleteResult}" />
    internal class FtpDeleteException : FtpExceptionBase<FtpDeleteResult>
    {
        /// <summary>
        /// The cause comes first here but second in the base call, and the exception message is
        /// empty.
        /// </summary>
        public FtpDeleteException(System.Exception originalException, FtpDeleteResult incrementalResult) : base(incrementalResult, originalException) { }
    }
}
