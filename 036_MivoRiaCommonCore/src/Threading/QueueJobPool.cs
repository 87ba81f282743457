/*
 * Keeps a bounded first-in, first-out queue of TData items for a job pool and saves it to a binary
 * file so it outlasts restarts. Initialize loads the file into the queue. DoWork rewrites the file
 * whenever an enqueue or dequeue has set the changed flag, and Terminate writes it one last time.
 * Every access to the queue and the changed flag goes through _lockQueue. When an enqueue finds
 * the queue full, the oldest items are removed and passed to HandleOverflowDequeuedItem, and the
 * pool is then resumed to process the new work.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Threading
{
    public class QueueJobPool<TData, TJob> : JobPool<TJob>
    where TData : class, IBinaryReaderWriter, new() where TJob : Job, new()
    {
        /// <summary>
        /// Shared bounds for MaxQueueSize; its DefaultInt gives the starting size of each pool.
        /// </summary>
        protected static readonly ConfigParameterIntegerLimits ParameterMaxQueueSizeLimits = new ConfigParameterIntegerLimits(1000L * 10L, 1L, 1000L * 1000L);

        /// <summary>
        /// Guards _queueData, _hasQueueChanged and _maxQueueSize for all readers and writers.
        /// </summary>
        protected object _lockQueue = new object();
        protected Queue<TData> _queueData = new Queue<TData>();

        /// <summary>
        /// Set by every enqueue and dequeue, and cleared by the write path of ReadWrite, so DoWork
        /// only writes the file when something changed.
        /// </summary>
        private bool _hasQueueChanged = false;
        private bool _isCompressed = true;
        private string _dirName;
        private string _fileName;
        private byte _currentVersion = 1;
        private int _maxQueueSize = ParameterMaxQueueSizeLimits.DefaultInt;

        public int CountQueue
        {
            get
            {
                lock (_lockQueue)
                {
                    return (_queueData.Count);
                }
            }
        }

        public int CountQueueAvailableCapacity
        {
            get
            {
                lock (_lockQueue)
                {
                    // Clamped at zero because a list enqueue can push the count past the maximum.
                    return (Math.Max(0, _maxQueueSize - _queueData.Count));
                }
            }
        }

        public byte CurrentVersion
        {
            get { return (_currentVersion); }
            protected set { _currentVersion = BaseVersionedData.VersionLimits.Validate(value); }
        }

        public string DirectoryName
        {
            get { return (_dirName); }
            protected set
            {
                ConfigParameter.SetMember(ref _dirName, value, 255, 
                    "QueueJobPool.DirectoryName", ConfigParameter.SetMemberOptions.ThrowException | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString);
            }
        }

        public string FileName
        {
            get { return (_fileName); }
            protected set
            {
                ConfigParameter.SetMember(ref _fileName, value, 255,
                    "QueueJobPool.FileName", ConfigParameter.SetMemberOptions.ThrowException | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString);

                // Name takes the text before the first dot, so "jobs.dat" gives "jobs". If there
                // is no dot, or the dot comes first as in ".dat", the whole file name is used.
                int index = (_fileName != null) ? _fileName.IndexOf('.') : -1;

                Name = (0 < index) ? (_fileName.Substring(0, index)) : (_fileName);
            }
        }

        public string FilePathName
        {
            // Null until both the directory and the file name are set, and ReadWrite then does
            // nothing.
            get { return ((_dirName != null) && (_fileName != null) ? FileUtility.ConcatenateDirectoryAndFile(_dirName, _fileName) : null); }
        }

        public string FilePathNameBak
        {
            get
            {
                string s = FilePathName;

                return (s != null ? s + ".bak" : null);
            }
        }

        public bool HasQueueChanged
        {
            get { lock (_lockQueue) { return (_hasQueueChanged); } }
            protected set { lock (_lockQueue) { _hasQueueChanged = value; } }
        }

        public bool IsCompressed { get { return (_isCompressed); } protected set { _isCompressed = value; } }
        public bool IsQueueFilled { get { lock (_lockQueue) { return (_maxQueueSize <= _queueData.Count); } } }

        public int MaxQueueSize { get { lock (_lockQueue) { return (_maxQueueSize); } } set { lock (_lockQueue) { _maxQueueSize = ParameterMaxQueueSizeLimits.Validate(value); } } }

        public QueueJobPool() : base() { }

        public QueueJobPool(string fileName)
            : this(1, fileName, FileUtility.DirectoryCache, 1, (string)null) { }

        public QueueJobPool(string fileName, string dirName)
            : this(1, fileName, dirName, 1, (string)null) { }

        public QueueJobPool(byte currentVersion, string fileName, string dirName)
            : this(currentVersion, fileName, dirName, 1, (string)null) { }

        public QueueJobPool(string fileName, string dirName, int maxParallelJobs)
            : this(1, fileName, dirName, maxParallelJobs, (string)null) { }

        public QueueJobPool(byte currentVersion, string fileName, int maxParallelJobs)
            : this(currentVersion, fileName, FileUtility.DirectoryCache, maxParallelJobs, (string)null) { }

        public QueueJobPool(byte currentVersion, string fileName, string dirName, int maxParallelJobs)
            : this(currentVersion, fileName, dirName, maxParallelJobs, null) { }

        public QueueJobPool(string fileName, string dirName, int maxParallelJobs, string connectionString)
            : this(1, fileName, dirName, maxParallelJobs, connectionString) { }

        /// <summary>
        /// Every other non-default constructor ends here. The version and names go through their
        /// validating setters, which throw on null or empty names.
        /// </summary>
        public QueueJobPool(byte currentVersion, string fileName, string dirName, int maxParallelJobs, string connectionString)
            : base(null, maxParallelJobs, connectionString)
        {
            CurrentVersion = currentVersion;
            FileName = fileName;
            DirectoryName = dirName;
        }

        protected override void Initialize()
        {
            // Loads the saved queue before the base initialization runs.
            try { ReadWrite(true); }
            catch (Exception e)
            {
                // A file that can't be read is only logged, so the pool still starts, with
                // whatever queue state the read left. It is logged as an error when no application
                // type is set and as a warning otherwise.
                string s = Logger.GetExceptionMessageWithAdditionalInfoClassName(e, this, true, true);

                switch (AutoInstall.AppType)
                {
                    case AutoInstall.ApplicationType.None: Log?.Error(s); break;
                    default: Log?.Warn(s); break;
                }
            }

            base.Initialize();
        }

        protected override void DoWork()
        {
            // A snapshot is written only after the queue has changed. An enqueue during the write
            // sets the flag again and is saved on a later pass.
            if (HasQueueChanged) { ReadWrite(false); }
        }

        protected override void Terminate()
        {
            // The final save is made before the base shutdown, and a failure is only logged, so
            // termination continues.
            try { ReadWrite(false); }
            catch (Exception e) { Log?.Warn(Logger.GetExceptionMessageWithAdditionalInfoClassName(e, this, true, true)); }

            base.Terminate();
        }

        /// <summary>
        /// Called under _lockQueue with each item evicted to make room; overrides must not expect
        /// to reach the queue from another thread meanwhile.
        /// </summary>
        protected virtual void HandleOverflowDequeuedItem(TData item) { }

        public virtual TData Dequeue()
        {
            // Returns null when the queue is empty; only an actual removal marks the queue as
            // changed.
            TData item = default(TData);

            lock (_lockQueue)
            {
                if (0 < _queueData.Count)
                {
                    item = _queueData.Dequeue();
                    _hasQueueChanged = true;
                }
            }

            return (item);
        }

        public TData[] CopyItems()
        {
            // The array is a snapshot, so callers can enumerate it without holding the lock.
            lock (_lockQueue) { return (_queueData.ToArray()); }
        }

        public void ClearQueue()
        {
            lock (_lockQueue) { _queueData.Clear(); }
        }

        public bool Enqueue(TData item)
        {
            return (Enqueue(item, true));
        }

        public int Enqueue(IList<TData> listItems)
        {
            return (Enqueue(listItems, true));
        }

        public virtual int Enqueue(IList<TData> listItems, bool doResume)
        {
            int nEnqueued = 0;
            int count = (listItems != null) ? (listItems.Count) : (0);

            if (0 < count)
            {
                // Evicts until fewer than offset items remain. With a maximum of 10, 8 queued and
                // 5 incoming, offset is 5, so 4 old items go and the queue ends at 9. If the list
                // is as large as the maximum, offset is 0 and the whole queue is emptied, and
                // adding the list can then exceed the maximum.
                int offset = Math.Max(0, _maxQueueSize - count);

                lock (_lockQueue)
                {
                    while ((0 < _queueData.Count) && (offset <= _queueData.Count))
                    {
                        HandleOverflowDequeuedItem(_queueData.Dequeue());
                    }

                    for (int i = 0; i < count; ++i)
                    {
                        // Null entries are skipped, but room was still made for them above.
                        TData item = listItems[i];

                        if (item != null)
                        {
                            _queueData.Enqueue(item);
                            ++nEnqueued;
                        }
                    }

                    if (0 < nEnqueued) { _hasQueueChanged = true; }
                    else if (doResume) { doResume = false; }
                }

                if (doResume) Resume();
            }

            return (nEnqueued);
        }

        public virtual bool Enqueue(TData item, bool doResume)
        {
            return (Enqueue(item, doResume, false));
        }

        /// <summary>
        /// Similar to Enqueue(item) but does not enqueue when the queue is filled.
        /// </summary>
        /// <param name="item">the item to enqueue</param>
        /// <returns>true if successfully enqueued, false if <b>FULL</b><br></br><br></br>
        ///          for other errors, exceptions will be thrown.</returns>
        public bool EnqueueIfQueueNotFilled(TData item, bool doResume)
        {
            return (Enqueue(item, doResume, true));
        }

        #region -- Serialization --
        public virtual void ReadWrite(bool read)
        {
            string filePathName = FilePathName;
            ILogger log = Log;
            List<TData> items = null;

            if (filePathName != null)
            {
                // The header carries the version and item count written with the items.
                BaseFileHeader fileHeader = new BaseFileHeader();

                if (read == false)
                {
                    fileHeader.Version = _currentVersion;

                    lock (_lockQueue)
                    {
                        fileHeader.Count = _queueData.Count;

                        // Items are copied under the lock and the flag is cleared there, so the
                        // slow file write happens outside the lock and the queue stays usable
                        // meanwhile.
                        items = new List<TData>(1 + _queueData.Count);

                        foreach (TData item in _queueData) { items.Add(item); }

                        _hasQueueChanged = false;
                    }
                    
                    BinaryFile.Serialize(filePathName, fileHeader, items, _isCompressed, true, log);
                }
                else
                {
                    // If the file is missing, items stays null and the queue below is simply
                    // emptied.
                    if (File.Exists(filePathName)) { BinaryFile.Deserialize(filePathName, fileHeader, ref items, _isCompressed, log, false, 0); }

                    lock (_lockQueue)
                    {
                        // A read replaces the queue contents rather than adding to them.
                        _queueData.Clear();

                        if (items != null) { foreach (TData item in items) { _queueData.Enqueue(item); } }
                    }
                }
            }
        }
        #endregion
        #region -- RunTime --
        private bool Enqueue(TData item, bool doResume, bool addOnlyIfNotFull)
        {
            // Null items are rejected without touching the queue or resuming.
            if (item == null) return false;

            bool enqueued = true;

            lock (_lockQueue)
            {
                // Checked inside the lock so the fullness test and the enqueue can't be split by
                // another thread.
                if (addOnlyIfNotFull && IsQueueFilled) return false;

                // Evicts the oldest items until there is room for exactly one more, so the count
                // never passes the maximum here.
                while (_maxQueueSize <= _queueData.Count)
                {
                    HandleOverflowDequeuedItem(_queueData.Dequeue());
                }

                _queueData.Enqueue(item);
                _hasQueueChanged = true;
            }

            // Resumed outside the lock so the pool's workers are not started while the queue is
            // held.
            if (doResume) Resume();

            return (enqueued);
        }
        #endregion
    }
}
