using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Synthetic.Library {
    /// <summary>
    /// DNS cache data for a name server
    /// </summary>
    public class DnsExperienceNameServerCacheData : BaseVersionedData, ICloneable, IEquatable<DnsExperienceNameServerCacheData>, IKey, IRandomize {
        #region Constants
        // version used for version specific binary serialization (DnsExperienceNameServerCacheData::CurrentVersion)
        public const byte CurrentVersionValue = 1;

        // randomize parameters
        public const string RandomizeVersionKey = "DnsExperienceCacheData.Version";
        /// <summary>
        /// This key string and the others here must not change, because callers pass override
        /// values in a dictionary keyed by these exact names.
        /// </summary>
        public const string RandomizeMostRecentLookupTimeMSecKey = "DnsExperienceCacheData.MostRecentLookupTimeMSecK";
        public const string RandomizeNameServerKey = "DnsExperienceCacheData.NameServer";
        public const string RandomizeUtcTimestampKey = "DnsExperienceCacheData.UtcTimestamp";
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
        #endregion

        #region Members
        private static readonly RandomizeParameter RandomizeVersion                   = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
        /// <summary>
        /// Random lookup times are drawn in the 10 to 999 msec range.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMostRecentLookupTimeMSec  = new RandomizeParameter(RandomizeMostRecentLookupTimeMSecKey, 10, 999);
        /// <summary>
        /// Random name servers are 12 to 18 mixed-case letters, which keeps them well under the
        /// 255-character limit set in the NameServer setter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeNameServer                = new EnglishStringRandomizeParameter(RandomizeNameServerKey, RandomizeStringCase.UpperAndLower, 12, 18);
        private static readonly RandomizeParameter RandomizeUtcTimestamp              = new RandomizeParameter(RandomizeUtcTimestampKey, 0, 100);

        /// <summary>
        /// Only the lookup time is accessed atomically. The timestamp and name use plain reads and
        /// writes, and Update sets both without a lock, so a reader may see a new time with an old
        /// timestamp.
        /// </summary>
        private DateTime _utcTimestamp;                 // AVAILABLE v1 (Cache(utc_timestamp))
        private int      _mostRecentLookupTimeMSec;     // AVAILABLE v1 (Lookup-Time<br/>(msec))
        private string   _nameServer;                   // AVAILABLE v1 (Name-Server)
        #endregion

        #region Properties
        /// <summary>
        /// default with assignment safety (INTERLOCKED)
        /// </summary>
        /// <value>See member.</value>
        public int MostRecentLookupTimeMSec {
            // Adding 0 through Interlocked gives an atomic, fenced read of the int without
            // changing it.
            get { return Interlocked.Add(ref _mostRecentLookupTimeMSec, 0); }
            set { Interlocked.Exchange(ref _mostRecentLookupTimeMSec, value); }
        }
        
        /// <summary>
        /// name-server
        /// </summary>
        /// <value>See member.</value>
        public string NameServer {
            get { return _nameServer; }
            // The name is capped at 255 characters by the config helper. The copy constructor and
            // Read assign the field directly and skip this check.
            set { ConfigParameter.SetMember(ref _nameServer, value, 255, "DnsExperienceNameServerCacheData.NameServer", ConfigParameter.SetMemberOptions.None); }
        }

        /// <summary>
        /// The UTC timestamp for this instance.
        /// </summary>
        /// <value>See member.</value>
        public DateTime UtcTimestamp {
            get { return _utcTimestamp; }
            set { _utcTimestamp = value; }
        }

        /// <summary>
        /// CurrentVersion
        /// </summary>
        /// <value>See member.</value>
        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        /// <summary>
        /// The key for this instance.
        /// </summary>
        /// <value>See member.</value>
        public object Key { get { return _nameServer; } }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructs this instance as default.
        /// </summary>
        public DnsExperienceNameServerCacheData() {
        }

        /// <summary>
        /// Constructs this instance as specified.
        /// </summary>
        /// <param name="nameServer">The name server</param>
        public DnsExperienceNameServerCacheData(string nameServer) {
            // This goes through the property so the 255-character limit applies to constructed
            // instances.
            NameServer = nameServer;
        }

        /// <summary>
        /// Constructs this instance as a copy of <paramref name="copyFrom"/>
        /// </summary>
        /// <param name="copyFrom">The instance to copy</param>
        public DnsExperienceNameServerCacheData(DnsExperienceNameServerCacheData copyFrom) : base(copyFrom) {
            // The lookup time is copied with a plain read, not through the Interlocked getter.
            _mostRecentLookupTimeMSec = copyFrom._mostRecentLookupTimeMSec;
            _nameServer               = copyFrom._nameServer;
            _utcTimestamp             = copyFrom._utcTimestamp;
        }
        #endregion

        #region Methods
        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>See framework reference</returns>
        public override string ToString() {
            // InvariantCulture keeps the number formatting stable across machine locales.
            return string.Format(CultureInfo.InvariantCulture, "{0} - lookup={1}, timestamp={2}", _nameServer, _mostRecentLookupTimeMSec, DateTimeUtility.GetString(_utcTimestamp, DateTimeUtility.Format.FileFriendlyDateHourMinSec));
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns>See framework reference</returns>
        public object Clone() {
            // This clone is a field copy. Strings are immutable, so sharing the name is harmless.
            return new DnsExperienceNameServerCacheData(this);
        }

        /// <summary>
        /// Writes this instance to <paramref name="writer"/>
        /// </summary>
        /// <param name="writer">The binary writer to write to</param>
        public override void Write(BinaryWriter writer) {
            base.Write(writer);

            // v1
            BinaryFileUtility.WriteDateTime      (writer, _utcTimestamp);
            // The write order (timestamp, name, lookup time) must match Read exactly. A new field
            // needs a version bump and a version branch in both methods.
            BinaryFileUtility.WriteVarString1    (writer, _nameServer);
            writer.Write                         (_mostRecentLookupTimeMSec);
            BinaryFileUtility.WriteEndOfRecord   (writer);
        }

        /// <summary>
        /// Reads/updates this instance from <paramref name="reader"/>
        /// </summary>
        /// <param name="reader">The binary reader to read from</param>
        public override void Read(BinaryReader reader) {
            base.Read(reader);

            // v1
            BinaryFileUtility.ReadDateTime      (reader, ref _utcTimestamp);
            BinaryFileUtility.ReadVarString1    (reader, ref _nameServer);
            // The lookup time is read as a raw 4-byte Int32, mirroring writer.Write(int).
            _mostRecentLookupTimeMSec    = reader.ReadInt32();
            BinaryFileUtility.ReadEndOfRecord   (reader);
        }

        /// <summary>
        /// GetMonitorHeader
        /// </summary>
        /// <param name="format">See interface reference</param>
        public override string GetMonitorHeader(MonitorFormat format) {
            // The table is opened here and left open for the content rows.
            HtmlWriter monitorHeader = new HtmlWriter();

            monitorHeader.Table().Tr()
                    .Th("Name-Server").Th("Lookup-Time<br/>(msec)").Th("Timestamp (UTC)")
                .TrEnd();

            return monitorHeader.ToString();
        }

        /// <summary>
        /// GetMonitorContent
        /// </summary>
        /// <param name="format">See interface reference</param>
        public override string GetMonitorContent(MonitorFormat format) {
            HtmlWriter monitorContent = new HtmlWriter();

            // There are three cells per row, matching the three header columns in the same order.
            monitorContent.Tr()
                    .Td(_nameServer).Td(_mostRecentLookupTimeMSec).Td(DateTimeUtility.GetString(_utcTimestamp, DateTimeUtility.Format.DateHourMinSec))
                .TrEnd();

            return monitorContent.ToString();
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <returns>See interface reference</returns>
        public bool Equals(DnsExperienceNameServerCacheData other) {
            // string.Equals is ordinal and case-sensitive, and treats two null names as equal.
            return (base.Equals(other) && 
                    _utcTimestamp.Equals(other._utcTimestamp) &&
                    _mostRecentLookupTimeMSec.Equals(other._mostRecentLookupTimeMSec) &&
                    string.Equals(_nameServer, other._nameServer));
        }

        /// <summary>
        /// Randomize
        /// </summary>
        /// <returns>See interface reference</returns>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _utcTimestamp               = RandomizeUtility.RandomDateTime(parameters, RandomizeUtcTimestamp);
            _mostRecentLookupTimeMSec   = RandomizeUtility.RandomInt(parameters, RandomizeMostRecentLookupTimeMSec);
            // This goes through the property so random names pass the same length limit as real
            // ones.
            NameServer                  = RandomizeUtility.RandomString(parameters, RandomizeNameServer);
        }

        /// <summary>
        /// Updates this instance with the specified properties.
        /// </summary>
        /// <param name="utcTimestamp">The UTC timestamp to set this instance to.</param>
        /// <param name="lookupTimeMSec">The lookup-time, in msec</param>
        public void Update(DateTime utcTimestamp, int lookupTimeMSec) {
            // The two fields are set separately with no lock, so a concurrent reader can see one
            // updated and not the other.
            _utcTimestamp = utcTimestamp;
            _mostRecentLookupTimeMSec = lookupTimeMSec;
        }
        #endregion
    }
}
