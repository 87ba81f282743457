/*
 * Persists collections of records as binary files, optionally GZip-compressed, with an optional
 * header written before the records. The static ReadWrite helpers guard the caller's collection
 * with an optional monitor lock and delegate to Serialize or Deserialize. Serialize opens a
 * BinaryFile for writing, writes each record through WriteData and closes it; for uncompressed
 * files, closing trims leftover bytes and rewrites a BaseFileHeader at offset 0 with the number of
 * records written. Deserialize opens the file, lets the base class read the header, then creates
 * and reads one item at a time until the header's Count is reached or the stream ends. The reader
 * and writer are created by the Open*Initialize overrides and released by the Close* overrides, so
 * Reader and Writer are only usable while the file is open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO
{
	public class BinaryFile : BaseFile
	{
		#region Constants
		/// <summary>
		/// Floor for the capacity of a dictionary that the ref Deserialize overload creates; a
		/// larger header Count plus one overrides it.
		/// </summary>
		private const int DefaultDictionaryCapacity = 1001;
		/// <summary>
		/// Floor for the capacity of a list that the ref Deserialize overload creates; a larger
		/// header Count overrides it.
		/// </summary>
		private const int DefaultListCapacity = 1000;
		#endregion

		#region Private Fields
		/// <summary>
		/// Only read while opening for reading; when above zero, the decompressing GZipStream is
		/// wrapped in a BufferedStream of this size.
		/// </summary>
		private int _bufferSizeForCompression;
		/// <summary>
		/// Set only through Data, which accepts IBinaryReaderWriter or null; it is the record that
		/// the parameterless ReadData and WriteData use.
		/// </summary>
		private IBinaryReaderWriter _binaryData;
		/// <summary>
		/// Read by ReadHeader right after opening and written by WriteHeader; CloseWrite may write
		/// it again at offset 0 with an updated Count.
		/// </summary>
		private IBinaryReaderWriter _binaryHeader;
		/// <summary>
		/// Created at open time by CreateReader. For uncompressed files opened for writing with
		/// AllowOverwrite, it shares the writer's stream.
		/// </summary>
		private BinaryReader _binaryReader;
		private BinaryWriter _binaryWriter;
		#endregion
		
		#region Public Properties
		/// <summary>
		/// Guarded by the base class lock object. The value is read when opening for reading, so it
		/// must be set before the open to have any effect.
		/// </summary>
		public int BufferSizeForCompression
		{
			get
			{
				lock (_lockObject)
					return _bufferSizeForCompression;
			}
			set
			{
				lock (_lockObject)
					_bufferSizeForCompression = value;
			}
		}

		/// <summary>
		/// Read only by CreateReader during opening, so it must be set before the file is opened.
		/// </summary>
		public bool UseFastBinaryReader { get; set; }

		/// <summary>
		/// Null until the file is opened for reading, or for writing with AllowOverwrite on an
		/// uncompressed file; CloseRead and CloseWrite set it back to null.
		/// </summary>
		public BinaryReader Reader
		{
			get { return _binaryReader; }
		}

		/// <summary>
		/// Null until OpenWriteInitialize runs and again after CloseWrite. For compressed files it
		/// writes into the GZipStream.
		/// </summary>
		public BinaryWriter Writer
		{
			get { return _binaryWriter; }
		}

		/// <summary>
		/// Any object that is not an IBinaryReaderWriter throws BinaryFileException instead of
		/// being silently ignored; null clears the record.
		/// </summary>
		public override object Data
		{
			get
			{
				return _binaryData;
			}
			set
			{
				if (value != null)
				{
					if (value is IBinaryReaderWriter)
					{
						_binaryData = value as IBinaryReaderWriter;
					}
					else
					{
						throw new BinaryFileException("The 'BinaryFile.Data' property must be set to a 'IBinaryReaderWriter' object.");
					}
				}
				else
				{
					_binaryData = null;
				}
			}
		}

		/// <summary>
		/// Same contract as Data. Only a BaseFileHeader gets its Count used by Deserialize and
		/// rewritten by CloseWrite; any other implementation is simply read and written as opaque
		/// bytes.
		/// </summary>
		public override object Header
		{
			get
			{
				return _binaryHeader;
			}
			set
			{
				if (value != null)
				{
					if (value is IBinaryReaderWriter)
					{
						_binaryHeader = value as IBinaryReaderWriter;
					}
					else
					{
						throw new BinaryFileException("The 'BinaryFile.Header' property must be set to a 'IBinaryReaderWriter' object.");
					}
				}
				else
				{
					_binaryHeader = null;
				}
			}
		}
		#endregion

		#region Constructors
		public BinaryFile()
		{
			// empty
		}

		public BinaryFile(string name)
			: base(name)
		{
			// empty
		}

		public BinaryFile(string name, bool isCompressed)
			: base(name, isCompressed)
		{
			// empty
		}

		public BinaryFile(string name, bool isCompressed, IBinaryReaderWriter data)
			: base(name, isCompressed, data, null)
		{
			// empty
		}

		public BinaryFile(string name, bool isCompressed, IBinaryReaderWriter data, IBinaryReaderWriter header)
			: base(name, isCompressed, data, header)
		{
			// empty
		}
		#endregion

		#region Static Serialize Methods
		/// <summary>
		/// Saves or loads a whole list. On write, header.Count is set from list.Count before
		/// serializing, because only uncompressed seekable files get their header rewritten at
		/// close; compressed files keep this value. On read, the file is loaded into a separate
		/// list first and only the clear-and-fill of the caller's list runs under lockValue. A null
		/// lockValue means no locking at all.
		/// </summary>
		public static void ReadWrite<T>(bool read, byte headerVersion, string filePath, IList<T> list, bool isCompressed,
			bool backupPreviousFile, ILogger log, object lockValue, bool allowReadFromBackup = false, bool holdLockWhileWriting = true)
				where T : class, IBinaryReaderWriter, new()
		{
			if (filePath == null)
				throw new ArgumentNullException("filePath");

			BaseFileHeader header = new BaseFileHeader();
			List<T> readList = null;

			if (!read) // Write
			{
				// With holdLockWhileWriting false, the list is copied under the lock and lockValue
				// is then nulled, so the slow disk write runs against the snapshot without
				// blocking other users of the lock.
				if (!holdLockWhileWriting)
				{
					if (lockValue != null)
						System.Threading.Monitor.Enter(lockValue);
					try
					{
						list = new List<T>(list);
					}
					finally
					{
						if (lockValue != null)
							System.Threading.Monitor.Exit(lockValue);
					}

					lockValue = null;
				}

				header.Version = headerVersion;

				if (lockValue != null)
					System.Threading.Monitor.Enter(lockValue);
				try
				{
					header.Count = list.Count;
					BinaryFile.Serialize(filePath, header, list, isCompressed, backupPreviousFile, log);
				}
				finally
				{
					if (lockValue != null)
						System.Threading.Monitor.Exit(lockValue);
				}
			}
			else // Read
			{
				// Fallback order: first the main file. If reading it throws and backups are
				// allowed, the file with BaseFile.ExtensionBak appended is tried; if that file is
				// missing, the original exception is rethrown. An exception from the backup read
				// itself propagates.
				if (File.Exists(filePath))
				{
					try
					{
						BinaryFile.Deserialize(filePath, header, ref readList, isCompressed, log);
					}
					catch (Exception)
					{
						// Deserialize may already have created and partly filled readList before
						// failing, so it is reset so that the backup read starts empty.
						readList = null;
						if (allowReadFromBackup)
						{
							filePath = filePath + BaseFile.ExtensionBak;
							if (File.Exists(filePath))
							{
								BinaryFile.Deserialize(filePath, header, ref readList, isCompressed, log);
							}
							else
								throw;
						}
						else
							throw;
					}
				}
				else if (allowReadFromBackup)
				{
					filePath = filePath + BaseFile.ExtensionBak;
					if (File.Exists(filePath))
					{
						BinaryFile.Deserialize(filePath, header, ref readList, isCompressed, log);
					}
				}

				// If neither file exists, readList stays null and the caller's list ends up
				// cleared instead of keeping its old contents.
				if (lockValue != null)
					System.Threading.Monitor.Enter(lockValue);
				try
				{
					list.Clear();
					if (readList != null)
					{
						foreach (T item in readList)
							list.Add(item);
					}
				}
				finally
				{
					if (lockValue != null)
						System.Threading.Monitor.Exit(lockValue);
				}
			}
		}

		/// <summary>
		/// Same flow as the list overload, but only the dictionary values are written. On read,
		/// each key is rebuilt from the item's IKey.Key, cast through object to TKey, which throws
		/// InvalidCastException if the types differ.
		/// </summary>
		public static void ReadWrite<TKey, TValue>(bool read, byte headerVersion, string filePath, IDictionary<TKey, TValue> dictionary, bool isCompressed,
			bool backupPreviousFile, ILogger log, object lockValue, bool allowReadFromBackup = false, bool holdLockWhileWriting = true)
				where TValue : class, IBinaryReaderWriter, IKey, new()
		{
			if (filePath == null)
				throw new ArgumentNullException("filePath");

			BaseFileHeader header = new BaseFileHeader();
			List<TValue> readList = null;

			if (!read) // Write
			{
				if (!holdLockWhileWriting)
				{
					if (lockValue != null)
						System.Threading.Monitor.Enter(lockValue);
					try
					{
						dictionary = new Dictionary<TKey, TValue>(dictionary);
					}
					finally
					{
						if (lockValue != null)
							System.Threading.Monitor.Exit(lockValue);
					}

					lockValue = null;
				}

				header.Version = headerVersion;

				if (lockValue != null)
					System.Threading.Monitor.Enter(lockValue);
				try
				{
					int count = dictionary.Count;
					header.Count = count;
					// The values are copied into a list under the lock because Serialize
					// enumerates its collection while writing.
					readList = new List<TValue>(count);
					foreach (var item in dictionary)
						readList.Add(item.Value);
					BinaryFile.Serialize(filePath, header, readList, isCompressed, backupPreviousFile, log);
				}
				finally
				{
					if (lockValue != null)
						System.Threading.Monitor.Exit(lockValue);
				}
			}
			else // Read
			{
				if (File.Exists(filePath))
				{
					try
					{
						BinaryFile.Deserialize(filePath, header, ref readList, isCompressed, log);
					}
					catch (Exception)
					{
						readList = null;
						if (allowReadFromBackup)
						{
							filePath = filePath + BaseFile.ExtensionBak;
							if (File.Exists(filePath))
							{
								BinaryFile.Deserialize(filePath, header, ref readList, isCompressed, log);
							}
							else
								throw;
						}
						else
							throw;
					}
				}
				else if (allowReadFromBackup)
				{
					filePath = filePath + BaseFile.ExtensionBak;
					if (File.Exists(filePath))
					{
						BinaryFile.Deserialize(filePath, header, ref readList, isCompressed, log);
					}
				}

				if (lockValue != null)
					System.Threading.Monitor.Enter(lockValue);
				try
				{
					// Indexer assignment rather than Add, so a duplicate key in the file keeps the
					// last item instead of throwing.
					dictionary.Clear();
					if (readList != null)
					{
						foreach (TValue item in readList)
							dictionary[(TKey)(object)item.Key] = item;
					}
				}
				finally
				{
					if (lockValue != null)
						System.Threading.Monitor.Exit(lockValue);
				}
			}
		}

		/// <summary>
		/// Queue version of the list overload. Serialize enumerates the queue from front to back,
		/// and the read path enqueues in file order, so the dequeue order survives a round trip.
		/// </summary>
		public static void ReadWrite<T>(bool read, byte headerVersion, string filePath, Queue<T> queue, bool isCompressed,
			bool backupPreviousFile, ILogger log, object lockValue, bool allowReadFromBackup = false, bool holdLockWhileWriting = true)
				where T : class, IBinaryReaderWriter, new()
		{
			if (filePath == null)
				throw new ArgumentNullException("filePath");

			BaseFileHeader header = new BaseFileHeader();
			List<T> readList = null;

			if (!read) // Write
			{
				if (!holdLockWhileWriting)
				{
					if (lockValue != null)
						System.Threading.Monitor.Enter(lockValue);
					try
					{
						queue = new Queue<T>(queue);
					}
					finally
					{
						if (lockValue != null)
							System.Threading.Monitor.Exit(lockValue);
					}

					lockValue = null;
				}

				header.Version = headerVersion;

				if (lockValue != null)
					System.Threading.Monitor.Enter(lockValue);
				try
				{
					header.Count = queue.Count;
					BinaryFile.Serialize(filePath, header, queue, isCompressed, backupPreviousFile, log);
				}
				finally
				{
					if (lockValue != null)
						System.Threading.Monitor.Exit(lockValue);
				}
			}
			else // Read
			{
				if (File.Exists(filePath))
				{
					try
					{
						BinaryFile.Deserialize(filePath, header, ref readList, isCompressed, log);
					}
					catch (Exception)
					{
						readList = null;
						if (allowReadFromBackup)
						{
							filePath = filePath + BaseFile.ExtensionBak;
							if (File.Exists(filePath))
							{
								BinaryFile.Deserialize(filePath, header, ref readList, isCompressed, log);
							}
							else
								throw;
						}
						else
							throw;
					}
				}
				else if (allowReadFromBackup)
				{
					filePath = filePath + BaseFile.ExtensionBak;
					if (File.Exists(filePath))
					{
						BinaryFile.Deserialize(filePath, header, ref readList, isCompressed, log);
					}
				}

				if (lockValue != null)
					System.Threading.Monitor.Enter(lockValue);
				try
				{
					queue.Clear();
					if (readList != null)
					{
						foreach (T item in readList)
							queue.Enqueue(item);
						// Returning from inside the try still runs the finally block, so the lock
						// is released.
						return;
					}
				}
				finally
				{
					if (lockValue != null)
						System.Threading.Monitor.Exit(lockValue);
				}
			}
		}

		/// <summary>
		/// Convenience overloads. Leaving out the header writes no header, and leaving out
		/// backupPreviousFile means true.
		/// </summary>
		public static void Serialize<T>(string fileOutput, IEnumerable<T> collection, bool isCompressed, ILogger log)
			where T : class, IBinaryWriter
		{
			BinaryFile.Serialize(fileOutput, null, collection, isCompressed, true, log);
		}

		public static void Serialize<T>(string fileOutput, IEnumerable<T> collection, bool isCompressed,
			bool backupPreviousFile, ILogger log)
				where T : class, IBinaryWriter
		{
			BinaryFile.Serialize(fileOutput, null, collection, isCompressed, backupPreviousFile, log);
		}

		public static void Serialize<T>(string fileOutput, IBinaryReaderWriter header, IEnumerable<T> collection,
			bool isCompressed, ILogger log)
				where T : class, IBinaryWriter
		{
			BinaryFile.Serialize(fileOutput, header, collection, isCompressed, true, log);
		}

		public static void Serialize<T>(string fileOutput, IBinaryReaderWriter header, IEnumerable<T> collection, bool isCompressed,
			bool backupPreviousFile, ILogger log)
				where T : class, IBinaryWriter
		{
			// For an uncompressed target, the current file length is captured before opening and
			// reapplied after OpenWrite. CloseWrite then trims the file to the final write
			// position when that position is below SetWriterLengthValue. For example, a 1000-byte
			// old file rewritten with 600 bytes ends at 600.
			long size = 0;
			if (!isCompressed)
			{
				FileInfo fi = new FileInfo(fileOutput);
				if (fi.Exists)
					size = fi.Length;
			}

			BinaryFile sFile = new BinaryFile(fileOutput, isCompressed, null, header);
			sFile.BackupPreviousFileWhenWriting = backupPreviousFile;
			// A null logger turns logging off instead of leaving the file without a log target.
			if (log != null)
				sFile.Log = log;
			else
				sFile.NoLogging = true;
			sFile.OpenWrite();
			if (0 < size)
				sFile.SetLength(size);

			// Each WriteData call writes one record and bumps the record counter. CloseWrite uses
			// that counter as the header Count.
			foreach (T item in collection)
			{
				sFile.WriteData(item);
			}
			sFile.Close();
		}

		/// <summary>
		/// Forwards to the two-type overload. Only values are stored, and readers rebuild keys from
		/// the items themselves.
		/// </summary>
		public static void Serialize<T>(string fileOutput, IBinaryReaderWriter header, IDictionary<T, T> dictionary,
			bool isCompressed, bool backupPreviousFile, ILogger log)
				where T : class, IBinaryWriter
		{
			Serialize<T, T>(fileOutput, header, dictionary, isCompressed, backupPreviousFile, log);
		}

		public static void Serialize<TKey, TValue>(string fileOutput, IBinaryReaderWriter header, IDictionary<TKey, TValue> dictionary, 
			bool isCompressed, bool backupPreviousFile, ILogger log)
				where TValue : class, IBinaryWriter
		{
			long size = 0;
			if (!isCompressed)
			{
				FileInfo fi = new FileInfo(fileOutput);
				if (fi.Exists)
					size = fi.Length;
			}

			BinaryFile sFile = new BinaryFile(fileOutput, isCompressed, null, header);
			sFile.BackupPreviousFileWhenWriting = backupPreviousFile;
			if (log != null)
				sFile.Log = log;
			else
				sFile.NoLogging = true;
			sFile.OpenWrite();
			if (0 < size)
				sFile.SetLength(size);

			foreach (var item in dictionary)
			{
				sFile.WriteData(item.Value);
			}
			sFile.Close();
		}

		/// <summary>
		/// Writes a single IBinaryWriter, after the optional header, as one record. Otherwise it
		/// uses the same pre-sizing and close behaviour as the collection overloads.
		/// </summary>
		public static void Serialize(string fileOutput, IBinaryReaderWriter dataHeader, IBinaryWriter dataCollection, 
			bool isCompressed, bool backupPreviousFile, ILogger log)
		{
			long size = 0;
			if (!isCompressed)
			{
				FileInfo fi = new FileInfo(fileOutput);
				if (fi.Exists)
					size = fi.Length;
			}

			BinaryFile sFile = new BinaryFile(fileOutput, isCompressed, null, dataHeader);
			sFile.BackupPreviousFileWhenWriting = backupPreviousFile;
			if (log != null)
				sFile.Log = log;
			else
				sFile.NoLogging = true;
			sFile.OpenWrite();
			if (0 < size)
				sFile.SetLength(size);

			sFile.WriteData(dataCollection);
			sFile.Close();
		}
		#endregion

		#region Static Deserialize Methods
		public static void Deserialize<T>(string fileInput, IList<T> list, bool isCompressed, ILogger log,
			int sleepMSecWhenAnotherProcessControlsFile = 0)
				where T : class, IBinaryReader, new()
		{
			BinaryFile.Deserialize(fileInput, null, list, isCompressed, log, sleepMSecWhenAnotherProcessControlsFile);
		}

		/// <summary>
		/// Appends to the caller's list, which must not be null and is not cleared, so CountRecords
		/// also counts items that were already there. With a BaseFileHeader, exactly header.Count
		/// items are expected; without one, reading stops at end of stream.
		/// </summary>
		public static void Deserialize<T>(string fileInput, IBinaryReaderWriter header, IList<T> list, bool isCompressed, ILogger log,
			int sleepMSecWhenAnotherProcessControlsFile = 0)
				where T : class, IBinaryReader, new()
		{
			BinaryFile sFile = new BinaryFile(fileInput, isCompressed, null, header);
			if (log != null)
				sFile.Log = log;
			else
				sFile.NoLogging = true;

			BaseFile.OpenReadResilient(sFile, sleepMSecWhenAnotherProcessControlsFile);

			BinaryReader r = sFile.Reader;
			long cnt = 0;
			long size = long.MaxValue;
			T item;
			BaseFileHeader base_header = header as BaseFileHeader;
			if (base_header != null)
			{
				// The header has already been read from the file by the open, so this is the
				// stored record count, not the caller's value.
				size = base_header.Count;
			}
			try
			{
				while (cnt < size)
				{
					item = new T();
					item.Read(r);
					list.Add(item);

					cnt++;
				}
			}
			catch (Exception ex)
			{
				// The end-of-stream exception is swallowed only when no count is known. For
				// example, a header Count of 3 with data ending after 2 items rethrows, because 3
				// is neither long.MaxValue nor 2. An item cut short by the end of the stream is
				// never added.
				if (ex is EndOfStreamException && (size == long.MaxValue || size == cnt))
				{
					// this is expected
				}
				else
					throw;
			}
			finally
			{
				sFile.CountRecords = list.Count;
				sFile.Close();
			}
		}

		/// <summary>
		/// Like the IList overload, but it creates the list when null. Its capacity is max(header
		/// Count, 1000): a Count of 250 gives 1000 and a Count of 5000 gives 5000.
		/// UseFastBinaryReader is applied before opening so that the right reader is built.
		/// </summary>
		public static void Deserialize<T>(string fileInput, IBinaryReaderWriter header, ref List<T> list, bool isCompressed, ILogger log, 
			bool useFastBinaryReader = false, int sleepMSecWhenAnotherProcessControlsFile = 0)
				where T : class, IBinaryReader, new()
		{
			BinaryFile sFile = new BinaryFile(fileInput, isCompressed, null, header);
			sFile.UseFastBinaryReader = useFastBinaryReader;
			if (log != null)
				sFile.Log = log;
			else
				sFile.NoLogging = true;

			BaseFile.OpenReadResilient(sFile, sleepMSecWhenAnotherProcessControlsFile);

			BinaryReader r = sFile.Reader;
			long cnt = 0;
			long size = long.MaxValue;
			T item;
			BaseFileHeader base_header = header as BaseFileHeader;
			if (base_header != null)
			{
				size = base_header.Count;
				if (list == null)
					list = new List<T>(Math.Max((int)size, DefaultListCapacity));
			}
			else if (list == null)
				list = new List<T>(DefaultListCapacity);

			try
			{
				while (cnt < size)
				{
					item = new T();
					item.Read(r);
					list.Add(item);

					cnt++;
				}
			}
			catch (Exception ex)
			{
				if (ex is EndOfStreamException && (size == long.MaxValue || size == cnt))
				{
					// this is expected
				}
				else
					throw;
			}
			finally
			{
				sFile.CountRecords = list.Count;
				sFile.Close();
			}
		}

		public static void Deserialize<T>(string fileInput, LinkedList<T> list, bool isCompressed, ILogger log,
			int sleepMSecWhenAnotherProcessControlsFile = 0)
				where T : class, IBinaryReader, new()
		{
			BinaryFile.Deserialize(fileInput, null, list, isCompressed, log, sleepMSecWhenAnotherProcessControlsFile);
		}

		/// <summary>
		/// LinkedList version of the IList overload; items are appended at the end in file order.
		/// </summary>
		public static void Deserialize<T>(string fileInput, IBinaryReaderWriter header, LinkedList<T> list, bool isCompressed, ILogger log,
			int sleepMSecWhenAnotherProcessControlsFile = 0)
				where T : class, IBinaryReader, new()
		{
			BinaryFile sFile = new BinaryFile(fileInput, isCompressed, null, header);
			if (log != null)
				sFile.Log = log;
			else
				sFile.NoLogging = true;

			BaseFile.OpenReadResilient(sFile, sleepMSecWhenAnotherProcessControlsFile);

			BinaryReader r = sFile.Reader;
			long cnt = 0;
			long size = long.MaxValue;
			T item;
			BaseFileHeader base_header = header as BaseFileHeader;
			if (base_header != null)
			{
				size = base_header.Count;
			}
			try
			{
				while (cnt < size)
				{
					item = new T();
					item.Read(r);
					list.AddLast(item);

					cnt++;
				}
			}
			catch (Exception ex)
			{
				if (ex is EndOfStreamException && (size == long.MaxValue || size == cnt))
				{
					// this is expected
				}
				else
					throw;
			}
			finally
			{
				sFile.CountRecords = list.Count;
				sFile.Close();
			}
		}

		public static void Deserialize<T>(string fileInput, IDictionary<T, T> dictionary, bool isCompressed, ILogger log,
			int sleepMSecWhenAnotherProcessControlsFile = 0)
				where T : class, IBinaryReader, IEquatable<T>, new()
		{
			BinaryFile.Deserialize(fileInput, null, dictionary, isCompressed, log, sleepMSecWhenAnotherProcessControlsFile);
		}

		/// <summary>
		/// Each item is used as both key and value, with equality from IEquatable&lt;T&gt;. A
		/// duplicate item makes Add throw ArgumentException, which is not an end-of-stream
		/// exception and so is rethrown after the file is closed.
		/// </summary>
		public static void Deserialize<T>(string fileInput, IBinaryReaderWriter header, IDictionary<T, T> dictionary, bool isCompressed, ILogger log,
			int sleepMSecWhenAnotherProcessControlsFile = 0)
				where T : class, IBinaryReader, IEquatable<T>, new()
		{
			BinaryFile sFile = new BinaryFile(fileInput, isCompressed, null, header);
			if (log != null)
				sFile.Log = log;
			else
				sFile.NoLogging = true;

			BaseFile.OpenReadResilient(sFile, sleepMSecWhenAnotherProcessControlsFile);

			BinaryReader r = sFile.Reader;
			long cnt = 0;
			long size = long.MaxValue;
			T item;
			BaseFileHeader base_header = header as BaseFileHeader;
			if (base_header != null)
			{
				size = base_header.Count;
			}
			try
			{
				while (cnt < size)
				{
					item = new T();
					item.Read(r);
					dictionary.Add(item, item);

					cnt++;
				}
			}
			catch (Exception ex)
			{
				if (ex is EndOfStreamException && (size == long.MaxValue || size == cnt))
				{
					// this is expected
				}
				else
					throw;
			}
			finally
			{
				sFile.CountRecords = dictionary.Count;
				sFile.Close();
			}
		}

		/// <summary>
		/// Keys come from IKey.Key cast through object to TKey. Add throws on duplicate keys, and
		/// the file is still closed by the finally block.
		/// </summary>
		public static void Deserialize<TKey, TValue>(string fileInput, IBinaryReaderWriter header, IDictionary<TKey, TValue> dictionary, 
			bool isCompressed, ILogger log, bool useFastBinaryReader = false, int sleepMSecWhenAnotherProcessControlsFile = 0)
				where TValue : class, IBinaryReader, IKey, new()
		{
			BinaryFile sFile = new BinaryFile(fileInput, isCompressed, null, header);
			sFile.UseFastBinaryReader = useFastBinaryReader;
			if (log != null)
				sFile.Log = log;
			else
				sFile.NoLogging = true;

			BaseFile.OpenReadResilient(sFile, sleepMSecWhenAnotherProcessControlsFile);

			BinaryReader r = sFile.Reader;
			long cnt = 0;
			long size = long.MaxValue;
			TValue item;
			BaseFileHeader base_header = header as BaseFileHeader;
			if (base_header != null)
			{
				size = base_header.Count;
			}
			try
			{
				while (cnt < size)
				{
					item = new TValue();
					item.Read(r);
					dictionary.Add((TKey)(object)item.Key, item);

					cnt++;
				}
			}
			catch (Exception ex)
			{
				if (ex is EndOfStreamException && (size == long.MaxValue || size == cnt))
				{
					// this is expected
				}
				else
					throw;
			}
			finally
			{
				sFile.CountRecords = dictionary.Count;
				sFile.Close();
			}
		}

		/// <summary>
		/// Creates the dictionary when null, with capacity max(Count + 1, 1001): a header Count of
		/// 5000 gives 5001 and a Count of 10 gives 1001.
		/// </summary>
		public static void Deserialize<TKey, TValue>(string fileInput, IBinaryReaderWriter header, ref Dictionary<TKey, TValue> dictionary, 
			bool isCompressed, ILogger log, bool useFastBinaryReader = false, int sleepMSecWhenAnotherProcessControlsFile = 0)
				where TValue : class, IBinaryReader, IKey, new()
		{
			BinaryFile sFile = new BinaryFile(fileInput, isCompressed, null, header);
			sFile.UseFastBinaryReader = useFastBinaryReader;
			if (log != null)
				sFile.Log = log;
			else
				sFile.NoLogging = true;

			BaseFile.OpenReadResilient(sFile, sleepMSecWhenAnotherProcessControlsFile);

			BinaryReader r = sFile.Reader;
			long cnt = 0;
			long size = long.MaxValue;
			TValue item;
			BaseFileHeader base_header = header as BaseFileHeader;
			if (base_header != null)
			{
				size = base_header.Count;
				if (dictionary == null)
					dictionary = new Dictionary<TKey, TValue>(Math.Max((int)(size + 1), DefaultDictionaryCapacity));
			}
			else if (dictionary == null)
				dictionary = new Dictionary<TKey, TValue>(DefaultDictionaryCapacity);

			try
			{
				while (cnt < size)
				{
					item = new TValue();
					item.Read(r);
					dictionary.Add((TKey)(object)item.Key, item);

					cnt++;
				}
			}
			catch (Exception ex)
			{
				if (ex is EndOfStreamException && (size == long.MaxValue || size == cnt))
				{
					// this is expected
				}
				else
					throw;
			}
			finally
			{
				sFile.CountRecords = dictionary.Count;
				sFile.Close();
			}
		}

		/// <summary>
		/// Reads the whole payload with a single ReadData call into one object. The false result
		/// that ReadData returns at end of stream is ignored here.
		/// </summary>
		public static void Deserialize(string fileInput, IBinaryReaderWriter dataHeader, IBinaryReader dataCollection,
			bool isCompressed, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
		{
			BinaryFile sFile = new BinaryFile(fileInput, isCompressed, null, dataHeader);
			if (log != null)
				sFile.Log = log;
			else
				sFile.NoLogging = true;

			BaseFile.OpenReadResilient(sFile, sleepMSecWhenAnotherProcessControlsFile);

			sFile.ReadData(dataCollection);
			sFile.Close();
		}
		#endregion

		#region Public Read/Write/Close Methods
		/// <summary>
		/// Reads into the object set through Data; see ReadDataInternal for end-of-stream handling.
		/// </summary>
		public override bool ReadData()
		{
			return ReadDataInternal(_binaryData);
		}

		public virtual bool ReadData(IBinaryReader data)
		{
			return ReadDataInternal(data);
		}

		public override void WriteData()
		{
			WriteDataInternal(_binaryData);
		}

		public virtual void WriteData(IBinaryWriter data)
		{
			WriteDataInternal(data);
		}

		/// <summary>
		/// A null array is skipped without counting a record; otherwise the raw bytes count as one
		/// record.
		/// </summary>
		public virtual void WriteDataBytes(byte[] data)
		{
			if (data == null)
				return;

			_binaryWriter.Write(data, 0, data.Length);
			IncrementCounter();
		}

		/// <summary>
		/// Writes the bytes from the buffer start up to Position, not Length. A stream with 10
		/// bytes written and Position 10 writes 10 bytes, while a rewound stream writes nothing but
		/// still counts a record.
		/// </summary>
		public virtual void WriteDataStream(MemoryStream stream)
		{
			int size = (int)stream.Position;
			_binaryWriter.Write(stream.GetBuffer(), 0, size);
			IncrementCounter();
		}
		#endregion

		#region Overriden Public Methods
		/// <summary>
		/// Flushes only when the writer stream can seek, so a GZipStream writer, which cannot seek,
		/// is not flushed here.
		/// </summary>
		public override void Flush()
		{
			if (_binaryWriter != null && WriterStream.CanSeek)
				_binaryWriter.Flush();
		}

		/// <summary>
		/// Returns null unless this file is open for reading, or when it uses a memory stream that
		/// is missing. The new MemoryStream wraps the same underlying buffer returned by GetBuffer,
		/// so the header and data bytes match this file exactly.
		/// </summary>
		public BinaryFile CloneForParallelReading()
		{
			if (!IsOpenReading)
				return null;

			BinaryFile retVal = new BinaryFile(this.Name, this.IsCompressed);
			retVal.IsEOF = this.IsEOF;
			retVal.LogInfoUponOpen = this.LogInfoUponOpen;
			retVal.LogInfoUponClose = this.LogInfoUponClose;
			retVal.NoLocking = this.NoLocking;
			retVal.NoLogging = this.NoLogging;
			retVal.EncodingObject = this.EncodingObject;
			retVal.Options = this.Options;
			retVal.BufferSize = this.BufferSize;

			retVal.CountBytes = this.CountBytes;

			if (this.UseMemoryStream)
			{
				// Header and Data have to be EXACTLY the same in the MemoryStream as in the FileStream.
				MemoryStream strm = this.MemoryStreamObject;
				if (strm == null)
					return null;

				retVal.UseMemoryStream = this.UseMemoryStream;
				retVal.MemoryStreamObject = new MemoryStream(strm.GetBuffer());
			}

			// On a seekable stream, the clone skips reading the header and shares this file's
			// header object. Otherwise the clone opens normally and reads its own header.
			if (this.TopStreamObject.CanSeek)
			{
				retVal.OpenReadNoHeaderRead(); // no header is read here
				retVal.Header = _binaryHeader;
			}
			else
			{
				retVal.OpenRead();
			}

			return retVal;
		}

		/// <summary>
		/// While reading through a FastBinaryReader, seeking goes through that reader rather than
		/// the base class, and it returns 0 without moving when the stream cannot seek.
		/// </summary>
		public override long Seek(long filePosition, SeekOrigin seekOrigin)
		{
			if (IsReading)
			{
				FastBinaryReader br = _binaryReader as FastBinaryReader;
				if (br != null)
				{
					if (!ReaderStream.CanSeek)
						return 0;

					return br.Seek(filePosition, seekOrigin);
				}
			}
			return base.Seek(filePosition, seekOrigin);
		}
		#endregion

		#region Overriden Protected Methods
		protected override void CloseRead()
		{
			if (_binaryReader != null)
			{
				// With a memory stream the reader is not closed, because closing a BinaryReader
				// also closes its base stream, which clones may still be using.
				if (!UseMemoryStream)
					_binaryReader.Close();
				_binaryReader = null;
			}
			ReaderStream = null;
		}

		protected override void CloseWrite()
		{
			// shared stream
			if (AllowOverwrite)
			{
				// With AllowOverwrite, the reader was created over the writer's stream, so it is
				// only dropped here and the stream is closed with the writer.
				ReaderStream = null;
				_binaryReader = null;
			}

			// write metadata and last position
			if (!IsCompressed)
			{
				if (WriterStream != null && WriterStream.CanSeek)
				{
					// The position after the last write is the total byte count, header included.
					// It is recorded before any header rewrite moves the position back to 0.
					long pos = WriterStream.Position;
					CountBytes = pos;
					if (pos < this.SetWriterLengthValue)
						SetLength(pos);
					ResetSetWriterLengthValue();
					// write meta-data
					if (_binaryHeader != null && 0 < CountRecords)
					{
						// The header is overwritten in place at offset 0 with the real record
						// count. This relies on its written size being the same for any Count. It
						// is skipped when no records were written, leaving the Count written at
						// open time.
						BaseFileHeader hdr = _binaryHeader as BaseFileHeader;
						if (hdr != null)
						{
							hdr.Count = CountRecords;
							_binaryWriter.Flush();
							_binaryWriter.Seek(0, SeekOrigin.Begin);
							hdr.Write(_binaryWriter);
						}
					}
				}
			}

			// The writer is closed only for file-backed output, so a memory stream stays open for
			// later reads.
			if (!UseMemoryStream)
				_binaryWriter?.Close();
			_binaryWriter = null;
			WriterStream = null;
		}

		protected override void OpenReadInitialize()
		{
			Stream strm = TopStreamObject;

			if (IsCompressed)
			{
				// The decompressor wraps the raw top stream, and the optional BufferedStream sits
				// above it. An uncompressed file reads straight from TopStreamObject.
				GZipStreamObject = new GZipStream(TopStreamObject, CompressionMode.Decompress);
				if (_bufferSizeForCompression > 0)
				{
					strm = new BufferedStream(GZipStreamObject, _bufferSizeForCompression);
				}
				else
				{
					strm = GZipStreamObject;
				}
			}

			CreateReader(strm);
		}

		private void CreateReader(Stream stream)
		{
			// UseFastBinaryReader is checked here, at open time, so changing it later does not
			// affect a reader that is already open.
			_binaryReader = !UseFastBinaryReader ? new BinaryReader(stream, EncodingObject) :
				new FastBinaryReader(stream, false, 65536, EncodingObject);
			ReaderStream = _binaryReader.BaseStream;
		}

		protected override void OpenWriteInitialize()
		{
			Stream strm = TopStreamObject;

			// A compressed file gets a write-only GZipStream and no reader. Only an uncompressed
			// file with AllowOverwrite also gets a reader over the same stream.
			if (IsCompressed)
			{
				GZipStreamObject = new GZipStream(TopStreamObject, CompressionMode.Compress);
				strm = GZipStreamObject;
			}
			else if (AllowOverwrite)
			{
				CreateReader(strm);
			}

			_binaryWriter = new BinaryWriter(strm, EncodingObject);
			WriterStream = strm;
		}

		protected override void ReadHeader()
		{
			// With no header set, nothing is read and the records start where the stream begins.
			_binaryHeader?.Read(_binaryReader);
		}

		protected override void WriteHeader()
		{
			_binaryHeader?.Write(_binaryWriter);
		}
		#endregion

		#region Private ReadData/WriteData Methods
		private void WriteDataInternal(IBinaryWriter data)
		{
			data.Write(_binaryWriter);
			IncrementCounter();
		}

		/// <summary>
		/// An end-of-stream exception sets IsEOF and returns false instead of throwing. Any other
		/// exception propagates, and the counter is only incremented after a successful read.
		/// </summary>
		private bool ReadDataInternal(IBinaryReader data)
		{
			bool retVal = true;
			try
			{
				data.Read(_binaryReader);
				IncrementCounter();
			}
			catch (EndOfStreamException)
			{
				IsEOF = true;
				retVal = false;
			}
			return retVal;
		}
		#endregion
	}
}
