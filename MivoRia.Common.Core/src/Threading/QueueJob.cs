/*
 * Keeps an in-memory queue of items and saves it to a binary file, with the file path built from a
 * directory and a file name. Initialize loads the queue with ReadWrite(true), each DoWork call
 * after the first one saves it, and Terminate saves it a final time. Enqueue, Dequeue, Clear and
 * Count all lock on _lockQueue. That same object is passed to BinaryFile, so queue changes and
 * file access share one lock.
 */
#pragma warning disable IDE0063 // Use simple 'using' statement

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;

namespace MivoRia.Common.Core.Threading
{
	/// <summary>
	/// T is limited to classes, so Dequeue returns null when the queue is empty.
	/// </summary>
	public class QueueJob<T> : Job where T : class, IBinaryReaderWriter, new()
	{
		#region Properties

		/// <summary>
		/// Passed to BinaryFile.ReadWrite on every read and write, and only the four-argument
		/// constructor can change it.
		/// </summary>
		public virtual bool HoldLockWhileWriting { get; private set; } = true;
		public bool ReadFromBackupOnCorruption { get; set; } = true;

		protected Queue<T> _queueData = new Queue<T>();
		/// <summary>
		/// Shared by every queue accessor here, and ReadWrite also hands it to BinaryFile.
		/// </summary>
		protected object _lockQueue = new object();
		public int Count
		{
			get
			{
				lock (_lockQueue)
				{
					return _queueData.Count;
				}
			}
		}

		/// <summary>
		/// Cleared by the first DoWork call, so periodic saving starts with the second call.
		/// </summary>
		private bool _isFirstIteration = true;
		public bool IsFirstIteration
		{
			get { return _isFirstIteration; }
		}

		private byte _currentVersion = (byte)1;
		public byte CurrentVersion
		{
			get { return _currentVersion; }
			// The value goes through VersionLimits.Validate before it is stored, and it is passed
			// as the version on every ReadWrite.
			protected set { _currentVersion = BaseVersionedData.VersionLimits.Validate(value); }
		}

		private string _dirName;
		public string DirectoryName
		{
			get { return _dirName; }
			protected set
			{
				// Limited to 255 characters, and throws rather than accepting a null or empty
				// name.
				ConfigParameter.SetMember
				(
					ref _dirName, value, 255,
					nameof(QueueJob<T>) + "." + nameof(DirectoryName),
					ConfigParameter.SetMemberOptions.ThrowException | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString
				);
			}
		}

		private string _fileName;
		public string FileName
		{
			get { return _fileName; }
			protected set
			{
				ConfigParameter.SetMember
				(
					ref _fileName, value, 255,
					nameof(QueueJob<T>) + "." + nameof(FileName),
					ConfigParameter.SetMemberOptions.ThrowException | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString
				);
			}
		}

		public string FilePathName
		{
			get
			{
				// Both parts are unset after the parameterless constructor, so this returns null
				// and ReadWrite then does nothing.
				if (_dirName == null || _fileName == null)
				{
					return null;
				}
				return FileUtility.ConcatenateDirectoryAndFile(_dirName, _fileName);
			}
		}

		public string FilePathNameBak
		{
			get
			{
				string filePathName = FilePathName;
				if (filePathName == null)
				{
					return null;
				}
				// For example, a path of "dir/q.dat" gives "dir/q.dat.bak".
				return filePathName + ".bak";
			}
		}

		#endregion Properties

		#region ctor

		public QueueJob() { }

		public QueueJob(string fileName)
			: this((byte)1, fileName, FileUtility.DirectoryCache, true) { }

		public QueueJob(string fileName, string dirName)
			: this((byte)1, fileName, dirName, true) { }

		public QueueJob(byte currentVersion, string fileName, string dirName, bool holdLockWhileWriting = true)
		{
			CurrentVersion = currentVersion;
			FileName = fileName;
			DirectoryName = dirName;
			HoldLockWhileWriting = holdLockWhileWriting;
		}
		#endregion ctor

		#region Methods

		public override bool DoWork()
		{
			// The first call only clears the flag: Initialize has just loaded the queue, so there
			// is nothing to write back yet.
			if (!_isFirstIteration)
			{
				ReadWrite(false);
			}
			else
			{
				_isFirstIteration = false;
			}

			return true;
		}

		public virtual void ReadWrite(bool read)
		{
			string filePathName;

			filePathName = FilePathName;
			if (filePathName != null)
			{
				BinaryFile.ReadWrite<T>(read, _currentVersion, filePathName, _queueData, true, true, Log, _lockQueue, ReadFromBackupOnCorruption, HoldLockWhileWriting);
			}
		}

		protected override void Initialize()
		{
			try
			{
				ReadWrite(true);
			}
			catch (Exception excp)
			{
				ILogger log = Log;
				string strErr = Logger.GetExceptionMessageWithAdditionalInfoClassName(excp, this, true, true);
				// A failed load is logged as a warning, or as an error in console applications.
				// Initialization then continues with whatever the queue already holds.
				if (AutoInstall.AppType != ApplicationType.Console)
				{
					log?.Warn(strErr);
				}
				else
				{
					log?.Error(strErr);
				}
			}
			base.Initialize();
		}

		protected override void Terminate()
		{
			try
			{
				// Saves the queue on shutdown, and logs any exception as a warning so
				// base.Terminate still runs.
				ReadWrite(false);
			}
			catch (System.Exception excp)
			{
				Log?.Warn(Logger.GetExceptionMessageWithAdditionalInfoClassName(excp, this, true, true));
			}
			base.Terminate();
		}

		/// <summary>
		///  Clear queue.
		/// </summary>
		public virtual void Clear()
		{
			lock (_lockQueue)
			{
				if (0 < _queueData.Count)
				{
					_queueData.Clear();
				}
			}
		}

		/// <summary>
		/// Method to dequue an item from the queue job.
		/// Return null if the queue is empty.
		/// </summary>
		/// <returns></returns>
		public virtual T Dequeue()
		{
			T retVal = default;
			lock (_lockQueue)
			{
				if (0 < _queueData.Count)
				{
					retVal = _queueData.Dequeue();
				}
			}
			return retVal;
		}

		/// <summary>
		/// Method to insert an item to the queue job.
		/// </summary>
		/// <param name="item"></param>
		public virtual void Enqueue(T item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}
			lock (_lockQueue)
			{
				_queueData.Enqueue(item);
			}
		}

		/// <summary>
		/// Method to get access to the internal Queue to unit test usage only.
		/// </summary>
		/// <returns></returns>
		public Queue<T> GetQueueDataForUnitTest()
		{
			// Returns the live queue itself, and does not take _lockQueue.
			return _queueData;
		}

		#endregion Methods
	}
}
