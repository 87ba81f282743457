#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{

    /// <summary>
    /// This is flyweight for storing and caching the glimpse match cache for VRUM measurements in Flyweight, and also the
    /// storage of the full data. Like MeasurementCore verses MeasurementData.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GlimpseMatchData : GlimpseMatchDataFlyweight, IEquatable<GlimpseMatchData>
    {
        #region Constant

        /// <summary>
        /// Holds the current version for full (not flyweight) GlimpseMatchData, which is 1.
        /// </summary>
        public const byte CurrentVersionValueFull = 1;
    
        /// <summary>
        /// Specifies the GlimpseMatchData randomize class name.
        /// </summary>
        public const string ClassName = "GlimpseMatchData";

        /// <summary>
        /// The randomize parameter name for version.
        /// </summary>
        public const string RandomizeVersionFullKey = "GlimpseMatchData.VersionFull";
        
        /// <summary>
        /// The randomize parameter name for the datestamp.
        /// </summary>
        public const string RandomizeDatestampUtcKey = "GlimpseMatchData.DatestampUtc";
        
        /// <summary>
        /// The randomize version parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionFull = new(RandomizeVersionFullKey, 1L);
        
        /// <summary>
        /// The randomize datestamp parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDatestampUtc = new(RandomizeDatestampUtcKey, 0L, 100L);

        #endregion

        #region Variables

        /// <summary>
        /// Holds the creation date when data was received.
        /// </summary>
        private DateTime _datestampUtc;

        /// <summary>
        /// Holds the version value without the "Version" property (as in GlimpseMatchDataFlyweight).
        /// </summary>
        private byte _versionFull = 1;

        #endregion


        #region Properties

        /// <summary>
        /// Gets and sets the date the data was collected.
        /// </summary>
        [DataMember]
        public DateTime DatestampUtc
        {
            get
            {
                return _datestampUtc;
            }
            set
            {
                // Only the date part is kept. The time part is always dropped, so the value is
                // midnight, for example 14:30 on a day becomes 00:00.
                _datestampUtc = value.Date;
            }
        }

        /// <summary>
        /// Gets the current full version of this performance data structure, now kept in a different value.
        /// </summary>
        [DataMember]
        public byte VersionFull
        {
            get
            {
                return _versionFull;
            }
            private set
            {
                // The version is validated against CurrentVersionValueFull, so reading an
                // unsupported full version is handled by ValidateVersionForReading instead of
                // being stored as it is.
                _versionFull = BaseVersionedData.ValidateVersionForReading(value, GlimpseMatchData.CurrentVersionValueFull);
            }
        }
        /// <summary>
        /// Gets or sets the file position for this instance.
        /// </summary>
        public Int64 FilePosition
        {
            get;
            set;
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Constructs an empty instance.
        /// </summary>
        public GlimpseMatchData()
        {
        }

        /// <summary>
        /// Copy constructor, deep copy.
        /// </summary>
        public GlimpseMatchData(GlimpseMatchData copyFrom)
            :
            base(copyFrom)
        {
            // This copies the field directly, so the date truncation is not applied again. That is
            // not needed, because the source was already truncated.
            this._datestampUtc = copyFrom._datestampUtc;
            this._versionFull = copyFrom._versionFull;
        }

        /// <summary>
        /// Constructs with specific parameters, copies the data.
        /// </summary>
        public GlimpseMatchData(string url, byte[] hashMD5, DateTime datestampUtc) : base(url, hashMD5)
        {
            // This goes through the property so the time of day is dropped.
            this.DatestampUtc = datestampUtc;
        }

        /// <summary>
        /// Constructs with specific parameters, copies the data.
        /// </summary>
        public GlimpseMatchData(string url, UInt64 hashDJB2, DateTime datestampUtc) : base(url, hashDJB2)
        {
            this.DatestampUtc = datestampUtc;
        }

        /// <summary>
        /// Constructs with specific parameters, copies the data.
        /// </summary>
        public GlimpseMatchData(string url, UInt32 hashSDBM, DateTime datestampUtc) : base(url, hashSDBM)
        {
            this.DatestampUtc = datestampUtc;
        }

        #endregion


        #region Static

        /// <summary>
        /// Gets the version parameters that has no affect for all other versions, 
        /// and only for the given version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
                                                                                   IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> fullParameters = GlimpseMatchDataFlyweight.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, fullParameters,
                                                         GlimpseMatchData.CurrentVersionValueFull, RandomizeVersionFullKey);
        }

        #endregion


        #region Clone

        /// <summary>
        /// Gets a deep copy clone of this.
        /// </summary>
        public override object Clone()
        {
            return new GlimpseMatchData(this);
        }

        #endregion


        #region Read/Write Binary

        /// <summary>
        /// Writes the existing state into the export writer.
        /// Starts with Version, and doesn't add End of Record at the end.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The full version is written after the flyweight part and before the date.
            // ReadNoEndOfRecord reads them in this order.
            writer.Write(this._versionFull);
            // The format stores minutes, but the value is always midnight because of the setter.
            BinaryFileUtility.WriteDateTime(writer, this._datestampUtc, DateTimeUtility.Format.YearMonthDayHourMinute);
        }

        /// <summary>
        /// Reads the existing state from the import reader.
        /// Expects no version.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // This goes through the property setter so the version is validated when read.
            this.VersionFull = reader.ReadByte();
            // This reads straight into the field, bypassing the setter. A stored non-midnight time
            // is kept as it is.
            BinaryFileUtility.ReadDateTime(reader, ref this._datestampUtc, DateTimeUtility.Format.YearMonthDayHourMinute);
        }

        #endregion


        #region Clear

        /// <summary>
        /// Sets all local data state to the default initialization state.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // MinValue makes IsExpired true for any later cutoff. _versionFull is left unchanged.
            this._datestampUtc = DateTime.MinValue;
        }

        #endregion


        #region Monitor

        /// <summary>
        /// Gets the monitor pivoted header additional extentions in derived instances.
        /// </summary>
        protected override string GetMonitorHeaderPivotedAdditional(MonitorFormat format)
        {
            return HtmlUtility.Th("Datestamp (UTC)");
        }

        /// <summary>
        /// Implements the legacy monitor function, with html supported format.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var s = new HtmlWriter();
            s.Append(base.GetMonitorContent(format));
            s.TableKeyValueRecord(
                "Datestamp (UTC)",
                DateTimeUtility.GetString(this._datestampUtc, DateTimeUtility.Format.YearMonthDayHourMinute));
            return s.ToString();
        }

        /// <summary>
        /// Gets the monitor pivoted content additional extentions in derived instances.
        /// </summary>
        protected override string GetMonitorContentPivotedAdditional(MonitorFormat format)
        {
            return
                HtmlUtility.Td(DateTimeUtility.GetString(this._datestampUtc, DateTimeUtility.Format.YearMonthDayHourMinute));
        }

        #endregion


        #region Equality

        /// <summary>
        /// Compares this instance with another instance for value equality.
        /// </summary>
        public bool Equals(GlimpseMatchData other)
        {
            bool equal = base.Equals(other) &&
                this._versionFull.Equals(other._versionFull) &&
                this._datestampUtc.Equals(other._datestampUtc);
            return equal;
        }

        #endregion


        #region Randomize

        /// <summary>
        /// Randomizes the data to produce a random output following the RandomizeParameter inputs for each of the fields.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // The date is truncated to match the setter's rule, because the field is assigned
            // directly.
            this._datestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeDatestampUtc).Date;
        }

        #endregion


        #region Internal

        /// <summary>
        /// Gets whether this cache data is expired.
        /// </summary>
        public bool IsExpired(DateTime minAgeToKeepUtc)
        {
            // This is a strict comparison, so an entry dated exactly at the cutoff is kept. With a
            // midnight datestamp, for example, a cutoff later that same day already expires it.
            return this._datestampUtc < minAgeToKeepUtc;
        }
        #endregion
    }
}
