using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Data;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Monitor;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// Holds the configured output directory for bulk files bound for the main database, and closes
    /// finished bulk files, copying them to the remote machine when one is set.
    /// </summary>
    public static class DbBulkUtility
    {
        #region Public constants.

        public const string ParameterDbBulkDirectoryMain = @"DbBulkDirectoryMain";

        #endregion Public constants.

        #region Public fields and properties.

        #endregion Public fields and properties.

        #region Private constants.

        private const string ParameterDbBulkDirectoryMainDefault = @"c:\meldalor\dbbulk_main";
        private const string ParameterDbBulkDirectoryMainDescription = @"Specifies the directory in which to place DbBulk output files that interact with the 'main' database.";

        #endregion Private constants.

        #region Public methods.

        /// <summary>
        /// Adds the configuration parameter for the main database bulk output directory.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // The change handler below is the only path from configuration into the cached
            // directory; until a value is set, the built-in default stays in force.
            var parameter = new ConfigParameter(ParameterDbBulkDirectoryMain, ParameterDbBulkDirectoryMainDescription, ParameterDbBulkDirectoryMainDefault);
            parameter.OnSetValue += (sender, e) =>
            {
                _dbBulkDirectoryMain = ((ConfigParameter)sender).ValueString;
            };
            parameters.Add(parameter);
        }

        /// <summary>
        /// Close.
        /// </summary>
        public static void CloseDbBulkFile<T>(BinaryDbBulkFile<T> dbBulkFile, bool isOK)
            where T : IBinaryReaderWriter
        {
            // Callers that don't track byte totals still go through the full overload, so closing
            // and copying behave the same either way.
            long ignore = 0L;
            CloseDbBulkFile(dbBulkFile, isOK, ref ignore);
        }

        /// <summary>
        /// Close.
        /// </summary>
        public static void CloseDbBulkFile<T>(BinaryDbBulkFile<T> dbBulkFile, bool isOK, ref long bytesProcessed)
            where T : IBinaryReaderWriter
        {
            // A null file is skipped quietly, so callers may pass a file that was never opened.
            if (dbBulkFile != null)
            {
                // IsOK must be set before Close, since Close runs with it already in place.
                dbBulkFile.IsOK = isOK;
                dbBulkFile.Close(true, out string fileName);
                // Bytes are added even when the file is not OK, so the running total counts failed
                // files too.
                bytesProcessed += dbBulkFile.CountBytes;

                // Only copy if both the file is ok, and we have a valid file name to copy.
                if ((isOK == true) && (fileName != null))
                {
                    string remoteMachine = DbBulk.RemoteMachine;

                    // If there is a remote machine to copy to, and we're not the remote machine copy the file to the remote machine.
                    if ((string.IsNullOrEmpty(remoteMachine) == false) && (MonitorNetworkData.IsIPAddressMatch(remoteMachine) == false))
                    {
                        // The copy happens only after Close has produced the final file name.
                        FileSystemCompatibility.SendLocalFileToRemoteMachine(remoteMachine, dbBulkFile.Name, fileName);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the static cache, which holds the default until configuration or the unit-test
        /// setter replaces it.
        /// </summary>
        public static string DbBulkDirectoryMain => _dbBulkDirectoryMain;

        /// <summary>
        /// Set the database bulk output directory for main database data. Typically used only for unit testing.
        /// </summary>
        public static void SetDbBulkDirectoryMainForUnitTest(string directory)
        {
            _dbBulkDirectoryMain = directory;
        }

        #endregion Public methods.

        #region Private fields and properties.

        private static string _dbBulkDirectoryMain = ParameterDbBulkDirectoryMainDefault;

        #endregion Private fields and properties.
    }
}
