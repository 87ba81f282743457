/*
 * Carries the settings for reading one chunk of a file through the WCF service: compression, read
 * length and an HTML override flag, added to the base request's path, position and checksum
 * option.
 */
namespace MivoRia.Common.FileSystem {
    using System.Runtime.Serialization;

    [DataContract(Namespace = "mivoria.com")] // for WCF
    public class ReadFileChunkRequest : FileChunkRequest {
        // public (for serialization)

        [DataMember]
        public bool UseCompression {
            get {
                return (_useCompression);
            }
            set {
                _useCompression = value;
            }
        }

        [DataMember]
        public int ReadLength {
            get {
                return (_readLength);
            }
            set {
                // Zero or negative becomes 0; positive values pass through
                // ParameterMaxChunkSizeLimits.Validate.
                _readLength = ((0 < value) ? WcfFileSystemService.ParameterMaxChunkSizeLimits.Validate(value) : 0);
            }
        }

        /// <summary>
        /// Has no DataMember attribute, so it is not part of the data contract and is not
        /// serialized.
        /// </summary>
        public bool OverrideHtml {
            get {
                return (_overrideHtml);
            }
            set {
                _overrideHtml = value;
            }
        }

        // private

        private bool _useCompression = default(bool); // false
        private bool _overrideHtml = default(bool); // false
        private int _readLength = WcfFileSystemService.MaxChunkSize;

        // constructors

        public ReadFileChunkRequest()
            : base() {
        }

        public ReadFileChunkRequest(string fullName, long filePosition, int readLength, bool useCompression, bool overrideHtml = false, bool useCheckSum=false)
            : base(fullName, filePosition, useCheckSum) {
            _useCompression = useCompression;
            // Assigned through the property so the constructor applies the same validation as any
            // other setter.
            ReadLength = readLength; // (validated)
            _overrideHtml = overrideHtml;
        }
    }
}
