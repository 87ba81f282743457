/*
 * Supplies a fixed host name and port, plus four transfer and queue methods with empty bodies, so
 * every call returns immediately without touching files or machines.
 */
using System.Collections.Generic;

namespace MivoRia.Common.FileSystem;

public static class FileSystemCompatibility
{
    public static string Localhost => "localhost";
    public static int WcfFileSystemServicePortWeb => 50001;

    public static void SendLocalFileToRemoteMachine(string remoteMachine, string localFile, string localFileNext)
    {
        // No-op
    }

    public static void InitializeFileCopyQueueJobPool(string directory)
    {
        // No-op
    }

    public static void FileCopyQueueRemoveByMachine(List<string> listMachineNames)
    {
        // No-op
    }

    /// <summary>
    /// The compression flag, defaulting to false, is ignored like every other argument.
    /// </summary>
    public static void SendFeederFile(string remoteMachine, string localFile, string remoteFile, bool useCompression = false)
    {
        // No-op
    }
}
