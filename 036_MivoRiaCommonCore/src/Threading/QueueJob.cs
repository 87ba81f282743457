using System;
using System.Collections.Generic;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;


namespace MivoRia.Common.Core.Threading
{
	/// <summary>
	/// Keeps a queue of records in memory and saves it to a compressed binary file on each run
	/// after the first; it is read at initialization and written at termination.
	/// </summary>
	public class QueueJob<T> : Job where T : class, IBinaryReaderWriter, new()
	{
		#region Constructor, Destructor, Initialization & Termination

		/// <summary>
		/// No file name is set, so FilePathName is null and ReadWrite does nothing.
		/// </summary>
		public QueueJob() { }

		public QueueJob(string fileName)
			: this(1, fileName, FileUtility.DirectoryCache) { }

		public QueueJob(string fileName, string dirName)
			: this(1, fileName, dirName) { }

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="currentVersion">Current data format version to handle.</param>
			/// <param name="fileName">Name of input/output file.</param>
			/// <param name="dirName">Name directory of input/output file.</param>
		public QueueJob(byte currentVersion, string fileName, string dirName, bool holdLockWhileWriting = true)
		{
			CurrentVersion = currentVersion;
			FileName = fileName;
			DirectoryName = dirName;
			HoldLockWhileWriting = holdLockWhileWriting;
		}

		#endregion

		#region Public Members

		protected Queue<T> _queueData = new Queue<T>();
		
		/// <summary>
		/// Number of elements in the Queue.
		/// </summary>
		public int Count { get { lock (_lockQueue) return _queueData.Count; } }

		/// <summary>
		/// Version of file being read by.
		/// </summary>
		public byte CurrentVersion
		{
			get { return _currentVersion; }
			protected set {	_currentVersion = BaseVersionedData.VersionLimits.Validate(value); }
		}

		/// <summary>
		/// Output directory for the data queue file.
		/// </summary>
		public string DirectoryName
		{
			// Unlike ListJob, there is no fallback directory; a null directory means no path and
			// no file access.
			get { return _dirName; }
			protected set {
				ConfigParameter.SetMember(ref _dirName, value, 255,
					"QueueJob." + nameof(DirectoryName),
					ConfigParameter.SetMemberOptions.ThrowException | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString);
			}
		}

		/// <summary>
		/// Name of data queue file.
		/// </summary>
		public string FileName
		{
			get { return _fileName; }
			protected set {
				ConfigParameter.SetMember(ref _fileName, value, 255,
					"QueueJob." + nameof(FileName),
					ConfigParameter.SetMemberOptions.ThrowException | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString);
			}
		}

		/// <summary>
		/// Full path and file name of the data file.
		/// </summary>
		public string FilePathName { get { return _dirName != null && _fileName != null ? FileUtility.ConcatenateDirectoryAndFile(_dirName, _fileName) : null; } }

		/// <summary>
		/// Full path and file name of the backup data file.
		/// </summary>
		public string FilePathNameBak { get { string f = FilePathName; return f != null ? f + ".bak" : null; } }

		protected object _lockQueue = new object();

		/// <summary>
		/// Gets whether or not it is the first iteration of the job.
		/// </summary>
		public bool IsFirstIteration { get { return _isFirstIteration; } }


		/// <summary>
		/// Gets or sets a value indicating whether the lock for the QueueData will be held while writing the file to disk.
		/// When true, the ReadWrite time will be longer but other threads attempting to access the data (Add, Count, GetQueueData, etc.)
		/// will have to wait until the file is finished writing. If the file is locked by another app, the ReadWrite will fail and will
		/// be attempted on the next iteration.
		/// </summary>
		public virtual bool HoldLockWhileWriting { get; private set; } = true;

		/// <summary>
		/// Gets or sets a boolean value used for the QueueJob to read in a backup file of the data if it finds the original to be corrupt. Default is true.
		/// </summary>
		public bool ReadFromBackupOnCorruption { get; set; } = true;

		/// <summary>
		/// Performs this job's work by saving the queue's data to the file.
		/// </summary>
		/// <returns>True if successful, false otherwise.</returns>
		public override bool DoWork()
		{
			// The first run skips the write because Initialize has just loaded the file.
			if (!_isFirstIteration)
				ReadWrite(false);
			else
				_isFirstIteration = false;
			return true;
		}

		public virtual void ReadWrite(bool read)
		{
			string fp = FilePathName;
			// The save is always compressed here, unlike ListJob, where it follows IsCompressed.
			if (fp != null)
				BinaryFile.ReadWrite(read, _currentVersion, fp, _queueData, true, true, Log,
					_lockQueue, ReadFromBackupOnCorruption, HoldLockWhileWriting);
		}

		/// <summary>
		/// Initializes the QueueJob by reading in the file if it exists.
		/// </summary>
		protected override void Initialize()
		{
			try
			{
				ReadWrite(true);
			}
			catch (Exception e)
			{
				ILogger log = Log;
				string message = Logger.GetExceptionMessageWithAdditionalInfoClassName(e, this);
				// A load failure only gets logged, so the job starts with whatever the queue
				// holds; it is logged as a warning when an app type is set and as an error
				// otherwise.
				if (AutoInstall.AppType != default)
					log?.Warn(message);
				else
					log?.Error(message);
			}
			base.Initialize();
		}

		/// <summary>
		/// Terminates the QueueJob by writing the queues's data to the file before deallocation.
		/// </summary>
		protected override void Terminate()
		{
			try
			{
				// Saves the remaining queue before shutdown; a failure is logged and does not
				// block termination.
				ReadWrite(false);
			}
			catch (Exception e)
			{
				Log?.Warn(Logger.GetExceptionMessageWithAdditionalInfoClassName(e, this));
			}
			base.Terminate();
		}

		/// <summary>
		/// Clears all elements from the queue.
		/// Classes that inherit from this class must increment CurrentVersion to make sure the 
		/// garbage data doesn't get read back.
		/// </summary>
		public virtual void Clear()
		{
			lock (_lockQueue)
			{
				if (0 < _queueData.Count)
					_queueData.Clear();
			}
		}


		/// <summary>
		/// Removes and returns the item from the beginning of the queue.
		/// </summary>
		public virtual T Dequeue()
		{
			T item = default(T);
			lock (_lockQueue)
			{
				// An empty queue returns null instead of throwing.
				if (0 < _queueData.Count)
					item = _queueData.Dequeue();
			}
			return item;
		}

		/// <summary>
		/// Add a new item to the end of the queue.
		/// </summary>
		/// <param name="item">Item to add to the queue.</param>
		public virtual void Enqueue(T item)
		{
			// Nulls are rejected so every queued entry can be serialized.
			if (item == null)
				throw new ArgumentNullException("item");
			lock (_lockQueue)
				_queueData.Enqueue(item);
		}

		/// <summary>
		/// Only used for testing porpoises.
		/// It was having to be public, so I made it have a long name with UnitTest in it (this should be 
		/// a CTRL+F'able unique string)
		/// </summary>
		public Queue<T> GetQueueDataForUnitTest() { return _queueData; }

		#endregion

		#region Non-Public Members

		private bool _isFirstIteration = true;

		/// <summary>
		/// Object backing for the property: CurrentVersion.
		/// </summary>
		private byte _currentVersion = 1;

		/// <summary>
		/// Private variable object backing the DirectoryName property.
		/// </summary>
		private string _dirName;

		/// <summary>
		/// Private variable object backing the FileName property.
		/// </summary>
		private string _fileName;

		#endregion
	}
}
