using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO
    {
    /// <summary>
    ///     Provides the base class for user specialized classes that represent files, factors out the common
    ///     implementation for accessing files.
    ///     <para />
    ///     Several properties can only be modified while the file is closed (they are protected by the
    ///     <see cref="O:IsOpen" /> property).
    ///     <para />
    ///     Supports logging without taking a direct dependency on logging libraries, only on
    ///     <see cref="ILogger" />; logging is turned off when
    ///     <see cref="Log" /> is null. The static <see cref="LoggerSingleton" /> is used when <see cref="Log" /> is not set.
    /// </summary>
    public abstract class BaseFile : IDisposable
        {
        /// <summary>The name of this class, <c>BaseFile</c>.</summary>
        public const string ClassName = "BaseFile";

        /// <summary>The extension, <c>.bak</c>, for files that contain a back-up copy of a written file.</summary>
        public const string ExtensionBak = ".bak";

        /// <summary>The extension, <c>.dat</c>, for data files.</summary>
        public const string ExtensionDat = ".dat";

        /// <summary>The extension, <c>.gz</c>, for files that are compressed with GZIP.</summary>
        public const string ExtensionGzip = ".gz";

        /// <summary>The extension, <c>.dat</c>, for sort files, so the are treated as data (not text).</summary>
        public const string ExtensionSort = ".dat";

        /// <summary>The extension, <c>.tmp</c>, for temporary files.</summary>
        public const string ExtensionTemp = ".tmp";

        /// <summary>
        ///     The limits, used when validating the value of the
        ///     <see cref="MemoryStreamInitialCapacity" /> property.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits MemoryStreamInitialCapacityLimits = new ConfigParameterIntegerLimits(
            defaultInt: 65536, 
            minInt: 4096, 
            maxInt: 4194304
        );

        /// <summary>
        ///     The limits, used when validating the value of the
        ///     <see cref="BufferSize" /> property.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterBufferSizeLimits = new ConfigParameterIntegerLimits(4096, 8, 16777216);

        /// <summary>The default string to use when an exception (generically) is being processed.</summary>
        protected const string FormatInvalidPropertyModification = "The '{0}' property cannot be modified while the file is open.";

        /// <summary>Should <see cref="AllowOverwrite" /> be initialized to <b>true</b> or <b>false</b>.</summary>
        private bool _allowOverwrite;

        /// <summary>Should <see cref="BackupPreviousFileWhenWriting" /> be initialized to <b>true</b> or <b>false</b>.</summary>
        private bool _backupPreviousFileWhenWriting;

        private int _bufferSize = FileUtility.DefaultBufferSize;
        private long _countBytes;
        private long _countRecords;
        private Encoding _encoding = Encoding.UTF8;
        private FileInfo _fileInfo;
        private FileOptions _fileOptions;
        private FileStream _fileStream;
        private GZipStream _gzipStream;
        private bool _isCompressed;
        private bool _isDisposed;
        private bool _isEOF;
        private bool _logInfoUponClose = DefaultLogInfoUponClose;
        private bool _logInfoUponOpen = DefaultLogInfoUponOpen;
        private ILogger _log;
        private int _memoryStreamInitialCapacity = MemoryStreamInitialCapacityLimits.DefaultInt;

        /// <summary>The in-memory stream to use instead of file I/O (safely disposable)).</summary>
        private MemoryStream _memStream;
        private string _name;
        private string _nameTemp;
        private bool _noLocking;
        private bool _noLogging;

        /// <summary>The stream opened for reading (safely disposable).</summary>
        private Stream _reader;

        private long _setWriterLengthValue;
        private bool _useMemoryStream;
        private bool _useTempExtensionWhenWriting = true;
        private bool _writeToStandardOutput;

        /// <summary>The stream opened for writing (safely disposable).</summary>
        private Stream _writer;

        /// <summary>Initializes a new instance of the <see cref="BaseFile" /> class.</summary>
        protected BaseFile()
            {
            }

        /// <summary>Initializes a new instance of the <see cref="BaseFile" /> class, with default isCompressed, data and header.</summary>
        /// <param name="name">The name of the file.</param>
        protected BaseFile(string name) : this(name, false, null, null)
            {
            }

        /// <summary>Initializes a new instance of the <see cref="BaseFile" /> class, with default data and header.</summary>
        /// <param name="name">The name of the file.</param>
        /// <param name="isCompressed">
        ///     The value to use for the
        ///     <see cref="IsCompressed" /> property (whether the file is compressed).
        /// </param>
        protected BaseFile(string name, bool isCompressed) : this(name, isCompressed, null, null)
            {
            }

        /// <summary>Initializes a new instance of the <see cref="BaseFile" /> class, with default header.</summary>
        /// <param name="name">The name of the file.</param>
        /// <param name="isCompressed">
        ///     The value to use for the
        ///     <see cref="IsCompressed" /> property (whether the file is compressed).
        /// </param>
        /// <param name="data">
        ///     The initial value to use for the <see cref="Data" />
        ///     property; discarded when
        ///     <see cref="Header" /> is not (of same generic type of)
        ///     <see cref="IBinaryReaderWriter" />.
        /// </param>
        protected BaseFile(string name, bool isCompressed, object data) : this(name, isCompressed, data, null)
            {
            }

        /// <summary>Initializes a new instance of the <see cref="BaseFile" /> class, with assignments.</summary>
        /// <param name="name">The name of the file.</param>
        /// <param name="isCompressed">
        ///     The value to use for the
        ///     <see cref="IsCompressed" /> property (whether the file is compressed).
        /// </param>
        /// <param name="data">
        ///     The initial value to use for the <see cref="Data" />
        ///     property; discarded when
        ///     <see cref="Header" /> is not (if generic type of instance of)
        ///     <see cref="IBinaryReaderWriter" />.
        /// </param>
        /// <param name="header">
        ///     The initial value to use for the <see cref="Header" />
        ///     property.
        /// </param>
        protected BaseFile(string name, bool isCompressed, object data, object header)
            {
            Name = name;
            IsCompressed = isCompressed;

            Data = data;
            Header = header;
            }

        /// <summary>The <see cref="StringBuilder"/> object used by this class to build log messages.</summary>
        private readonly StringBuilder _msg = new StringBuilder(256);

        /// <summary>Finalizes an instance of the <see cref="BaseFile" /> class.</summary>
        ~BaseFile()
            {
            Dispose(false);
            }

        /// <summary>Gets or sets a value indicating whether an existing file can be overwritten.</summary>
        /// <value><c>True</c> can always overwrite a file (for compressed); <c>False</c> cannot always overwrite it for writing. </value>
        /// <remarks>
        ///     The value of this property is always <c>False</c> when
        ///     <see cref="IsCompressed" /> is <c>True</c>.
        /// </remarks>
        public bool AllowOverwrite
            {
            // Reading this property while the file is compressed always yields false, whatever was
            // stored, so OpenWrite never opens a compressed file with OpenOrCreate, and Close
            // never treats it as an overwrite.
            get { return _allowOverwrite && !_isCompressed; }
            set
                {
                // Like the other guarded setters, this one takes the instance lock through IsOpen,
                // so a caller that holds a file open on another thread gets an exception here
                // rather than a half-applied change.
                if (!IsOpen)
                    _allowOverwrite = value;
                else
                    {
                    throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.AllowOverwrite"));
                    }
                }
            }

        /// <summary>Gets or sets a value indicating whether to copy an existing file to <c>.bak</c> before completing the write.</summary>
        /// <value><c>True to copy</c>; <c>False not to copy it</c>.</value>
        public bool BackupPreviousFileWhenWriting
            {
            get { return _backupPreviousFileWhenWriting; }
            set
                {
                if (!IsOpen)
                    _backupPreviousFileWhenWriting = value;
                else
                    {
                    throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.BackupPreviousFileWhenWriting"));
                    }
                }
            }

        /// <summary>Gets or sets the buffer size of the file streams.</summary>
        /// <value>The buffer size of the file streams.</value>
        public int BufferSize
            {
            get { return _bufferSize; }
            set
                {
                // Validation happens before the field is assigned, so the field only ever holds a
                // value that has passed the ParameterBufferSizeLimits check; the value is used by
                // the FileStream constructors in OpenRead and OpenWrite.
                if (!IsOpen)
                    _bufferSize = ParameterBufferSizeLimits.Validate(value);
                else
                    {
                    throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.BufferSize"));
                    }
                }
            }

        /// <summary>Gets or sets the encoding used for the file.</summary>
        /// <value>The <see cref="Encoding"/> object used for the file.</value>
        public Encoding EncodingObject
            {
            get { return _encoding; }
            set
                {
                if (!IsOpen)
                    {
                    // A null encoding is dropped without an error, so the field always holds a
                    // usable encoding and keeps UTF-8 until a non-null value is given.
                    if (value != null)
                        _encoding = value;
                    }
                else
                    {
                    throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.EncodingObject"));
                    }
                }
            }
        
        /// <summary>Gets or sets the number of bytes that have been read or written.</summary>
        /// <value>The count of bytes read or written.</value>
        /// <remarks>This property is not used for memory streams.</remarks>
        public long CountBytes
            {
            // Adding zero through Interlocked gives an atomic 64-bit read, which a plain read of a
            // long does not guarantee in a 32-bit process.
            get { return Interlocked.Add(ref _countBytes, 0); }
            protected set { Interlocked.Exchange(ref _countBytes, value); }
            }

        /// <summary>Gets or sets the number of records that have been read or written.</summary>
        /// <value>The count of records read or written.</value>
        public long CountRecords
            {
            // The same atomic read as CountBytes; record counts may be bumped from other threads
            // through IncrementCounter.
            get { return Interlocked.Add(ref _countRecords, 0); }
            set { Interlocked.Exchange(ref _countRecords, value); }
            }

        /// <summary>Gets or sets the underlying <see cref="FileStream" /> object, if opened.</summary>
        /// <value>The underlying <see cref="FileStream" /> object, if opened.</value>
        protected FileStream FileStreamObject
            {
            get { return _fileStream; }
            set { _fileStream = value; }
            }

        /// <summary>Gets or sets the <see cref="GZipStream" /> object.</summary>
        /// <value>The <see cref="GZipStream" /> object.</value>
        protected GZipStream GZipStreamObject
            {
            get { return _gzipStream; }
            set { _gzipStream = value; }
            }

        /// <summary>Gets or sets a value indicating whether the file is compressed.</summary>
        /// <value>
        ///     <c>True is compressed</c>; <c>False means expanded (the default)</c>. <c>Compressed</c> means
        ///     <see cref="GZipStream" /> is opened and used.
        /// </value>
        public bool IsCompressed
            {
            get { return _isCompressed; }
            set
                {
                if (!IsOpen)
                    _isCompressed = value;
                else
                    {
                    throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.IsCompressed"));
                    }
                }
            }

        /// <summary>Gets a value indicating whether the file is at its end; set by sub-classes.</summary>
        /// <value><c>True</c> indicating eof for read has been reached.</value>
        public bool IsEOF
            {
            get { return _isEOF; }
            protected set { _isEOF = value; }
            }

        /// <summary>Gets a value indicating whether the file is open.</summary>
        /// <value>
        ///     <c>True</c> indicating it is open; <c>False</c> indicating it is closed (or being opened or closed);
        ///     <b>synchronized</b>.
        /// </value>
        public bool IsOpen
            {
            get
                {
                try
                    {
                    // The lock is taken so the two stream fields are seen together while an open
                    // or a close on another thread may be changing them; the monitor is
                    // re-entrant, so this is also safe inside OpenRead, OpenWrite and Close, which
                    // already hold it.
                    CheckLockEnter();
                    return _reader != null || _writer != null;
                    }
                finally
                    {
                    CheckLockExit();
                    }
                }
            }

        /// <summary>Gets a value indicating whether the file is open for reading.</summary>
        /// <value><c>True</c> indicating it is open for read; <c>False</c> indicating it is closed; <b>unsynchronized</b>.</value>
        public bool IsOpenReading
            {
            get { return _reader != null; }
            }

        /// <summary>Gets a value indicating whether the file is open for writing.</summary>
        /// <value><c>True</c> indicating it is open for write; <c>False</c> indicating it is closed; <b>unsynchronized</b>.</value>
        public bool IsOpenWriting
            {
            get { return _writer != null; }
            }

        /// <summary>Gets a value indicating whether the file is open and reading.</summary>
        /// <value><c>True</c> indicating it is open with read access; <c>False</c> indicating it is closed; <b>synchronized</b>.</value>
        public bool IsReading
            {
            get
                {
                try
                    {
                    CheckLockEnter();
                    return _reader != null;
                    }
                finally
                    {
                    CheckLockExit();
                    }
                }
            }

        /// <summary>Gets a value indicating whether the file is open for writing.</summary>
        /// <value><c>True</c> indicating it is open with write access; <c>False</c> indicating it is closed; <b>synchronized</b>.</value>
        public bool IsWriting
            {
            get
                {
                try
                    {
                    CheckLockEnter();
                    return _writer != null;
                    }
                finally
                    {
                    CheckLockExit();
                    }
                }
            }

        /// <summary>Gets or sets the logger used for diagnostics.</summary>
        /// <value>The <see cref="ILogger" /> object used for diagnostics; or <b>null</b> or logging is not configured.</value>
        /// <remarks>Methods, such as OpenRead and OpenWrite, internally call methods, such as ReadHeader and WriteHeader.
        /// Normally no logging of the latter is done, as this degrades performance of I/O when LoggerLevel is Debug.
        /// </remarks>
        public ILogger Log
            {
            get
                {
                if (_noLogging)
                    return null;
                // An instance logger takes precedence over the shared singleton, and NoLogging
                // suppresses both.
                return _log ?? LoggerSingleton.Log;
                }
            set { _log = value; }
            }

        /// <summary>
        ///     Gets the logger used for diagnostics, ignoring the
        ///     <see cref="NoLogging" /> value.
        /// </summary>
        /// <value>The <see cref="ILogger" /> object used for diagnostics; or <b>null</b> or logging is not configured.</value>
        public ILogger LogWithoutNoLoggingCheck
            {
            // LogException uses this getter, so exceptions are still logged when NoLogging is set.
            get { return _log ?? LoggerSingleton.Log; }
            }

        /// <summary>Gets or sets a value indicating whether to log at info upon file close.</summary>
        /// <value>The default is <c>true</c>.</value>
        public bool LogInfoUponClose
            {
            get { return _logInfoUponClose; }
            set
                {
                if (!IsOpen)
                    _logInfoUponClose = value;
                else
                    {
                    throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.LogInfoUponClose"));
                    }
                }
            }

        /// <summary>
        ///     Gets or sets a value indicating whether to log at info upon file open.
        /// </summary>
        /// <value>The default is <c>true</c>.</value>
        public bool LogInfoUponOpen
            {
            get { return _logInfoUponOpen; }
            set
                {
                if (!IsOpen)
                    _logInfoUponOpen = value;
                else
                    {
                    throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.LogInfoUponOpen"));
                    }
                }
            }

        /// <summary>
        ///     Gets or sets the initial capacity of the memory stream, used when
        ///     <see cref="OpenWrite()" /> creates one.
        /// </summary>
        /// <value>The initial capacity of the memory stream.</value>
        public int MemoryStreamInitialCapacity
            {
            get { return _memoryStreamInitialCapacity; }
            // Unlike most settings, this one can change while the file is open; the new value only
            // takes effect the next time OpenWrite creates a memory stream.
            set { _memoryStreamInitialCapacity = MemoryStreamInitialCapacityLimits.Validate(value); }
            }

        /// <summary>Gets or sets the underlying <see cref="MemoryStream" /> object, if open.</summary>
        /// <value>The underlying <see cref="MemoryStream" /> object, if open.</value>
        public MemoryStream MemoryStreamObject
            {
            get { return _memStream; }
            set { _memStream = value; }
            }

        /// <summary>Gets or sets the name of the file.</summary>
        /// <value>The name of the file.</value>
        public string Name
            {
            get { return _name; }
            set
                {
                if (!IsOpen)
                    _name = value;
                else
                    {
                    throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.Name"));
                    }
                }
            }

        /// <summary>Gets the name of the temporary file.</summary>
        /// <value>The name of temporary file that is being written to.</value>
        /// <remarks>
        ///     Note that the name of the temporary file does not get updated when a file is read; it is only set when
        ///     writing.
        /// </remarks>
        public string NameTemp
            {
            get { return _nameTemp; }
            }

        /// <summary>Gets the file name, including the information that the memory stream is being used if when open for write.</summary>
        /// <value>The name of the file and <c>(in-memory)</c>, when appropriate.</value>
        protected string NameWithMemoryCheck
            {
            // For example, a file named data.dat used in memory shows as "data.dat (in-memory)" in
            // log and exception messages.
            get { return $"{_name}{(!_useMemoryStream ? string.Empty : " (in-memory)")}"; }
            }

        /// <summary>
        ///     Gets the temp file name, including the information that the memory stream is being used if when open for
        ///     write.
        /// </summary>
        /// <value>The name of the temp file and <c>(in-memory)</c>, when appropriate.</value>
        protected string NameTempWithMemoryCheck
            {
            get { return $"{_nameTemp}{(!_useMemoryStream ? string.Empty : " (in-memory)")}"; }
            }

        /// <summary>Gets or sets a value indicating whether whether to ignore use of the lockObject object.</summary>
        /// <value><c>True</c> instructs to not lock; otherwise <c>false</c>.</value>
        public bool NoLocking
            {
            get { return _noLocking; }
            set { _noLocking = value; }
            }

        /// <summary>Gets or sets a value indicating whether whether to ignore use of the <see cref="ILogger" /> object.</summary>
        /// <value><c>True</c> instructs to not log; otherwise <c>false</c>.</value>
        public bool NoLogging
            {
            get { return _noLogging; }
            set { _noLogging = value; }
            }

        /// <summary>Gets or sets a <see cref="FileOptions" /> object.</summary>
        /// <value>The <see cref="FileOptions" /> object.</value>
        public FileOptions Options
            {
            get { return _fileOptions; }
            set
                {
                if (!IsOpen)
                    _fileOptions = value;
                else
                    {
                    throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.FileOptions"));
                    }
                }
            }

        /// <summary>Gets or sets the reader object.</summary>
        /// <value>The reader object.</value>
        public Stream ReaderStream
            {
            get { return _reader; }
            protected set { _reader = value; }
            }

        /// <summary>Gets the value that <see cref="SetLength" /> set the writer length to.</summary>
        /// <value>The value to which the file length was set.</value>
        protected long SetWriterLengthValue
            {
            get { return _setWriterLengthValue; }
            }

        /// <summary>Gets the object that is the top of the stream chain when writing.</summary>
        /// <value>To which to write.</value>
        protected Stream TopStreamObject
            {
            get
                {
                // With neither a file stream nor a memory stream, each call opens a new handle to
                // standard output.
                var target = _fileStream ?? ((_useMemoryStream) ? (Stream)_memStream : System.Console.OpenStandardOutput());
                return target;
                }
            }

        /// <summary>
        ///     Gets or sets a value indicating whether to use a <see cref="MemoryStream" /> object in place of a
        ///     <see cref="FileStream" /> object.
        /// </summary>
        /// <value><c>True use a memory stream</c>; <c>False</c> to use file stream.</value>
        public bool UseMemoryStream
            {
            get { return _useMemoryStream; }
            set
                {
                if (!IsOpen)
                    _useMemoryStream = value;
                else
                    {
                    throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.UseMemoryStream"));
                    }
                }
            }

        /// <summary>Gets or sets a value indicating whether to use like <c>.tmp</c> extensions when writing.</summary>
        /// <value>
        ///     <c>True use an alternate</c>; <c>False not to use an alternate on write; note that memory streams
        ///     don't get files).</c>
        /// </value>
        public bool UseTempExtensionWhenWriting
            {
            get
                {
                try
                    {
                    CheckLockEnter();
                    // Memory streams have no file to rename, so this property always reads false
                    // when UseMemoryStream is set, whatever was stored.
                    return _useTempExtensionWhenWriting && !_useMemoryStream;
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

        /// <summary>Gets or sets the writer object.</summary>
        /// <value>The writer object.</value>
        public Stream WriterStream
            {
            get { return _writer; }
            protected set { _writer = value; }
            }

        /// <summary>Gets or sets a value indicating whether to write to standard ouput.</summary>
        /// <value>
        ///     <c>True write to the standard output</c>; <c>False</c> don't write to the standard output. Note that bypasses
        ///     somewhat the
        ///     <see cref="UseTempExtensionWhenWriting" />
        ///     and
        ///     <see cref="UseMemoryStream" />
        ///     values.
        /// </value>
        public bool WriteToStandardOutput
            {
            get { return _writeToStandardOutput; }
            set
                {
                if (!IsOpen)
                    _writeToStandardOutput = value;
                else
                    {
                    throw new BaseFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "BaseFile.WriteToStandardOutput"));
                    }
                }
            }

        /// <summary>Gets or sets a value indicating whether to log on <see cref="BaseFile" /> close as default.</summary>
        /// <value>This class's members can have their own use of this value.</value>
        public static bool DefaultLogInfoUponClose { get; set; } = true;

        /// <summary>Gets or sets a value indicating whether to log on <see cref="BaseFile" /> open as default.</summary>
        /// <value>This class's members can have their own use of this value.</value>
        public static bool DefaultLogInfoUponOpen { get; set; } = true;

        /// <summary>The lock object to synchronize on.</summary>
        protected object _lockObject = new object();

        /// <summary>Gets data pertaining to the file being read (from a read) or written (from a read).</summary>
        /// <value>The header data to read or write.</value>
        /// <remarks>The generic type of this property must implement <see cref="IBinaryReaderWriter" />, and may not be null.</remarks>
        public abstract object Data { get; set; }

        /// <summary>
        ///     Gets the information that describes attributes for the file being read (from a read) or written (from a
        ///     read).
        /// </summary>
        /// <value>The header data to read or write.</value>
        /// <remarks>The generic type of this property must implement <see cref="IBinaryReaderWriter" />, and may not be null.</remarks>
        public abstract object Header { get; set; }

        /// <summary>Reads the header and then the data from the reader.</summary>
        /// <returns><c>True</c> if there is data, otherwise <c>False</c> for no more data (<b>unsynchronized</b>).</returns>
        public abstract bool ReadData();

        /// <summary>Writes the header and then the data to the writer (<b>unsynchronized</b>).</summary>
        public abstract void WriteData();

        /// <summary>Closes the reader.</summary>
        protected abstract void CloseRead();

        /// <summary>Closes the writer.</summary>
        protected abstract void CloseWrite();

        /// <summary>Initializes file(s) and objects after <see cref="OpenRead()" /> has opened the file.</summary>
        /// <remarks>This method called by <see cref="OpenRead()" /> after the file has been successfully opened.</remarks>
        protected abstract void OpenReadInitialize();

        /// <summary>Initializes file(s) and objects, typically used by an extended class.</summary>
        /// <remarks>This method is called by <see cref="OpenWrite()" /> after the file has been successfully opened.</remarks>
        protected abstract void OpenWriteInitialize();

        /// <summary>Reads the header for the file.</summary>
        protected abstract void ReadHeader();

        /// <summary>
        ///     Writes the header of the data to write (into a new file when
        ///     <see cref="AllowOverwrite"/> is false).
        /// </summary>
        /// <remarks>This method is called by the internal execution of <see cref="OpenWrite()" /> after it opens a new or existing file.</remarks>
        protected abstract void WriteHeader();

        /// <summary>Flushes the writer.</summary>
        public abstract void Flush();

        /// <summary>
        ///     Opens the file for reading; when the wait is positive and the file is used by another process, waits once
        ///     and tries again.
        /// </summary>
        /// <param name="baseFile">The file to open.</param>
        /// <param name="sleepMSecWhenAnotherProcessControlsFile">The milliseconds to wait before the second attempt.</param>
        protected static void OpenReadResilient(BaseFile baseFile, int sleepMSecWhenAnotherProcessControlsFile)
            {
            // A zero or negative wait means no retry, and any open failure propagates from the
            // single attempt below.
            if (0 < sleepMSecWhenAnotherProcessControlsFile)
                {
                try
                    {
                    baseFile.OpenRead();
                    }
                catch (IOException ex)
                    {
                    // Only a sharing violation, found by matching the message text, is retried;
                    // every other IOException is rethrown at once.
                    if (!ex.Message.Contains("used by another process"))
                        throw;

                    baseFile.Log?.Warn(string.Format("Retry read in {0} msec, due to IOException: {1}", sleepMSecWhenAnotherProcessControlsFile, ex.Message));
                    Thread.Sleep(sleepMSecWhenAnotherProcessControlsFile);
                    }
                }

            // With a positive wait, a second attempt is made only when the first did not leave the
            // file open; a failure in the second attempt is not caught.
            if (sleepMSecWhenAnotherProcessControlsFile == 0 || !baseFile.IsOpenReading)
                baseFile.OpenRead();
            }

        /// <summary>Disposes of this object.</summary>
        public void Dispose()
            {
            Dispose(true);
            GC.SuppressFinalize(this);
            }

        /// <summary>Closes the <see cref="BaseFile" /> instance; <b>synchronized</b>.</summary>
        /// <param name="rethrowException">
        ///     Whether to [rethrow exception].
        /// </param>
        /// <returns>A value indicating the success or failure of the call; <c>true</c> means it succeeded; otherwise <c>false</c>.</returns>
        /// <remarks>
        ///     When writing and <see cref="UseTempExtensionWhenWriting" /> is <c>True</c>, the <c>.tmp</c> file is copied to the
        ///     original.
        /// </remarks>
        public virtual bool Close(bool rethrowException)
            {
            // remember the result
            bool success = true;
            // This stays true on the read path; the write path sets it to false, and both the log
            // message and the final copy depend on that.
            var renameTheWriterFile = true;
            // The logger is taken once, before the lock, so the whole close uses one consistent
            // logger.
            var log = Log;
            long records = 0;

            try
                {
                // lock when opening or closing
                CheckLockEnter();

                // if open, need to close it!
                if (IsOpen)
                    {
                    // The shared message builder is reset here, while the lock is held, so it is
                    // not mixed with a message being built by an open call.
                    _msg.Length = 0;

                    var name = _name;
                    var nameTemp = _nameTemp;
                    string nameToLog;
                    string action;

                    //  for read, this is simple
                    if (!IsWriting)
                        {
                        nameToLog = NameWithMemoryCheck;
                        action = "read";
                        CloseRead();
                        }
                    else
                        {
                        // determine the file action type
                        var allowOverwrite = AllowOverwrite;
                        nameToLog = NameTempWithMemoryCheck;
                        action = allowOverwrite ? "overwrite" : "write";

                        renameTheWriterFile = false;
                        CloseWrite();

                        // when compressed, take the byte count from the file written
                        if (IsCompressed)
                            {
                            // For a compressed write, the byte count is taken from the length of
                            // the file on disk, so CountBytes reflects the compressed size.
                            FileInfo gzfile = new FileInfo(nameTemp);
                            if (gzfile.Exists)
                                CountBytes = gzfile.Length;
                            }

                        // when overwriting, the read is closed as well
                        if (allowOverwrite)
                            CloseRead();
                        }

                    // close compression first when compressing, so all bytes are handled properly
                    if (_gzipStream != null)
                        {
                        // In memory mode the compression stream is not closed, only dropped,
                        // because closing it could also close the memory stream that holds the
                        // result.
                        if (!_useMemoryStream)
                            _gzipStream.Close();

                        _gzipStream = null;
                        }

                    // close file stream at the end, after possibly being read by the compression stream
                    if (_fileStream != null)
                        {
                        // The file stream is closed after the compression stream, since closing
                        // the compression stream writes its last bytes into the file stream.
                        _fileStream.Close();
                        _fileStream = null;
                        }

                    // optional: message the verbose log, can turn on and off at various points in the program
                    if (log != null && _logInfoUponClose && !_writeToStandardOutput)
                        {
                        _msg.AppendFormat(CultureInfo.InvariantCulture, "BaseFile.Close - \"{0}\" (mode={1}", nameToLog, action);
                        if (!_useMemoryStream)
                            {
                            // For a write, the size is taken from the temporary name, because the
                            // rename to the final name has not happened yet.
                            _fileInfo = new FileInfo(renameTheWriterFile ? name : nameTemp);
                            if (_fileInfo.Exists)
                                _msg.AppendFormat(CultureInfo.InvariantCulture, "; bytes={0:n0}", _fileInfo.Length);
                            }
                        else if (_memStream != null)
                            _msg.AppendFormat(CultureInfo.InvariantCulture, "; bytes={0:n0}", _memStream.Length);

                        records = CountRecords;
                        if (0 < records)
                            _msg.AppendFormat(CultureInfo.InvariantCulture, "; records={0:n0}", records);

                        _msg.Append(")");

                        log.Info(_msg.ToString());
                        }

                    // finalize this object's close by copying the .tmp (if appropriate) to the desired name of the file
                    if (!renameTheWriterFile && UseTempExtensionWhenWriting && !_writeToStandardOutput)
                        FileUtility.Copy(nameTemp, name, true, true, _backupPreviousFileWhenWriting, _logInfoUponClose ? log : null, LoggerLevel.Debug);
                    }
                }
            catch (Exception ex)
                {
                success = false;
                if (rethrowException)
                    throw;
                // Exceptions are logged only when the caller asked that they not be rethrown.
                LogException(ex, Logger.CheckForFatalException(ex));
                }
            finally
                {
                // EOF is reset even when the close fails, so the next open starts with a clean
                // state.
                _isEOF = false;
                CheckLockExit();

                // The memory stream is closed only when the finalizer disposes of this object;
                // any other close keeps the data for a later read.
                if (!rethrowException && _isDisposed && (_useMemoryStream && _memStream != null))
                    _memStream.Close();
                }

            return success;
            }

        /// <summary>Opens the file in the derived class for Read; <b>synchronized</b>.</summary>
        /// <param name="rethrowException">
        ///     If set to <c>true</c> [rethrow exception].
        /// </param>
        /// <returns>A value indicating the success or failure of the call; <c>true</c> means it succeeded; otherwise <c>false</c>.</returns>
        public virtual bool OpenRead(bool rethrowException)
            {
            return OpenRead(rethrowException, true);
            }

        /// <summary>Opens the file in the derived class for Write; <b>synchronized</b>.</summary>
        /// <param name="rethrowException">
        ///     If set to <c>true</c> [rethrow exception].
        /// </param>
        /// <returns>A value indicating the success or failure of the call; <c>true</c> means it succeeded; otherwise <c>false</c>.</returns>
        /// <remarks>
        ///     Note that this method is <b>synchronized</b>, so it can be called even when other
        ///     threads may be reading the file.
        /// </remarks>
        public virtual bool OpenWrite(bool rethrowException)
            {
            var success = true;
            ILogger log = null;

            // taken before the lock, so the logger is not fetched while holding it
            if (_logInfoUponOpen)
                log = Log;

            try
                {
                // lock when opening or closing
                CheckLockEnter();

                // can't be open - so close it (we do not care if it was already closed prior to this call, so it is okay ignoring a status return of close)
                if (IsOpen)
                    Close();

                // will be updated each write below
                CountBytes = 0;
                CountRecords = 0;

                // For example, a file named out.dat is written to out.dat.tmp, which Close later
                // copies to out.dat.
                if (UseTempExtensionWhenWriting)
                    _nameTemp = _name + ExtensionTemp;
                else
                    _nameTemp = _name;

                bool overwrite = AllowOverwrite;
                // Whether the file already exists is checked only when overwriting, since a plain
                // write always recreates it.
                bool isExistingFile = (overwrite && File.Exists(_nameTemp));

                if (!_writeToStandardOutput)
                    {
                    if (!_useMemoryStream)
                        {
                        FileUtility.CreateDirectoryFromFileName(_nameTemp);
                        // An overwrite keeps the existing content through OpenOrCreate, while any
                        // other write truncates the file through Create; other processes may read
                        // it meanwhile.
                        _fileStream = new FileStream(_nameTemp, overwrite ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.ReadWrite, FileShare.Read, _bufferSize, _fileOptions);
                        }
                    else if (_memStream?.CanWrite != true || _memStream.Length == 0)
                        {
                        _memStream = new MemoryStream(_memoryStreamInitialCapacity);
                        }
                    }

                _isEOF = false;

                // initialize file(s) and objects; typically used by an extended class
                OpenWriteInitialize();

                // after initialization, which may update the header attributes prior to writing it to the file (affects the version value).
                if (log != null)
                    {
                    _msg.Length = 0;
                    _msg.AppendFormat(CultureInfo.InvariantCulture, "BaseFile.OpenWrite - \"{0}\"", NameTempWithMemoryCheck);
                    if (Header is BaseFileHeader header)
                        _msg.AppendFormat(CultureInfo.InvariantCulture, " (v={0}, dv={1})", header.Version, header.DataVersion);

                    log.Info(_msg.ToString());
                    }

                // if the file exists, read the existing header for overwrites
                if (!overwrite || !isExistingFile)
                    WriteHeader();
                else
                    ReadHeader();
                }
            catch (Exception ex)
                {
                success = false;
                if (rethrowException)
                    throw;
                LogException(ex, Logger.CheckForFatalException(ex));
                }
            finally
                {
                CheckLockExit();
                }

            return success;
            }

        /// <summary>
        ///     Changes the current byte position of the stream being read (<see cref="ReaderStream" />) or written
        ///     (<see cref="WriterStream" />) to the specified value; <b>unsynchronized</b>.
        /// </summary>
        /// <param name="filePosition">
        ///     The position to set the file.
        /// </param>
        /// <param name="seekOrigin">
        ///     The seek origin value for the current stream.
        /// </param>
        /// <returns>The current position of the stream.</returns>
        public virtual long Seek(long filePosition, SeekOrigin seekOrigin)
            {
            // IsReading takes the lock, but reading the stream field after it is released does
            // not; a null stream here throws NullReferenceException.
            Stream stream = IsReading ? _reader : _writer;
            // A stream that cannot seek gives 0 rather than an exception, so callers cannot tell
            // that result from a real position of 0.
            return stream.CanSeek ? stream.Seek(filePosition, seekOrigin) : 0;
            }

        /// <summary>Assigns a value to the <see cref="CountRecords" /> property; <b>atomic</b>.</summary>
        /// <param name="countRecordsNew">The new count of records read or written.</param>
        public void AssignCounter(long countRecordsNew)
            {
            Interlocked.Exchange(ref _countRecords, countRecordsNew);
            }

        /// <summary>Increments the value of the <see cref="CountRecords" /> property; <b>atomic</b>.</summary>
        public void IncrementCounter()
            {
            Interlocked.Increment(ref _countRecords);
            }

        /// <summary>Closes the <see cref="BaseFile" /> instance; <b>unsynchronized</b>.</summary>
        /// <remarks>
        ///     When writing and <see cref="UseTempExtensionWhenWriting" /> is <c>True</c>, the <c>.tmp</c> file is copied to the
        ///     original.
        /// </remarks>
        public void Close()
            {
            // This overload always rethrows.
            Close(true);
            }

        /// <summary>Opens the file in the derived class for Read; <b>unsynchronized</b>.</summary>
        public void OpenRead()
            {
            OpenRead(true);
            }

        /// <summary>Opens the file in the derived class for Read; <b>unsynchronized</b>.</summary>
        /// <param name="name">The new value for the <see cref="BaseFile.Name"/> property.</param>
        public void OpenRead(string name)
            {
            // The name is set without the IsOpen check that the Name setter makes; any open
            // stream is closed under its old name first.
            if (IsOpen)
                Close();
            _name = name;
            OpenRead(true);
            }

        /// <summary>Opens the file in the derived class for Write; <b>unsynchronized</b>.</summary>
        public void OpenWrite()
            {
            OpenWrite(true);
            }

        /// <summary>Opens the file in the derived class for Write; <b>unsynchronized</b>.</summary>
        /// <param name="name">The new value for the <see cref="BaseFile.Name"/> property.</param>
        /// <remarks>Normally the <see cref="Name"/> property is used instead.</remarks>
        public void OpenWrite(string name)
            {
            // Any open stream is closed under its old name before the new name is set.
            if (IsOpen)
                Close();
            _name = name;
            OpenWrite(true);
            }

        /// <summary>
        ///     Sets the length of the writer stream to the given value, when that stream can seek; <b>synchronized</b>.
        /// </summary>
        /// <param name="value">
        ///     The value of the length of the file being written (regardless of
        ///     <see cref="IsCompressed" />).
        /// </param>
        /// <remarks>
        ///     Exceptions are logged as warnings and not rethrown.
        /// </remarks>
        public void SetLength(long value)
            {
            try
                {
                // lock when assigning this value (not sure if assigning a long atomic operation)
                CheckLockEnter();

                // A missing writer, or one that cannot seek, is ignored, and the stored length is
                // left as it was.
                if (_writer?.CanSeek ?? false)
                    {
                    // should not be called for network streams or files, which cannot seek
                    _writer.SetLength(value);
                    _setWriterLengthValue = value;
                    }

                return;
                }
            catch (Exception ex)
                {
                // Failures here are logged as warnings and never rethrown.
                LogException(ex, Logger.CheckForFatalException(ex), true);
                }
            finally
                {
                CheckLockExit();
                }
            }

        /// <summary>Opens the reader for the file, but do not read its header; <b>synchronized</b>.</summary>
        /// <returns>A bool indicating if opened successful.</returns>
        protected bool OpenReadNoHeaderRead()
            {
            return OpenRead(true, false);
            }

        /// <summary>Opens the file in the derived class for Read.</summary>
        /// <param name="rethrowException">
        ///     If set to <c>true</c> [rethrow exception].
        /// </param>
        /// <param name="readHeader">
        ///     If set to <c>true</c> [read header].
        /// </param>
        /// <returns>A value indicating the success or failure of the call; <c>true</c> means it succeeded; otherwise <c>false</c>.</returns>
        /// <exception cref="FileNotFoundException">Cannot open file '{Name}' for reading.</exception>
        private bool OpenRead(bool rethrowException, bool readHeader)
            {
            var success = true;
            ILogger log = null;

            if (_logInfoUponOpen)
                log = Log;

            try
                {
                // lock when opening or closing
                CheckLockEnter();

                // can't be open - so close it (we do not care if it was already closed prior to this call, so it is okay ignoring a status return of close)
                if (IsOpen)
                    Close();

                // In memory mode the file info is null, and the checks below all test the mode
                // before they read the file info.
                _fileInfo = (!_useMemoryStream) ? new FileInfo(_name) : null;

                // The starting byte count is the whole file size, not the bytes read so far, and
                // it is zero in memory mode.
                CountBytes = (_fileInfo != null && _fileInfo.Exists) ? _fileInfo.Length : 0;
                CountRecords = 0;

                // A read needs either an existing file or a memory stream already set, and
                // otherwise fails as a missing file.
                if ((!_useMemoryStream && _fileInfo.Exists) || (_useMemoryStream && _memStream != null))
                    {
                    if (!_useMemoryStream)
                        {
                        // ReadWrite sharing lets another writer keep the file open while it is
                        // being read.
                        _fileStream = new FileStream(_name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, _bufferSize, _fileOptions);
                        }
                    else
                        {
                        // read the in-memory data from its start
                        _memStream.Position = 0;
                        }

                    _isEOF = false;

                    // initialize file(s) and objects; typically used by an extended class
                    OpenReadInitialize();

                    // read the header from the read stream
                    if (readHeader)
                        ReadHeader();

                    // optional: message the verbose log, can turn on and off at various points in the program
                    if (log != null)
                        {
                        _msg.Length = 0;
                        _msg.AppendFormat(CultureInfo.InvariantCulture, "BaseFile.OpenRead - \"{0}\" (bytes={1:n0}", NameWithMemoryCheck, ((!_useMemoryStream) ? _fileInfo.Length : _memStream.Length));
                        if (Header is BaseFileHeader header)
                            _msg.AppendFormat(CultureInfo.InvariantCulture, "; v={0}; dv={1}, header-count={2:n0}", header.Version, header.DataVersion, header.Count);

                        // The closing parenthesis is added only for a real file, so memory-mode
                        // messages end without one.
                        if (!_useMemoryStream)
                            _msg.AppendFormat(CultureInfo.InvariantCulture, "; last-write-time-utc={0})", DateTimeUtility.GetString(_fileInfo.LastWriteTimeUtc, DateTimeUtility.Format.YYYYMMDDHHMISS));

                        log.Info(_msg.ToString());
                        }
                    }
                else
                    {
                    throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, "Cannot open file '{0}' for reading.", NameWithMemoryCheck));
                    }
                }
            catch (Exception ex)
                {
                success = false;
                if (rethrowException)
                    throw;
                LogException(ex, Logger.CheckForFatalException(ex));
                }
            finally
                {
                CheckLockExit();
                }

            return success;
            }

        /// <summary>
        ///     Logs an exception using the application <see cref="Log" /> Logging mechanism, so no loggers are taken
        ///     directly into this framework.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <param name="isFatal">
        ///     Whether to log the exception message at
        ///     <see cref="LoggerLevel.Fatal" />; defaults to <b>false</b>.
        /// </param>
        /// <param name="isWarn">
        ///     Setting this to <b>true</b> forces the exception to be logged as a warning; otherwise it is logged as a warning or error message depending on
        ///     <see cref="Logger.IsExceptionWarnLevel"/>.
        /// </param>
        protected void LogException(Exception ex, bool isFatal = false, bool isWarn = false)
            {
            var log = LogWithoutNoLoggingCheck;
            if (log != null)
                {
                // The temporary name is used, which may still hold the name from an earlier write
                // while a read is failing.
                var msg = Logger.GetExceptionMessage(ex, " (file='" + _nameTemp + "')", true, true);
                if (isFatal)
                    log.Fatal(msg);
                else if (isWarn || Logger.IsExceptionWarnLevel(ex))
                    log.Warn(msg);
                else
                    log.Error(msg);
                }
            }

        /// <summary>
        ///     This method uses the <see cref="Monitor.Enter(object)" /> method to synchronously control access to the
        ///     <see cref="BaseFile" /> instance.
        /// </summary>
        protected void CheckLockEnter()
            {
            // The exit must use the same NoLocking value as the enter; changing NoLocking between
            // the two calls leaves the monitor unbalanced.
            if (!_noLocking)
                Monitor.Enter(_lockObject);
            }

        /// <summary>
        ///     This method uses the <see cref="Monitor.Exit(object)" /> method to relinquish exclusive synchronous access
        ///     to the <see cref="BaseFile" /> instance.
        /// </summary>
        protected void CheckLockExit()
            {
            if (!_noLocking)
                Monitor.Exit(_lockObject);
            }

        /// <summary>
        /// Sets the value of the field used by <see cref="SetWriterLengthValue"/> to 0.
        /// </summary>
        protected void ResetSetWriterLengthValue()
            {
            _setWriterLengthValue = 0;
            }

        /// <summary>
        ///     Releases all resources used by this <see cref="BaseFile" />.
        /// </summary>
        /// <param name="disposing">
        ///     <c>True</c> to release both managed and unmanaged resources;
        ///     <c>False</c> to release only unmanaged resources.
        /// </param>
        private void Dispose(bool disposing)
            {
            if (!_isDisposed)
                {
                // when finalized while writing, do not copy the .tmp file to the actual file
                if (!disposing && IsWriting && UseTempExtensionWhenWriting)
                    UseTempExtensionWhenWriting = false;

                // The flag is set even when the close fails, so a second Dispose call does
                // nothing.
                _isDisposed = true;

                try
                    {
                    // a close not rethrowing any exceptions on cleanup from a finalizer
                    Close(disposing);
                    }
                catch (Exception ex)
                    {
                    // cannot allow an exception to leave the finalizer under any circumstance, doing so would terminate the entire process
                    if (disposing)
                        LogException(ex, Logger.CheckForFatalException(ex));
                    }
                }
            }
        }
    }
