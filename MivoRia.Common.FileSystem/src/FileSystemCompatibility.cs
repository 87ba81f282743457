/*
 * Provides a fixed host name and port number as read-only static properties, alongside static
 * methods that take machine names and file paths; the class holds no fields, so there is no shared
 * state or call order to keep.
 */
namespace MivoRia.Common.FileSystem
{
    public static class FileSystemCompatibility
    {
        /// <summary>
        /// Each read returns the same literal, so callers may compare against it or cache it
        /// freely.
        /// </summary>
        public static string Localhost
        {
            get { return "localhost"; }
        }

        public static int WcfFileSystemServicePortWeb
        {
            get { return 50001; }
        }

        public static void SendLocalFileToRemoteMachine(string remoteMachine, string localFile, string localFileNext)
        {
        }

        public static void InitializeFileCopyQueueJobPool(string directory)
        {
        }

        public static void FileCopyQueueRemoveByMachine(System.Collections.Generic.List<string> listMachineNames)
        {
        }

        public static void SendFeederFile(string remoteMachine, string localFile, string remoteFile,
            bool useCompression = false)
        {
        }
    }
}
