/*
 * Abstract request base that names a file, a position in it and an opt-in checksum flag, all
 * serialized as data members for derived chunk requests.
 */
using System.Runtime.Serialization;

namespace MivoRia.Common.FileSystem
{
    [DataContract(Namespace = "mivoria.com")]
    public abstract class FileChunkRequest : BaseRequest
    {
        private bool _useCheckSum;
        private string _fullName;
        private long _filePosition;

        [DataMember]
        public string FullName
        {
            get => _fullName;
            set => _fullName = value;
        }

        [DataMember]
        public long FilePosition
        {
            get => _filePosition;
            set => _filePosition = value;
        }

        [DataMember]
        public bool UseCheckSum
        {
            get => _useCheckSum;
            set => _useCheckSum = value;
        }

        /// <summary>
        /// Parameterless constructor lets the serializer and derived types build an empty instance.
        /// </summary>
        protected FileChunkRequest()
        {
        }

        /// <summary>
        /// useCheckSum defaults to false when callers omit it.
        /// </summary>
        protected FileChunkRequest(string fullName, long filePosition, bool useCheckSum = false)
        {
            _fullName = fullName;
            _filePosition = filePosition;
            _useCheckSum = useCheckSum;
        }
    }
}
