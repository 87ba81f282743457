/*
 * Holds one process-wide path for the CA certificate bundle file: the first SetFilePath call fixes
 * it and returns true, later calls return false and leave it unchanged, and reading FilePath
 * before any set throws.
 */
using System;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal
{
    internal class CaCertificateBundle
    {
        private static string? _filePath;

        public static string FilePath
        {
            get
            {
                if (_filePath == null)
                {
                    throw new InvalidOperationException("CA Certificate bundle file path is not initialized.");
                }
                return _filePath;
            }
        }

        public static bool SetFilePath(string filePath)
        {
            if (_filePath != null)
            {
                return false;
            }
            _filePath = filePath;
            return true;
        }
    }
}
