using System;
using System.IO;
using System.IO.Abstractions;
using MivoRia.Agent.Foundation.IO.Enums;

namespace MivoRia.Agent.Foundation.IO
{
    /// <summary>
    /// Provides a memory stream that either initially loads all the content from memory (<see cref="System.IO.MemoryStream"/>) 
    /// or caches data with a temporary file stream (<see cref="System.IO.FileStream"/>) when a certain memory threshold is crossed./>
    /// </summary>
    public class CachingMemoryStream: Stream
    {
        #region Private Members

        private readonly string _cacheFileName;

        private readonly int _cacheThreshold;

        private bool _disposedValue = false;

        private readonly IFileSystem _fileSystem;

        private bool _isStreamClosed;

        /// <summary>
        /// Chooses by CacheStatus, so in New and Resident this touches the lazy MemoryStream and
        /// creates it on first use.
        /// </summary>
        private Stream ActiveStream => CacheStatus == CacheStatus.External ? FileStream : MemoryStream;

        private Stream FileStream { get; set; }

        /// <summary>
        /// Set to null once data moves to the file, so MemoryStream returns null from then on.
        /// </summary>
        private Lazy<MemoryStream> LazyMemoryStream { get; set; }

        private MemoryStream MemoryStream => LazyMemoryStream?.Value;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the cache type <see cref="CacheStatus"/>.
        /// </summary>
        public CacheStatus CacheStatus { get; private set; }

        #endregion

        #region CachingMemoryStream Methods

        /// <summary>
        /// Creates an instance of this class with provided file path.  
        /// The file is expected to exist at the specific path.  Supports read.
        /// </summary>
        /// <param name="fileSystem">The <see cref="IFileSystem"/> instance.</param>
        /// <param name="cacheFileName">The path of the cached file that will be used as backing store.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        /// <exception cref="DirectoryNotFoundException"></exception>
        /// <exception cref="PathTooLongException"></exception>
        /// <exception cref="UnauthorizedAccessException"></exception>
        public CachingMemoryStream(IFileSystem fileSystem, string cacheFileName)
        {
            // Runs before the file is opened, so a null or blank path fails with an argument
            // exception rather than an IO error.
            ValidateInputParameters(fileSystem, cacheFileName);
            
            _fileSystem = fileSystem;
            _cacheFileName = cacheFileName;
            // Read mode starts directly in External; no memory buffer is ever created and
            // _cacheThreshold stays 0.
            CacheStatus = CacheStatus.External;
            FileStream = _fileSystem.File.OpenRead(cacheFileName);

            // Fails early if the opened file cannot be read, instead of on the first Read call.
            ValidateReadStream(FileStream);
        }

        /// <summary>
        /// Creates an instance of this class with provided file path and threshold value.
        /// The file is expected not to exist at the specified path.  Supports write.
        /// </summary>
        /// <param name="fileSystem">The <see cref="IFileSystem"/> instance.</param>
        /// <param name="cacheFileName">The path of the cached file that will be used as backing store.</param>
        /// <param name="cacheThreshold">The value that dictates content size to load initially in memory.
        ///                              Must be a positive integer.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public CachingMemoryStream(IFileSystem fileSystem, string cacheFileName, int cacheThreshold)
        {
            ValidateInputParameters(fileSystem, cacheFileName, cacheThreshold);
            
            _fileSystem = fileSystem;
            _cacheFileName = cacheFileName;
            _cacheThreshold = cacheThreshold;
            // No memory is allocated here; the Lazy creates the MemoryStream on the first access
            // through ActiveStream.
            CacheStatus = CacheStatus.New;
            LazyMemoryStream = new Lazy<MemoryStream>();
        }

        /// <summary>
        /// Overrides <see cref="System.IO.Stream.CanRead" />.
        /// </summary>
        public override bool CanRead => (ActiveStream?.CanRead).GetValueOrDefault();

        /// <summary>
        /// Overrides <see cref="System.IO.Stream.CanSeek" />.
        /// </summary>
        public override bool CanSeek => (ActiveStream?.CanSeek).GetValueOrDefault();

        /// <summary>
        /// Overrides <see cref="System.IO.Stream.CanWrite" />.
        /// </summary>
        public override bool CanWrite => (ActiveStream?.CanWrite).GetValueOrDefault();

        /// <summary>
        /// Overrides <see cref="System.IO.Stream.Length" />.
        /// </summary>
        public override long Length
        {
            get
            {
                CheckIsDisposed();
                // ActiveStream is null only after Dispose nulls FileStream in External mode, and
                // CheckIsDisposed has already thrown by then.
                return ActiveStream?.Length ?? 0;
            }
        }

        /// <summary>
        /// Overrides <see cref="System.IO.Stream.Position" />.
        /// </summary>
        public override long Position
        {
            // Unlike the setter, this getter does not check for disposal.
            get => ActiveStream?.Position ?? 0;
            set
            {
                CheckIsDisposed();
                ActiveStream.Position = value;
            }
        }

        /// <summary>
        /// Overrides <see cref="System.IO.Stream.Close" />.
        /// </summary>
        public override void Close()
        {
            ActiveStream?.Close();
            // Later calls that use CheckIsDisposed treat a closed stream the same as a disposed
            // one.
            _isStreamClosed = true;
        }

        /// <summary>
        /// Overrides <see cref="System.IO.Stream.Flush" />.
        /// </summary>
        public override void Flush()
        {
            CheckIsDisposed();
            ActiveStream?.Flush();
        }

        /// <summary>
        /// Overrides <see cref="System.IO.Stream.Read(byte[], int, int)" />.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="ObjectDisposedException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        public override int Read(byte[] buffer, int offset, int count)
        {
            CheckIsDisposed();
            // Throws NotSupportedException when the active stream is write-only, as with a file
            // opened for writing.
            ValidateReadStream(ActiveStream);
            
            return ActiveStream?.Read(buffer, offset, count) ?? 0;
        }

        /// <summary>
        /// Overrides <see cref="System.IO.Stream.Read(Span&lt;byte&gt;)" />.
        /// </summary>
        /// <exception cref="ObjectDisposedException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        public override int Read(Span<byte> buffer)
        {
            CheckIsDisposed();
            ValidateReadStream(ActiveStream);
            return ActiveStream?.Read(buffer) ?? 0;
        }

        /// <summary>
        /// Overrides <see cref="System.IO.Stream.Seek" />.
        /// </summary>
        /// <exception cref="ObjectDisposedException"></exception>
        public override long Seek(long offset, SeekOrigin origin)
        {
            CheckIsDisposed();
            return ActiveStream?.Seek(offset, origin) ?? 0;
        }

        /// <summary>
        /// Overrides <see cref="System.IO.Stream.SetLength" />.
        /// </summary>
        public override void SetLength(long length)
        {
            CheckIsDisposed();
            ActiveStream?.SetLength(length);
        }

        /// <summary>
        /// Returns the in-memory content as a byte array, like <see cref="System.IO.MemoryStream.ToArray"/>.
        /// </summary>        
        /// <exception cref="InvalidOperationException"></exception>
        public byte[] ToArray()
        {
            // Only Resident holds a memory buffer; New throws even though nothing has been written
            // yet.
            if(CacheStatus != CacheStatus.Resident )
                throw new InvalidOperationException($"This method is not supported in {CacheStatus} mode. ToArray() supports only {CacheStatus.Resident} mode");
                
            return MemoryStream.ToArray();
        }

        /// <summary>
        /// Overrides <see cref="System.IO.Stream.Write(byte[], int, int)"/>
        /// </summary>
        /// <exception cref="ObjectDisposedException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        public override void Write(byte[] buffer, int offset, int count)
        {
            CheckIsDisposed();
            ValidateWriteStream(ActiveStream);
            
            // The test is strictly below the threshold. With a threshold of 100 and 60 bytes
            // buffered, a 40-byte write gives 100, which is not below 100, so it goes to the file.
            if (ActiveStream.Length + count < _cacheThreshold)
            {
                MemoryStream.Write(buffer, offset, count);
                // A write that stays under the threshold moves the status from New to Resident.
                CacheStatus = CacheStatus.Resident;
            }
            else
            {
                // Buffered bytes are copied to the file before this write, so the file keeps the
                // original order of the data.
                CreateFileStreamAndDumpMemoryStreamData();
                FileStream.Write(buffer, offset, count);
                // Once External, ActiveStream is the file, so later length checks use the file's
                // length.
                CacheStatus = CacheStatus.External;
            }
        }

        /// <summary>
        /// Overrides <see cref="System.IO.Stream.Write(ReadOnlySpan&lt;byte&gt;)"/>.
        /// </summary>
        /// <exception cref="ObjectDisposedException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        public override void Write(ReadOnlySpan<byte> buffer)
        {
            CheckIsDisposed();
            ValidateWriteStream(ActiveStream);

            // Same threshold rule as the array overload, using the span length as the count.
            if (ActiveStream.Length + buffer.Length < _cacheThreshold)
            {
                MemoryStream.Write(buffer);
                CacheStatus = CacheStatus.Resident;
            }
            else
            {
                CreateFileStreamAndDumpMemoryStreamData();
                FileStream.Write(buffer);
                CacheStatus = CacheStatus.External;
            }
        }

        private void CreateFileStreamAndDumpMemoryStreamData()
        {
            // Only the first spill opens the file; later calls keep the handle that is already
            // open.
            if (FileStream == null)
            {
                // FileMode.Create truncates an existing file, so no bytes from an earlier, longer
                // file remain past the data written here.
                FileStream = _fileSystem.File.Open(_cacheFileName, FileMode.Create, FileAccess.Write);
                ValidateWriteStream(FileStream);

                if (MemoryStream != null && MemoryStream.Length > 0)
                {
                    // WriteTo copies the whole buffer no matter what the memory stream's current
                    // position is.
                    MemoryStream.WriteTo(FileStream);
                }

                MemoryStream?.Dispose();
                // Clearing the Lazy stops MemoryStream from creating a new, empty buffer on a
                // later access.
                LazyMemoryStream = null;
            }
        }

        private void CheckIsDisposed()
        {
            // Close sets only _isStreamClosed and Dispose sets both, and either one blocks access.
            if (_disposedValue || _isStreamClosed)
                throw new ObjectDisposedException("Cannot access a closed stream.");
        }

        private void ValidateInputParameters(IFileSystem fileSystem, string cacheFileName)
        {
            if (fileSystem == null)
                throw new ArgumentNullException(nameof(fileSystem));
            if (cacheFileName == null)
                throw new ArgumentNullException(nameof(cacheFileName));
            if (string.IsNullOrWhiteSpace(cacheFileName))
                throw new ArgumentOutOfRangeException(nameof(cacheFileName), "Parameter is empty or consists only white-space characters.");
        }

        private void ValidateInputParameters(IFileSystem fileSystem, string cacheFileName, int cacheThreshold)
        {
            ValidateInputParameters(fileSystem, cacheFileName);
            
            // Zero is rejected. With a threshold of 0, no write could ever stay in memory.
            if (cacheThreshold <= 0)
                throw new ArgumentOutOfRangeException(nameof(cacheThreshold), "Parameter must be a positive integer.");
        }

        private void ValidateReadStream(Stream stream)
        {
            // Here a null stream means the backing file stream was released by Dispose.
            if(stream == null)
                throw new ObjectDisposedException("Cannot read from a closed stream.");
            if(!stream.CanRead)
                throw new NotSupportedException("The stream does not support read.");
        }

        private void ValidateWriteStream(Stream stream)
        {
            if(stream == null)
                throw new ObjectDisposedException("Cannot write to a closed stream.");
            if (!stream.CanWrite)
                throw new NotSupportedException("The stream does not support write.");
        }

        #endregion

        #region Dispose Methods

        /// <summary>
        /// Overrides <see cref="System.IO.Stream.Dispose()" />.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Both backing streams are released, because after a spill only FileStream
                    // exists and before it only the memory buffer does.
                    FileStream?.Close();
                    MemoryStream?.Close();

                    FileStream?.Dispose();
                    MemoryStream?.Dispose();

                    // A null FileStream makes ActiveStream report "closed" through the null checks
                    // in the validators.
                    FileStream = null;
                }

                _disposedValue = true;
                // This also marks the stream closed, so CheckIsDisposed and Close stay consistent.
                _isStreamClosed = true;
            }
        }

        /// <summary>
        /// Implements Dispose.
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
