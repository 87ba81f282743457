using System;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.IO;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.FileSystem
{
    /// <summary>
    /// Describes which command is to be run at a given time.
    /// </summary>
    public enum FileSystemCommandType
    {
        None,
        MsiExec,
        FinishPendingMsi,
        StopService,
        StartService,
        RestartService,
        CleanupOldLogFiles,
    }

    /// <summary>
    /// States that the CPM connection to the server could be in.
    /// </summary>
    public enum FileSystemConnectionState
    {
        None = 0,
        Wcf = 1,
        NetBios = 2,
        // the range 052's FileCopyParameters randomizes over
        IfRequired = 3,
        IfSecure = 4
    }

    /// <summary>
    /// Partial file structure for writing a chunk (or all) of a file to the file system.
    /// </summary>
    [DataContract(Namespace = "mivoria.com")]
    public class WriteFileChunkRequest : FileChunkRequest
    {
        private uint? _checkSum;
        private byte[] _bytes;
        /// <summary>
        /// Zero equals ChunkFlags.None, so a new request has no flags set.
        /// </summary>
        private ChunkFlags _flags = 0;
        private DateTime _creationTimeUtc = DateTime.MinValue;
        private DateTime _lastWriteTimeUtc = DateTime.MinValue;
        private long _totalFileSize = 0;

        /// <summary>
        /// The flags that a file chunk can have
        /// </summary>
        [Flags]
        public enum ChunkFlags : int
        {
            /// <summary>
            /// The file is not compressed nor has an 'UseTempFile' set
            /// </summary>
            None = 0x0,

            /// <summary>
            /// The chunk appends '.tmp' to the end of the file upon close
            /// </summary>
            UseTempExtension = 0x1,

            /// <summary>
            /// This file is the final file in the chunking sequence
            /// </summary>
            IsLastChunk = 0x2,

            /// <summary>
            /// The bytes is a compressed version of the file to allow for faster upload
            /// </summary>
            IsCompressed = 0x4
        }

        /// <summary>
        /// The bytes of the chunk that will be written.
        /// </summary>
        [DataMember]
        public byte[] Bytes
        {
            get
            {
                return _bytes;
            }
            set
            {
                _bytes = value;
            }
        }

        /// <summary>
        /// The checksum of the chunk's bytes. This value is allowed to 
        /// be null and/or not used if the agent is setup to not
        /// perform network checksum validations.
        /// </summary>
        [DataMember]
        public uint? CheckSum
        {
            get
            {
                return _checkSum;
            }
            set
            {
                _checkSum = value;
            }
        }

        /// <summary>
        /// The creation time (UTC) of the entire file
        /// </summary>
        [DataMember]
        public DateTime CreationTimeUtc
        {
            get
            {
                return _creationTimeUtc;
            }
            set
            {
                _creationTimeUtc = value;
            }
        }

        /// <summary>
        /// Flags for the chunk and/or the entire file
        /// </summary>
        public ChunkFlags Flags
        {
            get
            {
                return _flags;
            }
            set
            {
                _flags = value;
            }
        }

        /// <summary>
        /// The backing byte for the flag
        /// </summary>
        [DataMember]
        public byte FlagsByte
        {
            get
            {
                return (byte)_flags;
            }

            set
            {
                // The cast keeps any bit, so a byte such as 0x09 keeps bit 0x8 next to
                // UseTempExtension even though no flag is defined for it.
                _flags = (ChunkFlags)value;
            }
        }

        /// <summary>
        /// Set to true if the chunk is compressed
        /// </summary>
        public bool IsCompressed
        {
            get
            {
                return GetChunkFlags(ChunkFlags.IsCompressed);
            }
            set
            {
                SetChunkFlags(ChunkFlags.IsCompressed, value);
            }
        }

        /// <summary>
        /// Is this chunk the last one
        /// </summary>
        public bool IsLastChunk
        {
            get
            {
                return GetChunkFlags(ChunkFlags.IsLastChunk);
            }
            set
            {
                SetChunkFlags(ChunkFlags.IsLastChunk, value);
            }
        }

        /// <summary>
        /// The last write time (UTC) of the entire file
        /// </summary>
        [DataMember]
        public DateTime LastWriteTimeUtc
        {
            get
            {
                return _lastWriteTimeUtc;
            }
            set
            {
                _lastWriteTimeUtc = value;
            }
        }

        /// <summary>
        /// The length of the bytes in the chunk
        /// </summary>
        public int Length
        {
            get
            {
                // Null bytes count as zero length, which is the case of the constructor that
                // creates a directory.
                if (_bytes == null)
                {
                    return 0;
                }

                return _bytes.Length;
            }
        }

        /// <summary>
        /// Total file size (original) of the file (useful on the last chunk)
        /// </summary>
        [DataMember]
        public long TotalFileSize
        {
            get
            {
                return _totalFileSize;
            }
            set
            {
                _totalFileSize = value;
            }
        }

        /// <summary>
        /// True to upload the file with a '.tmp' extension that is removed
        /// upon close (properly receiving all bytes).  
        /// </summary>
        /// <remarks>
        /// .tmp is appended to the end of the destination (full name) file path.
        /// </remarks>
        public bool UseTempExtension
        {
            get
            {
                return GetChunkFlags(ChunkFlags.UseTempExtension);
            }
            set
            {
                SetChunkFlags(ChunkFlags.UseTempExtension, value);
            }
        }

        /// <summary>
        /// Default service constructor
        /// </summary>
        public WriteFileChunkRequest()
        {
        }

        /// <summary>
        /// Constructor to create a directory (if bytes null) or file to server.
        /// </summary>
        /// <param name="fullName">The full path of the directory or file (<i>fullname = path+fileName</i>)</param>
        public WriteFileChunkRequest(string fullName) : this(fullName, 0, 0, null, ChunkFlags.None)
        {
        }

        public WriteFileChunkRequest(string fullName, long totalFileSize) : this(fullName, totalFileSize, 0, null, ChunkFlags.None)
        {
        }

        public WriteFileChunkRequest(string fullName, long totalFileSize, long filePosition) : this(fullName, totalFileSize, filePosition, null, ChunkFlags.None)
        {
        }

        public WriteFileChunkRequest(string fullName, long totalFileSize, long filePosition, byte[] bytesToWrite) : this(fullName, totalFileSize, filePosition, bytesToWrite, ChunkFlags.None)
        {
        }

        public WriteFileChunkRequest(string fullName, long totalFileSize, long filePosition, byte[] bytesToWrite, ChunkFlags flags, bool useCheckSum = false) : base(fullName, filePosition, useCheckSum)
        {
            _bytes = bytesToWrite;
            _totalFileSize = totalFileSize;
            _flags = flags;

            // The checksum is taken over the bytes as passed in, so it covers the compressed form
            // when IsCompressed is set. With null bytes no checksum is set, even when one was
            // requested.
            if (UseCheckSum && bytesToWrite != null)
            {
                _checkSum = WcfFileSystemService.CalculateCheckSum(_bytes);
            }
        }

        public bool GetChunkFlags(ChunkFlags flags)
        {
            // True if any of the given bits is set, not all of them. For example, with _flags =
            // UseTempExtension, asking for UseTempExtension | IsLastChunk returns true.
            return 0 < (_flags & flags);
        }

        /// <summary>
        /// Returns the same array, not a copy, when the chunk is not compressed.
        /// </summary>
        public byte[] GetBytesDecompressed()
        {
            if (IsCompressed)
            {
                return MivoRia.Common.Core.IO.CompressionUtility.Decompress(_bytes);
            }

            return _bytes;
        }

        public void ValidateCheckSum()
        {
            // With no checksum, validation passes without looking at the bytes.
            if (_checkSum.HasValue)
            {
                // The check runs on the bytes as received, before any decompression, to match how
                // the constructor computed it.
                uint calc = WcfFileSystemService.CalculateCheckSum(_bytes);

                if (!_checkSum.Value.Equals(calc))
                {
                    throw new InvalidDataException(string.Format("Received checksum ({0}) != calculated checksum ({1})!", _checkSum.Value, calc));
                }
            }
        }

        public void SetChunkFlags(ChunkFlags flags, bool add)
        {
            if (add)
            {
                _flags |= flags;
            }
            else
            {
                // Subtracting only the bits already set clears them without borrowing. For
                // example, 0x3 minus (0x3 & 0x2) gives 0x1. Subtracting the mask itself would be
                // wrong when a bit is not set.
                _flags -= (_flags & flags);
            }
        }
    }

    /// <summary>
    /// A data contract, unlike the streamed message contracts, so the whole response is serialized
    /// as one object.
    /// </summary>
    [DataContract(Namespace = "mivoria.com")]
    public class WriteFileChunkResponse : BaseResponse
    {
        private bool _skipped = false;
        /// <summary>
        /// True if the chunk was skipped (dateTime stamps match!)
        /// </summary>
        [DataMember]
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

        public WriteFileChunkResponse() { }

        public WriteFileChunkResponse(FileSystemConnectionState state) : base(state) { }

        public WriteFileChunkResponse(Exception ex, FileSystemConnectionState state) : base(ex, state) { }
    }
}
