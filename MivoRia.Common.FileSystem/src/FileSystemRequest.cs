/*
 * Defines the WCF message contracts a client sends to download a file from an offset or to upload
 * a whole file as a stream. The path, offset, timestamps and size travel as SOAP headers, so that
 * an upload's body holds only the file stream.
 */
using System;
using System.IO;
using System.ServiceModel;

namespace MivoRia.Common.FileSystem
{
    [MessageContract]
    public class DownloadFileRequest
    {
        [MessageHeader]
        public long FilePositionStart { get; set; }

        /// <summary>
        /// MustUnderstand makes a receiver that cannot process this header reject the message
        /// rather than ignore the path.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string FullName { get; set; }

        public DownloadFileRequest()
        {
        }

        public DownloadFileRequest(string fullName, long filePosition)
        {
            FullName = fullName;
            FilePositionStart = filePosition;
        }
    }

    [MessageContract]
    public class UploadFileRequest
    {
        /// <summary>
        /// Defaults to true, so an upload that never sets this header still asks for the temporary
        /// extension.
        /// </summary>
        private bool _useTempExtension = true;

        [MessageHeader(MustUnderstand = true)]
        public DateTime CreationTimeUtc { get; set; }

        [MessageHeader]
        public long FilePosition { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string FullName { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DateTime LastWriteTimeUtc { get; set; }

        /// <summary>
        /// The only body member, so the file content is carried as the message body while every
        /// other value rides in a header.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public long TotalFileSize { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public bool UseTempExtension
        {
            get
            {
                return _useTempExtension;
            }
            set
            {
                _useTempExtension = value;
            }
        }
    }
}
