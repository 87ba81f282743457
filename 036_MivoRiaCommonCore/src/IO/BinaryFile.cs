namespace MivoRia.Common.Core.IO
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Collections.Generic;
    using MivoRia.Common.Core;
    using MivoRia.Common.Interfaces.Core;

    /// <summary>
    /// Represents a binary file (both for reading and for writing).
    /// </summary>
    public class BinaryFile : BaseFile
    {
        /// <summary>
        /// Minimum initial capacities for collections that Deserialize creates when the caller
        /// passes none.
        /// </summary>
        private const int DefaultDictionaryCapacity = 1001;
        private const int DefaultListCapacity = 1000;

        /// <summary>
        /// Used only as the read-side buffer over the decompressing stream; see OpenReadInitialize.
        /// </summary>
        private int _bufferSizeForCompression = 1024 * 1024; // 1Mb

        private IBinaryReaderWriter _binaryData;
        private IBinaryReaderWriter _binaryHeader;

        private BinaryReader _binaryReader;
        private BinaryWriter _binaryWriter;

        /// <summary>
        /// Gets or sets the size of the buffer used when compressing output.
        /// </summary>
        /// <value>The size of the buffer used when compressing output.</value>
        public int BufferSizeForCompression
        {
            get
            {
                // The lock gives concurrent callers a consistent value. OpenReadInitialize reads
                // the field directly, so a change affects only files opened after it.
                lock (_lockObject)
                {
                    return _bufferSizeForCompression;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _bufferSizeForCompression = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets a flag that says if you want to use a <see cref="FastBinaryReader"/> for reading your files.
        /// </summary>
        /// <value>A flag that says if you want to use a <see cref="FastBinaryReader"/> for reading your files..</value>
        public bool UseFastBinaryReader { get; set; }
        /// <summary>
        /// Gets the <see cref="BinaryReader"/> associated to this instance.
        /// </summary>
        /// <value>The <see cref="BinaryReader"/> associated to this instance.</value>
        public BinaryReader Reader { get { return _binaryReader; } }
        /// <summary>
        /// Gets the <see cref="BinaryWriter"/> associated to this instance.
        /// </summary>
        /// <value>The <see cref="BinaryWriter"/> associated to this instance.</value>
        public BinaryWriter Writer { get { return _binaryWriter; } }
        /// <summary>
        /// Gets the data from this instance.
        /// </summary>
        /// <value>The data from this instance.</value>
        public override object Data
        {
            get { return _binaryData; }
            set
            {
                if (value != null)
                {
                    // Any IBinaryReaderWriter is accepted, other types throw BinaryFileException,
                    // and null clears the data.
                    if (value is IBinaryReaderWriter temp) _binaryData = temp;
                    else throw new BinaryFileException("The 'BinaryFile.Data' property must be set to a 'IBinaryReaderWriter' object.");
                }
                else
                {
                    _binaryData = null;
                }
            }
        }
        /// <summary>
        /// Gets the header from this instance.
        /// </summary>
        /// <value>The header from this instance.</value>
        public override object Header
        {
            get { return _binaryHeader; }
            set
            {
                if (value != null)
                {
                    // Any IBinaryReaderWriter is accepted as a header, but only a BaseFileHeader
                    // supplies a record count on read and gets its Count patched on close.
                    if (value is IBinaryReaderWriter temp) _binaryHeader = temp;
                    else throw new BinaryFileException("The 'BinaryFile.Header' property must be set to a 'IBinaryReaderWriter' object.");
                }
                else
                {
                    _binaryHeader = null;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryFile"/> class.
        /// </summary>
        public BinaryFile() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryFile"/> class.
        /// </summary>
        /// <param name="name">The associated file name.</param>
        public BinaryFile(string name)
            : base(name) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryFile"/> class.
        /// </summary>
        /// <param name="name">The associated file name.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        public BinaryFile(string name, bool isCompressed)
            : base(name, isCompressed) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryFile"/> class.
        /// </summary>
        /// <param name="name">The associated file name.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="data">The data from this instance.</param>
        public BinaryFile(string name, bool isCompressed, IBinaryReaderWriter data)
            : base(name, isCompressed, data, null) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryFile"/> class.
        /// </summary>
        /// <param name="name">The associated file name.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="data">The data from this instance.</param>
        /// <param name="header">The header from this instance.</param>
        public BinaryFile(string name, bool isCompressed, IBinaryReaderWriter data, IBinaryReaderWriter header)
            : base(name, isCompressed, data, header) { }

        #region ReadWrite

        /// <summary>
        /// Reads/Writes a file using a list of entries.
        /// </summary>
        /// <param name="read">If <see langword="true"/>, the file is being read.</param>
        /// <param name="headerVersion">The file header version used when writing a file.</param>
        /// <param name="filePath">The full path to the file.</param>
        /// <param name="list">The list with entries.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="backupPreviousFile">If <see langword="true"/> a backup file will be created of the current <paramref name="filePath"/>.</param>
        /// <param name="log">The <see cref="ILogger"/> object used to save log details.</param>
        /// <param name="lockValue">An object to lock upon while reading/writing the file.</param>
        /// <param name="allowReadFromBackup">If <see langword="true"/> allow read from &quot;<paramref name="filePath"/>.bak&quot; if &quot;<paramref name="filePath"/>&quot; has errors.</param>
        /// <param name="holdLockWhileWriting">If <see langword="false"/> a copy of the list is written to a file, instead of writing the original list, in order to not hold the lock while writing to the file.</param>
        public static void ReadWrite<T>(bool read, byte headerVersion, string filePath, IList<T> list, bool isCompressed, bool backupPreviousFile, ILogger log, object lockValue, bool allowReadFromBackup = false, bool holdLockWhileWriting = true)
            where T : class, IBinaryReaderWriter, new()
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));

            var bh = new BaseFileHeader();
            List<T> l = null;

            if (!read)
            {
                if (!holdLockWhileWriting)
                {
                    // A null lockValue makes this lock on a fresh object, which excludes no other
                    // thread. Any synchronization then rests with the caller.
                    lock (lockValue ?? new object())
                    {
                        // Shallow copy: only the membership is snapshotted. The item objects are
                        // shared, so an item changed by another thread during the write can still
                        // be written mid-change.
                        list = new List<T>(list); // copy, so we hold the lock here for minimal time
                    }
                    // With lockValue cleared, the lock below is on a fresh object, so the file
                    // write runs without holding the caller's lock.
                    lockValue = null; // do not place the lock around the writing, below
                }

                bh.Version = headerVersion;
                lock (lockValue ?? new object())
                {
                    // Count is set before writing because compressed output cannot have its header
                    // patched on close. For uncompressed output CloseWrite overwrites it with the
                    // records actually written.
                    bh.Count = list.Count;
                    Serialize(filePath, bh, list, isCompressed, backupPreviousFile, log);
                }
            }
            else
            {
                // The file is read into a local list outside the lock. Only the swap into the
                // caller's list below is locked, so the lock is not held during file I/O.
                if (File.Exists(filePath))
                {
                    try
                    {
                        Deserialize(filePath, bh, ref l, isCompressed, log);
                    }
                    catch (Exception)
                    {
                        // The fallback covers a primary file that exists but fails to read. If the
                        // .bak file is missing, the original exception is rethrown. If it exists
                        // but also fails, its own exception propagates.
                        if (allowReadFromBackup)
                        {
                            l = null;
                            filePath += ExtensionBak;
                            if (File.Exists(filePath))
                                Deserialize(filePath, bh, ref l, isCompressed, log);
                            else
                                throw;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                else if (allowReadFromBackup)
                {
                    // With no primary file, the backup is read if present. If neither file exists,
                    // l stays null and the caller's list ends up empty without an error.
                    filePath += ExtensionBak;
                    if (File.Exists(filePath))
                        Deserialize(filePath, bh, ref l, isCompressed, log);
                }

                // An exception above never reaches this block, so the caller's list keeps its
                // previous contents. It is only replaced after a successful read or when no file
                // was found.
                lock (lockValue ?? new object())
                {
                    list.Clear();
                    if (l != null)
                    {
                        foreach (var item in l)
                            list.Add(item);
                    }
                }
            }
        }
        /// <summary>
        /// Reads/Writes a file using a dictionary entries.
        /// </summary>
        /// <param name="read">If <see langword="true"/>, the file is being read.</param>
        /// <param name="headerVersion">The file header version used when writing a file.</param>
        /// <param name="filePath">The full path to the file.</param>
        /// <param name="dictionary">The dictionary with entries.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="backupPreviousFile">If <see langword="true"/> a backup file will be created of the current <paramref name="filePath"/>.</param>
        /// <param name="log">The <see cref="ILogger"/> object used to save log details.</param>
        /// <param name="lockValue">An object to lock upon while reading/writing the file.</param>
        /// <param name="allowReadFromBackup">If <see langword="true"/> allow read from &quot;<paramref name="filePath"/>.bak&quot; if &quot;<paramref name="filePath"/>&quot; has errors.</param>
        /// <param name="holdLockWhileWriting">If <see langword="false"/> a copy of the list is written to a file, instead of writing the original list, in order to not hold the lock while writing to the file.</param>
        public static void ReadWrite<TKey, TValue>(bool read, byte headerVersion, string filePath, IDictionary<TKey, TValue> dictionary, bool isCompressed, bool backupPreviousFile, ILogger log, object lockValue, bool allowReadFromBackup = false, bool holdLockWhileWriting = true)
            where TValue : class, IBinaryReaderWriter, IKey, new()
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));

            var bh = new BaseFileHeader();
            List<TValue> l = null;

            if (!read)
            {
                if (!holdLockWhileWriting)
                {
                    lock (lockValue ?? new object())
                    {
                        dictionary = new Dictionary<TKey, TValue>(dictionary); // copy, so we hold the lock here for minimal time
                    }
                    lockValue = null; // do not place the lock around the writing, below
                }

                bh.Version = headerVersion;
                lock (lockValue ?? new object())
                {
                    int n = dictionary.Count;
                    bh.Count = n;
                    // Only the values are written and keys are not stored. On read each key is
                    // rebuilt from the value's Key, so a value's Key must equal the key it was
                    // stored under.
                    l = new List<TValue>(n);
                    foreach (var kvp in dictionary)
                        l.Add(kvp.Value);
                    Serialize(filePath, bh, l, isCompressed, backupPreviousFile, log);
                }
            }
            else
            {
                if (File.Exists(filePath))
                {
                    try
                    {
                        Deserialize(filePath, bh, ref l, isCompressed, log);
                    }
                    catch (Exception)
                    {
                        if (allowReadFromBackup)
                        {
                            l = null;
                            filePath += ExtensionBak;
                            if (File.Exists(filePath))
                                Deserialize(filePath, bh, ref l, isCompressed, log);
                            else
                                throw;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                else if (allowReadFromBackup)
                {
                    filePath += ExtensionBak;
                    if (File.Exists(filePath))
                        Deserialize(filePath, bh, ref l, isCompressed, log);
                }

                lock (lockValue ?? new object())
                {
                    dictionary.Clear();
                    if (l != null)
                    {
                        // The indexer is used, so a duplicate Key in the file keeps the last
                        // record instead of throwing as Deserialize's Add does. The cast through
                        // object requires Key to be a TKey at run time; otherwise
                        // InvalidCastException is thrown with the dictionary already cleared and
                        // partly refilled.
                        foreach (var item in l)
                            dictionary[(TKey)(object)item.Key] = item;
                    }
                }
            }
        }
        /// <summary>
        /// Reads/Writes a file using a <see cref="Queue{T}"/> entries.
        /// </summary>
        /// <param name="read">If <see langword="true"/>, the file is being read.</param>
        /// <param name="headerVersion">The file header version used when writing a file.</param>
        /// <param name="filePath">The full path to the file.</param>
        /// <param name="queue">The <see cref="Queue{T}"/> with entries.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="backupPreviousFile">If <see langword="true"/> a backup file will be created of the current <paramref name="filePath"/>.</param>
        /// <param name="log">The <see cref="ILogger"/> object used to save log details.</param>
        /// <param name="lockValue">An object to lock upon while reading/writing the file.</param>
        /// <param name="allowReadFromBackup">If <see langword="true"/> allow read from &quot;<paramref name="filePath"/>.bak&quot; if &quot;<paramref name="filePath"/>&quot; has errors.</param>
        /// <param name="holdLockWhileWriting">If <see langword="false"/> a copy of the list is written to a file, instead of writing the original list, in order to not hold the lock while writing to the file.</param>
        public static void ReadWrite<T>(bool read, byte headerVersion, string filePath, Queue<T> queue, bool isCompressed, bool backupPreviousFile, ILogger log, object lockValue, bool allowReadFromBackup = false, bool holdLockWhileWriting = true)
            where T : class, IBinaryReaderWriter, new()
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));

            var bh = new BaseFileHeader();
            List<T> l = null;

            if (!read)
            {
                if (!holdLockWhileWriting)
                {
                    lock (lockValue ?? new object())
                    {
                        queue = new Queue<T>(queue); // copy, so we hold the lock here for minimal time
                    }
                    lockValue = null; // do not place the lock around the writing, below
                }

                bh.Version = headerVersion;
                lock (lockValue ?? new object())
                {
                    // A queue enumerates from its head, so records are stored in dequeue order.
                    bh.Count = queue.Count;
                    Serialize(filePath, bh, queue, isCompressed, backupPreviousFile, log);
                }
            }
            else
            {
                if (File.Exists(filePath))
                {
                    try
                    {
                        Deserialize(filePath, bh, ref l, isCompressed, log);
                    }
                    catch (Exception)
                    {
                        if (allowReadFromBackup)
                        {
                            l = null;
                            filePath += ExtensionBak;
                            if (File.Exists(filePath))
                                Deserialize(filePath, bh, ref l, isCompressed, log);
                            else
                                throw;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                else if (allowReadFromBackup)
                {
                    filePath += ExtensionBak;
                    if (File.Exists(filePath))
                        Deserialize(filePath, bh, ref l, isCompressed, log);
                }

                lock (lockValue ?? new object())
                {
                    queue.Clear();
                    if (l != null)
                    {
                        // Enqueueing in file order restores the original dequeue order.
                        foreach (var item in l)
                            queue.Enqueue(item);
                    }
                }
            }
        }

        #endregion // ReadWrite

        #region Serialize

        /// <summary>
        /// Writes all items from a list to a file.
        /// </summary>
        /// <param name="fileOutput">The name of the file to be written.</param>
        /// <param name="collection">The list with data to write</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        public static void Serialize<T>(string fileOutput, IEnumerable<T> collection, bool isCompressed, ILogger log)
            where T : class, IBinaryWriter
        {
            // This overload always keeps a backup of the previous file. Use the overload that
            // takes backupPreviousFile to write without one.
            Serialize(fileOutput, null, collection, isCompressed, true, log);
        }
        /// <summary>
        /// Writes all items from a list to a file.
        /// </summary>
        /// <param name="fileOutput">The name of the file to be written.</param>
        /// <param name="collection">The list with data to write</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="backupPreviousFile">If <see langword="true"/> a backup file will be created of the current <paramref name="fileOutput"/>.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        public static void Serialize<T>(string fileOutput, IEnumerable<T> collection, bool isCompressed, bool backupPreviousFile, ILogger log)
            where T : class, IBinaryWriter
        {
            Serialize(fileOutput, null, collection, isCompressed, backupPreviousFile, log);
        }
        /// <summary>
        /// Writes the header and all items from a list to a file.
        /// </summary>
        /// <param name="fileOutput">The name of the file to be written.</param>
        /// <param name="header">
        /// The header with a dictionary or other auxiliary data prepended to the data in <paramref name="collection"/>.
        /// If used with <see cref="Deserialize{T}(string, IBinaryReaderWriter, List{T}, bool, ILogger, bool, int)"/>,
        /// pass this header as <c>"ref IBinaryReaderWriter header"</c>.
        /// Pass <see langword="null"/> if not used.
        /// </param>
        /// <param name="collection">The list with data to write</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        public static void Serialize<T>(string fileOutput, IBinaryReaderWriter header, IEnumerable<T> collection, bool isCompressed, ILogger log)
            where T : class, IBinaryWriter
        {
            // This overload always keeps a backup of the previous file.
            Serialize(fileOutput, header, collection, isCompressed, true, log);
        }
        /// <summary>
        /// Writes the header and all items from a list to a file.
        /// </summary>
        /// <param name="fileOutput">The name of the file to be written.</param>
        /// <param name="header">
        /// The header with a dictionary or other auxiliary data prepended to the data in <paramref name="collection"/>.
        /// If used with <see cref="Deserialize{T}(string, IBinaryReaderWriter, List{T}, bool, ILogger, bool, int)"/>,
        /// pass this header as <c>"ref IBinaryReaderWriter header"</c>.
        /// Pass <see langword="null"/> if not used.
        /// </param>
        /// <param name="collection">The list with data to write</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="backupPreviousFile">If <see langword="true"/> a backup file will be created of the current <paramref name="fileOutput"/>.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        public static void Serialize<T>(string fileOutput, IBinaryReaderWriter header, IEnumerable<T> collection, bool isCompressed, bool backupPreviousFile, ILogger log)
            where T : class, IBinaryWriter
        {
            // Pre-allocation applies only to uncompressed output. The file is sized to the
            // existing file's length up front and CloseWrite trims it to the bytes written.
            // Compressed output skips both steps.
            long fileLengthForPreAllocation = 0;
            if (!isCompressed)
            {
                FileInfo fiTemp = new FileInfo(fileOutput);
                if (fiTemp.Exists)
                    fileLengthForPreAllocation = fiTemp.Length;
            }
            BinaryFile bf = new BinaryFile(fileOutput, isCompressed, null, header);
            bf.BackupPreviousFileWhenWriting = backupPreviousFile;
            // A null log switches logging off instead of failing.
            if (log != null)
                bf.Log = log;
            else
                bf.NoLogging = true;

            bf.OpenWrite();
            // SetLength needs the open stream, so it must follow OpenWrite. A missing or empty
            // existing file means nothing is pre-sized.
            if (0 < fileLengthForPreAllocation)
                bf.SetLength(fileLengthForPreAllocation);
            foreach (T te in collection)
            {
                bf.WriteData(te);
            }
            bf.Close();
        }
        /// <summary>
        /// Writes a dictionary to a file.
        /// </summary>
        /// <param name="fileOutput">The name of the file to be written.</param>
        /// <param name="header">
        /// The header with a dictionary or other auxiliary data prepended to the data in <paramref name="dictionary"/>.
        /// If used with <see cref="Deserialize{T}(string, IBinaryReaderWriter, List{T}, bool, ILogger, bool, int)"/>,
        /// pass this header as <c>"ref IBinaryReaderWriter header"</c>.
        /// Pass <see langword="null"/> if not used.
        /// </param>
        /// <param name="dictionary">The dictionary with data to write.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="backupPreviousFile">If <see langword="true"/> a backup file will be created of the current <paramref name="fileOutput"/>.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        public static void Serialize<T>(string fileOutput, IBinaryReaderWriter header, IDictionary<T, T> dictionary, bool isCompressed, bool backupPreviousFile, ILogger log)
            where T : class, IBinaryWriter
        {
            // Forwards with both type arguments set to T, so only the values are written and the
            // keys are dropped.
            Serialize<T, T>(fileOutput, header, dictionary, isCompressed, backupPreviousFile, log);
        }
        /// <summary>
        /// Writes a dictionary to a file.
        /// </summary>
        /// <param name="fileOutput">The name of the file to be written.</param>
        /// <param name="header">
        /// The header with a dictionary or other auxiliary data prepended to the data in <paramref name="dictionary"/>.
        /// If used with <see cref="Deserialize{T}(string, IBinaryReaderWriter, List{T}, bool, ILogger, bool, int)"/>,
        /// pass this header as <c>"ref IBinaryReaderWriter header"</c>.
        /// Pass <see langword="null"/> if not used.
        /// </param>
        /// <param name="dictionary">The dictionary with data to write.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="backupPreviousFile">If <see langword="true"/> a backup file will be created of the current <paramref name="fileOutput"/>.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        public static void Serialize<TKey, TValue>(string fileOutput, IBinaryReaderWriter header, IDictionary<TKey, TValue> dictionary, bool isCompressed, bool backupPreviousFile, ILogger log)
            where TValue : class, IBinaryWriter
        {
            long fileLengthForPreAllocation = 0;
            if (!isCompressed)
            {
                FileInfo fiTemp = new FileInfo(fileOutput);
                if (fiTemp.Exists)
                    fileLengthForPreAllocation = fiTemp.Length;
            }
            BinaryFile bf = new BinaryFile(fileOutput, isCompressed, null, header);
            bf.BackupPreviousFileWhenWriting = backupPreviousFile;
            if (log != null)
                bf.Log = log;
            else
                bf.NoLogging = true;

            bf.OpenWrite();
            if (0 < fileLengthForPreAllocation)
                bf.SetLength(fileLengthForPreAllocation);
            // Only values are written. Reading back must rebuild the keys from the values
            // themselves.
            foreach (KeyValuePair<TKey, TValue> kvp in dictionary)
            {
                bf.WriteData(kvp.Value);
            }
            bf.Close();
        }
        /// <summary>
        /// Writes a file which contains a header and a number of items of type <paramref name="dataCollection"/> to a file.
        /// </summary>
        /// <param name="fileOutput">The name of the file to be written.</param>
        /// <param name="dataHeader">
        /// The header with a dictionary or other auxiliary data prepended to the data in <paramref name="dataCollection"/>.
        /// If used with <see cref="Deserialize{T}(string, IBinaryReaderWriter, List{T}, bool, ILogger, bool, int)"/>,
        /// pass this header as <c>"ref IBinaryReaderWriter dataHeader"</c>.
        /// Pass <see langword="null"/> if not used.
        /// </param>
        /// <param name="dataCollection">The object with data to write.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="backupPreviousFile">If <see langword="true"/> a backup file will be created of the current <paramref name="fileOutput"/>.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        public static void Serialize(string fileOutput, IBinaryReaderWriter dataHeader, IBinaryWriter dataCollection, bool isCompressed, bool backupPreviousFile, ILogger log)
        {
            long fileLengthForPreAllocation = 0;
            if (!isCompressed)
            {
                FileInfo fiTemp = new FileInfo(fileOutput);
                if (fiTemp.Exists)
                    fileLengthForPreAllocation = fiTemp.Length;
            }
            BinaryFile bf = new BinaryFile(fileOutput, isCompressed, null, dataHeader);
            bf.BackupPreviousFileWhenWriting = backupPreviousFile;
            if (log != null)
                bf.Log = log;
            else
                bf.NoLogging = true;

            bf.OpenWrite();
            if (0 < fileLengthForPreAllocation)
                bf.SetLength(fileLengthForPreAllocation);
            // The whole object is written as one record, so its Read must consume exactly what its
            // Write produced.
            bf.WriteData(dataCollection);
            bf.Close();
        }

        #endregion // Serialize

        #region Deserialize

        /// <summary>
        /// Reads all items from a file into a list.
        /// </summary>
        /// <param name="fileInput">The name of the file to be read.</param>
        /// <param name="list">The list to fill in with the items.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        /// <param name="sleepMSecWhenAnotherProcessControlsFile">The milliseconds to sleep when the file is controlled by another process.</param>
        public static void Deserialize<T>(string fileInput, IList<T> list, bool isCompressed, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where T : class, IBinaryReader, new()
        {
            Deserialize(fileInput, null, list, isCompressed, log, sleepMSecWhenAnotherProcessControlsFile);
        }
        /// <summary>
        /// Reads the header and all items from a file into a list.
        /// </summary>
        /// <param name="fileInput">The name of the file to be read.</param>
        /// <param name="header">
        /// The header with a dictionary or other auxiliary data prepended to the data in <paramref name="list"/>.
        /// If used with <see cref="Serialize{T}(string, IBinaryReaderWriter, IEnumerable{T}, bool, ILogger)"/>,
        /// pass this header as "header".
        /// Pass <see langword="null"/> if not used.
        /// </param>
        /// <param name="list">The list to fill in with the items.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        /// <param name="sleepMSecWhenAnotherProcessControlsFile">The milliseconds to sleep when the file is controlled by another process.</param>
        public static void Deserialize<T>(string fileInput, IBinaryReaderWriter header, IList<T> list, bool isCompressed, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where T : class, IBinaryReader, new()
        {
            BinaryFile bf = new BinaryFile(fileInput, isCompressed, null, header);
            if (log != null)
                bf.Log = log;
            else
                bf.NoLogging = true;

            OpenReadResilient(bf, sleepMSecWhenAnotherProcessControlsFile);
            BinaryReader br = bf.Reader;
            long n = 0;
            long nMax = long.MaxValue;
            T t;
            // This runs after the file is opened, so Count is the value read from the file's
            // header and not the value the caller put in before the call.
            if (header is BaseFileHeader bh)
                nMax = bh.Count;
            try
            {
                // Without a BaseFileHeader the loop stops only at end of stream. With one, exactly
                // Count records are read, so a Count of 0 reads nothing even if data follows, and
                // bytes after the last counted record are ignored.
                while (n < nMax)
                {
                    t = new T();
                    t.Read(br);
                    list.Add(t);
                    ++n;
                }
            }
            catch (Exception ex)
            {
                // An EndOfStreamException ends the read normally only when there is no header
                // count. With a count, a file ending before that many records rethrows. Any other
                // exception, such as a record that fails to parse or a duplicate key, also
                // rethrows. The record being read when the stream ended is dropped, and records
                // added before a failure stay in the list.
                if (!(ex is EndOfStreamException && (nMax == long.MaxValue || nMax == n)))
                {
                    throw;
                }
            }
            finally
            {
                // Runs on success and on failure, so the file is always closed. CountRecords takes
                // the list's total, which includes any items the caller's list already held.
                bf.CountRecords = list.Count;
                bf.Close();
            }
        }
        /// <summary>
        /// Reads the header and all items from a file into a list.
        /// </summary>
        /// <param name="fileInput">The name of the file to be read.</param>
        /// <param name="header">
        /// The header with a dictionary or other auxiliary data prepended to the data in <paramref name="list"/>.
        /// If used with <see cref="Serialize{T}(string, IBinaryReaderWriter, IEnumerable{T}, bool, ILogger)"/>,
        /// pass this header as "header".
        /// Pass <see langword="null"/> if not used.
        /// </param>
        /// <param name="list">The list to fill in with the items.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        public static void Deserialize<T>(string fileInput, IBinaryReaderWriter header, ref List<T> list, bool isCompressed, ILogger log, bool useFastBinaryReader = false, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where T : class, IBinaryReader, new()
        {
            BinaryFile bf = new BinaryFile(fileInput, isCompressed, null, header);
            // Set before opening, because the reader type is chosen when the file is opened.
            bf.UseFastBinaryReader = useFastBinaryReader;
            if (log != null)
                bf.Log = log;
            else
                bf.NoLogging = true;

            OpenReadResilient(bf, sleepMSecWhenAnotherProcessControlsFile);
            BinaryReader br = bf.Reader;
            long n = 0;
            long nMax = long.MaxValue;
            T t;
            if (header is BaseFileHeader bh)
            {
                nMax = bh.Count;
                // A list supplied by the caller is appended to, not cleared. A new list gets at
                // least DefaultListCapacity: Count 250 gives 1000, Count 5000 gives 5000.
                if (list == null)
                    list = new List<T>(Math.Max((int)nMax, DefaultListCapacity));
            }
            else if (list == null)
            {
                list = new List<T>(DefaultListCapacity);
            }

            try
            {
                while (n < nMax)
                {
                    t = new T();
                    t.Read(br);
                    list.Add(t);
                    ++n;
                }
            }
            catch (Exception ex)
            {
                if (!(ex is EndOfStreamException && (nMax == long.MaxValue || nMax == n)))
                {
                    throw;
                }
            }
            finally
            {
                bf.CountRecords = list.Count;
                bf.Close();
            }
        }
        /// <summary>
        /// Reads all items from a file into a <see cref="LinkedList{T}"/> object.
        /// </summary>
        /// <param name="fileInput">The name of the file to be read.</param>
        /// <param name="list">The <see cref="LinkedList{T}"/> to fill in with the items.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        /// <param name="sleepMSecWhenAnotherProcessControlsFile">The milliseconds to sleep when the file is controlled by another process.</param>
        public static void Deserialize<T>(string fileInput, LinkedList<T> list, bool isCompressed, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where T : class, IBinaryReader, new()
        {
            Deserialize(fileInput, null, list, isCompressed, log, sleepMSecWhenAnotherProcessControlsFile);
        }
        /// <summary>
        /// Reads the header and all items from a file into a <see cref="LinkedList{T}"/> object.
        /// </summary>
        /// <param name="fileInput">The name of the file to be read.</param>
        /// <param name="header">
        /// The header with a dictionary or other auxiliary data prepended to the data in <paramref name="list"/>.
        /// If used with <see cref="Serialize{T}(string, IBinaryReaderWriter, IEnumerable{T}, bool, ILogger)"/>,
        /// pass this header as <c>"header"</c>.
        /// Pass <see langword="null"/> if not used.
        /// </param>
        /// <param name="list">The <see cref="LinkedList{T}"/> to fill in with the items.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        /// <param name="sleepMSecWhenAnotherProcessControlsFile">The milliseconds to sleep when the file is controlled by another process.</param>
        public static void Deserialize<T>(string fileInput, IBinaryReaderWriter header, LinkedList<T> list, bool isCompressed, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where T : class, IBinaryReader, new()
        {
            BinaryFile bf = new BinaryFile(fileInput, isCompressed, null, header);
            if (log != null)
                bf.Log = log;
            else
                bf.NoLogging = true;

            OpenReadResilient(bf, sleepMSecWhenAnotherProcessControlsFile);
            BinaryReader br = bf.Reader;
            long n = 0;
            long nMax = long.MaxValue;
            T t;
            if (header is BaseFileHeader bh)
                nMax = bh.Count;
            try
            {
                while (n < nMax)
                {
                    t = new T();
                    t.Read(br);
                    // Appended at the tail, so the linked list keeps file order after anything it
                    // already held.
                    list.AddLast(t);
                    ++n;
                }
            }
            catch (Exception ex)
            {
                if (!(ex is EndOfStreamException && (nMax == long.MaxValue || nMax == n)))
                {
                    throw;
                }
            }
            finally
            {
                bf.CountRecords = list.Count;
                bf.Close();
            }
        }
        /// <summary>
        /// Reads the header and all items from a file into a dictionary.
        /// </summary>
        /// <param name="fileInput">The name of the file to be read.</param>
        /// <param name="header">
        /// The header with a dictionary or other auxiliary data prepended to the data in <paramref name="dictionary"/>.
        /// If used with <see cref="Serialize{T}(string, IBinaryReaderWriter, IEnumerable{T}, bool, ILogger)"/>,
        /// pass this header as <c>"header"</c>.
        /// Pass <see langword="null"/> if not used.
        /// </param>
        /// <param name="dictionary">The dictionary to fill in with the items.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        /// <param name="sleepMSecWhenAnotherProcessControlsFile">The milliseconds to sleep when the file is controlled by another process.</param>
        public static void Deserialize<T>(string fileInput, IDictionary<T, T> dictionary, bool isCompressed, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where T : class, IBinaryReader, IEquatable<T>, new()
        {
            Deserialize(fileInput, null, dictionary, isCompressed, log, sleepMSecWhenAnotherProcessControlsFile);
        }
        /// <summary>
        /// Reads the header and all items from a file into a dictionary.
        /// </summary>
        /// <param name="fileInput">The name of the file to be read.</param>
        /// <param name="header">
        /// The header with a dictionary or other auxiliary data prepended to the data in <paramref name="dictionary"/>.
        /// If used with <see cref="Serialize{T}(string, IBinaryReaderWriter, IEnumerable{T}, bool, ILogger)"/>,
        /// pass this header as <c>"header"</c>.
        /// Pass <see langword="null"/> if not used.
        /// </param>
        /// <param name="dictionary">The dictionary to fill in with the items.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        /// <param name="sleepMSecWhenAnotherProcessControlsFile">The milliseconds to sleep when the file is controlled by another process.</param>
        public static void Deserialize<T>(string fileInput, IBinaryReaderWriter header, IDictionary<T, T> dictionary, bool isCompressed, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where T : class, IBinaryReader, IEquatable<T>, new()
        {
            BinaryFile bf = new BinaryFile(fileInput, isCompressed, null, header);
            if (log != null)
                bf.Log = log;
            else
                bf.NoLogging = true;

            OpenReadResilient(bf, sleepMSecWhenAnotherProcessControlsFile);
            BinaryReader br = bf.Reader;
            long n = 0;
            long nMax = long.MaxValue;
            T t;
            if (header is BaseFileHeader bh)
                nMax = bh.Count;
            try
            {
                while (n < nMax)
                {
                    t = new T();
                    t.Read(br);
                    // Each item is its own key. Add throws ArgumentException when an equal item is
                    // already present, and that exception is rethrown rather than treated as end
                    // of data.
                    dictionary.Add(t, t);
                    ++n;
                }
            }
            catch (Exception ex)
            {
                if (!(ex is EndOfStreamException && (nMax == long.MaxValue || nMax == n)))
                {
                    throw;
                }
            }
            finally
            {
                bf.CountRecords = dictionary.Count;
                bf.Close();
            }
        }
        /// <summary>
        /// Reads the header and all items from a file into a dictionary.
        /// </summary>
        /// <param name="fileInput">The name of the file to be read.</param>
        /// <param name="header">
        /// The header with a dictionary or other auxiliary data prepended to the data in <paramref name="dictionary"/>.
        /// If used with <see cref="Serialize{T}(string, IBinaryReaderWriter, IDictionary{T, T}, bool, bool, ILogger)"/>,
        /// pass this header as <c>"header"</c>.
        /// Pass <see langword="null"/> if not used.
        /// </param>
        /// <param name="dictionary">The dictionary to fill in with the items.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        /// <param name="sleepMSecWhenAnotherProcessControlsFile">The milliseconds to sleep when the file is controlled by another process.</param>
        public static void Deserialize<TKey, TValue>(string fileInput, IBinaryReaderWriter header, IDictionary<TKey, TValue> dictionary, bool isCompressed, ILogger log, bool useFastBinaryReader = false, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where TValue : class, IBinaryReader, IKey, new()
        {
            BinaryFile bf = new BinaryFile(fileInput, isCompressed, null, header);
            // Set before opening, because the reader type is chosen when the file is opened.
            bf.UseFastBinaryReader = useFastBinaryReader;
            if (log != null)
                bf.Log = log;
            else
                bf.NoLogging = true;

            OpenReadResilient(bf, sleepMSecWhenAnotherProcessControlsFile);
            BinaryReader br = bf.Reader;
            long n = 0;
            long nMax = long.MaxValue;
            TValue t;
            if (header is BaseFileHeader bh)
                nMax = bh.Count;
            try
            {
                while (n < nMax)
                {
                    t = new TValue();
                    t.Read(br);
                    // Add throws on a duplicate Key, which aborts the read. The cast through
                    // object does no conversion, so Key must actually be a TKey at run time.
                    dictionary.Add((TKey)(object)t.Key, t);
                    ++n;
                }
            }
            catch (Exception ex)
            {
                if (!(ex is EndOfStreamException && (nMax == long.MaxValue || nMax == n)))
                {
                    throw;
                }
            }
            finally
            {
                bf.CountRecords = dictionary.Count;
                bf.Close();
            }
        }
        /// <summary>
        /// Reads the header and all items from a file into a dictionary.
        /// </summary>
        /// <param name="fileInput">The name of the file to be read.</param>
        /// <param name="header">
        /// The header with a dictionary or other auxiliary data prepended to the data in <paramref name="dictionary"/>.
        /// If used with <see cref="Serialize{T}(string, IBinaryReaderWriter, IDictionary{T, T}, bool, bool, ILogger)"/>,
        /// pass this header as <c>"header"</c>.
        /// Pass <see langword="null"/> if not used.
        /// </param>
        /// <param name="dictionary">The dictionary to fill in with the items.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        /// <param name="sleepMSecWhenAnotherProcessControlsFile">The milliseconds to sleep when the file is controlled by another process.</param>
        public static void Deserialize<TKey, TValue>(string fileInput, IBinaryReaderWriter header, ref Dictionary<TKey, TValue> dictionary, bool isCompressed, ILogger log, bool useFastBinaryReader = false, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where TValue : class, IBinaryReader, IKey, new()
        {
            BinaryFile bf = new BinaryFile(fileInput, isCompressed, null, header);
            bf.UseFastBinaryReader = useFastBinaryReader;
            if (log != null)
                bf.Log = log;
            else
                bf.NoLogging = true;

            OpenReadResilient(bf, sleepMSecWhenAnotherProcessControlsFile);
            BinaryReader br = bf.Reader;
            long n = 0;
            long nMax = long.MaxValue;
            TValue t;
            if (header is BaseFileHeader bh)
            {
                nMax = bh.Count;
                // A new dictionary gets Count plus one, with DefaultDictionaryCapacity as a floor:
                // Count 10 gives 1001, Count 5000 gives 5001. A dictionary supplied by the caller
                // is appended to.
                if (dictionary == null)
                    dictionary = new Dictionary<TKey, TValue>(Math.Max(1 + (int)nMax, DefaultDictionaryCapacity));
            }
            else if (dictionary == null)
            {
                dictionary = new Dictionary<TKey, TValue>(DefaultDictionaryCapacity);
            }

            try
            {
                while (n < nMax)
                {
                    t = new TValue();
                    t.Read(br);
                    // Same rule as above: a duplicate Key aborts the read, and Key must be a TKey
                    // at run time.
                    dictionary.Add((TKey)(object)t.Key, t);
                    ++n;
                }
            }
            catch (Exception ex)
            {
                if (!(ex is EndOfStreamException && (nMax == long.MaxValue || nMax == n)))
                {
                    throw;
                }
            }
            finally
            {
                bf.CountRecords = dictionary.Count;
                bf.Close();
            }
        }
        /// <summary>
        /// Reads an entire file which contains a header and a number of items of type <paramref name="dataCollection"/>.
        /// </summary>
        /// <param name="fileInput">The name of the file to be read.</param>
        /// <param name="dataHeader">
        /// The header with a dictionary or other auxiliary data prepended to the data in <paramref name="dataCollection"/>.
        /// If used with <see cref="Serialize(string, IBinaryReaderWriter, IBinaryWriter, bool, bool, ILogger)"/>,
        /// pass this header as <c>"dataHeader"</c>.
        /// Pass <see langword="null"/> if not used.
        /// </param>
        /// <param name="dataCollection">The object with data to read.</param>
        /// <param name="isCompressed">If <see langword="true"/> the file will be compressed when writing it, having the .zip extension appended; also the file to be read will be uncompressed before reading its contents.</param>
        /// <param name="log">The <see cref="ILogger"/> logging object to be used.</param>
        /// <param name="sleepMSecWhenAnotherProcessControlsFile">The milliseconds to sleep when the file is controlled by another process.</param>
        public static void Deserialize(string fileInput, IBinaryReaderWriter dataHeader, IBinaryReader dataCollection, bool isCompressed, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
        {
            BinaryFile bf = new BinaryFile(fileInput, isCompressed, null, dataHeader);
            if (log != null)
                bf.Log = log;
            else
                bf.NoLogging = true;

            OpenReadResilient(bf, sleepMSecWhenAnotherProcessControlsFile);
            // End of stream sets IsEOF and returns false instead of throwing. The result is not
            // checked here, so a short file leaves dataCollection partly filled without raising an
            // error.
            bf.ReadData(dataCollection);
            bf.Close();
        }

        #endregion // Deserialize

        #region ReadData

        /// <summary>
        /// Reads the data from this instance. If the reading fails, it marks the <see cref="BaseFile.IsEOF"/> flag.
        /// </summary>
        /// <returns><see langword="true"/> if the reading succeeds.</returns>
        public override bool ReadData()
        {
            return ReadDataInternal(_binaryData);
        }
        /// <summary>
        /// Reads the data from this instance and place it within <paramref name="data"/>. If the reading fails, it marks the <see cref="BaseFile.IsEOF"/> flag.
        /// </summary>
        /// <param name="data">Output the object with the data read.</param>
        /// <returns><see langword="true"/> if the reading succeeds.</returns>
        public virtual bool ReadData(IBinaryReader data)
        {
            return ReadDataInternal(data);
        }

        #endregion // ReadData

        #region WriteData

        /// <summary>
        /// Writes the data from the contents of <see cref="BinaryFile.Data"/>.
        /// </summary>
        public override void WriteData()
        {
            WriteDataInternal(_binaryData);
        }
        /// <summary>
        /// Write the data from the object <paramref name="data"/> to the file <see cref="BinaryFile.WriterStream"/>.
        /// </summary>
        /// <param name="data">The object with the data to be written.</param>
        public virtual void WriteData(IBinaryWriter data)
        {
            WriteDataInternal(data);
        }
        /// <summary>
        /// Writes the byte array <paramref name="data"/> to the file <see cref="BinaryFile.WriterStream"/>.
        /// </summary>
        /// <param name="data">The array with bytes to be written.</param>
        public virtual void WriteDataBytes(byte[] data)
        {
            // A null array writes nothing and is not counted. An empty array writes nothing but
            // still counts as a record.
            if (data == null)
                return;
            _binaryWriter.Write(data, 0, data.Length);
            IncrementCounter();
        }
        /// <summary>
        /// Writes the memory stream <paramref name="stream"/> to the file <see cref="BinaryFile.WriterStream"/>.
        /// </summary>
        /// <param name="stream">The memor stream with the bytes to be written.</param>
        public virtual void WriteDataStream(MemoryStream stream)
        {
            // Writes from the start of the buffer up to the current Position, not Length. Example:
            // write 300 bytes, seek back to 100, and only the first 100 bytes are written.
            // GetBuffer throws UnauthorizedAccessException for a stream built over an array
            // without an exposable buffer.
            int n = (int)stream.Position;
            _binaryWriter.Write(stream.GetBuffer(), 0, n);
            IncrementCounter();
        }

        #endregion // WriteData

        /// <summary>
        /// Flushes any data in the file <see cref="BaseFile.WriterStream"/> and clears the buffers for this instance.
        /// </summary>
        public override void Flush()
        {
            // Only seekable streams are flushed here. A GZipStream is not seekable, so compressed
            // output is not flushed by this call.
            if (_binaryWriter != null && WriterStream.CanSeek)
                _binaryWriter.Flush();
        }

        /// <summary>
        /// Clone this instance of <see cref="BinaryFile"/>, <strong>only</strong> for <strong>parallel reading</strong> the file!!!<br />
        /// <br />
        /// The original instance should be already opened for reading and should remain opened until all parallel readers will finish.<br />
        /// The caller should enclose the call via a lock around original instance, to ensure that the file is not being close, during the execution
        /// of this method.<br />
        /// <br />
        /// The original opened file must NOT be read during execution, for the clone to work. Therefore the caller should implement some kind
        /// of waiting/lock mechanism to instruct after that all cloned readers are finished to continue reading from the original file.
        /// </summary>
        /// <returns>A clone of this opened instance.</returns>
        public BinaryFile CloneForParallelReading()
        {
            // Returns null unless this instance is open for reading, so callers must check the
            // result.
            if (!IsOpenReading)
                return null;

            var clone = new BinaryFile(Name, IsCompressed);
            // These settings are copied before the clone opens, so they are in effect when it
            // opens.
            clone.IsEOF = IsEOF;
            clone.LogInfoUponOpen = LogInfoUponOpen;
            clone.LogInfoUponClose = LogInfoUponClose;
            clone.NoLocking = NoLocking;
            clone.NoLogging = NoLogging;
            clone.EncodingObject = EncodingObject;

            clone.Options = Options;
            clone.BufferSize = BufferSize;
            clone.CountBytes = CountBytes;

            if (UseMemoryStream)
            {
                MemoryStream ms = MemoryStreamObject;
                // A memory-backed instance without a stream object cannot be cloned, so null is
                // returned.
                if (ms == null)
                    return null;
                clone.UseMemoryStream = true;
                // The clone wraps the same underlying buffer, not a copy. Both instances read
                // identical bytes through independent positions, so the buffer must not change
                // while clones are reading.
                clone.MemoryStreamObject = new MemoryStream(ms.GetBuffer());
            }

            // For seekable input the clone opens without parsing the header and reuses the
            // original's header object, which both instances then share.
            if (TopStreamObject.CanSeek) // file stream
            {
                clone.OpenReadNoHeaderRead();
                clone.Header = _binaryHeader;
            }
            else
            {
                // internet streams cannot be cloned
                clone.OpenRead();
            }

            return clone;
        }

        /// <summary>
        /// Sets the position within the current <see cref="BinaryFile.ReaderStream"/>.
        /// </summary>
        /// <param name="filePosition">The byte offset relative to <paramref name="seekOrigin"/>.</param>
        /// <param name="seekOrigin">A byte of type <see cref="SeekOrigin"/> indicating the reference point used to obtain the new position.</param>
        /// <returns>The new position within the current <see cref="BinaryFile.ReaderStream"/>.</returns>
        /// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
        /// <exception cref="System.ArgumentException"> <paramref name="seekOrigin"/> is invalid.</exception>
        public override long Seek(long filePosition, SeekOrigin seekOrigin)
        {
            // When reading through a FastBinaryReader, seeking goes through that reader instead of
            // the base implementation. If the stream cannot seek, 0 is returned and the position
            // does not change.
            FastBinaryReader fbr = IsReading ? _binaryReader as FastBinaryReader : null;
            if (fbr != null)
                return ReaderStream.CanSeek ? fbr.Seek(filePosition, seekOrigin) : 0;
            else
                return base.Seek(filePosition, seekOrigin);
        }

        #region protected methods

        /// <summary>
        /// Implements the functioanlity of <see cref="BaseFile.CloseRead"/> method for a <see cref="BinaryFile"/> object.
        /// </summary>
        protected override void CloseRead()
        {
            if (_binaryReader != null)
            {
                // A memory-backed reader is not closed, so MemoryStreamObject stays usable after
                // this file closes; only the reference is dropped.
                if (!UseMemoryStream)
                    _binaryReader.Close();
                _binaryReader = null;
            }
            ReaderStream = null;
        }
        /// <summary>
        /// Implements the functioanlity of <see cref="BaseFile.CloseWrite"/> method for a <see cref="BinaryFile"/> object.
        /// </summary>
        protected override void CloseWrite()
        {
            // With AllowOverwrite the reader sits on the writer's stream. It is only dereferenced
            // here, because closing the writer below closes that stream.
            if (AllowOverwrite)
            {
                ReaderStream = null;
                _binaryReader = null;
            }

            if (!IsCompressed && WriterStream?.CanSeek == true)
            {
                // Position, not Length, is taken as the byte count, because pre-allocation can
                // make Length larger than what was written.
                long n1 = WriterStream.Position;
                CountBytes = n1;
                // Serialize pre-sizes the file to the old file's length, so a shorter new content
                // would leave stale bytes at the end; they are cut off here. Example: old file
                // 10,000 bytes, new content 6,000 bytes, so the length drops from 10,000 to 6,000.
                if (n1 < SetWriterLengthValue)
                    SetLength(n1);
                ResetSetWriterLengthValue();
                // The header is patched in place at offset 0 with the number of records actually
                // written, once all data is out. This only holds if the header serializes to the
                // same byte length both times, since a longer header would overwrite the start of
                // the first record. The patch is skipped for compressed or non-seekable output,
                // when no record was counted, and for headers that are not a BaseFileHeader; in
                // those cases the count written at open is what stays in the file.
                if (_binaryHeader != null && 0 < CountRecords)
                {
                    if (_binaryHeader is BaseFileHeader bh)
                    {
                        bh.Count = CountRecords;
                        // Flush before seeking so buffered record bytes reach the stream at their
                        // own offsets and are not emitted after the rewind to offset 0.
                        _binaryWriter.Flush();
                        _binaryWriter.Seek(0, SeekOrigin.Begin);
                        bh.Write(_binaryWriter);
                    }
                }
            }
            // As on the read side, memory-backed output is left open so MemoryStreamObject stays
            // usable.
            if (!UseMemoryStream)
                _binaryWriter?.Close();
            _binaryWriter = null;
            WriterStream = null;
        }
        /// <summary>
        /// Implements the functioanlity of <see cref="BaseFile.OpenReadInitialize"/> method for a <see cref="BinaryFile"/> object.
        /// </summary>
        protected override void OpenReadInitialize()
        {
            Stream s = TopStreamObject;
            if (IsCompressed)
            {
                GZipStreamObject = new GZipStream(TopStreamObject, CompressionMode.Decompress);
                // Only the decompressing read path is buffered, by BufferSizeForCompression bytes
                // (1 MiB by default). A value of zero or less makes the reader use the GZipStream
                // directly.
                if (_bufferSizeForCompression > 0)
                    s = new BufferedStream(GZipStreamObject, _bufferSizeForCompression);
                else
                    s = GZipStreamObject;
            }
            CreateReader(s);
        }
        private void CreateReader(Stream stream)
        {
            _binaryReader = !UseFastBinaryReader ? 
                new BinaryReader(stream, EncodingObject) :
#pragma warning disable CA2000 // Dispose objects before losing scope
                new FastBinaryReader(stream, false, 64 * 1024, EncodingObject);
#pragma warning restore CA2000 // Dispose objects before losing scope
            // When compressed, ReaderStream is the buffered or GZip stream, not the underlying
            // file stream.
            ReaderStream = _binaryReader.BaseStream;
        }
        /// <summary>
        /// Implements the functioanlity of <see cref="BaseFile.OpenWriteInitialize"/> method for a <see cref="BinaryFile"/> object.
        /// </summary>
        protected override void OpenWriteInitialize()
        {
            Stream s = TopStreamObject;
            // Compressed output never gets a reader, even with AllowOverwrite, because a
            // GZipStream in compress mode cannot be read.
            if (IsCompressed)
            {
                GZipStreamObject = new GZipStream(TopStreamObject, CompressionMode.Compress);
                s = GZipStreamObject;
            }
            else if (AllowOverwrite)
            {
                // With AllowOverwrite on uncompressed output, reader and writer share one stream
                // and therefore one position.
                CreateReader(s);
            }
            _binaryWriter = new BinaryWriter(s, EncodingObject);
            WriterStream = s;
        }
        /// <summary>
        /// Implements the functioanlity of <see cref="BaseFile.ReadHeader"/> method for a <see cref="BinaryFile"/> object.
        /// </summary>
        protected override void ReadHeader()
        {
            // A null header reads nothing, so the first record starts at the beginning of the data
            // stream.
            _binaryHeader?.Read(_binaryReader);
        }
        /// <summary>
        /// Implements the functioanlity of <see cref="BaseFile.WriteHeader"/> method for a <see cref="BinaryFile"/> object.
        /// </summary>
        protected override void WriteHeader()
        {
            // A null header writes nothing, so records start at offset 0 and no count is available
            // when reading back.
            _binaryHeader?.Write(_binaryWriter);
        }

        /// <summary>
        /// Write the data from the object <paramref name="data"/> to the file <see cref="BinaryFile.WriterStream"/>.
        /// </summary>
        /// <param name="data">The object with the data to be written.</param>
        private void WriteDataInternal(IBinaryWriter data)
        {
            data.Write(_binaryWriter);
            IncrementCounter();
        }
        /// <summary>
        /// Reads the data from this instance and places it within <paramref name="data"/>.
        /// If the reading fails, it marks the <see cref="BaseFile.IsEOF"/> flag.
        /// </summary>
        /// <param name="data">Outputs the object with the data read.</param>
        /// <returns><see langword="true"/> if the reading succeeds.</returns>
        private bool ReadDataInternal(IBinaryReader data)
        {
            bool b = true;
            // Only end of stream is turned into a false return with IsEOF set; every other
            // exception propagates. The counter advances only after a complete read, and data may
            // be partly filled when false is returned.
            try
            {
                data.Read(_binaryReader);
                IncrementCounter();
            }
            catch (EndOfStreamException)
            {
                IsEOF = true;
                b = false;
            }
            return b;
        }

        #endregion // protected methods
    }
}
