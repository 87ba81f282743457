/*
 * Copies the system CA bundle from its fixed Linux path to a caller-given file, replacing any
 * earlier copy. Every failure, including a missing or blank source, surfaces as
 * FatalPluginMonitorException; a missing source and unexpected errors are also logged as fatal.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Linux
{
    internal class CaCertificatesProviderLinux : Interfaces.ICaCertificatesProvider
    {
        private readonly IFileSystem _fileSystem;
        private readonly ILog _log;

        /// <summary>
        /// Uses the real file system; the other constructor accepts any IFileSystem, so another
        /// implementation can be substituted.
        /// </summary>
        public CaCertificatesProviderLinux(ILoggerServices loggerServices)
            : this(new FileSystem(),
                  loggerServices)
        {
        }

        public CaCertificatesProviderLinux(
            IFileSystem fileSystem,
            ILoggerServices loggerServices)
        {
            _fileSystem = fileSystem;
            _log = loggerServices.GetLogger(this.GetType());
        }

        public void StoreCaCertificates(string filePath)
        {
            try
            {
                // The source is checked first, so when it is missing the existing target file is
                // left as it is.
                if (_fileSystem.File
                                .Exists(Constants.CaCertificateFilePathLinux))
                {
                    // The target is deleted before the source is read, so a blank source leaves no
                    // target file at all.
                    DeleteExistingFile(filePath);
                    var caCertificatesContent = GetFileContents(Constants.CaCertificateFilePathLinux);
                    _fileSystem.File.WriteAllText(filePath, caCertificatesContent);
                }
                else
                {
                    const string Error = "File " + Constants.CaCertificateFilePathLinux + " does not exist.";
                    _log.Fatal($"Fatal Error: CA certificate file {Constants.CaCertificateFilePathLinux} does not exist.");
                    throw new FatalPluginMonitorException(Constants.MonitorName, Error);
                }
            }
            catch (FatalPluginMonitorException)
            {
                // Rethrown as is so an exception already shaped for the monitor is not wrapped a
                // second time.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as an unreadable source or unwritable target, is wrapped
                // with its message and kept as the inner exception.
                _log.Fatal($"Fatal Error: CA certificate file error! Exception: {ex}");
                throw new FatalPluginMonitorException(
                    Constants.MonitorName,
                    $"Error while reading or storing CA certificates ({ex.Message}).",
                    ex);
            }
        }

        /// <summary>
        /// This method deletes existing file if exists
        /// </summary>
        /// <param name="filePath"></param>
        private void DeleteExistingFile(string filePath)
        {
            if (_fileSystem.File.Exists(filePath))
            {
                _fileSystem.File.Delete(filePath);
            }
        }

        /// <summary>
        /// This method returns the file contents
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GetFileContents(string path)
        {
            var fileContent = _fileSystem
                                    .File
                                    .ReadAllText(path);
            
            // Whitespace-only content counts as empty, so a bundle file of only blank lines is
            // rejected.
            if (string.IsNullOrWhiteSpace(fileContent))
            {
                string Error = "Fatal Error: CA bundle file " + path + " is empty.";
                throw new FatalPluginMonitorException(Constants.MonitorName, Error);
            }

            return fileContent;
        }
    }
}
