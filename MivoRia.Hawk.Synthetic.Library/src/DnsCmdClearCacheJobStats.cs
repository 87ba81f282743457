using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Synthetic.Library {
    /// <summary>
    /// stats about a commandline based clear cache "job"
    /// </summary>
    public class DnsCmdClearCacheJobStats : BaseVersionedData, IEquatable<DnsCmdClearCacheJobStats>, IRandomize {
        #region Constants
        // version used for version specific binary serialization (DnsCmdClearCacheJobStats::CurrentVersion)
        // - 255 is reserved for "clear cache job not completed"
        // - 0 was used for pre-production
        // - 1 was used for execution IDs - no longer used
        // - 2 supports both de-serialization of version 1 and version specific binary serialization for 2nd data collection (clear cache success at start, IPv6 successes/failures)
        public const byte CurrentVersionValue = 2;

        // randomize parameters
        public const string RandomizeVersionKey = "DnsCmdClearCacheJobStats.Version";
        public const string RandomizeCountIPv6DeletionFailuresKey = "DnsCmdClearCacheJobStats.CountIPv6DeletionFailures";
        public const string RandomizeCountIPv6DeletionSuccessesKey = "DnsCmdClearCacheJobStats.CountIPv6DeletionSuccesses";
        public const string RandomizeIsFullClearCacheSuccessKey = "DnsCmdClearCacheJobStats.IsFullClearCacheSuccess";
        public const string RandomizeSpanClearCacheKey = "DnsCmdClearCacheJobStats.SpanClearCache";
        public const string RandomizeSpanIPv6DeletionsKey = "DnsCmdClearCacheJobStats.SpanIPv6Deletions";
        public const string RandomizeTimestampClearCacheUtcKey = "DnsCmdClearCacheJobStats.TimestampClearCacheUtc";
        public const string RandomizeTimestampIPv6DeletionsUtcKey = "DnsCmdClearCacheJobStats.TimestampIPv6DeletionsUtc";
        #endregion

        #region Members
        /// <summary>
        /// Randomize draws the version from this single-value list, so test data always uses the
        /// current layout unless the caller overrides it through the parameters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion                   = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
        private static readonly RandomizeParameter RandomizeCountIPv6DeletionFailures = new RandomizeParameter(RandomizeCountIPv6DeletionFailuresKey, 0, 10);
        private static readonly RandomizeParameter RandomizeCountIPv6DeletionSuccesses= new RandomizeParameter(RandomizeCountIPv6DeletionSuccessesKey, 1, 100);
        /// <summary>
        /// Three outcomes are drawn here. Randomize turns any value above 1 into null, so roughly a
        /// third of random records have an unknown success.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsFullClearCacheSuccess   = new RandomizeParameter(RandomizeIsFullClearCacheSuccessKey, 0, 2);
        private static readonly RandomizeParameter RandomizeSpanClearCache            = new RandomizeParameter(RandomizeSpanClearCacheKey, 1, 100);
        private static readonly RandomizeParameter RandomizeSpanIPv6Deletions         = new RandomizeParameter(RandomizeSpanIPv6DeletionsKey, 1, 100);
        private static readonly RandomizeParameter RandomizeTimestampClearCacheUtc    = new RandomizeParameter(RandomizeTimestampClearCacheUtcKey, 1, 100);
        private static readonly RandomizeParameter RandomizeTimestampIPv6DeletionsUtc = new RandomizeParameter(RandomizeTimestampIPv6DeletionsUtcKey, 1, 100);

        /// <summary>
        /// This is the only optional field. GetMonitorContent leaves both the success cell and the
        /// clear-cache span cell blank while it is null.
        /// </summary>
        private byte?    _isFullClearCacheSuccess;       // AVAILABLE 2015-03-10 (clear-cache-success_start), NULL before = "unknown" (57823), notes:
                                                         // - left null if successfully run, then re-ran (but not finished yet - clear cache/IPv6 delete result timing issue)
        private DateTime _timestampClearCacheUtc;        // AVAILABLE 2010-12-16 (clear-cache), DateTime.MinValue before
        private DateTime _timestampIPv6DeletionsUtc;     // AVAILABLE 2015-03-10 (ipv6-clear-cache), DateTime.MinValue before
        private int      _countIPv6DeletionFailures;     // AVAILABLE 2015-03-10 (ipv6-clear-cache)
        private int      _countIPv6DeletionSuccesses;    // AVAILABLE 2015-03-10 (ipv6-clear-cache)
        private TimeSpan _spanClearCache;                // AVAILABLE 2018-07-13 (clear-cache, denominator)
        private TimeSpan _spanIPv6Deletions;             // AVAILABLE 2015-03-10 (ipv6-clear-cache)
        #endregion

        #region Properties
        /// <summary>
        /// CountIPv6DeletionFailures
        /// </summary>
        /// <value>See member.</value>
        public int CountIPv6DeletionFailures {
            get { return _countIPv6DeletionFailures; }
            set { _countIPv6DeletionFailures = value; }
        }

        /// <summary>
        /// CountIPv6DeletionSuccesses
        /// </summary>
        /// <value>See member.</value>
        public int CountIPv6DeletionSuccesses {
            get { return _countIPv6DeletionSuccesses; }
            set { _countIPv6DeletionSuccesses = value; }
        }

        /// <summary>
        /// Is-Full-Clear-Cache-Success? (nullable)
        /// </summary>
        /// <value>See member.</value>
        public bool? IsFullClearCacheSuccess {
            // An unset (null) result reads back as null here, so callers can tell "unknown"
            // from "failed" through this getter.
            get { return (_isFullClearCacheSuccess.HasValue ? (1 == _isFullClearCacheSuccess.Value) : (bool?)null); }
            // Stored as a byte: 1 means success, 0 means failure, null means unknown. The monitor
            // and equality code read this byte directly.
            set { _isFullClearCacheSuccess = (value.HasValue ? ((value.Value) ? ((byte)1) : ((byte)0)) : (byte?)null); }
        }

        /// <summary>
        /// SpanClearCache
        /// </summary>
        /// <value>See member.</value>
        public TimeSpan SpanClearCache {
            get { return _spanClearCache; }
            set { _spanClearCache = value; }
        }

        /// <summary>
        /// Span IPv6 Deletions
        /// </summary>
        /// <value>See member.</value>
        public TimeSpan SpanIPv6Deletions {
            get { return _spanIPv6Deletions; }
            set { _spanIPv6Deletions = value; }
        }

        /// <summary>
        /// TimestampClearCacheUtc
        /// </summary>
        /// <value>See member.</value>
        public DateTime TimestampClearCacheUtc {
            get { return _timestampClearCacheUtc; }
            set { _timestampClearCacheUtc = value; }
        }

        /// <summary>
        /// TimestampIPv6DeletionsUtc
        /// </summary>
        /// <value>See member.</value>
        public DateTime TimestampIPv6DeletionsUtc {
            get { return _timestampIPv6DeletionsUtc; }
            set { _timestampIPv6DeletionsUtc = value; }
        }
        
        /// <summary>
        /// CurrentVersion
        /// </summary>
        /// <value>See member.</value>
        public override byte CurrentVersion { get { return CurrentVersionValue; } }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// constructor
        /// </summary>
        public DnsCmdClearCacheJobStats() {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Constructs randomize version-specific parameters from <paramref name="parameters"/>
        /// </summary>
        /// <param name="version">The version to construct parameters for</param>
        /// <param name="parameters">The parameters to system parameters</param>
        /// <returns>The randomize version-specific parameters</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            // This builds the parameter set for one version. CurrentVersionValue and
            // RandomizeVersionKey are passed so the version entry can be pinned to the requested
            // value.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// writes this instance to <paramref name="writer"/>
        /// </summary>
        /// <param name="writer">The binary writer to write to</param>
        public override void Write(BinaryWriter writer) {
            base.Write(writer);

            // The version is read after base.Write so this body follows the version the base
            // record has just written.
            byte version = Version;

            // no version-specific fields
            BinaryFileUtility.WriteDateTime(writer, _timestampClearCacheUtc);

            // version-specific fields, ex:
            if (version > 1) {
                // v2 fields
                BinaryFileUtility.WriteNullable   (writer, _isFullClearCacheSuccess);
                // The v2 field order here must exactly match the read order in Read. Adding a
                // field means a new version branch in both methods; appending inside this branch
                // would break existing v2 files.
                BinaryFileUtility.WriteTimeSpan   (writer, _spanClearCache);
                BinaryFileUtility.WriteDateTime   (writer, _timestampIPv6DeletionsUtc);
                // These are raw 4-byte Int32 values, read back with ReadInt32 in the same order:
                // successes first, then failures.
                writer.Write(_countIPv6DeletionSuccesses);
                writer.Write(_countIPv6DeletionFailures);
                BinaryFileUtility.WriteTimeSpan   (writer, _spanIPv6Deletions);
            }
            else {
                // v1 fields
                writer.Write(1 == _isFullClearCacheSuccess.GetValueOrDefault());
            }

            // no version-specific fields
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads/updates this instance from <paramref name="reader"/>
        /// </summary>
        /// <param name="reader">The binary reader to read from</param>
        public override void Read(BinaryReader reader) {
            // The version comes from the base record, so the base must be read before the branch
            // below is chosen.
            base.Read(reader);

            byte version = Version;

            // no version-specific fields
            BinaryFileUtility.ReadDateTime(reader, ref _timestampClearCacheUtc);

            // default version-specific fields:
            _countIPv6DeletionSuccesses = 0;
            // These fields are reset first because a v1 record carries none of them. Without the
            // reset, an instance reused for a v1 record would keep v2 values from an earlier read.
            _countIPv6DeletionFailures  = 0;
            _timestampIPv6DeletionsUtc  = DateTime.MinValue;
            _spanClearCache             = TimeSpan.Zero;
            _spanIPv6Deletions          = TimeSpan.Zero;

            // version-specific fields, ex:
            if (version > 1) {
                // v2 fields
                BinaryFileUtility.ReadNullable   (reader, out _isFullClearCacheSuccess);
                // This mirrors the order in Write. Any mismatch shifts every later field and the
                // end-of-record check.
                BinaryFileUtility.ReadTimeSpan   (reader, ref _spanClearCache);
                BinaryFileUtility.ReadDateTime   (reader, ref _timestampIPv6DeletionsUtc);
                // Successes are read before failures, matching the Write order.
                _countIPv6DeletionSuccesses = reader.ReadInt32();
                _countIPv6DeletionFailures  = reader.ReadInt32();
                BinaryFileUtility.ReadTimeSpan   (reader, ref _spanIPv6Deletions);
            }
            else {
                // v1 fields
                _isFullClearCacheSuccess = (byte)(reader.ReadBoolean() ? 1 : 0);
            }

            // no version-specific fields
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// GetMonitorHeader
        /// </summary>
        /// <param name="format">See interface reference</param>
        public override string GetMonitorHeader(MonitorFormat format) {
            // The capacity is only an initial buffer size; longer output still grows the buffer.
            HtmlWriter html = new HtmlWriter(128);    // estimated size

            // This header has seven columns. Each Th here must line up with a cell, in the same
            // order, in GetMonitorContent.
            html.Table().Tr().Th().Nobr("Clear-Cache<br/>Timestamp (UTC)").ThEnd().Th("Is-Full-Clear-Cache-Success?").Th("Clear-Cache<br/>Span")
                             .Th().Nobr("IPv6-Deletion<br/>Timestamp (UTC)").ThEnd().Th("IPv6-Deletion<br/>Successes").Th("IPv6-Deletion<br/>Failures").Th("IPv6-Deletion<br/>Span")
                .TrEnd();

            // The table is opened here but not closed, so the caller is expected to append content
            // rows and close the table.
            return html.ToString();
        }

        /// <summary>
        /// GetMonitorContent
        /// </summary>
        /// <param name="format">See interface reference</param>
        public override string GetMonitorContent(MonitorFormat format) {
            // Each row built here emits exactly seven cells to match GetMonitorHeader.
            HtmlWriter html = new HtmlWriter(128);    // estimated size

            // A DateTime.MinValue timestamp means "not recorded" (records older than the field),
            // so it renders as a blank cell rather than year 1. The span cell is also blanked when
            // success is unknown, since Randomize only sets a span when the success byte is set.
            html.Tr().Td().Nobr(_timestampClearCacheUtc.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(_timestampClearCacheUtc, DateTimeUtility.Format.DateTime)).TdEnd()
                     .Td(!_isFullClearCacheSuccess.HasValue ? "&nbsp;" : ((0 != _isFullClearCacheSuccess.Value) ? "Y" : "N"))
                     .Td(!_isFullClearCacheSuccess.HasValue ? "&nbsp;" : TimeSpanUtility.GetString(_spanClearCache, TimeSpanUtility.Format.RoundMsecs))
                     .Td().Nobr(_timestampIPv6DeletionsUtc.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(_timestampIPv6DeletionsUtc, DateTimeUtility.Format.DateTime)).TdEnd()
                     .Td(_countIPv6DeletionSuccesses)
                     .Td(_countIPv6DeletionFailures)
                     .Td(_spanIPv6Deletions.Equals(TimeSpan.Zero) ? "&nbsp;" : TimeSpanUtility.GetString(_spanIPv6Deletions, TimeSpanUtility.Format.RoundMsecs))
                .TrEnd();

            // Only a row is returned here, so rows from many records can follow one header.
            return html.ToString();
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <returns>See interface reference</returns>
        public bool Equals(DnsCmdClearCacheJobStats other) {
            // The success byte is compared through GetValueOrDefault, so null and 0 count as
            // equal. This matches the v1 format, which writes null as false and reads it back as
            // 0.
            return (base.Equals(other) && 
                    _timestampClearCacheUtc.Equals(other._timestampClearCacheUtc) &&
                    _isFullClearCacheSuccess.GetValueOrDefault().Equals(other._isFullClearCacheSuccess.GetValueOrDefault()) &&     // v2
                    _spanClearCache.Equals(other._spanClearCache) &&                                                               // v2
                    _timestampIPv6DeletionsUtc.Equals(other._timestampIPv6DeletionsUtc) &&                                         // v2
                    _countIPv6DeletionSuccesses.Equals(other._countIPv6DeletionSuccesses) &&                                       // v2
                    _countIPv6DeletionFailures.Equals(other._countIPv6DeletionFailures) &&                                         // v2
                    _spanIPv6Deletions.Equals(other._spanIPv6Deletions));                                                          // v2
        }

        /// <summary>
        /// Randomize
        /// </summary>
        /// <returns>See interface reference</returns>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            // The version is drawn first because the v2 fields below are only filled when it is at
            // least 2.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _timestampClearCacheUtc          = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampClearCacheUtc);

            // v2
            _isFullClearCacheSuccess         = RandomizeUtility.RandomByte(parameters, RandomizeIsFullClearCacheSuccess);
            // Casting to int? keeps null, and a comparison with null is false. Only drawn values
            // of 2 or more become null; 0 and 1 stay.
            if (1 < (int?)_isFullClearCacheSuccess) _isFullClearCacheSuccess = null;        // account for "NULL" being the unknown value
            // The version is captured once so every v2 check below sees the same value.
            byte version = Version;             // capture local

            // v2 defaults
            _countIPv6DeletionSuccesses = 0;
            // These mirror the defaults in Read, so a random v1 record looks like one that was
            // read from disk: zero counts and spans, and a MinValue IPv6 timestamp.
            _countIPv6DeletionFailures  = 0;
            _timestampIPv6DeletionsUtc  = DateTime.MinValue;
            _spanClearCache             = TimeSpan.Zero;
            _spanIPv6Deletions          = TimeSpan.Zero;

            // v2 properties
            if (2 <= version) {
                // The clear-cache span is set only when the success byte is known. Otherwise it
                // stays zero, matching the blank cell shown for an unknown result.
                if (_isFullClearCacheSuccess.HasValue) {
                    _spanClearCache = RandomizeUtility.RandomTimeSpan(parameters, RandomizeSpanClearCache);
                }
                _timestampIPv6DeletionsUtc  = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampIPv6DeletionsUtc);
                // Successes start at 1 while failures may be 0, so random v2 data always has at
                // least one deletion success.
                _countIPv6DeletionSuccesses = RandomizeUtility.RandomInt(parameters, RandomizeCountIPv6DeletionSuccesses);
                _countIPv6DeletionFailures  = RandomizeUtility.RandomInt(parameters, RandomizeCountIPv6DeletionFailures);
                _spanIPv6Deletions          = RandomizeUtility.RandomTimeSpan(parameters, RandomizeSpanIPv6Deletions);
            }
        }
        #endregion
    }
}
