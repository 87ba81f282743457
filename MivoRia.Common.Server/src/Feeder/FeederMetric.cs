/*
 * Records one feeder run: its timestamp, success flag, a count, processing time, and a file's size
 * and last-write time. Write and Read move the fields as versioned binary data in one fixed order
 * after the base class's data, closed by an end-of-record marker. The class also renders itself as
 * an HTML table row with a matching header, and can fill every field with random values driven by
 * per-field parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
// ReSharper disable InconsistentNaming

namespace MivoRia.Common.Server.Feeder {

	//The FeederMetric contains the metric data by iteration.
	public class FeederMetric : BaseVersionedData, IComparable<FeederMetric>, IEquatable<FeederMetric>, IRandomize {

		/// <summary>
		/// The version passed as current to both GetVersionParameters and the randomize version
		/// parameter.
		/// </summary>
		public const byte CurrentVersionValue = 1;

		public long Count {
			get { return _count; }
			set { _count = value; }
		}

		public long FileSize {
			get { return _fileSize; }
			set { _fileSize = value; }
		}

		public bool IsSuccess {
			get { return _isSuccess; }
			set { _isSuccess = value; }
		}

		public DateTime LastWriteTimeUtc {
			get { return _lastWriteTimeUtc; }
			set { _lastWriteTimeUtc = value; }
		}

		public TimeSpan ProcessTime {
			get { return _processingTime; }
			set { _processingTime = value; }
		}

		public DateTime Timestamp {
			get { return _timestamp; }
			set { _timestamp = value; }
		}

		public override byte CurrentVersion {
			get { return CurrentVersionValue; }
		}

		public FeederMetric() {
		}

		/// <summary>
		/// When the file does not exist, size becomes 0 and last-write time DateTime.MinValue;
		/// GetMonitorContent reads that MinValue as no file and prints blank cells.
		/// </summary>
		public FeederMetric(DateTime timestamp,
			bool isSuccess,
			long count,
			TimeSpan processingTime,
			FileInfo fileInfo)
			: this(timestamp,
				isSuccess,
				count,
				processingTime, 
				fileInfo.Exists ? fileInfo.Length : 0,
				fileInfo.Exists ? fileInfo.LastWriteTimeUtc : DateTime.MinValue) {
		}

		public FeederMetric(DateTime timestamp,
			bool isSuccess,
			long count,
			TimeSpan processingTime,
			long fileSize,
			DateTime lastWriteTimeUtc) {
			_timestamp = timestamp;
			_isSuccess = isSuccess;
			_count = count;
			_processingTime = processingTime;
			_fileSize = fileSize;
			_lastWriteTimeUtc = lastWriteTimeUtc;
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Orders by timestamp alone, so two metrics with equal timestamps compare as 0 even when
		/// Equals, which checks every field, returns false.
		/// </summary>
		public int CompareTo(FeederMetric other) {
			var comparison = _timestamp.CompareTo(other._timestamp);
			return comparison;
		}

		/// <summary>
		/// This order is the binary format and must match Read exactly: base data, timestamp,
		/// success, count, processing time as ticks, file size, last-write time, end marker.
		/// </summary>
		public override void Write(BinaryWriter writer) {
			base.Write(writer);
			writer.WriteDateTime(_timestamp);
			writer.Write(_isSuccess);
			writer.Write(_count);
			writer.Write(_processingTime.Ticks);
			writer.Write(_fileSize);
			writer.WriteDateTime(_lastWriteTimeUtc);
			writer.WriteEndOfRecord();
		}

		/// <summary>
		/// Fields are consumed in the order Write produced them; processing time is rebuilt from
		/// its tick count, e.g. 10,000,000 ticks gives one second.
		/// </summary>
		public override void Read(BinaryReader reader) {
			base.Read(reader);
			reader.ReadDateTime(ref _timestamp);
			_isSuccess = reader.ReadBoolean();
			_count = reader.ReadInt64();
			_processingTime = new TimeSpan(reader.ReadInt64());
			_fileSize = reader.ReadInt64();
			reader.ReadDateTime(ref _lastWriteTimeUtc);
			reader.ReadEndOfRecord();
		}

		/// <summary>
		/// Opens the table and writes only the header row; its column order must line up with the
		/// cells GetMonitorContent emits. The format argument is not used.
		/// </summary>
		public override String GetMonitorHeader(MonitorFormat format) {
			var html = new HtmlWriter();
			html.Table().Tr()
				.Th("Timestamp (UTC)")
				.Th("Is-Success")
				.Th("Count")
				.Th("Processing-Time")
				.Th("File-Size")
				.Th("Last-Write-Time (UTC)")
				.TrEnd();
			return html.ToString();
		}

		/// <summary>
		/// Builds one row; counts and sizes use the invariant culture with group separators, so
		/// 1234567 prints as 1,234,567.
		/// </summary>
		public override String GetMonitorContent(MonitorFormat format) {
			var html = new HtmlWriter();
			html.Tr()
				.Td(DateTimeUtility.GetString(_timestamp, DateTimeUtility.Format.UtcMonitor))
				.Td().Center(_isSuccess ? "Y" : "N").TdEnd()
				.Td(_count.ToString("n0", CultureInfo.InvariantCulture))
				.Td(TimeSpanUtility.GetString(_processingTime));
			// A MinValue last-write time means no file, so both file columns get a non-breaking
			// space instead of showing a 0 size.
			if (_lastWriteTimeUtc != DateTime.MinValue) {
				html
					.Td(_fileSize.ToString("n0", CultureInfo.InvariantCulture))
					.Td(DateTimeUtility.GetString(_lastWriteTimeUtc, DateTimeUtility.Format.UtcMonitor));
			} else {
				html.Td("&nbsp;").Td("&nbsp;");
			}
			html.TrEnd();
			return html.ToString();
		}

		public bool Equals(FeederMetric other) {
			var isEqual = base.Equals(other) &&
				_isSuccess.Equals(other._isSuccess) &&
				_lastWriteTimeUtc.Equals(other._lastWriteTimeUtc) &&
				_timestamp.Equals(other._timestamp) &&
				_count.Equals(other._count) &&
				_fileSize.Equals(other._fileSize) &&
				_processingTime.Equals(other._processingTime);
			return isEqual;
		}

		private bool _isSuccess;
		private DateTime _lastWriteTimeUtc;
		private DateTime _timestamp;
		private long _count;
		private long _fileSize;
		private TimeSpan _processingTime;
		/// <summary>
		/// Default per-field randomize settings, each under its own key; Randomize hands them to
		/// RandomizeUtility along with the caller's parameters.
		/// </summary>
		static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 1, 10);
		static readonly RandomizeParameter RandomizeFileSize = new RandomizeParameter(RandomizeFileSizeKey, 1, 10);
		static readonly RandomizeParameter RandomizeIsSuccess = new BooleanRandomizeParameter(RandomizeIsSuccessKey);
		static readonly RandomizeParameter RandomizeLastWriteTimeUtc = new RandomizeParameter(RandomizeLastWriteTimeUtcKey, 1, 100);
		static readonly RandomizeParameter RandomizeProcessingTime = new RandomizeParameter(RandomizeProcessingTimeKey, 1, 100);
		static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter(RandomizeTimestampKey, 1, 100);

		static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

		/// <summary>
		/// Overwrites the version and every field with values RandomizeUtility draws from the given
		/// parameters and the defaults above.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_isSuccess = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSuccess);
			_lastWriteTimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeLastWriteTimeUtc);
			_timestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
			_count = RandomizeUtility.RandomLong(parameters, RandomizeCount);
			_fileSize = RandomizeUtility.RandomLong(parameters, RandomizeFileSize);
			_processingTime = RandomizeUtility.RandomTimeSpan(parameters, RandomizeProcessingTime);
		}

		/// <summary>
		/// Keys that name each field's randomize parameter; GetVersionParameters uses the version
		/// key.
		/// </summary>
		public const string RandomizeCountKey = "FeederMetric.Count";
		public const string RandomizeFileSizeKey = "FeederMetric.FileSize";
		public const string RandomizeIsSuccessKey = "FeederMetric.IsSuccess";
		public const string RandomizeLastWriteTimeUtcKey = "FeederMetric.LastWriteTimeUtc";
		public const string RandomizeProcessingTimeKey = "FeederMetric.ProcessingTime";
		public const string RandomizeTimestampKey = "FeederMetric.Timestamp";
		public const string RandomizeVersionKey = "FeederMetric.Version";
	}
}
