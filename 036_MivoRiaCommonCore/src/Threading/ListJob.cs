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
	/// Keeps a bounded list of records in memory and saves it to a binary file on each run after
	/// the first; the file is read once at initialization and written again at termination.
	/// </summary>
	public class ListJob<T> : Job where T : class, IBinaryReaderWriter, new()
	{
		#region Constructor, Destructor, Initialization & Termination

		public ListJob()
		{
			// Capacity comes from the field default because no size argument is taken here;
			// FileName is left null, so FilePathName is null and ReadWrite does nothing.
			_listData = new List<T>(_maxListSize);
		}

		public ListJob(string fileName)
			: this(1, fileName, FileUtility.DirectoryCache, 0) { }
		
		public ListJob(string fileName, string dirName)
			: this(1, fileName, dirName, 0) { }

		public ListJob(byte currentVersion, string fileName, string dirName)
			: this(currentVersion, fileName, dirName, 0) { }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="currentVersion">Current data format version to handle.</param>
		/// <param name="fileName">Name of input/output file.</param>
		/// <param name="dirName">Name directory of input/output file.</param>
		/// <param name="maxListSize">Maximum List size.</param>
		public ListJob(byte currentVersion, string fileName, string dirName, int maxListSize)
			: this(currentVersion, fileName, dirName, maxListSize, 0, true) { }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="currentVersion">Current data format version to handle.</param>
		/// <param name="fileName">Name of input/output file.</param>
		/// <param name="dirName">Name directory of input/output file.</param>
		public ListJob(byte currentVersion, string fileName, string dirName, int maxListSize,
			int maxListSizeReductionPct, bool holdLockWhileWriting = true)
		{
			CurrentVersion = currentVersion;
			FileName = fileName;
			DirectoryName = dirName;
			HoldLockWhileWriting = holdLockWhileWriting;
			// Zero or a negative value keeps the default size of 1000; a positive value is clamped
			// to the limits from 10 to 10,000,000.
			if (0 < maxListSize)
				MaxListSize = maxListSize;
			if (0 < maxListSizeReductionPct)
				MaxListSizeReductionPercentage = maxListSizeReductionPct;
			// Built after MaxListSize is set so that the initial capacity matches the chosen
			// maximum.
			_listData = new List<T>(_maxListSize);
		}

		#endregion

		#region Public Members

		public int Count
		{
			get
			{
				lock (_lockList)
					return _listData.Count;
			}
		}

		public byte CurrentVersion
		{
			get
			{
				return _currentVersion;
			}
			protected set
			{
				_currentVersion = BaseVersionedData.VersionLimits.Validate(value);
			}
		}

		public string DirectoryName
		{
			get
			{
				// Falls back to the cache directory for reading, but FilePathName uses the raw
				// field, so a null directory still gives no path.
				return _dirName ?? FileUtility.DirectoryCache;
			}
			protected set
			{
				ConfigParameter.SetMember(ref _dirName, value, 255,
					"ListJob." + nameof(DirectoryName),
					ConfigParameter.SetMemberOptions.ThrowException |
						ConfigParameter.SetMemberOptions.PreventNullOrEmptyString);
			}
		}

		public string FileName
		{
			get
			{
				return _fileName;
			}
			protected set
			{
				ConfigParameter.SetMember(ref _fileName, value, 255,
					"ListJob." + nameof(FileName),
					ConfigParameter.SetMemberOptions.ThrowException |
						ConfigParameter.SetMemberOptions.PreventNullOrEmptyString);
			}
		}

		public string FilePathName
		{
			get
			{
				// Either part being null means no file is used, and ReadWrite skips the disk
				// entirely.
				return _dirName != null && _fileName != null
					? FileUtility.ConcatenateDirectoryAndFile(_dirName, _fileName)
					: null;
			}
		}

		public string FilePathNameBak
		{
			get
			{
				string f = FilePathName;
				return f != null ? f + ".bak" : null;
			}
		}

		protected object _lockList = new object();

		public bool IsFirstIteration
		{
			get
			{
				return _isFirstIteration;
			}
			protected set
			{
				_isFirstIteration = value;
			}
		}

		public IList<T> ListData
		{
			get
			{
				// Returns a copy taken under the lock, so callers can enumerate it while other
				// threads add or remove.
				lock (_lockList)
					return _listData != null
						? new List<T>(_listData)
						: null;
			}
		}

		public int MaxListSize
		{
			get
			{
				lock (_lockList)
					return _maxListSize;
			}
			set
			{
				lock (_lockList)
					_maxListSize =
						ParameterMaxListSizeLimits.Validate(value);
			}
		}

		public int MaxListSizeReductionPercentage
		{
			get
			{
				lock (_lockList)
					return _maxListSizeReductionPct;
			}
			set
			{
				lock (_lockList)
					_maxListSizeReductionPct =
						ParameterMaxListSizeReductionPercentageLimits.Validate(value);
			}
		}

		/// <summary>
		/// Gets or sets a boolean value for if the ListJob is compressed when it is written to disk. Default is true.
		/// </summary>
		public bool IsCompressed
		{
			get;
			protected set;
		} = true;

		/// <summary>
		/// Gets or sets a value indicating whether the lock for the ListData will be held while writing the file to disk.
		/// When true, the ReadWrite time will be longer but other threads attempting to access the data (Add, Count, GetListData, etc.)
		/// will have to wait until the file is finished writing. If the file is locked by another app, the ReadWrite will fail and will
		/// be attempted on the next iteration.
		/// </summary>
		public virtual bool HoldLockWhileWriting { get; private set; } = true;

		/// <summary>
		/// Gets or sets a boolean value used for the ListJob to read in a backup file of the data if it finds the original to be corrupt. Default is true.
		/// </summary>
		public bool ReadFromBackupOnCorruption { get; set; } = true;

		#region Methods

		/// <summary>
		/// Gets a ListJob element.
		/// </summary>
		public T this[int index]
		{
			get
			{
				T rval = default(T);
				lock (_lockList)
				{
					// An out-of-range index returns null instead of throwing.
					if (0 <= index && index < _listData.Count)
						rval = _listData[index];
				}
				return rval;
			}
		}

		/// <summary>
		/// Performs this job's work by saving the list's data to the file.
		/// </summary>
		/// <returns>True if successful, false otherwise.</returns>
		public override bool DoWork()
		{
			// The first run skips the write because Initialize has just read the file, so there is
			// nothing new to save yet.
			if (!_isFirstIteration)
				ReadWrite(false);
			else
				_isFirstIteration = false;
			return true;
		}

		public virtual void ReadWrite(bool read)
		{
			string fp = FilePathName;
			if (fp != null)
				BinaryFile.ReadWrite(read, _currentVersion, fp, _listData, IsCompressed, true, Log,
					_lockList, ReadFromBackupOnCorruption, HoldLockWhileWriting);
		}

		/// <summary>
		/// Initializes the ListJob by reading in the file if it exists.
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
				// A load failure only gets logged, so the job still starts with whatever the list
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
		/// Terminates the ListJob by writing the list's data to the file before deallocation.
		/// </summary>
		protected override void Terminate()
		{
			try
			{
				// Saves the final state before shutdown; a failure is logged and does not stop
				// termination.
				ReadWrite(false);
			}
			catch (Exception e)
			{
				Log?.Warn(Logger.GetExceptionMessageWithAdditionalInfoClassName(e, this));
			}
			base.Terminate();
		}

		/// <summary>
		/// Add a new item to the list.
		/// </summary>
		/// <param name="item">Item to add to the list.</param>
		public void Add(T item)
		{
			Add(item, false);
		}

		public virtual void Add(T item, bool doWrite)
		{
			// Nulls are rejected so the list never holds an entry that cannot be serialized.
			if (item == null)
				throw new ArgumentNullException("item");
			lock (_lockList)
			{
				// Remove the oldest entries from the list if we have reached the maximum size.
				if (!(_listData.Count < _maxListSize))
				{
					// Trims the oldest entries by the reduction percentage of the current count,
					// and always at least one; with 1000 items at 20% that is 200 removed, leaving
					// 801 after the add.
					int removeCount = Math.Max(1,
						(int)(((double)_listData.Count * (double)_maxListSizeReductionPct) / 100.0));
					// The oldest entries sit at the front because Add always appends at the end.
					_listData.RemoveRange(0, removeCount);
					Log?.From()?.Info($"The maximum list size ({_maxListSize}) for {typeof(T).Name} "
							+ $"has been reached (the oldest {removeCount} items have been removed).");
				}

				// Add the new item to the list.
				_listData.Add(item);

				// Write the list back to the file if desired.
				if (doWrite)
					ReadWrite(false);
			}
		}

		/// <summary>
		/// Removes the specified item from the list.
		/// </summary>
		public bool Remove(T item)
		{
			bool rval = false;

			lock (_lockList)
				rval = _listData.Remove(item);

			return rval;
		}

		/// <summary>
		/// Removes the item at the provided index from the list.
		/// </summary>
		/// <param name="index">Index of the item to remove from list.</param>
		/// <returns>Boolean if successful in removing the index from the list.</returns>
		public bool RemoveAt(int index)
		{
			bool rval = false;

			lock (_lockList)
			{
				if (0 <= index && index < _listData.Count)
				{
					_listData.RemoveAt(index);
					rval = true;
				}
			}

			return rval;
		}

		/// <summary>
		/// Removes all elements from a given index to the end of the list.
		/// </summary>
		/// <param name="indexStart">Start index of range of elements to remove from list.</param>
		public void RemoveRange(int indexStart)
		{
			lock (_lockList)
			{
				// Remove items from the list taking into consideration how the start index could either cause us to
				// get the exact list back (start index 0) or beyond it's bounds (>= count).
				int count = _listData.Count - indexStart;
				// A start index at or past Count gives a count of zero or less, so nothing is
				// removed; a negative start still reaches RemoveRange.
				if (0 < count)
					_listData.RemoveRange(indexStart, count);
			}
		}

		/// <summary>
		/// Sorts the data in the list.
		/// </summary>
		public void Sort()
		{
			lock (_lockList)
				_listData.Sort();
		}

		/// <summary>
		/// Clears the data in the list.
		/// Classes that inherit from this class must increment CurrentVersion to make sure the 
		/// garbage data doesn't get read back.
		/// </summary>
		public virtual void Clear()
		{
			lock (_lockList)
				_listData.Clear();
		}

		/// <summary>
		/// Only used for testing porpoises.
		/// It was having to be public, so I made it have a long name with UnitTest in it (this should be 
		/// a CTRL+F'able unique string)
		/// </summary>
		public List<T> GetListDataForUnitTest() { return _listData; }

		#endregion

		#endregion

		#region Non-Public Members

		/// <summary>
		/// Default 1000, allowed range 10 to 10,000,000.
		/// </summary>
		protected static readonly ConfigParameterIntegerLimits ParameterMaxListSizeLimits =
			new ConfigParameterIntegerLimits(1000, 10, 10000000);

		private bool _isFirstIteration = true;

		/// <summary>
		/// Object backing for the property: CurrentVersion.
		/// </summary>
		private byte _currentVersion = 1;

		private int _maxListSize = ParameterMaxListSizeLimits.DefaultInt;

		private int _maxListSizeReductionPct = ParameterMaxListSizeReductionPercentageLimits.DefaultInt;

		/// <summary>
		/// Protected list of all items in the list job.
		/// </summary>
		protected List<T> _listData;

		/// <summary>
		/// Private variable object backing the DirectoryName property.
		/// </summary>
		private string _dirName;

		/// <summary>
		/// Private variable object backing the FileName property.
		/// </summary>
		private string _fileName;

		/// <summary>
		/// Default 20 percent, allowed range 1 to 100.
		/// </summary>
		protected static readonly ConfigParameterIntegerLimits
			ParameterMaxListSizeReductionPercentageLimits = new ConfigParameterIntegerLimits(20, 1, 100);

		#endregion
	}
}
