using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;


namespace MivoRia.Common.FileSystem
{
    /// <summary>
    /// Every concrete request sent as BaseRequest must be listed as a KnownType, or the data
    /// contract serializer rejects it.
    /// </summary>
    [DataContract(Namespace = "mivoria.com")]
    [KnownType(typeof(DirectoryCopyParameters))]
    [KnownType(typeof(DriveSearchRequest))]
    [KnownType(typeof(ExecCommandRequest))]
    [KnownType(typeof(FileCopyParameters))]
    [KnownType(typeof(FileSearchRequest))]
    [KnownType(typeof(ReadFileChunkRequest))]
    [KnownType(typeof(WriteFileChunkRequest))]
    public abstract class BaseRequest : BaseVersionedData
    {
        /// <summary>
        /// These fields carry no DataMember attribute, so they are not written by the data contract
        /// serializer.
        /// </summary>
        private bool _keepAlive;
        private bool _suppressLog;

        public bool KeepAlive { get => _keepAlive; set => _keepAlive = value; }
        public bool SuppressLog { get => _suppressLog; set => _suppressLog = value; }

        /// <summary>
        /// Version stamped on request data; raise it when the contract changes shape.
        /// </summary>
        public override byte CurrentVersion => 1;


        protected BaseRequest()
        {
        }

        protected BaseRequest(BaseRequest copyFrom) : 
            base(copyFrom)
        {
        }
    }
}
