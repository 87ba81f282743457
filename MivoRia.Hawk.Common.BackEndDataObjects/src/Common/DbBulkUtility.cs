using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Data;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Monitor;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// Class to deal with non-essential logic around the parameter values needed for 
    /// the Common.Data.DbBulk static class.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1709")]
    public static class DbBulkUtility
    {
        //DbBulk main directory

        /// <summary>
        /// The main DbBulk directory.
        /// </summary>
        public const string ParameterDbBulkDirectoryMain = "DbBulkDirectoryMain";

        private const string ParameterDbBulkDirectoryMainDefault = "c:\\meldalor\\dbbulk_main";

        private const string ParameterDbBulkDirectoryMainDescription =
            "Specifies the directory in which to place DbBulk output files that interact with the 'main' database.";

        /// <summary>
        /// Holds the default until the config parameter's value is set.
        /// </summary>
        private static string _dbBulkDirectoryMain = ParameterDbBulkDirectoryMainDefault;


        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public static string DbBulkDirectoryMain
        {
            get { return _dbBulkDirectoryMain; }
        }


        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter p;

            p = new ConfigParameter(ParameterDbBulkDirectoryMain, ParameterDbBulkDirectoryMainDescription, ParameterDbBulkDirectoryMainDefault);
            // The static field follows every later value set on the parameter, not just the first
            // one.
            p.OnSetValue += delegate (object sender, System.EventArgs e)
            {
                _dbBulkDirectoryMain = ((ConfigParameter)sender).ValueString;
            };
            parameters.Add(p);
        }


        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public static void CloseDbBulkFile<T>(BinaryDbBulkFile<T> dbBulkFile, bool isOK)
            where T : IBinaryReaderWriter
        {
            // The byte count is discarded for callers that don't track it.
            long bytesProcessed = 0;
            CloseDbBulkFile(dbBulkFile, isOK, ref bytesProcessed);
        }


        /// <param name="dbBulkFile">If null dbBulkFile null value is accommodated.</param>
        /// <param name="isOK">Pass 'false' to cause related DB files to be deleted.
        /// Only possible if the db bulk is file-based, and there were no errors.
        /// Pass 'true' to act in a business as usual manner.</param>
        [SuppressMessage("Microsoft.Naming", "CA1709")]
        [SuppressMessage("Microsoft.Design", "CA1045")]
        public static void CloseDbBulkFile<T>(BinaryDbBulkFile<T> dbBulkFile, bool isOK, ref long bytesProcessed)
            where T : IBinaryReaderWriter
        {
            // A null file is allowed and does nothing.
            if (dbBulkFile != null)
            {
                // IsOK is set before Close so that closing can act on the status.
                dbBulkFile.IsOK = isOK;

                string file;
                dbBulkFile.Close(true, out file);
                // Bytes are added to the running total whether or not the file was OK.
                bytesProcessed += dbBulkFile.CountBytes;

                // A file is sent on only when the close succeeded and produced a file path.
                if ((isOK) && (file != null))
                {
                    string remoteMachine = MivoRia.Common.Data.DbBulk.RemoteMachine;
                    // No transfer happens when no remote machine is configured or when it matches
                    // this machine's own address.
                    if (
                        (!string.IsNullOrEmpty(remoteMachine)) &&
                        (!MonitorNetworkData.IsIPAddressMatch(remoteMachine))
                       )
                    {
                        FileSystemCompatibility.SendLocalFileToRemoteMachine(
                            remoteMachine,
                            dbBulkFile.Name,
                            file);
                    }
                }
            }
        }


        public static void SetDbBulkDirectoryMainForUnitTest(string directory)
        {
            _dbBulkDirectoryMain = directory;
        }
    }
}
