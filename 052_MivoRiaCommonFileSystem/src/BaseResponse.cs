/*
 * Abstract root of the service's responses. It records how the connection was made and, on
 * failure, an exception message and short type name. Success means an empty message. The
 * connection state travels as a byte, while the exception object itself stays on the side that
 * created it. SetException fills these fields either from an exception or from another response.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace MivoRia.Common.FileSystem {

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
    public abstract class BaseResponse {

        private FileSystemConnectionState _connectionState;
        private string _exceptionMessage;
        private string _exceptionTypeName;

        private Exception _exceptionObject;

        /// <summary>
        /// Not serialized directly; ConnectionStateByte carries it as its underlying byte value.
        /// </summary>
        [IgnoreDataMember]
        public FileSystemConnectionState ConnectionState {
            get => _connectionState;
            set => _connectionState = value;
        }

        [DataMember]
        [MessageHeader]
        public byte ConnectionStateByte {
            get => (byte)_connectionState;
            set => _connectionState = (FileSystemConnectionState)value;
        }

        [DataMember]
        [MessageHeader]
        public string ExceptionMessage {
            get => _exceptionMessage;
            set => _exceptionMessage = value;
        }

        /// <summary>
        /// Internal and not a data member, so it exists only where the response was created.
        /// HandleResponseLoggerTimerSuffix reads its inner exceptions.
        /// </summary>
        internal Exception ExceptionObject {
            get => _exceptionObject;
            set => _exceptionObject = value;
        }

        [DataMember]
        [MessageHeader]
        public string ExceptionTypeName {
            get => _exceptionTypeName;
            set => _exceptionTypeName = value;
        }

        /// <summary>
        /// None also stands for a broken connection, which is the state Clear leaves behind.
        /// </summary>
        public bool IsConnectionBroken => _connectionState == FileSystemConnectionState.None;

        public bool IsConnectionWcf => _connectionState == FileSystemConnectionState.Wcf;

        public bool IsConnectionNetBios => _connectionState == FileSystemConnectionState.NetBios;

        /// <summary>
        /// Success is judged from the message alone; the type name is not checked.
        /// </summary>
        public bool IsOk => string.IsNullOrEmpty(_exceptionMessage);

        protected BaseResponse() {
        }

        protected BaseResponse(FileSystemConnectionState state) {
            _connectionState = state;
        }

        protected BaseResponse(Exception ex, FileSystemConnectionState state) {
            this.SetException(ex: ex);
            _connectionState = state;
        }

        /// <summary>
        /// Shares the same exception object rather than copying it.
        /// </summary>
        protected BaseResponse(BaseResponse copyFrom) {
            _connectionState = copyFrom._connectionState;
            _exceptionMessage = copyFrom._exceptionMessage;
            _exceptionObject = copyFrom._exceptionObject;
            _exceptionTypeName = copyFrom._exceptionTypeName;
        }

        /// <summary>
        /// Virtual so derived responses can clear their own data as well.
        /// </summary>
        public virtual void Clear() {
            _connectionState = FileSystemConnectionState.None;
            _exceptionMessage = null;
            _exceptionObject = null;
            _exceptionTypeName = null;
        }

        /// <summary>
        /// ex must not be null. The type name is the short name without namespace. Up to two inner
        /// levels are appended to the message, for example 'Copy failed (inner_ex="IOException -
        /// Disk full")'.
        /// </summary>
        public void SetException(Exception ex) {
            _exceptionObject = ex;
            _exceptionMessage = ex.Message;
            _exceptionTypeName = ex.GetType().Name;
            var innerExptionn = ex.InnerException;
            if (null != innerExptionn) {
                _exceptionMessage += $" (inner_ex=\"{innerExptionn.GetType().Name} - {innerExptionn.Message}\"";
                var innerExptionn2 = innerExptionn.InnerException;
                if (null != innerExptionn2) {
                    _exceptionMessage += $" (inner_ex2=\"{innerExptionn2.GetType().Name} - {innerExptionn2.Message}\")";
                }
                _exceptionMessage += ")";
            }
        }

        /// <summary>
        /// Copies only the message and type name, so this response keeps its own connection state
        /// and exception object.
        /// </summary>
        public void SetException(BaseResponse response) {
            _exceptionMessage = response._exceptionMessage;
            _exceptionTypeName = response._exceptionTypeName;
        }
    }
}
