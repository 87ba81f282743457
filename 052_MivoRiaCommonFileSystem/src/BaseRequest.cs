/*
 * Abstract root of the data-contract requests sent to the file system service, adding keep-alive
 * and log-suppression flags to the versioned base.
 */
using MivoRia.Common.Core.IO;
using System.Runtime.Serialization;

namespace MivoRia.Common.FileSystem {
    /// <summary>
    /// The KnownType list lets the data contract serializer accept each listed derived request
    /// wherever a BaseRequest is declared.
    /// </summary>
    [DataContract(Namespace = "mivoria.com")]
    [KnownType(typeof(DirectoryCopyParameters))]
    [KnownType(typeof(DriveSearchRequest))]
    [KnownType(typeof(ExecCommandRequest))]
    [KnownType(typeof(FileCopyParameters))]
    [KnownType(typeof(FileSearchRequest))]
    [KnownType(typeof(ReadFileChunkRequest))]
    [KnownType(typeof(WriteFileChunkRequest))]
    public abstract class BaseRequest : BaseVersionedData {

        private bool _keepAlive;
        private bool _suppressLog;

        public bool KeepAlive {
            get => _keepAlive;
            set => _keepAlive = value;
        }

        public bool SuppressLog {
            get => _suppressLog;
            set => _suppressLog = value;
        }

        public override byte CurrentVersion => 1;

        protected BaseRequest() {
        }

        /// <summary>
        /// Copies only what the base copies, so KeepAlive and SuppressLog start false in the new
        /// instance.
        /// </summary>
        protected BaseRequest(BaseRequest copyFrom)
            : base(copyFrom) {
        }
    }
}
