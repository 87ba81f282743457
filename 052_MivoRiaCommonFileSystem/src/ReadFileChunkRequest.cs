using System.Runtime.Serialization;

namespace MivoRia.Common.FileSystem
{
    /// <summary>Encapsulates file-chunk read request, to be sent to a remote machine/file; plus options.</summary>
    [DataContract(Namespace = "mivoria.com")]
    public class ReadFileChunkRequest : FileChunkRequest
    {
        /// <summary>
        /// By default a request reads the service's maximum chunk size.
        /// </summary>
        private int _readLength = WcfFileSystemService.MaxChunkSize;
        private bool _useCompression;
        private bool _overrideHtml;

        /// <summary>Gets a value indicating whether or not the file being read should be compressed.</summary>
        [DataMember]
        public bool UseCompression
        {
            get { return _useCompression; }
            set { _useCompression = value; }
        }
        /// <summary>Gets the file chunk size in bytes, to read from the specified position; set to zero use default.</summary>
        [DataMember]
        public int ReadLength
        {
            get { return _readLength; }
            // Positive lengths are passed through the service's chunk-size limits. Zero or
            // negative values store 0, which means the default.
            set { _readLength = 0 < value ? WcfFileSystemService.ParameterMaxChunkSizeLimits.Validate(value) : 0; }
        }
        /// <summary>
        /// This property has no DataMember attribute, so it is not carried when the request is
        /// serialized.
        /// </summary>
        public bool OverrideHtml
        {
            get { return _overrideHtml; }
            set { _overrideHtml = value; }
        }

        /// <summary>Initializes a new instance of the <see cref="ReadFileChunkRequest" /> class.</summary>
        public ReadFileChunkRequest()
        {
        }
        /// <summary>Initializes a new instance of the <see cref="ReadFileChunkRequest" /> class.</summary>
        /// <param name="fullName">The fully qualified file-path and file-name to read from. Drive specifications need to be world-visible (such as C$\).</param>
        /// <param name="filePosition">File-position to start read from in the file specified in <see cref="FileChunkRequest.FullName" />.</param>
        /// <param name="readLength">The file chunk size in bytes, to read from the specified position; set to zero use default.</param>
        /// <param name="useCompression">Value indicating whether or not the file being read should be compressed.</param>
        /// <param name="useCheckSum">Value indicating whether or not the response with check-sum should be returned.</param>
        public ReadFileChunkRequest(string fullName, long filePosition, int readLength, bool useCompression, bool overrideHtml = false ,bool useCheckSum = false)
            : base(fullName, filePosition, useCheckSum)
        {
            _useCompression = useCompression;
            // The length is set through the property so the same limit check applies to values
            // given in the constructor.
            ReadLength = readLength;
            _overrideHtml = overrideHtml;
        }
    }
}
