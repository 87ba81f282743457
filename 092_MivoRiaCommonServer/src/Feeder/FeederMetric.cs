/*
 * Holds the figures from one input-file feeder run and moves them between a versioned binary
 * record, HTML monitor rows and randomized test values. Instances are built from a FileInfo or
 * from raw values; a missing file is stored as size 0 with DateTime.MinValue as its write time,
 * and that sentinel is what GetMonitorContent checks to blank the two file columns. Write and Read
 * must handle the fields in the same order, so a field added to one must be added to the other at
 * the same position. Randomize and GetVersionParameters share the static parameter set and key
 * constants.
 */
namespace MivoRia.Common.Server.Feeder {
	using MivoRia.Common.Core.IO;
	using MivoRia.Common.Core.Randomize;
	using MivoRia.Common.Core.Web;
	using MivoRia.Common.Interfaces.Core;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.IO;

	/// <summary>
	/// A container class for the general metrics of the most recent input file feeder job.
	/// </summary>
	public class FeederMetric : BaseVersionedData, IComparable<FeederMetric>, IEquatable<FeederMetric>, IRandomize {
		/// <summary>
		/// Version number returned by CurrentVersion; GetVersionParameters and RandomizeVersion are
		/// both tied to this value.
		/// </summary>
		public const byte CurrentVersionValue = 1;

		/// <summary>
		/// Keys under which callers can override each field's random parameters in the dictionary
		/// passed to Randomize.
		/// </summary>
		public const string RandomizeCountKey = "FeederMetric.Count";
		public const string RandomizeFileSizeKey = "FeederMetric.FileSize";
		public const string RandomizeIsSuccessKey = "FeederMetric.IsSuccess";
		public const string RandomizeLastWriteTimeUtcKey = "FeederMetric.LastWriteTimeUtc";
		public const string RandomizeProcessingTimeKey = "FeederMetric.ProcessingTime";
		public const string RandomizeTimestampKey = "FeederMetric.Timestamp";
		public const string RandomizeVersionKey = "FeederMetric.Version";

		/// <summary>
		/// Default random parameters, used by RandomizeUtility when the caller's dictionary has no
		/// entry under the matching key.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter( RandomizeCountKey, 1, 10 );
		private static readonly RandomizeParameter RandomizeFileSize = new RandomizeParameter( RandomizeFileSizeKey, 1, 10 );
		private static readonly RandomizeParameter RandomizeIsSuccess = new BooleanRandomizeParameter( RandomizeIsSuccessKey );
		private static readonly RandomizeParameter RandomizeLastWriteTimeUtc = new RandomizeParameter( RandomizeLastWriteTimeUtcKey, 1, 100 );
		private static readonly RandomizeParameter RandomizeProcessingTime = new RandomizeParameter( RandomizeProcessingTimeKey, 1, 100 );
		private static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter( RandomizeTimestampKey, 1, 100 );
		/// <summary>
		/// The version is drawn from a list with a single entry, so randomized instances always
		/// carry CurrentVersionValue.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter( RandomizeVersionKey, new long[ ] { CurrentVersionValue } );

		private bool _isSuccess;
		private DateTime _lastWriteTimeUtc;
		private DateTime _timestamp;
		private long _count;
		private long _fileSize;
		private TimeSpan _processingTime;

		/// <summary>
		/// Gets or sets the count of items ...
		/// </summary>
		public long Count { get { return _count; } set { _count = value; } }

		/// <summary>
		/// Gets or sets the file size of source file.
		/// </summary>
		public long FileSize { get { return _fileSize; } set { _fileSize = value; } }

		/// <summary>
		/// Gets or sets a flag indicating success or error status.
		/// </summary>
		public bool IsSuccess { get { return _isSuccess; } set { _isSuccess = value; } }

		/// <summary>
		/// Gets or sets the Last Write Time in UTC of source file.
		/// </summary>
		public DateTime LastWriteTimeUtc { get { return _lastWriteTimeUtc; } set { _lastWriteTimeUtc = value; } }

		/// <summary>
		/// Gets or sets the process time ...
		/// </summary>
		public TimeSpan ProcessTime { get { return _processingTime; } set { _processingTime = value; } }

		/// <summary>
		/// Gets or sets the timeslice timestamp.
		/// </summary>
		public DateTime Timestamp { get { return _timestamp; } set { _timestamp = value; } }

		/// <summary>
		/// Feeds the versioning in BaseVersionedData with this class's record version.
		/// </summary>
		public override byte CurrentVersion { get { return CurrentVersionValue; } }

		public FeederMetric() { }

		/// <summary>
		/// Missing files give FileSize 0 and LastWriteTimeUtc DateTime.MinValue, which the monitor
		/// output reads as "no file data".
		/// </summary>
		public FeederMetric( DateTime timestamp, bool isSuccess, long count, TimeSpan processingTime, FileInfo fileInfo )
			: this( timestamp, isSuccess, count, processingTime, fileInfo.Exists ? fileInfo.Length : 0, fileInfo.Exists ? fileInfo.LastWriteTimeUtc : DateTime.MinValue ) { }

		public FeederMetric( DateTime timestamp, bool isSuccess, long count, TimeSpan processingTime, long fileSize, DateTime lastWriteTimeUtc ) {
			_timestamp = timestamp;
			_isSuccess = isSuccess;
			_count = count;
			_processingTime = processingTime;
			_fileSize = fileSize;
			_lastWriteTimeUtc = lastWriteTimeUtc;
		}

		/// <summary>
		/// Passes this class's current version and version key to RandomizeUtility to build the
		/// parameter set for the requested version.
		/// </summary>
		public static IDictionary<String, RandomizeParameter> GetVersionParameters( Byte version, IDictionary<String, RandomizeParameter> parameters ) {
			return RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey );
		}

		/// <summary>
		/// Orders by Timestamp alone, so two metrics from the same timeslice compare as 0 even when
		/// Equals is false.
		/// </summary>
		public int CompareTo( FeederMetric other ) {
			var timestampComparison = _timestamp.CompareTo( other._timestamp );

			return timestampComparison;
		}

		/// <summary>
		/// Field order here is the on-disk layout and must match Read exactly; ProcessTime is
		/// stored as its Int64 tick count.
		/// </summary>
		public override void Write( BinaryWriter writer ) {
			base.Write( writer );
			BinaryFileUtility.WriteDateTime( writer, _timestamp );
			writer.Write( _isSuccess );
			writer.Write( _count );
			writer.Write( _processingTime.Ticks );
			writer.Write( _fileSize );
			BinaryFileUtility.WriteDateTime( writer, _lastWriteTimeUtc );
			// Writes the end-of-record marker that ReadEndOfRecord consumes after the last field.
			BinaryFileUtility.WriteEndOfRecord( writer );
		}

		/// <summary>
		/// Reads fields in the same order Write emits them; a mismatch would shift every later
		/// field.
		/// </summary>
		public override void Read( BinaryReader reader ) {
			base.Read( reader );
			BinaryFileUtility.ReadDateTime( reader, ref _timestamp );
			_isSuccess = reader.ReadBoolean( );
			_count = reader.ReadInt64( );
			// Rebuilds the TimeSpan from the tick count that Write stored.
			_processingTime = new TimeSpan( reader.ReadInt64( ) );
			_fileSize = reader.ReadInt64( );
			BinaryFileUtility.ReadDateTime( reader, ref _lastWriteTimeUtc );
			BinaryFileUtility.ReadEndOfRecord( reader );
		}

		/// <summary>
		/// Builds only the opening table tag and the header row; GetMonitorContent supplies one
		/// matching row per metric with the same six columns.
		/// </summary>
		public override String GetMonitorHeader( MonitorFormat format ) {
			var writer = new HtmlWriter( );

			writer.Table( )
				.Tr( ).Th( "Timestamp (UTC)" )
				.Th( "Is-Success" )
				.Th( "Count" )
				.Th( "Processing-Time" )
				.Th( "File-Size" )
				.Th( "Last-Write-Time (UTC)" )
				.TrEnd( );

			return writer.ToString( );
		}

		public override String GetMonitorContent( MonitorFormat format ) {
			var writer = new HtmlWriter( );

			writer.Tr( )
				.Td( MivoRia.Common.Core.Utility.DateTimeUtility.GetString( _timestamp, MivoRia.Common.Core.Utility.DateTimeUtility.Format.Ymd_HMS ) )
				.Td( ).Center( _isSuccess ? "Y" : "N" ).TdEnd( )
				.Td( _count.ToString( "n0", CultureInfo.InvariantCulture ) )
				.Td( MivoRia.Common.Core.Utility.TimeSpanUtility.GetString( _processingTime, MivoRia.Common.Core.Utility.TimeSpanUtility.Format.Full ) );

			// DateTime.MinValue marks a metric with no source-file data, as set by the FileInfo
			// constructor for a missing file.
			if ( _lastWriteTimeUtc != DateTime.MinValue ) {
				writer.Td( _fileSize.ToString( "n0", CultureInfo.InvariantCulture ) )
					.Td( MivoRia.Common.Core.Utility.DateTimeUtility.GetString( _lastWriteTimeUtc, MivoRia.Common.Core.Utility.DateTimeUtility.Format.Ymd_HMS ) );
			} else {
				// Non-breaking spaces keep both empty cells, so the row still has six columns to
				// match the header.
				writer.Td( "&nbsp;" ).Td( "&nbsp;" );
			}

			writer.TrEnd( );

			return writer.ToString( );
		}

		public bool Equals( FeederMetric other ) {
			// Compares the base data first, then every field that Write serializes.
			var result = base.Equals( other )
				&& _isSuccess.Equals( other._isSuccess )
				&& _lastWriteTimeUtc.Equals( other._lastWriteTimeUtc )
				&& _timestamp.Equals( other._timestamp )
				&& _count.Equals( other._count )
				&& _fileSize.Equals( other._fileSize )
				&& _processingTime.Equals( other._processingTime );

			return result;
		}

		/// <summary>
		/// Each value uses the caller's parameter for its key if present, otherwise the static
		/// default above.
		/// </summary>
		public void Randomize( IDictionary<string, RandomizeParameter> parameters ) {
			Version = RandomizeUtility.RandomByte( parameters, RandomizeVersion );
			_isSuccess = RandomizeUtility.RandomBoolean( parameters, RandomizeIsSuccess );
			_lastWriteTimeUtc = RandomizeUtility.RandomDateTime( parameters, RandomizeLastWriteTimeUtc );
			_timestamp = RandomizeUtility.RandomDateTime( parameters, RandomizeTimestamp );
			_count = RandomizeUtility.RandomLong( parameters, RandomizeCount );
			_fileSize = RandomizeUtility.RandomLong( parameters, RandomizeFileSize );
			_processingTime = RandomizeUtility.RandomTimeSpan( parameters, RandomizeProcessingTime );
		}
	}
}
