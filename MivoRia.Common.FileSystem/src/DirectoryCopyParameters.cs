using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.FileSystem
{
    /// <summary>
    /// The copy properties of a directory copy (FileSystemUtility.CopyDirectory / BaseFileSystem.CopyDirectory): the files
    /// matching FileSearchPatterns under the source directory (the local one when SendToRemote, else the remote one) are
    /// copied file by file to the same relative paths under the destination directory.
    /// </summary>
    [DataContract(Namespace = "mivoria.com")]
    public class DirectoryCopyParameters : BaseRequest
    {
        /// <summary>
        /// Default number of failed files after which a directory copy stops.
        /// </summary>
        public const int MaxFailuresDefault = 3;

        [DataMember] public int AttemptCount { get; set; }
        [DataMember] public FileSystemConnectionState ConnectionState { get; set; }
        [DataMember] public string DirectoryPathLocal { get; set; }
        [DataMember] public string DirectoryPathRemote { get; set; }
        /// <summary>Search patterns of the files to copy (null copies every file).</summary>
        [DataMember] public string[] FileSearchPatterns { get; set; }
        [DataMember] public string MachineName { get; set; }
        [DataMember] public int MaxChunkSize { get; set; } = WcfFileSystemService.MaxChunkSize;
        /// <summary>With 3, the first two failed files are passed over and the third stops the copy; 1 or less stops at the first.</summary>
        [DataMember] public int MaxFailures { get; set; } = MaxFailuresDefault;
        [DataMember] public bool PreventBytesInFirstChunk { get; set; }
        [DataMember] public DateTime SearchSinceLastWriteTimeUtc { get; set; } = DateTime.MinValue;
        [DataMember] public DateTime SearchUntilLastWriteTimeUtc { get; set; } = DateTime.MaxValue;
        [DataMember] public bool SendToRemote { get; set; } = true;
        [DataMember] public bool UseCheckSum { get; set; }
        [DataMember] public bool UseCompression { get; set; }
        [DataMember] public bool UseRecursion { get; set; } = true;
        [DataMember] public bool UseStream { get; set; }
        [DataMember] public bool UseTempExtension { get; set; } = true;
        /// <summary>If set, the caller checks its access to the source before copying (a log is then required).</summary>
        [DataMember] public bool VerifyAccess { get; set; }

        public DirectoryCopyParameters()
        {
        }

        public DirectoryCopyParameters(string machineName, string directoryPathLocal, string directoryPathRemote, bool sendToRemote)
        {
            MachineName = machineName;
            DirectoryPathLocal = directoryPathLocal;
            DirectoryPathRemote = directoryPathRemote;
            SendToRemote = sendToRemote;
        }

        public DirectoryCopyParameters(DirectoryCopyParameters copyFrom) : base(copyFrom)
        {
            AttemptCount = copyFrom.AttemptCount;
            ConnectionState = copyFrom.ConnectionState;
            DirectoryPathLocal = copyFrom.DirectoryPathLocal;
            DirectoryPathRemote = copyFrom.DirectoryPathRemote;
            FileSearchPatterns = (string[])copyFrom.FileSearchPatterns?.Clone();
            MachineName = copyFrom.MachineName;
            MaxChunkSize = copyFrom.MaxChunkSize;
            MaxFailures = copyFrom.MaxFailures;
            PreventBytesInFirstChunk = copyFrom.PreventBytesInFirstChunk;
            SearchSinceLastWriteTimeUtc = copyFrom.SearchSinceLastWriteTimeUtc;
            SearchUntilLastWriteTimeUtc = copyFrom.SearchUntilLastWriteTimeUtc;
            SendToRemote = copyFrom.SendToRemote;
            UseCheckSum = copyFrom.UseCheckSum;
            UseCompression = copyFrom.UseCompression;
            UseRecursion = copyFrom.UseRecursion;
            UseStream = copyFrom.UseStream;
            UseTempExtension = copyFrom.UseTempExtension;
            VerifyAccess = copyFrom.VerifyAccess;
            KeepAlive = copyFrom.KeepAlive;
            SuppressLog = copyFrom.SuppressLog;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} \"{2}\" {3} \"{4}\"", MachineName, SendToRemote ? "from" : "to", DirectoryPathLocal, SendToRemote ? "to" : "from", DirectoryPathRemote);
        }
    }
}
