/*
 * Holds a versioned record of a batch id, a record count and a file position, and supports binary
 * serialization, HTML monitor output, equality, cloning and randomized values for these records.
 * Write emits the base data, then the three fields, then an end-of-record marker, and Read
 * consumes them in that same order, so the two must change together. ReadFile loads a whole list
 * of these records from a file through BinaryFile. Randomize fills every field by passing the
 * caller's dictionary and each field's static RandomizeParameter to RandomizeUtility.
 */
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO
{
	public class FilePositionRecord : BaseVersionedData, System.ICloneable, System.IEquatable<FilePositionRecord>, IRandomize, IMonitorHeaderContentFooterPivoted
	{
		private const string ClassName = "FilePositionRecord";

		/// <summary>
		/// Reported through CurrentVersion and passed to RandomizeUtility as the current version.
		/// </summary>
		public const byte CurrentVersionValue = 1;
		/// <summary>
		/// Keys under which callers may supply RandomizeParameter values to Randomize, each paired
		/// with one static parameter further down.
		/// </summary>
		public const string RandomizeVersionKey = "FilePositionRecord.Version";
		public const string RandomizeBatchIdKey = "FilePositionRecord.BatchId";
		public const string RandomizeCountRecordsKey = "FilePositionRecord.CountRecords";
		public const string RandomizeFilePositionKey = "FilePositionRecord.FilePosition";

		private int _countRecords;
		private long _batchId;
		private long _filePosition;

		public int CountRecords { get => _countRecords; set => _countRecords = value; }

		// Next Batch Id, last batch + 1. Actually this is the next batch Id that we should start with.
		public long BatchId { get => _batchId; set => _batchId = value; }

		public long FilePosition { get => _filePosition; set => _filePosition = value; }

		public override byte CurrentVersion => CurrentVersionValue;

		public FilePositionRecord()
		{
		}

		public FilePositionRecord(FilePositionRecord copyFrom) : base(copyFrom)
		{
			// Copies this class's fields and the version set by the base class.
			_countRecords = copyFrom._countRecords;
			_batchId = copyFrom._batchId;
			_filePosition = copyFrom._filePosition;
		}

		/// <summary>
		/// Delegates to RandomizeUtility with this class's current version and version key, so
		/// callers pass only the requested version and their parameters.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		# region static methods

		/// <summary>
		/// Read Last Processed File Position File
		/// </summary>
		public static List<FilePositionRecord> ReadFile(string file, ILogger log)
		{
			// Starts as null and is passed by reference, so the returned list is whatever
			// Deserialize assigns to it.
			List<FilePositionRecord> fileList = null;
			BinaryFile.Deserialize(file, null, ref fileList, false, log, false);
			return fileList;
		}

		# endregion

		/// <summary>
		/// Goes through the copy constructor, so the base data and all three fields end up in the
		/// new instance.
		/// </summary>
		public object Clone()
		{
			return new FilePositionRecord(this);
		}

		#region Read/Write

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			// Field order and widths must match Read: int32 count, int64 batch id, int64 file
			// position, so 4 + 8 + 8 = 20 bytes sit between the base data and the end-of-record
			// marker.
			writer.Write(_countRecords);
			writer.Write(_batchId);
			writer.Write(_filePosition);

			// Optional, place to write extra property values where old and new code versions are handled.
			// This method should always be the last to be called.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			// Reads in the same order and widths as Write; reading the two longs in another order
			// would silently swap batch id and file position.
			_countRecords = reader.ReadInt32();
			_batchId = reader.ReadInt64();
			_filePosition = reader.ReadInt64();

			// Optional, place to read extra property values where old and new code versions are handled.
			// This method should always be the last to be called.
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		#endregion Read/Write

		#region IMonitor methods

		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();

			writer.TableKeyValueRecord("Version", Version);
			writer.TableKeyValueRecord("Batch-Id", _batchId);
			writer.TableKeyValueRecord("File-Position", _filePosition);
			writer.TableKeyValueRecord("Count-Records", _countRecords);

			return writer.ToString();
		}

		public string GetMonitorHeaderPivoted(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();

			writer.Table()
				.Tr()
					.Th("ID")
					.Th("Batch-Id")
					.Th("File-Position")
					.Th("Count-Records")
				.TrEnd();

			return writer.ToString();
		}

		public string GetMonitorContentPivoted(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();

			writer.Tr()
				.Td(_batchId)
				.Td(_filePosition)
				.Td(_countRecords)
			.TrEnd();

			return writer.ToString();
		}

		#endregion IMonitor methods

		#region IEquatable

		public bool Equals(FilePositionRecord other)
		{
			// Equal only when the base comparison and all three fields agree.
			bool equal = (
				base.Equals(other) &&
				_batchId.Equals(other._batchId) &&
				_countRecords.Equals(other._countRecords) &&
				_filePosition.Equals(other._filePosition));
			return equal;
		}

		#endregion IEquatable

		#region IRandomize

		/// <summary>
		/// Static parameters passed to RandomizeUtility with each call; the version parameter is
		/// built from the current version and the others with the values 1 and 10.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeBatchId = new RandomizeParameter(RandomizeBatchIdKey, 1, 10);
		private static readonly RandomizeParameter RandomizeCountRecords = new RandomizeParameter(RandomizeCountRecordsKey, 1, 10);
		private static readonly RandomizeParameter RandomizeFilePosition = new RandomizeParameter(RandomizeFilePositionKey, 1, 10);

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Every field, including the inherited Version, is reassigned, so no earlier state
			// survives a call.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_batchId = RandomizeUtility.RandomLong(parameters, RandomizeBatchId);
			_countRecords = RandomizeUtility.RandomInt(parameters, RandomizeCountRecords);
			_filePosition = RandomizeUtility.RandomLong(parameters, RandomizeFilePosition);
		}

		#endregion IRandomize
	}
}
