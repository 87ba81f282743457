/*
 * Defines the WCF message contracts returned for stream downloads and uploads, built on
 * BaseResponse so a failure or a connection state can be carried back. A download response sends
 * the file's timestamps and size as headers and its content as the body stream, while an upload
 * response reports only whether the upload was skipped. The copy constructors pass the source to
 * the base copy constructor and then copy the fields declared here.
 */
using System;
using System.IO;
using System.Net.Security;
using System.ServiceModel;

namespace MivoRia.Common.FileSystem
{
    [MessageContract]
    public class DownloadFileResponse : BaseResponse
    {
        [MessageHeader(MustUnderstand = true)]
        public DateTime CreationTimeUtc { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DateTime LastWriteTimeUtc { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public long TotalFileSize { get; set; }

        public DownloadFileResponse()
        {
        }

        public DownloadFileResponse(FileSystemConnectionState state) : base(state)
        {
        }

        public DownloadFileResponse(Exception ex, FileSystemConnectionState state) : base(ex, state)
        {
        }

        public DownloadFileResponse(DownloadFileResponse copyFrom) : base(copyFrom)
        {
            this.CreationTimeUtc = copyFrom.CreationTimeUtc;
            this.LastWriteTimeUtc = copyFrom.LastWriteTimeUtc;
            // Copies the Stream reference, not its content, so both responses share one stream and
            // reading from either advances it.
            this.Stream = copyFrom.Stream;
            this.TotalFileSize = copyFrom.TotalFileSize;
        }
    }

    [MessageContract,]
    public class UploadFileResponse : BaseResponse
    {
        private bool _skipped = false;

        [MessageHeader()]
        public bool Skipped
        {
            get
            {
                return _skipped;
            }
            set
            {
                _skipped = value;
            }
        }

        public UploadFileResponse()
        {
        }

        public UploadFileResponse(Exception ex)
        {
            // Records the exception through SetException instead of a base constructor, so no
            // connection state is given here.
            SetException(ex);
        }

        public UploadFileResponse(UploadFileResponse copyFrom) : base(copyFrom)
        {
            this._skipped = copyFrom._skipped;
        }

        public override void Clear()
        {
            // Resets Skipped to its default of false without calling the base Clear.
            _skipped = false;
        }
    }
}
