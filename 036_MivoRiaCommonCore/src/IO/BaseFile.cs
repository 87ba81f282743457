using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Core.IO
{
	/// <summary>
	/// The base object to read/write 'Object of Type(T)' objects from/to file.  The class may or may not read/write header objects (see IHeader).  This class is base class from which all other Typed file access objects inherit.
	/// </summary>
	/// <remarks>
	/// Inheriting classes should:
	/// <list type="bullet">
	/// <item>Override <see cref="Data">Data</see> property and add type safety.  Using the implemented Data property would require casting all the time.</item>
	/// <item>Override <see cref="Header">Header</see> property and add type safety.  Using the implemented Header property would require casting all the time.</item>
	/// <item>Override <see cref="ReadData()">ReadData</see> and implement case of either getting a single object upon call, or store current object and get it upon next call.  Set <see cref="Data">Data</see> to acquired object.</item>
	/// <item>Override <see cref="WriteData()">WriteData</see> and implement case of taking current <see cref="Data">Data</see> object and write it to file.</item>
	/// <item>Override <see cref="OpenReadInitialize()">OpenReadInitialize</see> and implement opening of resources upon read.  Should there be a header, <see cref="MemberwiseClone">MemberwiseClone</see> should be called.</item>
	/// <item>Override <see cref="OpenWriteInitialize()">OpenWriteInitialize</see> and implement opening of resources upon write.  Should there be a header, <see cref="MemberwiseClone">MemberwiseClone</see> should be called. </item>
	/// <item>Override <see cref="ReadHeader()">ReadHeader</see> and implement reading re-initializing of header.</item>
	/// <item>Override <see cref="WriteHeader()">WriteHeader</see> and implement writing of header information.  Call <see cref="BaseFileHeader.IncrementCount">IncrementCount</see> to increment count of items in header so that it can be served on next read.</item>
	/// <item>Override <see cref="BaseFile.CloseRead()">CloseRead</see> and release any acquired resources upon read.</item>
	/// <item>Override <see cref="BaseFile.CloseWrite()">CloseWrite</see> and release any acquired resources upon write.</item>
	/// </list></remarks>
	public abstract class BaseFile : IDisposable
	{
		public const string ClassName = "BaseFile";
		public const string ExtensionBak = ".bak";
		public const string ExtensionDat = ".dat";
		public const string ExtensionGzip = ".gz";
		public const string ExtensionSort = ".dat";
		public const string ExtensionTemp = ".tmp";

		protected const string FormatInvalidPropertyModification = "The '{0}' property cannot be modified while the file is open.";
		public static readonly ConfigParameterIntegerLimits MemoryStreamInitialCapacityLimits = new ConfigParameterIntegerLimits(65536L, 4096L, 4194304L);
		public static readonly ConfigParameterIntegerLimits ParameterBufferSizeLimits = new ConfigParameterIntegerLimits(4096L, 8L, 16777216L);
		private bool _allowOverwrite;
		private bool _backupPreviousFileWhenWriting;
		private bool _isCompressed;
		private bool _isDisposed;
		private bool _isEOF;
		private bool _logInfoUponClose = DefaultLogInfoUponClose;
		private bool _logInfoUponOpen = DefaultLogInfoUponOpen;
		private bool _useMemoryStream;
		private bool _useTempExtensionWhenWriting = true;
		private bool _writeToStandardOutput;
		private bool _noLocking;
		private bool _noLogging;
		private Encoding _encoding = Encoding.UTF8;
		private FileInfo _fileInfo;
		private FileOptions _fileOptions;
		private FileStream _fileStream;
		private GZipStream _gzipStream;
		private int _bufferSize = FileUtility.DefaultBufferSize;
		private int _memoryStreamInitialCapacity = MemoryStreamInitialCapacityLimits.DefaultInt;
		private ILogger _log;
		private long _countBytes;
		private long _countRecords;
		private long _setWriterLengthValue;
		private MemoryStream _memStream;
		/// <summary>
		/// Derived classes share this lock object, so it must be the same object that
		/// CheckLockEnter and CheckLockExit use.
		/// </summary>
		protected object _lockObject = new object();
		private Stream _reader;
		private Stream _writer;
		private StringBuilder _msg = new StringBuilder(256);
		private string _name;
		private string _nameTemp;

		/// <summary>
		/// Default Class initialization.  Use other overridden constructors overridden to assign the <see cref="Data">Data</see> and <see cref="Header">Header</see> property upon instance construction.
		/// </summary>
		protected BaseFile() { }

		/// <summary>
		/// Class initialization.
		/// </summary>
		/// <param name="name">The name of the file.</param>
		protected BaseFile(string name) : this(name, false, null, null) { }

		/// <summary>
		/// Class initialization.
		/// </summary>
		/// <param name="name">The name of the file.</param>
		/// <param name="isCompressed">True if support GZip compression.</param>
		protected BaseFile(string name, bool isCompressed) : this(name, isCompressed, null, null) { }

		/// <summary>
		/// Class initialization.
		/// </summary>
		/// <param name="name">The name of the file.</param>
		/// <param name="isCompressed">True if support GZip compression.</param>
		/// <param name="data">The current data object.  Upon instance construction should be cast to proper object type.</param>
		protected BaseFile(string name, bool isCompressed, object data) : this(name, isCompressed, data, null) { }

		/// <summary>
		/// Class initialization.
		/// </summary>
		/// <param name="name">The name of the file.</param>
		/// <param name="isCompressed">True if support GZip compression.</param>
		/// <param name="data">The current data object.  Upon instance construction should be cast to proper object type.</param>
		/// <param name="header">The header object.  Upon instance construction should be cast to proper object type.</param>
		protected BaseFile(string name, bool isCompressed, object data, object header)
		{
			Name = name;
			IsCompressed = isCompressed;
			// Data and Header are abstract, so these calls run the derived overrides before the
			// derived constructor body has run.
			Data = data;
			Header = header;
		}

		/// <summary>
		/// Class destructor - dispose is called.
		/// </summary>
		~BaseFile()
		{
			// Calls Dispose(false).
			Dispose(false);
		}

		/// <summary>
		/// Open a file for writing.  If the file exists, the header is read with settings being applied.
		/// </summary>
		/// <remarks>
		/// Event log unexpected exceptions but not rethrow.
		/// </remarks>
		/// <param name="baseFile">The file object.</param>
		/// <param name="sleepMSecWhenAnotherProcessControlsFile">The amount of milliseconds to wait before retrying open.</param>
		/// <exception cref="IOException">Thrown if sleepMSecWhenAnotherProcessControlsFile is '0' and if the message contains "used by another process."</exception>
		protected static void OpenReadResilient(BaseFile baseFile, int sleepMSecWhenAnotherProcessControlsFile)
		{
			// A positive delay allows exactly one retry, and only for IOExceptions whose message
			// contains "used by another process". Any other IOException, and any other exception
			// type, propagates. Zero or a negative delay means a single attempt with no retry.
			if (0 < sleepMSecWhenAnotherProcessControlsFile)
			{
				try
				{
					baseFile.OpenRead();
				}
				catch (IOException ex)
				{
					if (ex.Message.Contains("used by another process"))
					{
						baseFile.Log?.Warn($"Retry read in {sleepMSecWhenAnotherProcessControlsFile} msec, due to IOException: {ex.Message}");
						Thread.Sleep(sleepMSecWhenAnotherProcessControlsFile);
					}
					else
					{
						throw;
					}
				}
			}

			// This is the direct open for a delay of zero or less, or the retry after the sleep.
			// It is skipped when the first attempt left a reader open. Exceptions from this second
			// attempt are not caught here.
			if (sleepMSecWhenAnotherProcessControlsFile == 0 || !baseFile.IsOpenReading)
				baseFile.OpenRead();
		}

		/// <inheritdoc />
		public void Dispose()
		{
			// Calls Dispose(true).
			Dispose(true);

			// If not finalized, remove from finalization queue.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Close the file object.
		/// </summary>
		/// <param name="rethrowException">True to rethrow an exception that occurs during close.</param>
		/// <remarks>
		/// <item><description>No exception is thrown when the file is not open.</description></item>
		/// <item><description>Dispose should not rethrow exceptions.</description></item>
		/// <item><description>IDictionary updates can be done at the time of close.</description></item>
		/// </remarks>
		/// <returns>True if no exceptions occurred during close.</returns>
		public virtual bool Close(bool rethrowException)
		{
			bool isNoException, isWriting;
			ILogger logger;
			long countOfRecords;

			// This is cleared only when an exception is caught, whether it is then logged or
			// rethrown.
			isNoException = true;
			// isWriting starts true, and the write branch below sets it to false.
			isWriting = true;
			// The logger is captured once, so NoLogging or Log changes made during close do not
			// affect this call.
			logger = Log;
			countOfRecords = 0L;

			try
			{
				CheckLockEnter();

				if (IsOpen)
				{
					// _msg is shared by open and close, and it is cleared before each message is
					// built.
					_msg.Length = 0;
					string nameWas;
					string nameIs = _name;
					string nameTemp = _nameTemp;
					string status;

					if (!IsWriting)
					{
						nameWas = NameWithMemoryCheck;
						status = "read";
						CloseRead();
					}
					else
					{
						// The overwrite mode and the status text are captured before CloseWrite
						// releases the writer.
						bool isOverwrite = AllowOverwrite;
						nameWas = NameTempWithMemoryCheck;
						status = !isOverwrite ? "write" : "overwrite";
						// From here on, isWriting means "a read was closed". Later steps pick the
						// file name to report and decide whether to copy the temporary file based
						// on this flag.
						isWriting = false;
						CloseWrite();

						// For compressed output, CountBytes becomes the on-disk size of the
						// temporary file once CloseWrite has run.
						if (IsCompressed)
						{
							FileInfo fileInfoTemp = new FileInfo(nameTemp);

							if (fileInfoTemp.Exists) CountBytes = fileInfoTemp.Length;
						}

						// In overwrite mode, both the write and the read close routines run.
						if (isOverwrite)
							CloseRead();
					}

					if (_gzipStream != null)
					{
						// With a memory stream, the gzip wrapper is only dropped and is not
						// closed. The memory stream itself is handled in the finally block below.
						if (!_useMemoryStream) _gzipStream.Close();
						_gzipStream = null;
					}

					if (_fileStream != null)
					{
						_fileStream.Close();
						_fileStream = null;
					}

					// during read problem, null might be acceptable
					if (logger != null && _logInfoUponClose && !_writeToStandardOutput)
					{
						_msg.AppendFormat(CultureInfo.InvariantCulture, "BaseFile.Close - \"{0}\" (mode={1}", nameWas, status);

						if (!_useMemoryStream)
						{
							// After a read, this reports the length of the file that was read.
							// After a write, it reports the temporary file, because the copy to
							// the final name has not happened yet.
							_fileInfo = new FileInfo(isWriting ? nameIs : nameTemp);
							if (_fileInfo.Exists)
								_msg.AppendFormat(CultureInfo.InvariantCulture, "; bytes={0:n0}", _fileInfo.Length);
						}
						else if (_memStream != null)
						{
							_msg.AppendFormat(CultureInfo.InvariantCulture, "; bytes={0:n0}", _memStream.Length);
						}

						countOfRecords = CountRecords;
						if (0L < countOfRecords)
							_msg.AppendFormat(CultureInfo.InvariantCulture, "; records={0:n0}", countOfRecords);

						_msg.Append(")");
						logger.Info(_msg.ToString());
					}

					// isWriting is true here only when a read was closed, so this branch runs
					// after a write. It copies the temporary file over the target name, with an
					// optional backup of the previous target. In finalizer cleanup, Dispose(false)
					// turns the temp extension off first, so a partly written temporary file is
					// never copied over the target.
					if (!isWriting && UseTempExtensionWhenWriting && !_writeToStandardOutput)
						FileUtility.Copy(nameTemp, nameIs, true, true, _backupPreviousFileWhenWriting, _logInfoUponClose ? logger : null, LoggerLevel.Info);
				}
			}
			catch (Exception ex)
			{
				isNoException = false;
				if (!rethrowException)
					LogException(ex, Logger.CheckForFatalException(ex));
				else
					throw;
			}
			finally
			{
				// The EOF flag is cleared and the lock is released even when the close fails.
				_isEOF = false;
				CheckLockExit();

				// The memory stream is closed only when the finalizer disposes of this object.
				// Any other close leaves it open, so written data can still be reopened for
				// reading.
				if (!rethrowException && _isDisposed && _useMemoryStream && _memStream != null) _memStream.Close();
			}

			return (isNoException);
		}

		/// <summary>
		/// Create an exclusive lock so that only one file can be read from.
		/// </summary>
		/// <returns>True if no exceptions during open.</returns>
		public virtual bool OpenRead(bool rethrowException)
		{
			return (OpenRead(rethrowException, true));
		}

		/// <summary>
		/// Create and exclusive lock so that only one file can be written to.
		/// </summary>
		/// <returns>True if no exceptions during open.</returns>
		/// <remarks>
		/// <item><description>Overridden and inheriting classes should be prefixed with the <see cref="CheckLockEnter"/> call and postfixed with the <see cref="CheckLockExit"/> call.</description></item>
		/// </remarks>
		public virtual bool OpenWrite(bool rethrowException)
		{
			// This stays true unless an exception is caught and not rethrown.
			bool isReadNoException = true;
			bool shouldOverwrite, fileExists;
			ILogger logger = null;

			// Open logging is decided once, at the start of the call.
			if (_logInfoUponOpen)
				logger = Log;

			try
			{
				CheckLockEnter();

				// Reopening closes the current file first with rethrow on, so a failed close
				// aborts the open.
				if (IsOpen)
					Close();

				// The counters restart on every open.
				CountBytes = 0L;
				CountRecords = 0L;

				// For example, "out.dat" is written as "out.dat.tmp" and copied to "out.dat" on
				// close. Without a temp extension, both names are the same and writes go straight
				// to the target.
				if (UseTempExtensionWhenWriting)
					_nameTemp = _name + ExtensionTemp;
				else
					_nameTemp = _name;

				shouldOverwrite = AllowOverwrite;
				// Only overwrite mode checks for an existing file. In every other mode the file is
				// treated as new and gets a fresh header.
				fileExists = shouldOverwrite && File.Exists(_nameTemp);

				// standard output doesn't need a file in which to write
				if (!_writeToStandardOutput)
				{
					if (!_useMemoryStream)
					{
						FileUtility.CreateDirectoryFromFileName(_nameTemp);
						// OpenOrCreate keeps the existing contents when overwriting, while Create
						// truncates. ReadWrite access lets the header be read back in overwrite
						// mode. FileShare.Read lets other readers open the file while it is being
						// written.
						_fileStream = new FileStream(_nameTemp, shouldOverwrite ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.ReadWrite, FileShare.Read, _bufferSize, _fileOptions);
					}
					else
					{
						// A new memory stream is created when none exists, when the old one can no
						// longer be written, or when it is empty. A writable, non-empty stream is
						// reused as it is.
						if (_memStream?.CanWrite != true || _memStream.Length == 0L)
							_memStream = new MemoryStream(_memoryStreamInitialCapacity);
					}
				}

				_isEOF = false;

				// OpenWriteInitialize runs before the header is written or read, and after the
				// underlying file or memory stream exists.
				OpenWriteInitialize();

				// during write problem, null might be acceptable
				if (logger != null)
				{
					_msg.Length = 0;
					_msg.AppendFormat(CultureInfo.InvariantCulture, "BaseFile.OpenWrite - \"{0}\"", NameTempWithMemoryCheck);

					if (Header is BaseFileHeader header)
						_msg.AppendFormat(CultureInfo.InvariantCulture, " (v={0}, dv={1})", header.Version, header.DataVersion);

					logger.Info(_msg.ToString());
				}

				// An existing file opened in overwrite mode keeps its header and reads it back. A
				// new file, or any file when not overwriting, gets a header written.
				if (!shouldOverwrite || !fileExists)
					WriteHeader();
				else
					ReadHeader();
			}
			catch (Exception ex)
			{
				isReadNoException = false;
				if (!rethrowException)
					LogException(ex, Logger.CheckForFatalException(ex));
				else
					throw;
			}
			finally
			{
				CheckLockExit();
			}

			return (isReadNoException);
		}

		public abstract bool ReadData();
		public abstract void WriteData();
		public abstract object Data { get; set; }
		public abstract object Header { get; set; }

		/// <summary>
		/// Flush any buffered data to the underlying stream.
		/// </summary>
		public abstract void Flush();

		/// <summary>
		/// Seek either to the end of the file if existing or seek to the beginning if being overwritten.
		/// </summary>
		/// <returns>The new position within the current stream.</returns>
		public virtual long Seek(long filePosition, SeekOrigin seekOrigin)
		{
			Stream stream = IsReading ? _reader : _writer;

			// A non-seekable stream is not moved, and 0 is returned. The writer is used whenever
			// no reader is open.
			return (stream.CanSeek ? stream.Seek(filePosition, seekOrigin) : 0L);
		}

		/// <summary>
		/// Close the currently opened file.
		/// </summary>
		/// <exception cref="Exception">Additional exceptions might be thrown.</exception>
		protected abstract void CloseRead();

		/// <summary>
		/// Close the currently opened file.
		/// </summary>
		/// <exception cref="Exception">Additional exceptions might be thrown.</exception>
		protected abstract void CloseWrite();
		
		/// <summary>
		/// Open a file for reading.
		/// </summary>
		/// <exception cref="Exception">Additional exceptions might be thrown.</exception>
		protected abstract void OpenReadInitialize();

		/// <summary>
		/// Open a file for writing.
		/// </summary>
		/// <exception cref="Exception">Additional exceptions might be thrown.</exception>
		protected abstract void OpenWriteInitialize();

		/// <summary>
		/// Read a header object from the file.
		/// </summary>
		/// <exception cref="Exception">Additional exceptions might be thrown.</exception>
		protected abstract void ReadHeader();

		/// <summary>
		/// Write a header object to the file.
		/// </summary>
		/// <exception cref="Exception">Additional exceptions might be thrown.</exception>
		protected abstract void WriteHeader();

		/// <summary>
		/// Assign a value to the internal counter.
		/// </summary>
		/// <param name="countRecordsNew">The new value to assign to internal counter.</param>
		public void AssignCounter(long countRecordsNew)
		{
			// Interlocked keeps record counts consistent when several threads update them without
			// holding the file lock.
			Interlocked.Exchange(ref _countRecords, countRecordsNew);
		}

		/// <summary>
		/// Increment the internal counter.
		/// </summary>
		public void IncrementCounter()
		{
			Interlocked.Increment(ref _countRecords);
		}

		/// <summary>
		/// Close the file object, rethrowing any exception.
		/// </summary>
		public void Close()
		{
			Close(true);
		}

		/// <summary>
		/// Open the file for reading, rethrowing any exception.
		/// </summary>
		public void OpenRead()
		{
			OpenRead(true);
		}

		/// <summary>
		/// Open the named file for reading, rethrowing any exception.
		/// </summary>
		/// <param name="name">The name of the file.</param>
		public void OpenRead(string name)
		{
			// Any open stream is closed under its old name first.
			if (IsOpen) Close();
			_name = name;
			OpenRead(true);
		}

		/// <summary>
		/// Open the file for writing, rethrowing any exception.
		/// </summary>
		public void OpenWrite()
		{
			OpenWrite(true);
		}

		/// <summary>
		/// Open the named file for writing, rethrowing any exception.
		/// </summary>
		/// <param name="name">The name of the file.</param>
		public void OpenWrite(string name)
		{
			// Any open stream is closed under its old name first.
			if (IsOpen) Close();
			_name = name;
			OpenWrite(true);
		}

		/// <summary>
		/// Set the length of a seekable writer stream.
		/// </summary>
		/// <param name="value">The new length of the stream.</param>
		public void SetLength(long value)
		{
			try
			{
				CheckLockEnter();

				if (_writer?.CanSeek == true)
				{
					_writer.SetLength(value);
					// This records the last length set, so derived classes can read it through
					// SetWriterLengthValue. ResetSetWriterLengthValue returns it to 0.
					_setWriterLengthValue = value;
				}
			}
			catch (Exception ex)
			{
				// Failures to set the length are logged as warnings and never thrown.
				LogException(ex, Logger.CheckForFatalException(ex), true);
			}
			finally
			{
				CheckLockExit();
			}
		}

		/// <summary>
		/// Open the file for reading without reading the header.
		/// </summary>
		/// <returns>True if no exceptions during open.</returns>
		protected bool OpenReadNoHeaderRead()
		{
			return (OpenRead(true, false));
		}

		/// <summary>
		/// <b>AllowOverwrite</b> (get/set) should be allowed to be changed.
		/// </summary>
		/// <remarks>This property is restricted from being set when the file is opened.  Any attempt to set this value while open will cause a BaseFileException.</remarks>
		/// <exception cref="BaseFileException">Thrown if set this property is attempted while the file is open.</exception>
		public bool AllowOverwrite
		{
			// Compression always disables overwrite, so compressed files are recreated on every
			// open for writing.
			get { return (_allowOverwrite && !_isCompressed); }
			set
			{
				if (!IsOpen)
					_allowOverwrite = value;
				else
					throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.AllowOverwrite"));
			}
		}

		/// <summary>
		/// <b>BackupPreviousFileWhenWriting</b> (get/set) should the previous file be renamed.
		/// </summary>
		/// <remarks>This property is restricted from being set when the file is opened.  Any attempt to set this value while open will cause a <see cref="BaseFileException"/>. </remarks>
		/// <exception cref="BaseFileException">Thrown if set this property is attempted while the file is open.</exception>
		public bool BackupPreviousFileWhenWriting
		{
			get { return (_backupPreviousFileWhenWriting); }
			set
			{
				if (!IsOpen)
					_backupPreviousFileWhenWriting = value;
				else
					throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.BackupPreviousFileWhenWriting"));
			}
		}

		/// <summary>
		/// <b>BufferSize</b> (get/set) The buffer size to use when reading/writing from/to file.
		/// </summary>
		/// <remarks>If this property is not overridden, the file buffer size will default to {FileUtility.DefaultBufferSize}.<para>This property is restricted from being set when the file is opened.  Any attempt to set this value while open will cause a <see cref="BaseFileException"/>. </para></remarks>
		/// <exception cref="BaseFileException">Thrown if set this property is attempted while the file is open.</exception>
		public int BufferSize
		{
			get { return (_bufferSize); }
			set
			{
				if (!IsOpen)
					_bufferSize = ParameterBufferSizeLimits.Validate(value);
				else
					throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.BufferSize"));
			}
		}

		/// <summary>
		/// <b>EncodingObject</b> (get/set) The <see cref="Encoding">encoding</see> object to use when reading/writing to a file.  Default is <see cref="System.Text.Encoding.UTF8"/>.
		/// </summary>
		/// <remarks>This property is restricted from being set when the file is opened.  Any attempt to set this value while open will cause a <see cref="BaseFileException"/> </remarks>
		/// <exception cref="BaseFileException">Thrown if set this property is attempted while the file is open.</exception>
		public Encoding EncodingObject
		{
			get { return (_encoding); }
			set
			{
				if (!IsOpen)
				{
					// A null encoding is ignored, and the previous encoding is kept.
					if (value != null)
						_encoding = value;
				}
				else
				{
					throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.EncodingObject"));
				}
			}
		}

		/// <summary>
		/// Gets or sets the internal counter for bytes.
		/// </summary>
		public long CountBytes
		{
			// Adding zero through Interlocked gives an atomic 64-bit read, even on 32-bit
			// processes.
			get { return Interlocked.Add(ref _countBytes, 0L); }
			protected set { Interlocked.Exchange(ref _countBytes, value); }
		}

		/// <summary>
		/// Gets or sets the internal counter for records.
		/// </summary>
		public long CountRecords
		{
			get { return Interlocked.Add(ref _countRecords, 0L); }
			set { Interlocked.Exchange(ref _countRecords, value); }
		}

		/// <summary>
		/// The active <see cref="FileStream"/> object.
		/// </summary>
		protected FileStream FileStreamObject { get { return (_fileStream); } set { _fileStream = value; } }

		/// <summary>
		/// The active <see cref="GZipStream"/> object.
		/// </summary>
		protected GZipStream GZipStreamObject { get { return _gzipStream; } set { _gzipStream = value; } }

		/// <summary>
		/// <b>IsCompressed</b> (get/set) should compression be enabled.  This property can only be set when the file is closed.
		/// </summary>
		/// <remarks>This property is restricted from being set when the file is opened.  Any attempt to set this value while open will cause a <see cref="BaseFileException"/></remarks>
		/// <exception cref="BaseFileException">Thrown if set this property is attempted while the file is open.</exception>
		public bool IsCompressed
		{
			get { return (_isCompressed); }
			set
			{
				if (!IsOpen)
					_isCompressed = value;
				else
					throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.IsCompressed"));
			}
		}

		/// <summary>
		/// <b>EOF</b> (get/set) have we reached the end of file.
		/// </summary>
		public bool IsEOF
		{
			get { return (_isEOF); }
			protected set { _isEOF = value; }
		}

		/// <summary>
		/// <b>IsOpen</b> (get only) is the file currently open.
		/// </summary>
		public bool IsOpen
		{
			get
			{
				try
				{
					CheckLockEnter();

					// "Open" means either a reader or a writer stream is set. Derived initializers
					// must assign these streams for open checks and Close to work.
					return (_reader != null || _writer != null);
				}
				finally
				{
					CheckLockExit();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the file is opened for reading.
		/// </summary>
		public bool IsOpenReading
		{
			get { return (_reader != null); }
		}

		/// <summary>
		/// Gets a value indicating whether the file is opened for writing.
		/// </summary>
		public bool IsOpenWriting
		{
			get { return (_writer != null); }
		}

		/// <summary>
		/// <b>IsReading</b> (get only) is the file currently open for reading.
		/// </summary>
		public bool IsReading
		{
			get
			{
				try
				{
					CheckLockEnter();

					return (_reader != null);
				}
				finally
				{
					CheckLockExit();
				}
			}
		}

		/// <summary>
		/// <b>IsWriting</b> (get only) is the file currently open for writing.
		/// </summary>
		public bool IsWriting
		{
			get
			{
				try
				{
					CheckLockEnter();

					return (_writer != null);
				}
				finally
				{
					CheckLockExit();
				}
			}
		}

		/// <summary>
		/// <b>Log</b> (get/set) the log object for logging information.
		/// </summary>
		public ILogger Log
		{
			// NoLogging turns off informational logging. Exceptions are still logged, because
			// LogException uses LogWithoutNoLoggingCheck.
			get { return (_noLogging ? null : _log ?? LoggerSingleton.Log); }
			set { _log = value; }
		}

		/// <summary>
		/// Gets the logger in use whether or not <see cref="NoLogging"/> is set.
		/// </summary>
		public ILogger LogWithoutNoLoggingCheck
		{
			get { return _log ?? LoggerSingleton.Log; }
		}

		/// <summary>
		/// <b>LogInfoUponClose</b> (get/set) should the file associated with the instance log information upon close.
		/// </summary>
		public bool LogInfoUponClose
		{
			get { return _logInfoUponClose; }
			set
			{
				if (!IsOpen)
					_logInfoUponClose = value;
				else
					throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.LogInfoUponClose"));
			}
		}

		/// <summary>
		/// <b>LogInfoUponOpen</b> (get/set) should the file associated with the instance log information upon open.
		/// </summary>
		public bool LogInfoUponOpen
		{
			get { return _logInfoUponOpen; }
			set
			{
				if (!IsOpen)
					_logInfoUponOpen = value;
				else
					throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.LogInfoUponOpen"));
			}
		}

		/// <summary>
		/// The <see cref="MemoryStream.Capacity"/> to use when <see cref="UseMemoryStream"/> is used.  Default (64Kb).
		/// </summary>
		public int MemoryStreamInitialCapacity
		{
			get { return _memoryStreamInitialCapacity; }
			// Capacity is checked against MemoryStreamInitialCapacityLimits. Unlike most settings,
			// it may be changed while open, and it only affects the next new memory stream.
			set { _memoryStreamInitialCapacity = MemoryStreamInitialCapacityLimits.Validate(value); }
		}

		/// <summary>
		/// The active <see cref="MemoryStream"/> object.
		/// </summary>
		public MemoryStream MemoryStreamObject { get { return _memStream; } set { _memStream = value; } }

		/// <summary>
		/// <b>Name</b> (get/set) the name of the file with which this instance is associated.
		/// </summary>
		/// <remarks>This property is restricted from being set when the file is opened.  Any attempt to set this value while open will cause a BaseFileException. </remarks>
		/// <exception cref="BaseFileException">Thrown if set this property is attempted while the file is open.</exception>
		public string Name
		{
			get { return (_name); }
			set
			{
				if (!IsOpen)
					_name = value;
				else
					throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.Name"));
			}
		}

		/// <summary>
		/// The temporary name of the file with which this instance is associated.
		/// </summary>
		public string NameTemp
		{
			get { return (_nameTemp); }
		}

		/// <summary>
		/// The name of the file with which this instance is associated including text about whether memory stream is used.
		/// </summary>
		protected string NameWithMemoryCheck
		{
			get { return string.Format(CultureInfo.InvariantCulture, "{0}{1}", _name, _useMemoryStream ? " (in-memory)" : string.Empty); }
		}

		/// <summary>
		/// The temporary name of the file with which this instance is associated including text about whether memory stream is used.
		/// </summary>
		protected string NameTempWithMemoryCheck
		{
			get { return string.Format(CultureInfo.InvariantCulture, "{0}{1}", _nameTemp, _useMemoryStream ? " (in-memory)" : string.Empty); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the file is read/written with a monitor lock disabled.
		/// </summary>
		/// <remarks>
		/// <para>By default it is false so that locking is enabled for reads/writes.</para>
		/// <para>This property can be changed while a file is open(ed).</para>
		/// </remarks>
		public bool NoLocking
		{
			get { return _noLocking; }
			// Unlike the other options, this can be changed while open. See CheckLockEnter for the
			// pairing rule.
			set { _noLocking = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the file skips using a Logger object to output logs.
		/// </summary>
		public bool NoLogging
		{
			get { return _noLogging; }
			set { _noLogging = value; }
		}

		/// <summary>
		/// <b>Options</b> (get/set) the optimize, random access or sequential, etc settings for file streaming.  Default is <see cref="FileOptions.None" />.
		/// </summary>
		/// <remarks>This property is restricted from being set when the file is opened.  Any attempt to set this value while open will cause a BaseFileException.</remarks>
		/// <exception cref="BaseFileException">Thrown if set this property is attempted while the file is open.</exception>
		public FileOptions Options
		{
			get { return _fileOptions; }
			set
			{
				if (!IsOpen)
					_fileOptions = value;
				else
					throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.FileOptions"));
			}
		}

		/// <summary>
		/// Get stream object used to do reading.  This is a pass-thru to read methods from the object.
		/// </summary>
		public Stream ReaderStream { get { return (_reader); } protected set { _reader = value; } }

		/// <summary>
		/// A CanSeek streaming writer has had its length set.
		/// </summary>
		protected long SetWriterLengthValue { get { return _setWriterLengthValue; } }

		/// <summary>
		/// Get the <see cref="Stream"/> object used to do readings and writings.  Typically <see cref="MemoryStream"/> or <see cref="FileStream"/>.  If <see cref="WriteToStandardOutput"/> is set, the <see cref="Console"/> stream is returned.
		/// </summary>
		protected Stream TopStreamObject
		{
			get
			{
				Stream stream;

				stream = _fileStream;

				if (stream == null)
				{
					// When no file stream is open and no memory stream is in use, each call opens
					// a new standard output stream.
					stream = _useMemoryStream ? _memStream : Console.OpenStandardOutput();
				}

				return (stream);
			}
		}

		/// <summary>
		/// <b>UseMemoryStream</b> (get/set) should the data in the file get loaded into memory first - both reads and writes.  This property can only be set when the file is closed.
		/// </summary>
		/// <remarks>This property is restricted from being set when the file is opened.  Any attempt to set this value while open will cause a BaseFileException.</remarks>
		/// <exception cref="BaseFileException">Thrown if set this property is attempted while the file is open.</exception>
		public bool UseMemoryStream
		{
			get { return (_useMemoryStream); }
			set
			{
				if (!IsOpen)
					_useMemoryStream = value;
				else
					throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.UseMemoryStream"));
			}
		}

		/// <summary>
		/// <b>UseTempExtensionWhenWriting</b> (get/set) should a '.tmp' extension be used when writing a new file.
		/// </summary>
		public bool UseTempExtensionWhenWriting
		{
			get
			{
				try
				{
					CheckLockEnter();

					// A memory stream never uses a temp extension, whatever the stored flag says.
					return (_useTempExtensionWhenWriting && !_useMemoryStream);
				}
				finally
				{
					CheckLockExit();
				}
			}
			set
			{
				try
				{
					CheckLockEnter();

					_useTempExtensionWhenWriting = value;
				}
				finally
				{
					CheckLockExit();
				}
			}
		}

		/// <summary>
		/// Get stream object used to do writing.  This is a pass-thru to write methods from the object.
		/// </summary>
		public Stream WriterStream { get { return (_writer); } protected set { _writer = value; } }

		/// <summary>
		/// <b>WriteToStandardOutput</b> (get/set) should the data written be handed to std output (probably for redirect to file).
		/// </summary>
		/// <remarks>This property is restricted from being set when the file is opened.  Any attempt to set this value while open will cause a BaseFileException. </remarks>
		/// <exception cref="BaseFileException">Thrown if set this property is attempted while the file is open.</exception>
		public bool WriteToStandardOutput
		{
			get { return (_writeToStandardOutput); }
			set
			{
				if (!IsOpen)
					_writeToStandardOutput = value;
				else
					throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.WriteToStandardOutput"));
			}
		}

		/// <summary>
		/// The default for <see cref="LogInfoUponClose"/>.  Default is true.
		/// </summary>
		public static bool DefaultLogInfoUponClose { get; set; } = true;

		/// <summary>
		/// The default for <see cref="LogInfoUponOpen"/>.  Default is true.
		/// </summary>
		public static bool DefaultLogInfoUponOpen { get; set; } = true;

		/// <summary>
		/// Acquire a lock to use when reading or writing a file.
		/// </summary>
		protected void CheckLockEnter()
		{
			// Enter and Exit both read _noLocking. If NoLocking changes between an Enter and its
			// matching Exit, Monitor.Exit runs without a lock held and throws
			// SynchronizationLockException, or a lock is left held. The monitor is reentrant, so
			// nested calls on one thread (IsOpen, Close) are fine.
			if (!_noLocking)
				System.Threading.Monitor.Enter(_lockObject);
		}

		/// <summary>
		/// Release a lock used when reading or writing a file.
		/// </summary>
		protected void CheckLockExit()
		{
			if (!_noLocking)
				System.Threading.Monitor.Exit(_lockObject);
		}

		/// <summary>
		/// Open a file for reading, optionally reading its header.
		/// </summary>
		/// <param name="rethrowException">True to rethrow an exception that occurs during open.</param>
		/// <param name="readHeader">True to read the header after opening.</param>
		/// <returns>True if no exceptions during open.</returns>
		private bool OpenRead(bool rethrowException, bool readHeader)
		{
			// The result is false only when an exception was caught and logged instead of
			// rethrown.
			bool isReadNoException = true;
			ILogger logger = null;

			if (_logInfoUponOpen)
				logger = Log;

			try
			{
				CheckLockEnter();

				if (IsOpen)
					Close();

				// _fileInfo is null for memory streams, so file-only branches must test
				// _useMemoryStream first.
				_fileInfo = _useMemoryStream ? null : new FileInfo(_name);
				// On read, CountBytes starts as the file's size on disk. It is 0 for memory
				// streams.
				CountBytes = (_fileInfo != null && _fileInfo.Exists) ? _fileInfo.Length : 0L;
				CountRecords = 0L;

				// Reading needs either an existing file or a non-null memory stream. Otherwise a
				// FileNotFoundException is thrown, and it is logged or rethrown depending on
				// rethrowException.
				if ((!_useMemoryStream && _fileInfo.Exists) || (_useMemoryStream && _memStream != null))
				{
					if (!_useMemoryStream)
						_fileStream = new FileStream(_name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, _bufferSize, _fileOptions);
					else
						_memStream.Position = 0L;

					_isEOF = false;

					// OpenReadInitialize runs before ReadHeader, with the file stream open or the
					// memory stream rewound.
					OpenReadInitialize();

					// OpenReadNoHeaderRead passes false here. The public OpenRead overloads always
					// read the header.
					if (readHeader)
						ReadHeader();

					// during read problem, null might be acceptable
					if (logger != null)
					{
						_msg.Length = 0;
						_msg.AppendFormat(CultureInfo.InvariantCulture, "BaseFile.OpenRead - \"{0}\" (bytes={1:n0}", NameWithMemoryCheck, _useMemoryStream ? _memStream.Length : _fileInfo.Length);

						if (Header is BaseFileHeader header)
							_msg.AppendFormat(CultureInfo.InvariantCulture, "; v={0}; dv={1}, header-count={2:n0}", header.Version, header.DataVersion, header.Count);

						if (!_useMemoryStream)
							_msg.AppendFormat(CultureInfo.InvariantCulture, "; last-write-time-utc={0})", DateTimeUtility.GetString(_fileInfo.LastWriteTimeUtc, DateTimeUtility.Format.YYYYMMDDHHMISS));

						logger.Info(_msg.ToString());
					}
				}
				else
				{
					// The message uses the in-memory name form when a memory stream is expected
					// but missing.
					throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, "Cannot open file '{0}' for reading.", NameWithMemoryCheck));
				}
			}
			catch (Exception ex)
			{
				isReadNoException = false;
				if (!rethrowException)
					LogException(ex, Logger.CheckForFatalException(ex));
				else
					throw;
			}
			finally
			{
				CheckLockExit();
			}

			return (isReadNoException);
		}

		/// <summary>
		/// Log an exception.
		/// </summary>
		/// <param name="ex">The exception to log.</param>
		/// <param name="isFatal">True if the exception is fatal.</param>
		/// <param name="isWarn">True if the exception should be logged as a warning.</param>
		protected void LogException(Exception ex, bool isFatal = false, bool isWarn = false)
		{
			ILogger logger;
			string msg;

			logger = LogWithoutNoLoggingCheck;
			if (logger != null)
			{
				// The file named in the message is _nameTemp, which only OpenWrite assigns.
				msg = Logger.GetExceptionMessage(ex, " (file='" + _nameTemp + "')", true, true);
				// A fatal flag always wins. Otherwise the message is an error, unless the caller
				// asked for a warning or Logger rates the exception as warn level.
				if (isFatal)
					logger.Fatal(msg);
				else if (!isWarn && !Logger.IsExceptionWarnLevel(ex))
					logger.Error(msg);
				else
					logger.Warn(msg);
			}
		}

		/// <summary>
		/// Reset internal variable to <code>0L</code>.
		/// </summary>
		protected void ResetSetWriterLengthValue() => _setWriterLengthValue = 0L;

		/// <summary>
		/// Dispose of managed and unmanaged resources.
		/// </summary>
		/// <param name="disposing"><code>false</code> if just disposing; otherwise <code>true</code>.</param>
		/// <remarks>
		/// Boilerplate code implementation pattern.
		/// <para>This method is automatically called within the destructor with parameter of false.</para>
		/// <para>When called due to unhandled finalization, Close() method still will be called through this method.  Close call will pass rethrow of false.</para>
		/// <para>When called due to normal call to Dispose(), the parameter of <code>true</code> is passed.  Close call will pass rethrow of true.</para>
		/// </remarks>
		void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (!disposing)
				{
					// During finalization, a file still open for writing has its temp-extension
					// flag cleared. This makes Close skip copying the temporary file onto the
					// target. The temporary file stays on disk.
					if (IsWriting && UseTempExtensionWhenWriting)
						UseTempExtensionWhenWriting = false;
				}

				// This is set even when Close fails, so a second Dispose does nothing. Close
				// checks it to close the memory stream only on finalization.
				_isDisposed = true;

				try
				{
					// Dispose() passes true, so Close rethrows; the exception is logged here. The
					// finalizer path logs close failures through Close(false).
					Close(disposing);
				}
				catch (Exception ex)
				{
					if (disposing)
						LogException(ex, Logger.CheckForFatalException(ex));
				}
			}
		}
	}

	/// <summary>
	/// Data related to BaseFile object was inconsistent.
	/// </summary>
	/// <remarks>
	/// This exception is not expected to be serialized.
	/// </remarks>
	[Serializable]
	public class BaseFileException : Exception
	{
		/// <summary>
		/// The exception type.
		/// </summary>
		public BaseFileException()
		{
		}

		/// <summary>
		/// The exception type.
		/// </summary>
		/// <param name="msg">Exception message.</param>
		public BaseFileException(string msg) : base (msg)
		{
		}

		/// <summary>
		/// The exception type.
		/// </summary>
		/// <param name="msg">Exception message.</param>
		/// <param name="innerEx">Any inner exception.</param>
		public BaseFileException(string msg, Exception innerEx) : base (msg, innerEx)
		{
		}

		/// <summary>
		/// Serialization constructor of derived exceptions.
		/// </summary>
		protected BaseFileException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}
}
