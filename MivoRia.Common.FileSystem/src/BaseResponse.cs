using System;
using System.Runtime.Serialization;
using System.ServiceModel;

using MivoRia.Common.Core.IO;


namespace MivoRia.Common.FileSystem
{
    [DataContract(Namespace = "mivoria.com")]
    [KnownType(typeof(DirectoryCopyResponse))]
    [KnownType(typeof(DownloadFileResponse))]
    [KnownType(typeof(DriveSearchResponse))]
    [KnownType(typeof(ExecCommandResponse))]
    [KnownType(typeof(FileResponse))]
    [KnownType(typeof(FileSearchResponse))]
    [KnownType(typeof(ReadFileChunkResponse))]
    [KnownType(typeof(UploadFileResponse))]
    [KnownType(typeof(WriteFileChunkResponse))]
    [MessageContract]
    public abstract class BaseResponse
    {
        private FileSystemConnectionState _connectionState;
        private string _exceptionMessage;
        private string _exceptionTypeName;
        private Exception _exceptionObject;

        /// <summary>
        /// Sent as ConnectionStateByte instead, so the enum travels as a single byte.
        /// </summary>
        [IgnoreDataMember]
        public FileSystemConnectionState ConnectionState
        {
            get => _connectionState; 
            set => _connectionState = value; 
        }

        [DataMember]
        [MessageHeader]
        public byte ConnectionStateByte
        {
            get => (byte)_connectionState;
            // Casts without range checks; an unknown byte becomes an undefined enum value rather
            // than failing.
            set => _connectionState = (FileSystemConnectionState)value;
        }

        [DataMember]
        [MessageHeader]
        public string ExceptionMessage
        {
            get => _exceptionMessage; 
            set => _exceptionMessage = value; 
        }

        /// <summary>
        /// Internal and not a DataMember, so only the message, type name and state reach the other
        /// side.
        /// </summary>
        internal Exception ExceptionObject
        {
            get => _exceptionObject; 
            set => _exceptionObject = value; 
        }

        [DataMember]
        [MessageHeader]
        public string ExceptionTypeName
        {
            get => _exceptionTypeName; 
            set => _exceptionTypeName = value; 
        }

        /// <summary>
        /// A response with the default state, None, counts as a broken connection.
        /// </summary>
        public bool IsConnectionBroken => _connectionState == FileSystemConnectionState.None;
        public bool IsConnectionWcf =>    _connectionState == FileSystemConnectionState.Wcf;
        public bool IsConnectionNetBios=> _connectionState == FileSystemConnectionState.NetBios;
        /// <summary>
        /// Success depends only on the message text; SetException with an exception whose Message
        /// is empty still counts as OK.
        /// </summary>
        public bool IsOk => string.IsNullOrEmpty(_exceptionMessage);

        protected BaseResponse() 
        {
        }

        protected BaseResponse(FileSystemConnectionState state)
        {
            _connectionState = state;
        }

        protected BaseResponse(Exception ex, FileSystemConnectionState state)
        {
            SetException(ex);
            _connectionState = state;
        }

        protected BaseResponse(BaseResponse copyFrom)
        {
            _connectionState = copyFrom._connectionState;
            _exceptionMessage = copyFrom._exceptionMessage;
            _exceptionObject = copyFrom._exceptionObject;
            _exceptionTypeName = copyFrom._exceptionTypeName;
        }

        public virtual void Clear()
        {
            _connectionState = FileSystemConnectionState.None;
            _exceptionMessage = null;
            _exceptionObject = null;
            _exceptionTypeName = null;
        }

        /// <summary>
        /// Folds up to two inner exceptions into the message. For "A" with inner "B: x" this gives:
        /// A (inner_ex="B - x").
        /// </summary>
        public void SetException(Exception ex)
        {
            _exceptionObject = ex;
            _exceptionMessage = ex.Message;
            _exceptionTypeName = ex.GetType().Name;

            Exception innerEx = ex.InnerException;

            if (innerEx != null)
            {
                _exceptionMessage += string.Format(" (inner_ex=\"{0} - {1}\"", innerEx.GetType().Name, innerEx.Message);

                Exception innerEx2 = innerEx.InnerException;
                if (innerEx2 != null)
                {
                    _exceptionMessage += string.Format(" (inner_ex2=\"{0} - {1}\")", innerEx2.GetType().Name, innerEx2.Message);
                }

                _exceptionMessage += ")";
            }
        }

        /// <summary>
        /// Copies only message and type name; connection state and the exception object stay
        /// unchanged.
        /// </summary>
        public void SetException(BaseResponse response)
        {
            _exceptionMessage = response._exceptionMessage;
            _exceptionTypeName = response._exceptionTypeName;
        }
    }
}
