/*
 * Holds the UTC timestamps of Debug-on-Error events for one test id and stores them as a versioned
 * binary record. The job in this document creates one per test with the two-argument constructor,
 * appends through AddTimestamp, and trims it with ClearOldestTimestamps, dropping the record once
 * it is empty. Write and Read must agree field by field: base version data, the Int64 test id, a
 * one-byte count, that many DateTimes, then an end-of-record marker. AddTimestamp's cap of 255
 * keeps the count within that byte. Randomize fills an instance with random values under the named
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// The cached data for a single Test that has had a Debug-on-Error event.
    /// </summary>
    public class DebugOnErrorCacheData : BaseVersionedData, IEquatable<DebugOnErrorCacheData>, IKey, IRandomize
    {
        #region Parameters

        //	General:
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter( RandomizeVersionKey, CurrentVersionValue );
        /// <summary>
        /// Random test instances get between 1 and 5 timestamps, which keeps generated lists small.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountTimestamps = new RandomizeParameter( RandomizeCountTimestampsKey, 1, 5 );	//	Don't go crazy.
        private static readonly RandomizeParameter RandomizeTestId = new BooleanRandomizeParameter( RandomizeTestIdKey );
        /// <summary>
        /// The timestamp is produced as a number within this range and then converted to a
        /// DateTime.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter( RandomizeTimestampKey, 1, 100 );		//	DateTime getting converted to Int-64 for ticks to get/set as a number.

        #endregion

        #region Constants

        /// <summary>
        /// The 'versioning' of this data within the cached file...
        /// </summary>
        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = "DebugOnErrorCacheData.Version";
        public const string RandomizeCountTimestampsKey = "DebugOnErrorCacheData.CountTimestamps";
        public const string RandomizeTestIdKey = "DebugOnErrorCacheData.TestId";
        public const string RandomizeTimestampKey = "DebugOnErrorCacheData.Timestamp";

        /// <summary>
        /// The max count of timestamps allowed (1 byte).
        /// </summary>
        private const byte MaxTimestamps = 255;

        #endregion


        #region Variables

        /// <summary>
        /// Timestamps are kept in the order they were added, and that order is written to file and
        /// compared in Equals.
        /// </summary>
        private readonly List<DateTime> _listTimestamps = new List<DateTime>();
        private long _testId;

        #endregion

        #region Properties

        /// <summary>
        /// Number of timestamps to limit to a byte.
        /// </summary>
        public byte CountTimestamps
        {
            // The cast does not truncate, because AddTimestamp stops at 255 entries and Read and
            // Randomize fill the list from a one-byte count.
            get { return ( (byte) _listTimestamps.Count ); }
        }

        /// <summary>
        /// An 'Int64' for the TestId here.
        /// </summary>
        public long TestId
        {
            get { return ( _testId ); }
            set { _testId = value; }
        }


        /// <see cref="BaseVersionedData.CurrentVersion" />.
        public override byte CurrentVersion
        {
            get { return ( CurrentVersionValue ); }
        }


        /// <see cref="Common.Interfaces.Core.IKey.Key" />.
        public object Key
        {
            // The test id, boxed, acts as the key, matching the long key the job's dictionary
            // uses.
            get { return ( _testId ); }
        }

        #endregion


        #region Constructors

        public DebugOnErrorCacheData()
        { }

        /// <summary>
        /// A new record always starts with the event that created it, so its count is 1 from the
        /// start.
        /// </summary>
        public DebugOnErrorCacheData( long testId, DateTime timestamp )
        {
            _testId = testId;

            _listTimestamps.Add( timestamp );
        }

        #endregion


        #region Randomize Parameter Methods

        /// <see cref="IRandomize.GetVersionParameters" />.
        public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, IDictionary<string, RandomizeParameter> parameters )
        {
            return ( RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey ) );
        }

        #endregion

        #region BaseVersionedData Method Overrides

        /// <see cref="BaseVersionedData.Write" />.
        public override void Write( BinaryWriter writer )
        {
            // The base writes its version data first; Read consumes it in the same position.
            base.Write( writer );

            writer.Write( _testId );

            var count = CountTimestamps;

            // The count is written as a single byte, so Read reads exactly one byte here before
            // the timestamp loop.
            writer.Write( count );

            for ( byte index = 0; index < count; ++index )
                BinaryFileUtility.WriteDateTime( writer, _listTimestamps[ index ] );

            BinaryFileUtility.WriteEndOfRecord( writer );
        }

        /// <see cref="BaseVersionedData.Read" />.
        public override void Read( BinaryReader reader )
        {
            // This mirrors Write step for step; reordering either side would misalign every later
            // field in the file.
            base.Read( reader );

            _testId = reader.ReadInt64();

            _listTimestamps.Clear();

            // Read clears the list beforehand, so reading into an existing instance replaces its
            // timestamps instead of appending to them.
            byte count = reader.ReadByte();
            var timestamp = DateTime.MinValue;

            for ( byte index = 0; index < count; ++index )
            {
                // The same local is passed by ref on every pass; each value is copied into the
                // list before the next read overwrites it.
                BinaryFileUtility.ReadDateTime( reader, ref timestamp );

                _listTimestamps.Add( timestamp );
            }

            BinaryFileUtility.ReadEndOfRecord( reader );
        }

        /// <see cref="IMonitorable.GetMonitorHeader" />.
        public override string GetMonitorHeader( MonitorFormat format )
        {
            var html = new HtmlWriter( 128 );

            html.Table().Tr().Th( "Test-ID" ).Th( "Timestamps (UTC)" ).TrEnd();

            return ( html.ToString() );
        }

        /// <see cref="IMonitorable.GetMonitorContent" />.
        public override string GetMonitorContent( MonitorFormat format )
        {
            var html = new HtmlWriter( 128 );
            byte count;

            html.Tr()
                .Td( _testId )
                .Td();

            count = CountTimestamps;

            // An empty list still yields a well-formed cell, holding a space instead of a nested
            // table.
            if ( 0 < count )
            {
                html.Table();

                for ( byte index = 0; index < count; ++index )
                {
                    html.Tr()
                        .Td( DateTimeUtility.GetString( _listTimestamps[ index ], DateTimeUtility.Format.FileName ) )
                        .TrEnd();
                }

                html.TableEnd();
            }
            else
                html.Space();

            html.TdEnd()
                .TrEnd();

            return ( html.ToString() );
        }

        #endregion


        #region IEquatable<DebugOnErrorCacheData> Method Implementation

        /// <see cref="IEquatable{T}.Equals(T)" />.
        public bool Equals( DebugOnErrorCacheData other )
        {
            // The counts are compared before the element loop, so the indexed access into other's
            // list stays in range.
            var result = ( base.Equals( other ) && _testId.Equals( other._testId ) && CountTimestamps.Equals( other.CountTimestamps ) );
            if ( result )
            {
                var count = CountTimestamps;

                if ( 0 < count )
                {
                    for ( byte index = 0; index < count; ++index )
                    {
                        // Timestamps are compared by position, so the same values in a different
                        // order are not equal.
                        result = _listTimestamps[ index ].Equals( other._listTimestamps[ index ] );
                        if ( !result )
                            break;
                    }
                }
            }

            return ( result );
        }

        #endregion

        #region IRandomize Method Implementations

        /// <see cref="IRandomize.Randomize" />.
        public void Randomize( IDictionary<string, RandomizeParameter> parameters )
        {
            // Version, test id, and count are all drawn from the parameter dictionary; the list is
            // then rebuilt with exactly that many random timestamps.
            Version = RandomizeUtility.RandomByte( parameters, RandomizeVersion );

            _testId = RandomizeUtility.RandomLong( parameters, RandomizeTestId );

            var count = RandomizeUtility.RandomByte( parameters, RandomizeCountTimestamps );

            _listTimestamps.Clear();

            for ( byte index = 0; index < count; ++index )
                _listTimestamps.Add( RandomizeUtility.RandomDateTime( parameters, RandomizeTimestamp ) );
        }

        #endregion

        #region Working / Manipulation Methods

        /// <summary>
        /// Adds the given timestamp to the timestamps list if there is room.
        /// </summary>
        public bool AddTimestamp( DateTime timestamp )
        {
            // The limit is the byte-sized maximum of 255; when the list is full the timestamp is
            // dropped and false is returned.
            var result = ( _listTimestamps.Count < MaxTimestamps );
            if ( result )
                _listTimestamps.Add( timestamp );

            return ( result );
        }

        /// <summary>
        /// Removes all timestamps on/before the given timestamp.
        /// </summary>
        /// <returns>The number of elements removed from the list.</returns>
        public byte ClearOldestTimestamps( DateTime minAgeToExpire )
        {
            byte result = 0;

            for ( byte count = CountTimestamps, index = 0; index < count; ++index )
            {
                // The comparison is on or before, so a timestamp exactly at the cutoff is also
                // removed.
                if ( _listTimestamps[ index ] <= minAgeToExpire )
                {
                    ++result;

                    // RemoveAt shifts later items down, so index-- together with the loop's
                    // ++index checks the same slot again. At index 0 the byte wraps to 255 and
                    // back to 0, and count is lowered to match the shorter list.
                    _listTimestamps.RemoveAt( index-- );
                    --count;
                }
            }

            return ( result );
        }

        #endregion
    }
}
