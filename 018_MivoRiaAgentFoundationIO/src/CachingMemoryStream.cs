using MivoRia.Agent.Foundation.IO.Enums;
using System;
using System.IO;
using System.IO.Abstractions;

namespace MivoRia.Agent.Foundation.IO {
  /// <summary>
  /// A write-only instance fills memory until the threshold and then moves to the file; a read-only
  /// instance reads the file from the start. The two modes never mix on one instance.
  /// </summary>
  public class CachingMemoryStream : Stream {
    private const string StreamClosedErrorMessage = "Cannot access a closed stream.";
    private readonly string _cacheFileName;
    private readonly int _cacheThreshold;
    private bool _disposedValue;
    private readonly IFileSystem _fileSystem;
    private bool _isStreamClosed;

    /// <summary>
    ///   ActiveStream is the internal stream object (backend data store of CachingMemoryStream) which is currently active.
    ///   For example, if the stream is backed by memory (new or resident), it will return MemoryStream object and if the stream
    ///   is Dumped into the file, it will return FileStream object.
    /// </summary>
    private Stream ActiveStream => CacheStatus != CacheStatus.External ? MemoryStream : FileStream;

    private Stream FileStream { get; set; }
    private Lazy<MemoryStream> LazyMemoryStream { get; set; }
    private MemoryStream MemoryStream => LazyMemoryStream?.Value;
    public CacheStatus CacheStatus { get; private set; }

    /// <summary>
    ///   Initializes a read-only instance of CachingMemoryStream class.
    /// </summary>
    /// <param name="fileSystem">Instance of <see cref="IFileSystem" />.</param>
    /// <param name="cacheFileName">Name of physical file on disk</param>
    public CachingMemoryStream(IFileSystem fileSystem, string cacheFileName) {
      ValidateInputParameters(fileSystem, cacheFileName);
      _fileSystem = fileSystem;
      _cacheFileName = cacheFileName;

      //Note: This class does not support "read and write" the stream, it supports either of read or write operations.
      //Note: Instance of this class can be initialized in two different ways
      //  1. Use the read-only instance of the class(this constructor) to read physical file from disk.
      //    a. The cacheFileName parameter specifies the name of the file that contains the cached stream.
      //  2. Use the normal instance of the class to write new stream and once the stream length goes beyond the
      //     cacheThreshold(in Bytes), the caching will be done on physical file instead of memory.
      //    a. The cacheFileName parameter is the same file name used in the constructor of read-only instance of class.
      CacheStatus = CacheStatus.External;
      // A missing file makes the constructor throw, so a read-only instance always has a file
      // stream to work with.
      FileStream = _fileSystem.File.OpenRead(cacheFileName);
      ValidateReadStream(FileStream);
    }

    /// <summary>
    ///   Initializes a write-only instance of CachingMemoryStream class.
    /// </summary>
    /// <param name="fileSystem">Instance of <see cref="IFileSystem" />.</param>
    /// <param name="cacheFileName">Name of physical file on disk.</param>
    /// <param name="cacheThreshold">Caching threshold in bytes.</param>
    public CachingMemoryStream(IFileSystem fileSystem, string cacheFileName, int cacheThreshold) {
      ValidateInputParameters(fileSystem, cacheFileName, cacheThreshold);
      _fileSystem = fileSystem;
      _cacheFileName = cacheFileName;
      _cacheThreshold = cacheThreshold;

      //LazyMemoryStream is instantiated, but actual MemoryStream object is only created/instantiated
      //when it is accessed, until that time memory is not allocated and remains null.
      CacheStatus = CacheStatus.New;
      // The default Lazy constructor is thread-safe, so the first access from any thread creates a
      // single MemoryStream.
      LazyMemoryStream = new Lazy<MemoryStream>();
    }

    public override bool CanRead => ActiveStream?.CanRead ?? false;
    public override bool CanSeek => ActiveStream?.CanSeek ?? false;
    public override bool CanWrite => ActiveStream?.CanWrite ?? false;

    public override long Length {
      get {
        CheckIsDisposed();
        return ActiveStream?.Length ?? 0;
      }
    }

    public override long Position {
      // The getter has no disposed check, so reading Position after Close or Dispose returns the
      // stale value or 0 instead of throwing.
      get => ActiveStream?.Position ?? 0;
      set {
        CheckIsDisposed();
        ActiveStream.Position = value;
      }
    }


    /// <summary>
    /// Close sets the flag without calling Dispose, so later members that call CheckIsDisposed
    /// throw ObjectDisposedException.
    /// </summary>
    public override void Close() {
      ActiveStream?.Close();
      _isStreamClosed = true;
    }

    public override void Flush() {
      CheckIsDisposed();
      ActiveStream?.Flush();
    }

    public override int Read(byte[] buffer, int offset, int count) {
      CheckIsDisposed();
      ValidateReadStream(ActiveStream);
      // ValidateReadStream has already thrown on a null stream, so the fallback to 0 is never
      // reached.
      return ActiveStream?.Read(buffer, offset, count) ?? 0;
    }

    public override long Seek(long offset, SeekOrigin origin) {
      CheckIsDisposed();
      return ActiveStream?.Seek(offset, origin) ?? 0;
    }

    public override void SetLength(long length) {
      CheckIsDisposed();
      ActiveStream?.SetLength(length);
    }

    public byte[] ToArray() {
      // A New stream has no buffered data and an External one has freed its memory, so only
      // Resident can return an array.
      if (CacheStatus != CacheStatus.Resident)
        throw new InvalidOperationException($"This method is not supported in {CacheStatus} mode. ToArray() supports only {CacheStatus.Resident} mode");
      return MemoryStream.ToArray();
    }

    public override void Write(byte[] buffer, int offset, int count) {
      //if cache is still resident(memory) and stream length of buffer data within caching( _cacheThreshold ) threshold
      //keep caching data to MemoryStream.
      CheckIsDisposed();
      ValidateWriteStream(ActiveStream);
      // The threshold check is strict, so a write that brings the total to exactly _cacheThreshold
      // already spills to disk. Example: with a threshold of 100 and 60 bytes buffered, a 40-byte
      // write goes to the file. Once External, ActiveStream is the file stream, so this comparison
      // uses the file length and larger totals keep taking the file path.
      if (ActiveStream.Length + count < _cacheThreshold) {
        MemoryStream.Write(buffer, offset, count);
        // Status changes only after a successful memory write, so a zero-byte write to an empty
        // stream with a positive threshold still moves New to Resident.
        CacheStatus = CacheStatus.Resident;

        return;
      }

      //if MemoryStream stream length of buffer data goes beyond caching threshold then it will dump
      //internal memory data to physical file
      CreateFileStreamAndDumpMemoryStreamData();

      //Write incoming additional write the physical file //cache
      FileStream.Write(buffer, offset, count);
      // This must follow the dump, because ActiveStream switches to the file stream only when
      // CacheStatus is External.
      CacheStatus = CacheStatus.External;
    }

    /// <summary>
    ///   Opens file stream (if it hasn't been opened yet) and copies buffered memory stream data to the file.
    /// </summary>
    private void CreateFileStreamAndDumpMemoryStreamData() {
      // Only the first write operation triggers the underlying file stream to be created.
      if (FileStream == null) {
        // FileMode.Create truncates an existing file, so no bytes from an earlier, longer file
        // remain past the data written here.
        FileStream = _fileSystem.File.Open(_cacheFileName, FileMode.Create, FileAccess.Write);
        ValidateWriteStream(FileStream);

        // Reading Length forces the Lazy to allocate the MemoryStream if nothing was buffered yet,
        // so the Length check guards the copy and the allocation is disposed just after.
        if ((MemoryStream != null) && (MemoryStream.Length > 0))
          //writeTo is a built-in method of .Net Framework for dumping/flushing memory stream data to
          //physical file.
          MemoryStream.WriteTo(FileStream);

        //MemoryStream is disposed and its Lazy Initialization is set to null, so that no operation will be
        //performed on MemoryStream object, subsequent stream operation will be performed on FileStream instance
        //until this object is disposed.
        MemoryStream?.Dispose();
        // After this, MemoryStream returns null, and every null-conditional call on it becomes a
        // no-op.
        LazyMemoryStream = null;
      }
    }

    /// <summary>
    ///   Checks whether the stream is disposed or closed; if so, an
    ///   ObjectDisposedException will be thrown.
    /// </summary>
    private void CheckIsDisposed() {
      // Close and Dispose both end use, so either flag blocks further access.
      if (_disposedValue || _isStreamClosed)
        throw new ObjectDisposedException(StreamClosedErrorMessage);
    }

    /// <summary>
    ///   Validations for constructor.
    /// </summary>
    /// <param name="fileSystem">instance of <see cref="IFileSystem" />.</param>
    /// <param name="cacheFileName">File Name including path to cache the stream.</param>
    /// <exception cref="ArgumentNullException">When the file system instance is not populated.</exception>
    /// <exception cref="ArgumentNullException">When the cache file name is not populated.</exception>
    /// <exception cref="ArgumentOutOfRangeException">When the cache file name is empty or contains white spaces.</exception>
    private void ValidateInputParameters(IFileSystem fileSystem, string cacheFileName) {
      if (fileSystem == null)
        throw new ArgumentNullException(nameof(fileSystem));

      if (cacheFileName == null)
        throw new ArgumentNullException(nameof(cacheFileName));

      // This check also catches the empty string, which the null check above lets through.
      if (string.IsNullOrWhiteSpace(cacheFileName))
        throw new ArgumentOutOfRangeException(nameof(cacheFileName), "Parameter is empty or consists only white-space characters.");
    }

    /// <summary>
    ///   Validate inputs for constructor.
    /// </summary>
    /// <param name="fileSystem">Convenient implementation of the built in <see cref="IFileSystem" />.</param>
    /// <param name="cacheFileName">File Name including path to cache the stream.</param>
    /// <param name="cacheThreshold">Parameter to be greater than zero.</param>
    /// <exception cref="ArgumentNullException">When the file system instance is not populated.</exception>
    /// <exception cref="ArgumentNullException">When the cache file name is not populated.</exception>
    /// <exception cref="ArgumentOutOfRangeException">When the cache file name is empty or contains white spaces.</exception>
    /// <exception cref="ArgumentOutOfRangeException">When the cache threshold is less than or equal to zero.</exception>
    private void ValidateInputParameters(IFileSystem fileSystem, string cacheFileName, int cacheThreshold) {
      ValidateInputParameters(fileSystem, cacheFileName);

      // A threshold of zero or less would send every write to the file.
      if (cacheThreshold <= 0)
        throw new ArgumentOutOfRangeException(nameof(cacheThreshold), "Parameter must be a positive integer.");
    }

    private void ValidateReadStream(Stream stream) {
      if (stream == null)
        throw new ObjectDisposedException("Cannot read from a closed stream.");

      if (!stream.CanRead) throw new NotSupportedException("The stream does not support read.");
    }

    private void ValidateWriteStream(Stream stream) {
      if (stream == null)
        throw new ObjectDisposedException("Cannot write to a closed stream.");

      if (!stream.CanWrite) throw new NotSupportedException("The stream does not support write.");
    }

    protected override void Dispose(bool disposing) {
      // A second call returns early, so the inner streams are disposed only once.
      if (_disposedValue)
        return;

      if (disposing) {
        FileStream?.Close();
        MemoryStream?.Close();

        FileStream?.Dispose();
        MemoryStream?.Dispose();

        // After this, Read and Write see a null stream for External instances and throw
        // ObjectDisposedException.
        FileStream = null;
      }

      _disposedValue = true;
      _isStreamClosed = true;
    }

    public new void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
  }
}
