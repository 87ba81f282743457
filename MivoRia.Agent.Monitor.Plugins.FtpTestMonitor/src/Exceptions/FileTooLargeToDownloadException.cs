/*
 * Raised when a remote file's size is larger than the configured download limit and size limits
 * are not being ignored.
 */
using System;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions
{
    internal class FileTooLargeToDownloadException : ApplicationException
    {
        public FileTooLargeToDownloadException()
        {
        }

        public FileTooLargeToDownloadException(string message):base(message)
        {
        }
    }
}
