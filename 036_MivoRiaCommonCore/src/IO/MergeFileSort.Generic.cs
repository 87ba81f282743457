using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Common.Core.IO
{
    #region Class - MergeFileSort
    /// <summary>
    /// Represents a class that sorts a large data set into files by using merge sort.
    /// Use this class when the data sizes are large enough that the entire dataset cannot fit into memory.
    /// </summary>
    /// <typeparam name="T">The type of data.</typeparam>
    public class MergeFileSort<T> : Job
        where T : class, IBinaryReaderWriter, IComparable<T>, IEquatable<T>, new()
    {
        #region Constants and Delegates

        private const double HashDictionaryCapacityFactor = 1.5;
        private const string FormatInvalidPropertyModification = "The 'MergeFileSort<T>.{0}' property cannot be modified without calling 'Clear' first.";
        private const int RecordsToPrefetchDefault = 20;    // How many batches of records to fetch for each file when pre-fetching.  20 was determined experimentally to be the best value.

        #endregion Constants and Delegates

        #region Member Variables

        private static readonly ConfigParameterIntegerLimits MaxItemsInMemoryLimits = new ConfigParameterIntegerLimits(100000, 1000, 50000000);
        private static readonly ConfigParameterIntegerLimits KWayMergeLimits = new ConfigParameterIntegerLimits(16, 2, 128);
        /// <summary>
        /// The default uses a quarter of the cores, at least 1. On 8 cores this is 2.
        /// </summary>
        private static readonly int MaximumDegreeOfParallelismDefault = Math.Max(1, Environment.ProcessorCount / 4);

        private bool _deleteUsedMergeSortFiles = true;
        private int _kWayMerge = KWayMergeLimits.DefaultInt;
        private BinaryFile _binaryFile;
        private bool _hasDeleteOldSortDirectoryFilesIfNotDoneAlreadyOccurred;
        private bool _isCompressed;
        private bool _isDisposed;
        private bool _isFinalSort;
        private bool _isFinalWrite = true;
        private string _fileToExcludeFromDeleting;
        private bool _stripDuplicatesFromList;
        private bool _useFirstInWinsForDuplicates = true;
        private List<FileInfo> _listSortFiles = new List<FileInfo>();
        private GetBatchIdDelegate _getBatchId;
        private IDictionary<T, T> _dictionary;
        private IDictionary<T, T> _dictionaryBackground;
        private MergeFileSortDumper<T> _mergeFileSortDumper;
        private long _countBytes;
        private int _countFiles;
        private int _countFilesProcessed;
        private int _countMerges;
        private int _maxItemsInMemory = (int)MaxItemsInMemoryLimits.Default;   // let the merge sort function properly out of the box.
        private long _currentBytesInMemory;
        private long _maxBytesInMemory;
        private List<T> _list;
        private List<T> _listBackground;
        private ManualResetEvent _eventSort;
        private ManualResetEvent _eventSortIsDone;
        private AutoResetEvent _eventWriteToDiskBackgroundReady;
        private MergeCollectionType _collectionType;
        private object _lockMergeFileSort = new object();
        private string _dirWorking;
        private string _namePrefix;
        private ParallelOptions _parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, MaximumDegreeOfParallelismDefault) };

        #endregion Member Variables

        #region Properties

        /// <summary>
        /// Gets or sets the type of collection to use internally for adding and sorting the data.
        /// The default setting is MergeCollectionType.List.
        /// </summary>
        /// <exception cref="MergeFileSortException">
        /// Thrown when the 'MergeFileSort.CollectionType' property is modified after 'CountFiles' is greater than 0.
        /// </exception>
        public MergeCollectionType CollectionType
        {
            get { return _collectionType; }
            set
            {
                // Settings that shape the spill files can only change while no files exist.
                if (CountFiles == 0)
                {
                    _collectionType = value;

                    switch (_collectionType)
                    {
                        case MergeCollectionType.Dictionary:
                            // The capacity is 1.5 times the item limit, to reduce rehashing. With
                            // 100,000 items it is 150,001.
                            _dictionary = new Dictionary<T, T>(capacity: (1 + (int)(HashDictionaryCapacityFactor * _maxItemsInMemory)));
                            _list = null;
                            break;

                        case MergeCollectionType.SortedDictionary:
                            _dictionary = new SortedDictionary<T, T>();
                            _list = null;
                            break;

                        default:
                            _list = new List<T>(capacity: _maxItemsInMemory);
                            _dictionary = null;
                            break;
                    }
                }
                else
                {
                    throw new MergeFileSortException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, nameof(CollectionType)));
                }
            }
        }

        /// <summary>
        /// Gets the total number of bytes in all the files accumulated.
        /// </summary>
        public long CountBytes
        {
            // Adding zero gives an atomic 64-bit read.
            get { return Interlocked.Add(ref _countBytes, 0); }
        }

        /// <summary>
        /// Gets the number of files being managed.  This includes intermediate and final sort files.
        /// </summary>
        public int CountFiles
        {
            get { return Interlocked.Add(ref _countFiles, 0); }
        }

        /// <summary>
        /// Gets the number of items in memory.
        /// </summary>
        public int CountItems
        {
            get
            {
                lock (_lockMergeFileSort)
                {
                    return _list == null ? _dictionary?.Count ?? 0 : _list.Count;
                }
            }
        }

        /// <summary>
        /// Gets the number of items in the background collection.
        /// </summary>
        public int CountItemsBackground
        {
            get
            {
                lock (_lockMergeFileSort)
                {
                    return _listBackground is null ? _dictionaryBackground?.Count ?? 0 : _listBackground.Count;
                }
            }
        }

        /// <summary>
        /// Gets the number of sort files.
        /// </summary>
        public int CountSortFiles
        {
            get
            {
                lock (_lockMergeFileSort)
                {
                    return _listSortFiles.Count;
                }
            }
        }

        /// <summary>
        /// Gets the current/accumulated number of bytes in memory.
        /// </summary>
        public long CurrentBytesInMemory
        {
            get { return Interlocked.Add(ref _currentBytesInMemory, 0); }
        }

        /// <summary>
        /// Gets or sets a value indicating if sort or merge sort files should be deleted after they are no longer of interest.
        /// The default value is true.
        /// </summary>
        /// <exception cref="MergeFileSortException">
        /// Thrown when modifying this property after 'CountFiles' is greater than 0.
        /// </exception>
        public bool DeleteUsedMergeSortFiles { get => _deleteUsedMergeSortFiles || IsInitialized; set => _deleteUsedMergeSortFiles = CountFiles == 0 ? value : throw new MergeFileSortException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, nameof(DeleteUsedMergeSortFiles))); }

        /// <summary>
        /// Gets or sets the working directory used to store merge sort files and the final sorted file.
        /// The default is the directory obtained from 'FileUtility.DirectoryOutput'.
        /// </summary>
        /// <exception cref="MergeFileSortException">
        /// Thrown when the 'MergeFileSort.DirectoryWorking' property is modified after 'CountFiles' is greater than 0.
        /// </exception>
        public string DirectoryWorking
        {
            get
            {
                return _dirWorking;
            }
            set
            {
                if (CountFiles == 0)
                    ConfigParameter.SetMember(ref _dirWorking, value, 255, $"{nameof(MergeFileSort)}.{nameof(DirectoryWorking)}", ConfigParameter.SetMemberOptions.None, this.Log);
                else
                    throw new MergeFileSortException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, nameof(DirectoryWorking)));
            }
        }

        /// <summary>
        /// Gets or sets the callback delegate to get the ID of a batch of data.
        /// When set, the positions of the batches in the final sort file are written to a positions file.
        /// </summary>
        public GetBatchIdDelegate GetBatchId
        {
            get           { return _getBatchId; }
            set           { _getBatchId = value; }
        }

        /// <summary>
        /// Gets a value indicating if the underlying data store has items that need to be sorted.
        /// </summary>
        public bool HasItemsOrSortFiles => 0 < CountItems || 0 < CountSortFiles;

        /// <summary>
        /// Gets or sets a value indicating if the final sort file is a compressed file.
        /// The compressed file is always assumed to follow the pattern 'MergeFileSort{T}.dat.gz'.
        /// The default value is false.
        /// </summary>
        /// <exception cref="MergeFileSortException">
        /// Thrown when the 'MergeFileSort.IsCompressed' property is modified after 'CountFiles' is greater than 0.
        /// </exception>
        public bool IsCompressed
        {
            get { return _isCompressed; }
            set
            {
                if (CountFiles == 0)
                    _isCompressed = value;
                else
                    throw new MergeFileSortException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, nameof(IsCompressed)));
            }
        }

        /// <summary>
        /// Gets a value indicating if a sort request should be terminated when the current process is completed.
        /// </summary>
        internal bool IsFinalSort
        {
            get
            {
                lock (_lockMergeFileSort)
                {
                    return _isFinalSort;
                }
            }
        }

        /// <summary>
        /// Gets or sets the K number of files to be merge when sorting.  Smaller K values use less memory but require more passes (CountMerges).  Larger K values supporting fewer passes but require more memory.
        /// The default value is 16.
        /// </summary>
        public int KWayMerge { get => _kWayMerge; set => _kWayMerge = KWayMergeLimits.Validate(value); }

        /// <summary>
        /// Gets or sets the maximum number of concurrent tasks that the 'Parallel' class while execute.
        /// </summary>
        public int MaxDegreeOfParallelism { get => _parallelOptions.MaxDegreeOfParallelism; set => _parallelOptions.MaxDegreeOfParallelism = Math.Max(1, value); }

        /// <summary>
        /// Gets the maximum number of items allowed in memory before they are written to disk.
        /// </summary>
        public int MaxItemsInMemory
        {
            get { return _maxItemsInMemory; }
            private set { _maxItemsInMemory = MaxItemsInMemoryLimits.Validate(value); }
        }

        /// <summary>
        /// Gets or sets the maximum number of bytes allowed in memory before they are written to disk.
        /// </summary>
        public long MaxBytesInMemory
        {
            get { return _maxBytesInMemory; }
            set { _maxBytesInMemory = value; }
        }

        /// <summary>
        /// Gets or sets the name prefix to use for sort files.
        /// </summary>
        /// <exception cref="MergeFileSortException">
        /// Thrown when the 'MergeFileSort.NamePrefix' property is modified after 'CountFiles' is greater than 0.
        /// </exception>
        public string NamePrefix
        {
            get
            {
                return _namePrefix;
            }
            set
            {
                if (CountFiles == 0)
                    ConfigParameter.SetMember(ref _namePrefix, value, 128, $"{nameof(MergeFileSort)}.{nameof(NamePrefix)}", ConfigParameter.SetMemberOptions.Log | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString | ConfigParameter.SetMemberOptions.ThrowExceptionOnNullOrEmptyOnly, this.Log);
                else
                    throw new MergeFileSortException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, nameof(NamePrefix)));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the merge sort files written to disk have their duplicates removed.
        /// The default value is false.
        /// </summary>
        public bool StripDuplicatesFromList
        {
            // Dictionary collections hold unique keys, so duplicates are always treated as
            // stripped for them.
            get { return CollectionType != MergeCollectionType.List || _stripDuplicatesFromList; }
            set
            {
                if (CountFiles == 0)
                    _stripDuplicatesFromList = value;
                else
                    throw new MergeFileSortException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, nameof(StripDuplicatesFromList)));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the first in wins (ie removes the later of two duplicates) should be used when dumping sorted information to disk.
        /// The default value is true.
        /// </summary>
        public bool UseFirstInWinsForDuplicates
        {
            get { return _useFirstInWinsForDuplicates; }
            set
            {
                if (CountFiles == 0)
                    _useFirstInWinsForDuplicates = value;
                else
                    throw new MergeFileSortException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, nameof(UseFirstInWinsForDuplicates)));
            }
        }

        /// <summary>
        /// Gets or sets how many batches of records to fetch for each file when pre-fetching.  20 was determined experimentally to be the best value.
        /// </summary>
        public int RecordsToPrefetch { get; set; } = RecordsToPrefetchDefault;

        /// <summary>
        /// Gets the full name (path and file name) of the most recent input file that threw an exception during a merge due to file corruption, otherwise null.
        /// </summary>
        public string MostRecentCorruptInputFile { get; private set; } = null;

        #endregion Properties

        #region Types

        /// <summary>
        /// Represents the type for the callback that is used when returning the batch ID info (see 'FilePositionRecord') for an item.
        /// </summary>
        /// <param name="item">The item that been written.</param>
        /// <returns>A long that is the ID of the batch, which is unique to the output file.</returns>
        public delegate long GetBatchIdDelegate(T item);
        #endregion Types

        #region Nested Class - Dump Class

        /// <summary>
        /// Represents the job that writes the background collection of items to disk while the merge sort is active.
        /// </summary>
        private class MergeFileSortDumper<TInner> : Job
            where TInner : class, IBinaryReaderWriter, IComparable<TInner>, IEquatable<TInner>, new()
        {
            private MergeFileSort<TInner> _mergeFileSort;
            private ManualResetEvent _eventIsFinalDumpComplete = new ManualResetEvent(false);

            public MergeFileSortDumper(MergeFileSort<TInner> mergeFileSort)
            {
                _mergeFileSort = mergeFileSort;
                // The one-day interval means the dumper relies on the Resume calls made by this
                // class.
                RunFrequencySec = 86400;
            }

            public override bool DoWork()
            {
                var isFinalSort = _mergeFileSort.IsFinalSort;

                // The loop drains every handed-off batch. The final-dump event is set only when
                // the final flag was read before the drain.
                while (0 < _mergeFileSort.CountItemsBackground)
                {
                    _mergeFileSort.WriteItemsToDisk(false);
                }

                if (isFinalSort)
                    _eventIsFinalDumpComplete.Set();

                return true;
            }

            /// <summary>
            /// Resets the flag indicating when the final data dump has been completed.
            /// </summary>
            public void ResetFinalDumpCompletion()
            {
                _eventIsFinalDumpComplete.Reset();
            }

            /// <summary>
            /// Blocks until the final data dump has been completed.
            /// </summary>
            public void WaitForFinalDumpCompletion()
            {
                _eventIsFinalDumpComplete.WaitOne();
            }
        }
        #endregion Nested Class - Dump Class

        #region Nested Classes - Support

        private class FileInfoHolder
        {
            public bool ErrorFlag { get; private set; }

            public BinaryFile BinaryFile => _binaryFile;

            private BinaryFile _binaryFile;
            private int _indexWhereFileTerminated;
            private int _lastReadIndex;
            private int _bufferSize;
            private int _halfBufferSize;
            private T[] _dataIn;
            private Task _task;

            public FileInfoHolder(int recordsToPrefetch, ILogger log)
            {
                // A value of 1 or less turns prefetch off, and records are then read one at a
                // time.
                _bufferSize = recordsToPrefetch > 1 ? recordsToPrefetch : 0;

                if (_bufferSize > 0)
                {
                    // With an odd size, for example 5, the halves are 0..1 and 2..4.
                    _halfBufferSize = _bufferSize / 2;
                    _dataIn = new T[_bufferSize];

                    for (var i = 0; i < _bufferSize; i++)
                        _dataIn[i] = new T();
                }
                else
                {
                    _dataIn = new T[] { new T() };
                }

                _binaryFile = new BinaryFile { Log = log, Options = FileOptions.SequentialScan };
            }

            /// <summary>
            /// Sets the file path and pre-fetches data if requested.
            /// </summary>
            /// <param name="path">The path and file name.</param>
            public void SetFileInfoAndPrefetch(string path)
            {
                _indexWhereFileTerminated = -1;
                _lastReadIndex = 0;
                _task = null;
                ErrorFlag = false;
                _binaryFile.OpenRead(path);

                if (_bufferSize > 0)
                    ReadData(0, _bufferSize);
                else
                    ReadData(0, 1);
            }

            /// <summary>
            /// This returns the current buffer slot without advancing. The same T instances are
            /// reused as slots are refilled.
            /// </summary>
            public T GetNextData()
            {
                return _dataIn[_lastReadIndex];
            }

            /// <summary>
            /// The buffer works as two halves. Crossing into one half triggers a background refill
            /// of the other half. With 20 slots, reaching index 10 waits for any pending read and
            /// then refills slots 0..9. Wrapping to 0 refills slots 10..19.
            /// </summary>
            public bool TryReadGetNextData(out T nextData)
            {
                var hasNextData = true;

                if (_bufferSize > 0)
                {
                    _lastReadIndex = (_lastReadIndex + 1) % _bufferSize;

                    if (_lastReadIndex == _halfBufferSize || _lastReadIndex == 0)
                    {
                        // The previous refill must finish before another starts, so two reads
                        // never run on the same file at once.
                        _task?.Wait();
                        _task = null;
                        ReadNextData(_lastReadIndex == _halfBufferSize);
                    }
                }
                else
                {
                    // With no prefetch there is one slot, read synchronously, so each call
                    // overwrites the record returned before.
                    try
                    {
                        if (!_binaryFile.ReadData(_dataIn[0]))
                        {
                            _indexWhereFileTerminated = 0;
                            _binaryFile.Close();
                        }
                    }
                    catch (Exception)
                    {
                        ErrorFlag = true;
                        throw;
                    }
                }

                // The slot where a read failed marks the end of data. Reaching it means the file
                // is exhausted.
                if (_lastReadIndex != _indexWhereFileTerminated)
                {
                    nextData = _dataIn[_lastReadIndex];
                }
                else
                {
                    nextData = default(T);
                    hasNextData = false;
                }

                return hasNextData;
            }

            private void ReadNextData(bool loadFirstHalf)
            {
                // Once end of file has been seen, no further reads are scheduled.
                if (_indexWhereFileTerminated == -1)
                {
                    int startIndex;
                    int endIndex;

                    if (loadFirstHalf)
                    {
                        startIndex = 0;
                        endIndex = _halfBufferSize;
                    }
                    else
                    {
                        startIndex = _halfBufferSize;
                        endIndex = _bufferSize;
                    }

                    _task = Task.Factory.StartNew(() => ReadData(startIndex, endIndex));
                }
            }

            private void ReadData(int startIndex, int endIndex)
            {
                try
                {
                    for (var i = startIndex; i < endIndex; i++)
                    {
                        // A false read marks end of file at slot i. Slots from i on are never
                        // returned.
                        if (!_binaryFile.ReadData(_dataIn[i]))
                        {
                            _indexWhereFileTerminated = i;
                            _binaryFile.Close();
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // The flag lets the merge identify which input failed. The exception is still
                    // rethrown to the caller or task.
                    ErrorFlag = true;
                    throw;
                }
            }
        }
        #endregion Nested Classes - Support

        #region Enumeration - Collection Type

        /// <summary>
        /// Represents the various types of collection that can be internally used for adding and sorting items.
        /// </summary>
        public enum MergeCollectionType
        {
            /// <summary>
            /// Specifies the generic list is used internally.
            /// </summary>
            List,

            /// <summary>
            /// Specifies the generic (unsorted) dictionary is used internally.
            /// </summary>
            Dictionary,

            /// <summary>
            /// Specifies the sorted dictionary is used internally.
            /// </summary>
            SortedDictionary
        }
        #endregion Enumeration - Collection Type

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the 'MivoRia.Common.Core.IO.MergeFileSort{T}' class with the specified name prefix, the maximum number of items allowed in memory, and the maximum number of bytes allowed in memory before they are written to disk.
        /// </summary>
        /// <param name="namePrefix">The name prefix to use when creating intermediate and final sort files.</param>
        /// <param name="maxItemsInMemory">The maximum number of items allowed in memory before they are written to disk.</param>
        /// <param name="maxBytesInMemory">The maximum number of bytes allowed in memory before they are written to disk.</param>
        public MergeFileSort(string namePrefix, int maxItemsInMemory, long maxBytesInMemory = 0)
            : this(namePrefix, maxItemsInMemory, MergeCollectionType.List, maxBytesInMemory)
        {
        }

        /// <summary>
        /// Initializes a new instance of the 'MivoRia.Common.Core.IO.MergeFileSort{T}' class with the specified name prefix, the maximum number of items allowed in memory, the maximum number of bytes allowed in memory before they are written to disk, and the type of collection to use internally for adding and sorting the data.
        /// </summary>
        /// <param name="namePrefix">The name prefix to use when creating intermediate and final sort files.</param>
        /// <param name="maxItemsInMemory">The maximum number of items allowed in memory before they are written to disk.</param>
        /// <param name="maxBytesInMemory">The maximum number of bytes allowed in memory before they are written to disk.</param>
        /// <param name="collectionType">The type of collection to use internally for adding and sorting the data.</param>
        public MergeFileSort(string namePrefix, int maxItemsInMemory, MergeCollectionType collectionType, long maxBytesInMemory = 0)
        {
            NamePrefix = namePrefix;
            MaxItemsInMemory = maxItemsInMemory;
            MaxBytesInMemory = maxBytesInMemory;
            CollectionType = collectionType;
            RunFrequencySec = 900;
            DirectoryWorking = FileUtility.DirectoryOutput;
        }
        #endregion Constructor

        #region Protected and Private Overridden Job Methods

        /// <summary>
        /// Performs work as part of the job.
        /// This method has been made concrete so that zero-sized files can be deleted within the job manager, else they only get deleted when a new file arrives from upstream - not desirable in all cases.
        /// </summary>
        public override bool DoWork()
        {
            var success = true;

            while (SortInternal(false)) { };

            return success;
        }

        /// <summary>
        /// Initializes the object prior to running the job.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            _eventSort = new ManualResetEvent(false);
            _eventSortIsDone = new ManualResetEvent(false);
            // Starting set lets the first background hand-off proceed without waiting.
            _eventWriteToDiskBackgroundReady = new AutoResetEvent(true);
            _mergeFileSortDumper = new MergeFileSortDumper<T>(this);
            _mergeFileSortDumper.Start();
        }

        protected override void Terminate()
        {
            // The dumper gets up to 5000 ms to stop before the base job terminates.
            _mergeFileSortDumper.Stop(5000);

            base.Terminate();
        }

        /// <summary>
        /// Disposes of all resources for the instance.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!_isDisposed)
            {
                if (disposing)
                    _binaryFile?.Dispose();

                _isDisposed = true;
            }
        }
        #endregion Protected and Private Overridden Job Methods

        #region Public/Internal/External Methods

        /// <summary>
        /// Gets the name of the final merge sort file after all files have been added and the Sort method has been called.
        /// The final merge sort file may be a compressed file.
        /// </summary>
        /// <returns>A String that is the name and full path of the final merge sort file.</returns>
        public string GetMergeFileNameFinal()
        {
            var dirWorking = _dirWorking ?? ".";
            // The prefix "abc" gives "abc.dat", or "abc.dat.gz" when compressed.
            return FileUtility.ConcatenateDirectoryAndFile(dirWorking, string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", _namePrefix, ".dat", _isCompressed ? ".gz" : string.Empty));
        }

        /// <summary>
        /// Clears all data and files in the MergeFileSort so that the class can be used again as if its new.
        /// </summary>
        public void Clear()
        {
            lock (_lockMergeFileSort)
            {
                _isFinalSort = false;
                _listSortFiles.Clear();
                _dictionary?.Clear();
                _list?.Clear();
                Interlocked.Exchange(ref _countBytes, 0);
                Interlocked.Exchange(ref _countFiles, 0);
                Interlocked.Exchange(ref _countFilesProcessed, 0);
                Interlocked.Exchange(ref _countMerges, 0);
                Interlocked.Exchange(ref _currentBytesInMemory, 0);
                // Clearing resets the final-dump and sort events so a later Sort waits again.
                _mergeFileSortDumper?.ResetFinalDumpCompletion();
                _eventSort?.Reset();
                _eventSortIsDone?.Reset();
            }
        }

        /// <summary>
        /// Adds the item to be merge sorted to the merge file sort only in memory.  This method thread-safe and conditionally checks if the item should be dumped to disk.
        /// </summary>
        /// <param name="item">The item to be merge sorted.  Item can not be null.</param>
        /// <param name="bytesRead">The number of bytes read by the item, if known, otherwise 0.</param>
        /// <returns>True if the item was added, else false.</returns>
        public bool Add(T item, long bytesRead = 0)
        {
            return Add(item, out _, bytesRead);
        }

        /// <summary>
        /// Adds the item to be merge sorted to the merge file sort only in memory.  This method thread-safe and conditionally checks if the item should be dumped to disk and indicates this condition when the function returns.
        /// </summary>
        /// <param name="item">The item to be merge sorted.  Item can not be null.</param>
        /// <param name="doWriteToDisk">True if the item has been added to the file sort collection resulting in a threshold being exceeded that requires it to be written to disk.</param>
        /// <param name="bytesRead">The number of bytes read by the item, if known, otherwise 0.</param>
        /// <returns>True if the item was added, else false.</returns>
        public bool Add(T item, out bool doWriteToDisk, long bytesRead = 0)
        {
            doWriteToDisk = false;

            if (item == null)
                throw new ArgumentNullException(nameof(item));

            var success = true;

            lock (_lockMergeFileSort)
            {
                if (_list != null)
                {
                    _list.Add(item);
                }
                else
                {
                    // With first-in-wins an equal key already present is rejected and false is
                    // returned. Otherwise the later item replaces the stored one.
                    if (!_useFirstInWinsForDuplicates || !_dictionary.ContainsKey(item))
                        _dictionary[item] = item;
                    else
                        success = false;
                }
            }

            if (success)
            {
                // The item count is checked outside the lock, so several callers may each see the
                // threshold at once.
                doWriteToDisk = CountItems >= _maxItemsInMemory;

                // Bytes are only accumulated while under the item limit. For example, with a
                // 1,000,000-byte limit, adding 600,000 and then 500,000 reaches 1,100,000 and
                // triggers a write.
                if (!doWriteToDisk && 0 < bytesRead && 0 < _maxBytesInMemory)
                    doWriteToDisk = Interlocked.Add(ref _currentBytesInMemory, bytesRead) >= _maxBytesInMemory;

                if (doWriteToDisk)
                {
                    // A threshold spill is not the last write, so no positions index is produced
                    // for it.
                    _isFinalWrite = false;
                    WriteItemsToDisk();
                }
            }

            return success;
        }

        /// <summary>
        /// Adds an intermediate file that was sorted, presumably by another instance, to be included in the merge sort.  The file need not be sorted.
        /// </summary>
        /// <param name="presortedFile">The path and file name to the external presorted file.</param>
        /// <returns>True if the file was added, else false.</returns>
        public bool Add(string presortedFile)
        {
            // On the first Add of a file, old sort files are purged while keeping this file, since
            // it may already sit in the sort directory.
            DeleteOldSortDirectoryFilesIfNotDoneAlready(presortedFile);
            var success = AddInternal(presortedFile);

            // Outside the background mode the file waits for Sort. Inside it, adding a file wakes
            // the merge job.
            if (success && IsInitialized)
            {
                _eventWriteToDiskBackgroundReady.Set();
                Resume();
            }

            return success;
        }

        /// <summary>
        /// Performs the necessary functions to generate the final (sorted and possibly compressed, depending on the 'IsCompressed' setting) output file.
        /// </summary>
        public void Sort()
        {
            // After Initialize the work runs on the job threads. Sort hands off the remaining
            // items, marks the sort final, waits until the dumper has drained them, signals the
            // merge job, and blocks until the final file exists.
            if (IsInitialized)
            {
                this.Log?.Info("MergeFileSort<{0}>.Sort(background)", typeof(T).Name);
                WriteItemsToDiskBackground();

                lock (_lockMergeFileSort)
                {
                    _isFinalSort = true;
                }

                _mergeFileSortDumper.Resume();
                _mergeFileSortDumper.WaitForFinalDumpCompletion();
                _eventSort.Set();
                Resume();
                _eventSortIsDone.WaitOne();
            }
            else
            {
                // Without background threads the whole spill and merge runs on the caller.
                SortInternal(true);
            }
        }
        #endregion Public/Internal/External Methods

        #region Private and Protected Methods

        /// <summary>
        /// Internally adds a file to the list of sort files.
        /// </summary>
        /// <param name="presortedFile">The path and file name to the external presorted file.</param>
        /// <returns>True if the file was added, else false.</returns>
        private bool AddInternal(string presortedFile)
        {
            if (string.IsNullOrEmpty(presortedFile))
                return false;

            var success = false;

            try
            {
                var fileInfo = new FileInfo(presortedFile);

                if (fileInfo.Exists)
                {
                    lock (_lockMergeFileSort)
                    {
                        _listSortFiles.Add(fileInfo);
                    }

                    success = true;
                }
            }
            catch (Exception ex)
            {
                this.Log?.Exception(ex);
            }

            return success;
        }

        /// <summary>
        /// Deletes all merge sort files in the directory obtained from GetSortDirectory, for the namePrefix specified, when this method has been called for the first time.
        /// Subsequent calls will return immediately.
        /// </summary>
        /// <param name="fileToExclude">An optional file to exclude from the files that will be deleted.  Useful for stitch cases where a began.mrg file needs to be excluded.</param>
        private void DeleteOldSortDirectoryFilesIfNotDoneAlready(string fileToExclude = null)
        {
            // The purge happens at most once until SortInternal clears the flag again.
            if (!DeleteUsedMergeSortFiles)
                return;

            lock (_lockMergeFileSort)
            {
                if (_hasDeleteOldSortDirectoryFilesIfNotDoneAlreadyOccurred)
                    return;

                _hasDeleteOldSortDirectoryFilesIfNotDoneAlreadyOccurred = true;
            }

            // The exclusion is passed through a field, which DeleteOldSortDirectoryFiles reads.
            _fileToExcludeFromDeleting = fileToExclude;
            DeleteOldSortDirectoryFiles();
            _fileToExcludeFromDeleting = null;
        }

        public void DeleteOldSortDirectoryFiles()
        {
            var fullName = MergeFileSort.GetSortDirectory(_dirWorking);

            if (!Directory.Exists(fullName))
                return;

            // This matches every file whose name starts with the merge file name for this prefix.
            var files = Directory.GetFiles(fullName, MergeFileSort.GetMergeFileName(_namePrefix) + "*");
            var len = (files != null) ? files.Length : 0;

            // Short circuit out if no files were found.
            if (len == 0)
                return;

            var deletions = 0;

            for (var i = 0; i < len; i++)
            {
                var file = files[i];

                if (!string.Equals(file, _fileToExcludeFromDeleting) && FileUtility.DeleteSafe(files[i]))
                    deletions++;
            }

            if (deletions > 0)
                this.Log?.Info($"MergeFilesSort<{typeof(T).Name}>.{nameof(DeleteOldSortDirectoryFilesIfNotDoneAlready)} - {nameof(deletions)}={deletions:n0}");
        }

        /// <summary>
        /// Gets the name of the intermediate merge sort file used when writing to disk.
        /// </summary>
        /// <param name="index">The index or count of intermediate sort files.</param>
        /// <returns>A String that is the name of the merge sort file.</returns>
        private string GetMergeFileName(int index)
        {
            var fullName = MergeFileSort.GetSortDirectory(_dirWorking);
            return Path.Combine(fullName, MergeFileSort.GetMergeFileName(_namePrefix, index));
        }

        private void WriteItemsToDisk()
        {
            if (IsInitialized)
                WriteItemsToDiskBackground();
            else
            {
                lock (_lockMergeFileSort)
                {
                    WriteItemsToDisk(true);
                }
            }
        }

        private BinaryFile OpenFilePositions()
        {
            BinaryFile binaryFilePositions = null;

            // Open the output file that persists the position in the sort file where instances of batch IDs are found.
            if (_getBatchId != null && _isFinalWrite)
            {
                binaryFilePositions = new BinaryFile(MergeFileSort.GetPositionsFile(GetMergeFileNameFinal()));
                binaryFilePositions.Log = this.Log;
                binaryFilePositions.Options = FileOptions.SequentialScan;
                binaryFilePositions.OpenWrite();
            }

            return binaryFilePositions;
        }

        /// <summary>
        /// Writes the file positions when a new batch is encountered in the final output file containing all sorted items.
        /// </summary>
        /// <param name="binaryFilePositions">The BinaryFile output file where file positions of batch records are written to.</param>
        /// <param name="binaryFileData">The BinaryFile file read that contains all of the data records in sorted order.</param>
        /// <param name="itemToWrite">The item in the output file that is about to be written, used to determine if the batch being written is new since the last.</param>
        /// <param name="countRecordsInBatch">The number of records in each batch written.</param>
        /// <param name="batchFilePosition">The file position record that the count needs to be updated.</param>
        /// <param name="prevBatchId">The ID of the previous batch written.</param>
        private void WriteFilePositions(BinaryFile binaryFilePositions, BinaryFile binaryFileData, T itemToWrite, ref int countRecordsInBatch, ref FilePositionRecord batchFilePosition, ref long prevBatchId)
        {
            if (binaryFilePositions == null)
                return;

            long batchId = 0;

            if (itemToWrite != null)
                batchId = _getBatchId(itemToWrite);

            // A new position record starts on the first item or when the batch ID changes. A null
            // item flushes the open one. For IDs 7, 7, 9 this gives (7, offset 0, 2 records) and
            // then (9, offset of the third record, 1 record).
            if (batchFilePosition == null || prevBatchId != batchId || itemToWrite == null)
            {
                if (batchFilePosition != null)
                {
                    batchFilePosition.CountRecords = countRecordsInBatch;
                    binaryFilePositions.WriteData(batchFilePosition);
                }
                else
                {
                    batchFilePosition = new FilePositionRecord();
                }

                prevBatchId = batchId;
                countRecordsInBatch = 0;
                batchFilePosition.BatchId = batchId;
                batchFilePosition.FilePosition = binaryFileData.WriterStream.Position;
            }
        }

        private void WriteItemsToDisk(bool isForeground)
        {
            if (isForeground)
                DeleteOldSortDirectoryFilesIfNotDoneAlready();

            var countCollection = isForeground ? CountItems : CountItemsBackground;

            if (countCollection == 0)
                return;    // Short circuit out if nothing to process.

            T itemPrev = default(T);
            T itemCurrent = default(T);
            T itemToWrite = default(T);
            FilePositionRecord firstBatchFilePosition = null;
            var index = 0;
            var dupCount = 0;
            var count = 0;
            var countRecordsInBatch = 0;
            var result = 0;
            var batchId = 0L;
            var gotDupOnPrevious = false;
            var firstTime = true;
            var collection = isForeground ? _list : _listBackground;
            var collectionDictionary = isForeground ? _dictionary : _dictionaryBackground;
            IBinaryLength itemAsIBinaryLength;
            var logger = this.Log;
            // The increment gives each new file a unique index, shared with the merge outputs.
            _binaryFile = new BinaryFile(GetMergeFileName(Interlocked.Increment(ref _countFiles)));
            _binaryFile.Log = logger;
            _binaryFile.Options = FileOptions.SequentialScan;
            _binaryFile.OpenWrite();
            // Accumulated byte counts, when given, preallocate the file. Otherwise the size comes
            // from the first item's BinaryLength times the count, as in 40 bytes times 1,000 items
            // giving 40,000.
            var isSetLengthUsed = 0 < _currentBytesInMemory;

            if (isSetLengthUsed)
                _binaryFile.SetLength(_currentBytesInMemory);

            // The byte counter restarts for the next batch after this one has been sized.
            Interlocked.Exchange(ref _currentBytesInMemory, 0);
            var binaryFilePositions = OpenFilePositions();
            var loggerTimer = new LoggerTimer(logger, $"- data={typeof(T).Name}, file={_binaryFile.Name}, foreground={isForeground.ToString().ToLowerInvariant()}");

            switch (_collectionType)
            {
                case MergeCollectionType.Dictionary:
                    // A hash dictionary has no order, so values are copied into a list and sorted
                    // before writing.
                    collection = new List<T>(collectionDictionary.Count);

                    foreach (var keyValuePair in collectionDictionary)
                    {
                        collection.Add(keyValuePair.Value);
                    }

                    collection.Sort();
                    count = collection.Count;

                    if (!isSetLengthUsed && 0 < count)
                    {
                        itemAsIBinaryLength = (collection[0] as IBinaryLength);

                        if (itemAsIBinaryLength != null)
                            _binaryFile.SetLength(itemAsIBinaryLength.BinaryLength * collectionDictionary.Count);
                    }

                    while (index < count)
                    {
                        itemCurrent = collection[index++];
                        WriteFilePositions(binaryFilePositions, _binaryFile, itemCurrent, countRecordsInBatch: ref countRecordsInBatch, batchFilePosition: ref firstBatchFilePosition, prevBatchId: ref batchId);
                        countRecordsInBatch++;
                        _binaryFile.WriteData(itemCurrent);
                    }

                    WriteFilePositions(binaryFilePositions, _binaryFile, itemToWrite: default(T), countRecordsInBatch: ref countRecordsInBatch, batchFilePosition: ref firstBatchFilePosition, prevBatchId: ref batchId);
                    collection.Clear();
                    collection = null;
                    collectionDictionary.Clear();
                    break;

                case MergeCollectionType.SortedDictionary:
                    // A SortedDictionary already iterates in key order, so it is written without
                    // sorting.
                    foreach (var keyValuePair in collectionDictionary)
                    {
                        itemCurrent = keyValuePair.Value;

                        if (firstTime)
                        {
                            firstTime = false;

                            if (!isSetLengthUsed)
                            {
                                itemAsIBinaryLength = (itemCurrent as IBinaryLength);

                                if (itemAsIBinaryLength != null)
                                    _binaryFile.SetLength(itemAsIBinaryLength.BinaryLength * collectionDictionary.Count);
                            }
                        }

                        WriteFilePositions(binaryFilePositions, _binaryFile, itemCurrent, countRecordsInBatch: ref countRecordsInBatch, batchFilePosition: ref firstBatchFilePosition, prevBatchId: ref batchId);
                        countRecordsInBatch++;
                        _binaryFile.WriteData(itemCurrent);
                    }

                    WriteFilePositions(binaryFilePositions, _binaryFile, itemToWrite: default(T), countRecordsInBatch: ref countRecordsInBatch, batchFilePosition: ref firstBatchFilePosition, prevBatchId: ref batchId);
                    collectionDictionary.Clear();
                    break;

                default:
                    collection.Sort();
                    count = collection.Count;

                    if (!isSetLengthUsed && 0 < count)
                    {
                        itemAsIBinaryLength = (collection[0] as IBinaryLength);

                        if (itemAsIBinaryLength != null)
                            _binaryFile.SetLength(itemAsIBinaryLength.BinaryLength * count);
                    }

                    while (index < count)
                    {
                        itemCurrent = collection[index++];
                        // In the list path, records are only written after comparing with the
                        // previous one, which lets equal runs be collapsed. For A, A, B with
                        // first-in-wins, the first A is written at the second A, the second A is
                        // counted as a dupe at B, and B is written after the loop. With
                        // last-in-wins the second A is written and the first is counted instead.
                        itemToWrite = default(T);

                        if (!_stripDuplicatesFromList)
                        {
                            itemToWrite = itemCurrent;
                        }
                        else
                        {
                            if (itemPrev != null)
                            {
                                result = itemCurrent.CompareTo(itemPrev);

                                if (result != 0)
                                {
                                    // Must have found a new item so write out the previous, unless it is a duplicate whose first occurrence was already written.
                                    if (!gotDupOnPrevious || !_useFirstInWinsForDuplicates)
                                        itemToWrite = itemPrev;
                                    else
                                        dupCount++;    // The previous item is a duplicate, so count it off.

                                    gotDupOnPrevious = false;
                                }
                                else
                                {
                                    // Else, we found a duplicate, so write the "first" one out.
                                    if (!gotDupOnPrevious && _useFirstInWinsForDuplicates)
                                        itemToWrite = itemPrev;
                                    else
                                        dupCount++;    // This item is a duplicate.

                                    gotDupOnPrevious = true;
                                }
                            }

                            itemPrev = itemCurrent;
                        }

                        if (itemToWrite != null)
                        {
                            WriteFilePositions(binaryFilePositions, _binaryFile, itemToWrite, countRecordsInBatch: ref countRecordsInBatch, batchFilePosition: ref firstBatchFilePosition, prevBatchId: ref batchId);
                            countRecordsInBatch++;
                            _binaryFile.WriteData(itemToWrite);
                        }
                    }

                    // The last record has no successor, so it is written here unless it is a later
                    // copy of a run whose first copy was already written.
                    if (itemPrev != null)
                    {
                        if (!gotDupOnPrevious || !_useFirstInWinsForDuplicates)
                        {
                            WriteFilePositions(binaryFilePositions, _binaryFile, itemPrev, countRecordsInBatch: ref countRecordsInBatch, batchFilePosition: ref firstBatchFilePosition, prevBatchId: ref batchId);
                            countRecordsInBatch++;
                            _binaryFile.WriteData(itemPrev);
                        }
                        else
                        {
                            dupCount++;    // The previous item is a duplicate, so count it off.
                        }
                    }

                    WriteFilePositions(binaryFilePositions, _binaryFile, itemToWrite: default(T), countRecordsInBatch: ref countRecordsInBatch, batchFilePosition: ref firstBatchFilePosition, prevBatchId: ref batchId);
                    collection.Clear();
                    break;
            }

            _binaryFile.Close();
            Interlocked.Add(ref _countBytes, _binaryFile.CountBytes);
            loggerTimer.Counter = _binaryFile.CountRecords;

            if (0 < dupCount)
                loggerTimer.Suffix = string.Format(CultureInfo.InvariantCulture, "dedupes={0}", dupCount);

            binaryFilePositions?.Close();
            loggerTimer.Stop();

            // The new spill file joins the merge set. In the background this also releases the
            // next hand-off and wakes the merge job.
            if (AddInternal(_binaryFile.Name) && !isForeground)
            {
                _eventWriteToDiskBackgroundReady.Set();
                Resume();
            }
        }

        private void WriteItemsToDiskBackground()
        {
            if (CountItems == 0)
                return;

            _mergeFileSortDumper.Resume();
            // This waits until the previous background batch has been written, so only one
            // background batch is pending at a time. The event starts set, so the first hand-off
            // does not block.
            _eventWriteToDiskBackgroundReady.WaitOne();
            // Bytes are reset here because the foreground collection is about to be emptied into
            // the background one.
            Interlocked.Exchange(ref _currentBytesInMemory, 0);

            lock (_lockMergeFileSort)
            {
                switch (_collectionType)
                {
                    case MergeCollectionType.Dictionary:
                        // The items are copied into a new background collection and the foreground
                        // one is cleared, all under the lock. Adds can then continue while the
                        // dumper writes.
                        _dictionaryBackground = new Dictionary<T, T>(1 + CountItems);

                        foreach (var keyValuePair in _dictionary)
                        {
                            _dictionaryBackground.Add(keyValuePair.Key, keyValuePair.Value);
                        }

                        _dictionary.Clear();
                        break;

                    case MergeCollectionType.SortedDictionary:
                        _dictionaryBackground = new SortedDictionary<T, T>();

                        foreach (var keyValuePair in _dictionary)
                        {
                            _dictionaryBackground.Add(keyValuePair.Key, keyValuePair.Value);
                        }

                        _dictionary.Clear();
                        break;

                    default:
                        _listBackground = new List<T>(CountItems);

                        foreach (var t in _list)
                        {
                            _listBackground.Add(t);
                        }

                        _list.Clear();
                        break;
                }
            }

            // This wakes the dumper to write the batch just handed off.
            _mergeFileSortDumper.Resume();
        }

        /// <summary>
        /// Sorts the list of file sort files by file size.  The order is guaranteed to be ascending, where least sized files are at the top of the list.
        /// </summary>
        private void SortFilesBySize()
        {
            try
            {
                // With two or fewer files both are merged in one pass anyway, so order does not
                // matter.
                if (_listSortFiles.Count > 2)
                    _listSortFiles.Sort(CompareFileSizeAscending);
            }
            catch (Exception)
            {
                // Intentionally empty.  As an optimization, the purpose of this sort is to have smallest sized files first, and larger sized files last.
                // Theoretically, no matter how the files are sorted, the same eventual sorting result will happen.
            }
        }

        /// <summary>
        /// Compares two 'FileInfo' objects for ascending (least first) file size.
        /// </summary>
        /// <param name="fileInfo1">The first 'FileInfo' value.</param>
        /// <param name="fileInfo2">The second 'FileInfo' value.</param>
        /// <returns>A Int32 containing either (-1, 0 or 1) that indicates the lesser than, equal or greater than relationships.</returns>
        private static int CompareFileSizeAscending(FileInfo fileInfo1, FileInfo fileInfo2)
        {
            var result = fileInfo1.Length.CompareTo(fileInfo2.Length);

            // Ties are broken by path so the order is deterministic.
            if (result == 0)
                result = fileInfo1.FullName.CompareTo(fileInfo2.FullName);

            return result;
        }

        /// <summary>
        /// Internally performs the merge sort.
        /// </summary>
        /// <param name="isForeground">If true, the operation should run in the foreground, otherwise in the background.</param>
        /// <returns>True if the sorting was successful, else false.</returns>
        /// <remarks>When called for background merging, there are multiple opportunities to exit where false is returned.  The return false points are as follows:
        ///     - There is one sort file and the items collection is not empty.  This needs to be written to disk before sorting into the final file can occur.
        ///     - There are no sort files and the item collection is not empty.  The items in the collection needs to be written to disk before multiway merging can occur.
        ///     - Sort files are merged with more than one remaining - call again.
        ///     - Sort files are merged with one remaining and this is a final sort.
        /// </remarks>
        private bool SortInternal(bool isForeground)
        {
            if (isForeground)
                WriteItemsToDisk(true);

            // A zero-timeout wait only tests whether Sort has been requested, without blocking.
            var doSortIfRequested = !isForeground && _eventSort.WaitOne(0);
            var doLoop = true;    // Specifies if the routine should be called again, or not.

            // Nothing is merged when there are no files. In the background, a single file is also
            // left alone until a Sort request, since more data may still arrive.
            if (CountSortFiles == 0 || (!doSortIfRequested && (1 == CountSortFiles) && !isForeground))
            {
                // A foreground sort with no data at all is an error.
                if (isForeground)
                    throw new MergeFileSortException($"The 'MergeFileSort<{typeof(T).Name}>.Sort' method cannot be used when there is no data upon which to sort.");

                doLoop = false;

                if (doSortIfRequested)
                {
                    // Merge sort files have been exhausted and no further files are immediately expected.
                    if (CountItemsBackground == 0)
                    {
                        // A requested sort with no files and no pending background items is
                        // finished, so the waiting Sort call is released.
                        _eventSortIsDone.Set();
                    }
                    else
                    {
                        // Background items are still pending, so the caller should loop until the
                        // dumper writes them.
                        doLoop = true;    // The items collection are not empty and will need another pass to sort/write the remaining collection.
                    }
                }
            }
            else
            {
                BinaryFile binaryFileMerge = null;
                var doDeleteUsedMergeSortFiles = DeleteUsedMergeSortFiles;
                var doStripDuplicates = StripDuplicatesFromList;
                Dictionary<string, bool> dictionaryTest = null;
                Exception savedEx = null;
                var logger = this.Log;
                long countFilesProcessed = 0;
                long countCompare = 0;
                long countCompareTotal = 0;
                long countDedupesTotal = 0;
                long countDedupe = 0;
                var fileSortOutput = GetMergeFileNameFinal();
                var numberMin = new T();
                var message = $"data={typeof(T).Name} - {_namePrefix}";
                var loggerTimerMergeTotal = new LoggerTimer(log: logger, title: message);
                var loggerTimerMerge = new LoggerTimer(log: logger, title: message);
                var localKWayMerge = KWayMerge;

                // Setup data holders for prefetched data, while ensuring that we don't exceed the amount that are around.
                var localRecordsToPrefetch = RecordsToPrefetch;

                if (isForeground)
                {
                    int tempCountSortFiles;

                    lock (_lockMergeFileSort)
                    {
                        tempCountSortFiles = CountSortFiles;
                    }

                    // The lock keeps this count consistent with other users of the list.
                    if (tempCountSortFiles < localKWayMerge)
                        localKWayMerge = tempCountSortFiles;
                }

                // One prefetch holder per merge input. In the foreground K has been capped to the
                // file count, so with 3 sort files and K=16 only 3 holders are built.
                FileInfoHolder[] fileInfoHolders = new FileInfoHolder[localKWayMerge];
                // The keys are the current head records of the inputs, kept in sorted order. Each
                // value lists the input indices whose head compares equal to that key, so equal
                // heads from several files share one entry.
                var dictionaryByData = new SortedDictionary<T, List<int>>();
                var indexOfMinNumber = 0;

                MostRecentCorruptInputFile = null;

                if (0 < CountSortFiles)
                {
                    for (var i = 0; i < localKWayMerge; i++)
                    {
                        fileInfoHolders[i] = new FileInfoHolder(localRecordsToPrefetch, log: logger);
                    }

                    binaryFileMerge = new BinaryFile() { Log = logger, Options = FileOptions.SequentialScan };
                }

                // When used files are kept, the starting set is recorded by full name so it
                // survives the deletions below.
                if (!doDeleteUsedMergeSortFiles)
                {
                    lock (_lockMergeFileSort)
                    {
                        dictionaryTest = new Dictionary<string, bool>(_listSortFiles.Count + 1);

                        foreach (var file in _listSortFiles)
                        {
                            dictionaryTest.Add(file.FullName, true);
                        }
                    }
                }

                try
                {
                    while (true)
                    {
                        FilePositionRecord firstBatchFilePosition = null;
                        var countRecordsInBatch = 0;
                        long fileFirstPosBatchId = 0;
                        int countMergeFiles;
                        long fileBytesLength;
                        List<int> indicesForSameNumberList;
                        long mergeFileSortSourceBytes;

                        lock (_lockMergeFileSort)
                        {
                            var countSortFiles = CountSortFiles;
                            countMergeFiles = Math.Min(countSortFiles, localKWayMerge);
                            // The positions index is only written on the pass that merges every
                            // remaining file into one. With 20 files and K=16 the first pass gives
                            // false: 16 files are merged and 5 remain. The second pass merges
                            // those 5 and gives true.
                            _isFinalWrite = (countSortFiles == countMergeFiles);

                            if (countSortFiles <= 0)
                                break;

                            // Smallest files go first, so small spills are merged together before
                            // large files are read again. The indices 0..countMergeFiles-1 used
                            // below, and the RemoveRange after the merge, both depend on this
                            // order.
                            SortFilesBySize();    // Sorted files ascending to write out files from least to most fully composed.

                            // Fetch the sort data from the sort files.
                            Parallel.For(0, countMergeFiles, _parallelOptions, i => fileInfoHolders[i].SetFileInfoAndPrefetch(_listSortFiles[i].FullName));
                        }

                        loggerTimerMerge.Title = string.Format(CultureInfo.InvariantCulture, "{0} - merge={1:d5}", message, Interlocked.Increment(ref _countMerges));
                        loggerTimerMerge.Start();

                        // Initialize MinNumberList and IndicesForSameNumberDictionary with data
                        // Stores all the minimum numbers in current iteration, similar to FindMinimumElementInKSortedArrays
                        // See { http://www.geeksforgeeks.org/merge-k-sorted-arrays/ } as an example of the algorithm used.
                        countCompare = 0;
                        countDedupe = 0;
                        fileBytesLength = 0;

                        // This seeds the ordered dictionary with the first record of each input.
                        // Files whose first records are equal end up sharing one index list.
                        for (var i = 0; i < countMergeFiles; i++)
                        {
                            // Read a value from the file and put it as the min value in the list.
                            var nextValue = fileInfoHolders[i].GetNextData();

                            if (!dictionaryByData.TryGetValue(nextValue, out indicesForSameNumberList))
                            {
                                dictionaryByData[nextValue] = new List<int>(1) { i };
                            }
                            else
                            {
                                indicesForSameNumberList.Add(i);
                            }

                            fileBytesLength += _listSortFiles[i].Length;
                        }

                        #region Write Multiway Heap Merge Results FROM Memory TO Disk To Intermediate Merge File
                        // Write multiway heap merge results from memory to disk to intermediate merge file.
                        // See { http://www.geeksforgeeks.org/merge-k-sorted-arrays/ } as an example of the algorithm used.
                        binaryFileMerge.OpenWrite(GetMergeFileName(Interlocked.Increment(ref _countFiles)));
                        // The output is preallocated to the summed input length. Dropped
                        // duplicates can make this an upper bound rather than the exact size.
                        binaryFileMerge.SetLength(fileBytesLength);    // Ensure we set the file length first to prevent any fragmentation.
                        var binaryFilePositionsNext = OpenFilePositions();
                        while (dictionaryByData.Count != 0)
                        {
                            // The first entry of the sorted dictionary is the smallest current
                            // head across all inputs.
                            var firstKeyValuePair = dictionaryByData.First();
                            indicesForSameNumberList = firstKeyValuePair.Value;
                            // The last index in the list is taken. When duplicates are kept, only
                            // that input is removed and advanced, and the others stay under the
                            // same key.
                            indexOfMinNumber = indicesForSameNumberList[indicesForSameNumberList.Count - 1];
                            numberMin = fileInfoHolders[indexOfMinNumber].GetNextData();
                            // The batch position is recorded before the write, so it holds the
                            // stream offset where this record starts.
                            WriteFilePositions(binaryFilePositions: binaryFilePositionsNext, binaryFileData: binaryFileMerge, itemToWrite: numberMin, countRecordsInBatch: ref countRecordsInBatch, batchFilePosition: ref firstBatchFilePosition, prevBatchId: ref fileFirstPosBatchId);
                            binaryFileMerge.WriteData(numberMin);
                            countRecordsInBatch++;

                            // If stripping duplicates, remove all of them, else just remove one occurrence this indicates.
                            if (doStripDuplicates)
                            {
                                // When stripping, one copy is written and the whole key is
                                // dropped. Every input that held that value is then advanced. With
                                // 3 inputs sharing the value, 2 are counted as dedupes.
                                dictionaryByData.Remove(numberMin);
                                countDedupe += (indicesForSameNumberList.Count - 1);
                            }
                            else
                            {
                                if (indicesForSameNumberList.Count == 1)
                                {
                                    dictionaryByData.Remove(numberMin);
                                }
                                else
                                {
                                    indicesForSameNumberList.RemoveAt(indicesForSameNumberList.Count - 1);
                                    // The list is swapped for a one-element list so the loop below
                                    // advances only the input whose record was just written. The
                                    // others keep their place under the existing key.
                                    indicesForSameNumberList = new List<int>(1) { indexOfMinNumber };
                                }
                            }

                            // Each advanced input puts its new head back into the dictionary. An
                            // input that returns false is exhausted and simply drops out, and the
                            // loop ends when no heads remain.
                            foreach (var indexOfNextNumber in indicesForSameNumberList)
                            {
                                if (fileInfoHolders[indexOfNextNumber].TryReadGetNextData(out var nextData))
                                {
                                    // If a new datum is found, add it to the tracking dictionary, else add it as a new key.
                                    if (!dictionaryByData.TryGetValue(nextData, out indicesForSameNumberList))
                                    {
                                        indicesForSameNumberList = new List<int>();
                                        dictionaryByData[nextData] = indicesForSameNumberList;
                                    }

                                    indicesForSameNumberList.Add(indexOfNextNumber);
                                    // This is an estimate of the comparisons the ordered insert
                                    // costs, shown in the log only. With 16 live keys it adds
                                    // ceil(ln 16) = 3.
                                    countCompare += (int)Math.Ceiling(Math.Log(dictionaryByData.Count));
                                }
                            }
                        }

                        // A null item flushes the last open batch record into the positions file.
                        if (binaryFilePositionsNext != null)
                            WriteFilePositions(binaryFilePositions: binaryFilePositionsNext, binaryFileData: binaryFileMerge, itemToWrite: default(T), countRecordsInBatch: ref countRecordsInBatch, batchFilePosition: ref firstBatchFilePosition, prevBatchId: ref fileFirstPosBatchId);
                        #endregion Write Multiway Heap Merge Results FROM Memory TO Disk To Intermediate Merge File

                        // Delete the sort files that were just used, earning some relief for disk use and other subsequent search efforts.
                        mergeFileSortSourceBytes = 0;

                        for (var i = 0; i < countMergeFiles; i++)
                        {
                            var fileInfoHolder = fileInfoHolders[i];
                            var mergeFileSortSource = fileInfoHolder.BinaryFile;
                            mergeFileSortSourceBytes += mergeFileSortSource.CountBytes;

                            // When used files are kept, only files outside the original set are
                            // deleted, so intermediate merge outputs are still removed.
                            if (dictionaryTest == null || !dictionaryTest.ContainsKey(mergeFileSortSource.Name))
                            {
                                FileUtility.DeleteSafe(mergeFileSortSource.Name);
                            }
                        }

                        Interlocked.Add(ref _countBytes, mergeFileSortSourceBytes + binaryFileMerge.CountBytes);
                        countFilesProcessed += binaryFileMerge.CountRecords;
                        countCompareTotal += countCompare;
                        countDedupesTotal += countDedupe;
                        binaryFileMerge.Close();
                        binaryFilePositionsNext?.Close();
                        loggerTimerMerge.Counter = binaryFileMerge.CountRecords;
                        loggerTimerMerge.Suffix = string.Format(CultureInfo.InvariantCulture, "compares={0:n0}", countCompare);

                        if (0L < countDedupe)
                            loggerTimerMerge.Suffix += string.Format(CultureInfo.InvariantCulture, "; dedupes={0:n0}", countDedupe);

                        loggerTimerMerge.Stop();

                        lock (_lockMergeFileSort)
                        {
                            // If we got here, then we must have processed the files properly, so delete the used ones.
                            _listSortFiles.RemoveRange(0, countMergeFiles);

                            // Re add the file we just created and loop back if there are more files.
                            AddInternal(binaryFileMerge.Name);

                            // Go back and do more if we did not finish.
                            if (CountSortFiles == 1)
                                break;
                        }
                    }

                    // Produce the final file when sorting in the foreground, or when a requested final sort has no remaining items in the background.
                    if (isForeground || (_eventSort.WaitOne(0) && CountItemsBackground == 0))
                    {
                        doLoop = false;

                        // We have reached the point of only having one sort file left, which becomes the final file.
                        lock (_lockMergeFileSort)
                        {
                            // Now read the final sort file and either compress it or not before writing it to the requested location.
                            var sourceFileName = _listSortFiles[0].FullName;

                            // The file is compressed beside the source and the uncompressed copy
                            // is deleted before the copy to the final name. This gives the .gz
                            // form that GetMergeFileNameFinal returns.
                            if (_isCompressed)
                            {
                                var sourceFileNameTemp = sourceFileName + ".gz";
                                CompressionUtility.CompressFile(sourceFileName, sourceFileNameTemp, logger);
                                FileUtility.DeleteSafe(sourceFileName);
                                sourceFileName = sourceFileNameTemp;
                            }

                            FileUtility.Copy(sourceFileName, fileSortOutput, true, true, false, logger);
                            _listSortFiles.Clear();

                            if (!isForeground)
                                _eventSortIsDone.Set();
                        }
                    }

                    // This is restored so the next ordinary spill, made with no threshold
                    // pressure, writes a positions index again.
                    _isFinalWrite = true;

                    if (0 < countFilesProcessed || !doLoop)
                    {
                        loggerTimerMergeTotal.Counter = countFilesProcessed;

                        if (0 < countCompareTotal)
                            loggerTimerMergeTotal.Suffix = string.Format(CultureInfo.InvariantCulture, "compares_total={0:n0}", countCompareTotal);

                        if (0 < countDedupesTotal)
                            loggerTimerMergeTotal.Suffix += string.Format(CultureInfo.InvariantCulture, "; dedupes_total={0:n0}", countDedupesTotal);

                        loggerTimerMergeTotal.Stop();
                    }
                }
                catch (Exception ex)
                {
                    // Save the processing exception so that a subsequent delete and throw doesn't create its own.
                    // This also allows us to provide this contextual error at a step above where it was originally encountered.
                    foreach (var fileInfoHolder in fileInfoHolders)
                    {
                        // The first holder whose read threw is reported through
                        // MostRecentCorruptInputFile.
                        if (fileInfoHolder.ErrorFlag)
                        {
                            MostRecentCorruptInputFile = fileInfoHolder.BinaryFile?.Name;
                            break;
                        }
                    }

                    savedEx = ex;

                    // Clean up and rethrow the error after the finally gets called.
                    throw;
                }
                finally
                {
                    // Close all files, delete all processed merge sort files, and reset data structures.
                    foreach (var fileInfoHolder in fileInfoHolders)
                    {
                        fileInfoHolder?.BinaryFile?.Close();
                    }

                    binaryFileMerge?.Close();

                    // Delete the output file on an exception to keep from having a false merge file output state.
                    if (savedEx != null)
                        FileUtility.DeleteSafe(binaryFileMerge.Name);

                    lock (_lockMergeFileSort)
                    {
                        // Delete all old directory files if requested/not done already.
                        _hasDeleteOldSortDirectoryFilesIfNotDoneAlreadyOccurred = false;
                    }
                }
            }

            return doLoop;
        }
        #endregion Private and Protected Methods
    }
    #endregion Class - MergeFileSort
}
