/*
 * Keeps a timestamped snapshot of a copy queue pool's queue and retry-queue counts. Write and Read
 * exchange it as a versioned binary record: version 1 stores the timestamp and queue count, and
 * version 2 adds the retry count. GetMonitorHeader and GetMonitorContent turn it into HTML
 * monitoring output. Randomize fills every field from randomize parameters. Ordering uses only the
 * timestamp, while equality compares every value.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Interfaces.Core;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.FileSystem
	{
	public class FileCopyQueueJobPoolStats : BaseVersionedData, IComparable<FileCopyQueueJobPoolStats>, IEquatable<FileCopyQueueJobPoolStats>, IRandomize
		{
		/// <summary>
		/// Version 2 is the first layout that carries the retry-queue count, so writing and reading
		/// branch on version &gt; 1.
		/// </summary>
		public const byte CurrentVersionValue = 2;

		public const string ClassName = "FileCopyQueueJobPoolStats";

		public const string RandomizeQueueCountKey = ClassName + ".QueueCount";
		public const string RandomizeRetryQueueCountKey = ClassName + ".RetryQueueCount";
		public const string RandomizeTimestampKey = ClassName + ".Timestamp";
		public const string RandomizeVersionKey = ClassName + ".Version";

		private static readonly RandomizeParameter RandomizeQueueCount = new RandomizeParameter( RandomizeQueueCountKey, 1, 10 );
		private static readonly RandomizeParameter RandomizeRetryQueueCount = new RandomizeParameter( RandomizeRetryQueueCountKey, 1, 10 );
		private static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter( RandomizeTimestampKey, 1, 100 );
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter( RandomizeVersionKey, CurrentVersionValue );

		private DateTime _timestamp;
		private int _queueCount;
		private int _retryQueueCount;

		public DateTime Timestamp { get => _timestamp; set => _timestamp = value; }
		public int QueueCount { get => _queueCount; set => _queueCount = value; }
		public int RetryQueueCount { get => _retryQueueCount; set => _retryQueueCount = value; }

		public override byte CurrentVersion => CurrentVersionValue;

		public FileCopyQueueJobPoolStats( )
			{ }

		public FileCopyQueueJobPoolStats( DateTime timestamp, int queueCount, int retryQueueCount = 0 )
			{
			_timestamp = timestamp;
			_queueCount = queueCount;
			_retryQueueCount = retryQueueCount;
			}

		/// <summary>
		/// Passes this class's current version and version key to RandomizeUtility, which does the
		/// actual parameter selection.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, IDictionary<string, RandomizeParameter> parameters )
			{
			return (RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey ));
			}

		/// <summary>
		/// Orders by timestamp alone, so two snapshots with different counts can compare as 0 while
		/// Equals returns false; other must not be null.
		/// </summary>
		public int CompareTo( FileCopyQueueJobPoolStats other )
			{
			return (_timestamp.CompareTo( other._timestamp ));
			}

		public override void Write( BinaryWriter writer )
			{
			// The version is captured here and decides whether the retry count is written; Read
			// checks the same condition, so both layouts must change together.
			var version = this.Version;
			base.Write( writer );
			BinaryFileUtility.WriteDateTime( writer, _timestamp );
			writer.Write( _queueCount );
			if ( version > 1 ) { writer.Write( _retryQueueCount ); }
			BinaryFileUtility.WriteEndOfRecord( writer );
			}

		public override void Read( BinaryReader reader )
			{
			base.Read( reader );
			// The version is taken after base.Read has consumed the base portion of the record,
			// and the field reads below branch on it.
			var version = this.Version;
			BinaryFileUtility.ReadDateTime( reader, ref _timestamp );
			_queueCount = reader.ReadInt32( );
			// Reset first so that a version-1 record doesn't keep a retry count left over from
			// earlier use of this instance.
			_retryQueueCount = 0;
			if ( version > 1 ) { _retryQueueCount = reader.ReadInt32( ); }
			BinaryFileUtility.ReadEndOfRecord( reader );
			}

		public override string GetMonitorHeader( MonitorFormat format )
			{
			var mw = new HtmlWriter( 128 );
			// Opens the table and its heading row without closing the table, so the rows from
			// GetMonitorContent can follow it.
			mw.Table( ).Tr( ).Th( "Timestamp (UTC)" ).Th( "Queue-Count" ).Th( "Retry-Queue-Count" ).TrEnd( );
			return (mw.ToString( ));
			}

		public override string GetMonitorContent( MonitorFormat format )
			{
			var mw = new HtmlWriter( );
			mw.Tr( ).Td( DateTimeUtility.GetString( _timestamp, DateTimeUtility.Format.DateTimeUtc ) ).Td( _queueCount ).Td( _retryQueueCount ).TrEnd( );
			return (mw.ToString( ));
			}

		public bool Equals( FileCopyQueueJobPoolStats other )
			{
			// Every field is compared, together with whatever base.Equals checks; DateTime.Equals
			// compares ticks only, so two timestamps that differ only in Kind count as equal.
			var result = base.Equals( other ) &&
					_timestamp.Equals( other._timestamp ) && _queueCount.Equals( other._queueCount ) && _retryQueueCount.Equals( other._retryQueueCount );
			return (result);
			}

		public void Randomize( IDictionary<string, RandomizeParameter> parameters )
			{
			// The version is randomized first because the retry-count branch below depends on it.
			Version = RandomizeUtility.RandomByte( parameters, RandomizeVersion );
			var version = this.Version;

			_timestamp = RandomizeUtility.RandomDateTime( parameters, RandomizeTimestamp );
			_queueCount = RandomizeUtility.RandomInt( parameters, RandomizeQueueCount );
			_retryQueueCount = 0;
			// The retry count gets a random value only when the pool's UseRetryQueue flag is set
			// and the version is above 1; otherwise it stays 0, matching what a version-1 Read
			// produces.
			if ( FileCopyQueueJobPool.UseRetryQueue && version > 1 ) { _retryQueueCount = RandomizeUtility.RandomInt( parameters, RandomizeRetryQueueCount ); }
			}
		}
	}
