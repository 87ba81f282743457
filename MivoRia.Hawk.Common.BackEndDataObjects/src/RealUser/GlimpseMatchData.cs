using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Class handles the core sample data for a RUM Glimpse Match Timeline
    /// </summary>
    [Serializable]
    [DataContract]
    public class GlimpseMatchData : GlimpseMatchDataFlyweight, IEquatable<GlimpseMatchData>
    {
        #region Variables & Constants

        public const byte CurrentVersionValueFull = 1;
        public const string ClassName = "GlimpseMatchData";

        public const string RandomizeVersionFullKey = "GlimpseMatchData.VersionFull";
        public const string RandomizeDatestampUtcKey = "GlimpseMatchData.DatestampUtc";

        private static readonly RandomizeParameter RandomizeVersionFull = new RandomizeParameter(RandomizeVersionFullKey, new long[] { CurrentVersionValueFull });
        private static readonly RandomizeParameter RandomizeDatestampUtc = new RandomizeParameter(RandomizeDatestampUtcKey, 0L, 100L);

        /// <summary>
        /// [ DATA MEMBER ] <br/>
        /// REQUIRED! <br/>
        /// Data Point Creation Datestamp in UTC
        /// </summary>
        private DateTime _datestampUtc;

        /// <summary>
        /// [ DATA MEMBER ] <br/>
        /// REQUIRED! <br/>
        /// Data Point Creation Datestamp in UTC
        /// </summary>
        [DataMember]
        public DateTime DatestampUtc
        {
            get { return _datestampUtc; }
            // The setter keeps only the calendar date, so any time of day is dropped; 2020-03-05
            // 17:45 is stored as 2020-03-05 00:00. Equality and expiry therefore compare whole
            // days.
            set { _datestampUtc = value.Date; }
        }

        /// <summary>
        /// [ DATA MEMBER ] <br/>
        /// REQUIRED! <br/>
        /// Glimpse Version Full
        /// </summary>
        [DataMember]
        public byte VersionFull
        {
            get { return _versionFull; }
            // Every value read from a stream passes through this check against
            // CurrentVersionValueFull before it is stored.
            private set { _versionFull = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueFull); }
        }

        /// <summary>
        /// File offset pointer for seeking
        /// </summary>
        public long FilePosition { get; set; }

        private byte _versionFull = CurrentVersionValueFull;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public GlimpseMatchData() { }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copyFrom"></param>
        public GlimpseMatchData(GlimpseMatchData copyFrom) : base(copyFrom)
        {
            // Copies the backing fields directly, so the version is carried over without passing
            // through the reading validation in the VersionFull setter.
            _datestampUtc = copyFrom._datestampUtc;
            _versionFull = copyFrom._versionFull;
        }

        /// <inheritdoc/>
        public GlimpseMatchData(string url, byte[] hashMD5, DateTime datestampUtc) : base(url, hashMD5)
        {
            // Goes through the property so the time of day is stripped here as well.
            DatestampUtc = datestampUtc;
        }

        public GlimpseMatchData(string url, ulong hashDJB2, DateTime datestampUtc) : base(url, hashDJB2)
        {
            DatestampUtc = datestampUtc;
        }

        public GlimpseMatchData(string url, uint hashSDBM, DateTime datestampUtc) : base(url, hashSDBM)
        {
            DatestampUtc = datestampUtc;
        }
        #endregion

        #region Methods

        #region RandomizeData

        /// <summary>
        /// Get randomized datestamp version parameter info.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var parameters1 = GlimpseMatchDataFlyweight.GetVersionParameters(version, parameters);
            // Base parameters are gathered first and then extended with this class's own version
            // key.
            return RandomizeUtility.GetVersionParameters(version, parameters1, CurrentVersionValueFull, RandomizeVersionFullKey);
        }

        #endregion

        #region Clonablility

        /// <inheritdoc/>
        public override object Clone()
        {
            return new GlimpseMatchData(this);
        }

        #endregion

        #region Serializable

        /// <inheritdoc/>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // The field order here must match ReadNoEndOfRecord exactly: base fields, then version
            // byte, then datestamp. Changing one side without the other misaligns every later
            // record in the file.
            writer.Write(_versionFull);
            writer.WriteDateTime(_datestampUtc);
        }

        /// <inheritdoc/>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            // Assigned through the property so a stored version is validated before the datestamp
            // that follows is read.
            VersionFull = reader.ReadByte();
            // Read straight into the field, bypassing the setter, so a stored value with a time
            // part is kept as written.
            reader.ReadDateTime(ref _datestampUtc);
        }

        #endregion

        #region ICleanable

        /// <inheritdoc/>
        public override void Clear()
        {
            base.Clear();
            // Clear leaves _versionFull unchanged; only the datestamp is reset.
            _datestampUtc = DateTime.MinValue;
        }

        #endregion

        #region ICsvable

        /// <inheritdoc/>
        protected override string GetMonitorHeaderPivotedAdditional(MonitorFormat format)
        {
            return HtmlUtility.Th("Datestamp (UTC)");
        }

        /// <inheritdoc/>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter str = new HtmlWriter();
            str.Append(base.GetMonitorContent(format));

            str.TableKeyValueRecord("Datestamp (UTC)", _datestampUtc.GetString(DateTimeUtility.Format.BinaryDataFile));

            return str.ToString();
        }

        /// <inheritdoc/>
        protected override string GetMonitorContentPivotedAdditional(MonitorFormat format)
        {
            return HtmlUtility.Td(_datestampUtc.GetString(DateTimeUtility.Format.BinaryDataFile));
        }

        #endregion

        #region IEquatable

        public bool Equals(GlimpseMatchData other)
        {
            // base.Equals runs first, and the fields of this class are only compared when it
            // returns true.
            bool equals = base.Equals(other)
                          && _versionFull.Equals(other._versionFull)
                          && _datestampUtc.Equals(other._datestampUtc)
                ;
            return equals;
        }

        #endregion

        #region IRandomizable

        /// <inheritdoc/>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // Truncated to the date to keep the same whole-day rule the setter enforces.
            _datestampUtc = parameters.RandomDateTime(RandomizeDatestampUtc).Date;
        }

        #endregion

        /// <summary>
        /// Returns if this entry is expired, if it has older past (in UTC-0) than <paramref name="minAgeToKeepUtc"/>. 
        /// </summary>
        /// <param name="minAgeToKeepUtc">Minimal datastamp must be later in time (in UTC-0), otherwise the entry will expire. </param>
        /// <returns>True, if expired, false otherwise. </returns>
        public bool IsExpired(DateTime minAgeToKeepUtc)
        {
            // Strictly less than, so an entry dated exactly on the cutoff day is kept. Because the
            // stored value is always midnight, a cutoff with a time part expires the whole cutoff
            // day: a cutoff of 2020-03-05 08:00 expires an entry stamped 2020-03-05.
            return _datestampUtc < minAgeToKeepUtc;
        }

        #endregion
    }
}
