/*
 * Holds one custom test data element on top of the flyweight base: a division id, a name, a token,
 * an active flag, a change date and an optional element object id. An instance is filled from an
 * EF CustomTestDataElement row, from JSON under short keys, from a binary stream, or at random for
 * tests, and it renders itself as an HTML monitor table. The element object id is read as a
 * dimension override for LightStream data or as a metric override for Partition data, depending on
 * the base DataType. In binary form the fields are added after the base record only when the base
 * Version is 2 or lower. A leading VersionFull byte then decides whether a token follows.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [System.Runtime.Serialization.DataContract]
    public class FeederCustomTestDataElement : FeederCustomTestDataElementFlyweight, IDataValidator, IIsActive, IEquatable<FeederCustomTestDataElement>, IName
    {
        #region Version RandomizeParameter

        /// <summary>
        /// Built from a one-value array holding CurrentVersionValueFull, under the same name as
        /// RandomizeVersionFullKey, which GetVersionParameters passes to RandomizeUtility for
        /// version handling.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionFull = new RandomizeParameter("FeederCustomTestDataElement.VersionFull", new long[] { CurrentVersionValueFull });

        #endregion
        #region RandomizeParameter

        /// <summary>
        /// Each parameter name repeats the matching public Randomize...Key constant below, so the
        /// two sets must be changed together.
        /// </summary>
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter("FeederCustomTestDataElement.ChangeDate", 0L, 100L);
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter("FeederCustomTestDataElement.DivisionId", 0L, 10L);
        private static readonly RandomizeParameter RandomizeHasElementObjectId = new BooleanRandomizeParameter("FeederCustomTestDataElement.HasElementObjectId", 10);
        private static readonly RandomizeParameter RandomizeElementObjectId = new RandomizeParameter("FeederCustomTestDataElement.ElementObjectId", 1L, 5L);
        private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter("FeederCustomTestDataElement.IsActive", 1, 1, 1, 1, 0);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter("FeederCustomTestDataElement.Name", RandomizeStringCase.Mixed, 16, 32);
        private static readonly RandomizeParameter RandomizeToken = new EnglishStringRandomizeParameter("FeederCustomTestDataElement.Token", RandomizeStringCase.Mixed, 3, 8);

        #endregion

        /// <summary>
        /// Version 2 adds the token to the binary layout and to Randomize. Version 3 only lets
        /// Randomize set an element object id, since the binary layout never stores that id.
        /// </summary>
        public const byte CurrentVersionValueFull = 3;

        public const string ClassName                    = "FeederCustomTestDataElement";
        public const string RandomizeChangeDateKey       = "FeederCustomTestDataElement.ChangeDate";
        public const string RandomizeDivisionIdKey       = "FeederCustomTestDataElement.DivisionId";
        public const string RandomizeHasElementObjectIdKey = "FeederCustomTestDataElement.HasElementObjectId";
        public const string RandomizeElementObjectIdKey    = "FeederCustomTestDataElement.ElementObjectId";
        public const string RandomizeIsActiveKey         = "FeederCustomTestDataElement.IsActive";
        public const string RandomizeNameKey             = "FeederCustomTestDataElement.Name";
        public const string RandomizeTokenKey            = "FeederCustomTestDataElement.Token";
        public const string RandomizeVersionFullKey      = "FeederCustomTestDataElement.VersionFull";

        // reader/writer keys
        private const string JsonKeyChangeDate = "CD";
        /// <summary>
        /// These keys sit in the same dictionary as the base class's JSON keys, and Read looks
        /// fields up by them, so renaming one makes older JSON read back as the default value.
        /// </summary>
        private const string JsonKeyDivisionId = "DI";
        private const string JsonKeyElementObjectId = "EI";
        private const string JsonKeyIsActive  = "A";
        private const string JsonKeyName      = "N";
        private const string JsonKeyToken     = "T";

        private bool _isActive;
        private DateTime _changeDate;
        private int _divisionId;
        private int? _elementObjectId;
        private string _name;
        private string _token;
        /// <summary>
        /// New instances start at the current full version, so a fresh object writes the newest
        /// binary layout.
        /// </summary>
        private byte _versionFull = CurrentVersionValueFull;

        [System.Runtime.Serialization.DataMember]
        public DateTime ChangeDate { get { return _changeDate; } set { _changeDate = value; } }

        [System.Runtime.Serialization.DataMember]
        public int DivisionId { get { return _divisionId; } set { _divisionId = value; } }

        [System.Runtime.Serialization.DataMember]
        public int? ElementObjectId { get { return _elementObjectId; } set { _elementObjectId = value; } }

        [System.Runtime.Serialization.DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                // Goes through ConfigParameter.SetMember with a 128 limit, an empty check and
                // space trimming. The EF constructor and Read assign _name directly and skip these
                // checks.
                ConfigParameter.SetMember(ref _name, value, 128, RandomizeNameKey, ConfigParameter.SetMemberOptions.CheckEmpty | ConfigParameter.SetMemberOptions.TrimSpaces);
            }
        }

        [System.Runtime.Serialization.DataMember]
        public string Token
        {
            get { return _token; }
            set
            {
                // Trims spaces and applies a 64 limit, but unlike Name it has no empty check, so a
                // null or empty token is accepted.
                ConfigParameter.SetMember(ref _token, value, 64, RandomizeTokenKey, ConfigParameter.SetMemberOptions.TrimSpaces);
            }
        }

        [System.Runtime.Serialization.DataMember]
        public byte VersionFull
        {
            get { return _versionFull; }
            // Private because only ReadNoEndOfRecord and Randomize set it. Each value is passed
            // through ValidateVersionForReading against the current full version.
            private set { _versionFull = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueFull); }
        }

        [System.Runtime.Serialization.DataMember]
        public bool IsActive { get { return _isActive; } set { _isActive = value; } }

        /// <summary>
        /// True for any stored id, even one outside the enum ranges that DimensionOverride and
        /// MetricOverride check.
        /// </summary>
        public bool HasElementOverride { get { return _elementObjectId.HasValue; } }

        public AvailableLightCustomReportNonDateKey? DimensionOverride
        {
            get
            {
                AvailableLightCustomReportNonDateKey? val = null;
                // Example: with DataType LightStream and _elementObjectId 0 the result stays null,
                // while an id from 1 up to MaxReportDimensionType is cast through ushort into the
                // dimension enum. For any other DataType the result is always null.
                if (DataType == AvailableCustomTestDataType.LightStream && HasElementOverride && (1 <= _elementObjectId && _elementObjectId <= (int)SyntheticUtility.MaxReportDimensionType))
                    val = (AvailableLightCustomReportNonDateKey)(ushort)_elementObjectId.Value;

                return val;
            }
        }

        public AvailablePartitionTestReportMetricType? MetricOverride
        {
            get
            {
                AvailablePartitionTestReportMetricType? val = null;
                // Same rule for Partition data, mapping 1..MaxReportMetricType onto the metric
                // enum without the ushort step.
                if (DataType == AvailableCustomTestDataType.Partition && HasElementOverride && (1 <= _elementObjectId && _elementObjectId <= (int)SyntheticUtility.MaxReportMetricType))
                    val = (AvailablePartitionTestReportMetricType)_elementObjectId.Value;

                return val;
            }
        }

        #region Init

        /// <summary>
        /// Basic constructor
        /// </summary>
        public FeederCustomTestDataElement() { }

        public FeederCustomTestDataElement(int id) : base(id) { }

        /// <summary>
        /// A StatusTypeId of 0 becomes active and any other status becomes inactive. Token goes
        /// through its setter to be trimmed and bounded, while Name is copied raw.
        /// </summary>
        public FeederCustomTestDataElement(CustomTestDataElement data) : base(data)
        {
            _divisionId = data.DivisionId;
            _elementObjectId = data.ElementObjectId;
            _isActive = data.StatusTypeId == 0;
            _name = data.Name;
            Token = data.Token;
            _changeDate = data.ChangeDate;
        }

        #endregion

        #region Version Randomize Parameter

        /// <summary>
        /// Applies the flyweight's own version mapping first, then lets RandomizeUtility handle
        /// this class's full version key on the result.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> parametersProc = FeederCustomTestDataElementFlyweight.GetVersionParameters(version, parameters);

            return RandomizeUtility.GetVersionParameters(version, parametersProc, CurrentVersionValueFull, RandomizeVersionFullKey);
        }

        #endregion
        
        #region Methods

        public override bool IsDataValid()
        {
            // An inactive element only needs the base to be valid. An active one also needs a
            // non-negative division, a non-empty name and a change date other than MinValue, so an
            // active record read from JSON without "CD" fails.
            return base.IsDataValid() && (!_isActive || (0 <= _divisionId && !String.IsNullOrEmpty(_name) && !_changeDate.Equals(DateTime.MinValue)));
        }

        #endregion

        #region IO

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // The builder and base.Write share the same writer dictionary, so base entries and
            // these entries end up side by side.
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);

            base.Write(writer);

            builder
                .AddEntry(JsonKeyChangeDate, _changeDate)
                .AddEntry(JsonKeyDivisionId, _divisionId)
                .AddEntry(JsonKeyElementObjectId, _elementObjectId)
                .AddEntry(JsonKeyIsActive, _isActive)
                .AddEntry(JsonKeyName, _name)
                .AddEntry(JsonKeyToken, _token)
                ;
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer deserializer = new JsonDeserializer(reader);

            base.Read(reader);

            // Missing keys fall back to MinValue, 0, null, false, null and null. Fields are
            // assigned directly, so the name is not trimmed or length-checked here.
            _changeDate = deserializer.GetDateTime(JsonKeyChangeDate, DateTime.MinValue);
            _divisionId = deserializer.GetInt(JsonKeyDivisionId, 0);
            _elementObjectId = deserializer.GetIntNullable(JsonKeyElementObjectId, null);
            _isActive = deserializer.GetBool(JsonKeyIsActive, false);
            _name = deserializer.GetString(JsonKeyName, null);
            _token = deserializer.GetString(JsonKeyToken, null);
        }

        public override void WriteNoEndOfRecord(System.IO.BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // For base versions above 2 nothing follows the base record. ReadNoEndOfRecord makes
            // the same check, so the two must stay in step.
            if (Version > 2)
                return;

            // The full version byte goes first so a reader knows whether a token follows.
            // ValidateVersionForWriting receives the field by ref.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionFull, CurrentVersionValueFull));

            writer.Write(_divisionId);
            BinaryFileUtility.WriteVarString1(writer, _name);
            writer.Write(_isActive);
            BinaryFileUtility.WriteDateTime(writer, _changeDate);

            // The token is written only from full version 2 on. The element object id has no place
            // in this layout, so it is not carried through a binary round trip.
            if(_versionFull > 1)
                BinaryFileUtility.WriteVarString1(writer, _token);
        }

        public override void ReadNoEndOfRecord(System.IO.BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            if (Version > 2)
                return;

            // The read order mirrors WriteNoEndOfRecord: version byte, Int32 division, name, bool,
            // date, then an optional token.
            VersionFull = reader.ReadByte();

            _divisionId = reader.ReadInt32();
            BinaryFileUtility.ReadVarString1(reader, ref _name);
            _isActive = reader.ReadBoolean();
            BinaryFileUtility.ReadDateTime(reader, ref _changeDate);

            // Reset first so that a full version 1 record does not keep a token left over from an
            // earlier read into the same instance.
            _token = null;
            if (_versionFull > 1)
                BinaryFileUtility.ReadVarString1(reader, ref _token);
        }

        #endregion
        #region Monitor

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter out1 = new HtmlWriter();

            out1.TableKeyValueRecord("Version", Version);
            out1.TableKeyValueRecord("Version (full)", _versionFull);
            out1.TableKeyValueRecord("ID", Id);
            // The division link uses FeederDivisionJob.Instance when it is set, and falls back to
            // ReportFeederDivisionJob.Instance otherwise.
            out1.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor((IMonitorQuery)FeederDivisionJob.Instance ?? ReportFeederDivisionJob.Instance, _divisionId, null));
            if (_elementObjectId.HasValue)
            {
                // The row label is the DataType followed by "-Override". Every type other than
                // LightStream, Partition included, is shown as a metric enum, with no range check,
                // so an undefined id prints as its number.
                out1.TableKeyValueRecord(String.Format("{0}-Override", DataType),
                    DataType == AvailableCustomTestDataType.LightStream ? ((AvailableLightCustomReportNonDateKey)(ushort)_elementObjectId.Value).ToString() : ((AvailablePartitionTestReportMetricType)_elementObjectId.Value).ToString()
                    );
            }
            out1.TableKeyValueRecord("Name", _name);
            // "&nbsp;" keeps the HTML cell from collapsing when the token is null. The regex
            // format below is HTML-encoded for the same output.
            out1.TableKeyValueRecord("Token", _token ?? "&nbsp;");
            out1.TableKeyValueRecord("Is-Active?", _isActive);
            out1.TableKeyValueRecord("Data-Type", DataType);
            out1.TableKeyValueRecord("Source-Type", SourceType);
            out1.TableKeyValueRecord("Data-Bit-Flags", EnumerationUtility.GetBitFlagsString<AvailableCustomTestDataFlags>((long)DataBitFlags));
            out1.TableKeyValueRecord("Insight-Module-Data-Type", InsightModuleDataType);
            out1.TableKeyValueRecord("Data-Format", RegexDataFormat != null ? System.Web.HttpUtility.HtmlEncode(RegexDataFormat.ToString()) : "&nbsp;");
            out1.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate));

            return out1.ToString();
        }

        #endregion

        #region IEquatable<FeederCustomTestDataElement>

        public bool Equals(FeederCustomTestDataElement other)
        {
            // Every field takes part, the full version included, so two elements with equal data
            // but different VersionFull are not equal.
            bool eq = base.Equals(other) &&
                _versionFull.Equals(other._versionFull) &&
                _changeDate.Equals(other._changeDate) &&
                _divisionId.Equals(other._divisionId) &&
                ObjectUtility.Equals(_elementObjectId, other._elementObjectId) &&
                _isActive.Equals(other._isActive) &&
                String.Equals(_name, other._name) &&
                String.Equals(_token, other._token)
                ;

            return eq;
        }

        #endregion

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // Cleared first because only full version 3 or higher can set it again below.
            _elementObjectId = null;

            // VersionFull is drawn before the other fields because the token and the element id
            // depend on it. Example: full version 2 gives a token but leaves the element id null.
            VersionFull = (byte)RandomizeUtility.RandomByte(parameters, RandomizeVersionFull);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            // Set through the property, so the random string is trimmed and bounded to 128 like
            // any assigned name.
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
            _token = null;
            if (_versionFull > 1)
            {
                _token = RandomizeUtility.RandomString(parameters, RandomizeToken);
                if(_versionFull > 2)
                {
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasElementObjectId))
                        _elementObjectId = RandomizeUtility.RandomInt(parameters, RandomizeElementObjectId);
                }
            }
        }

        #region FeederCustomTestDataElementFlyweight Methods

        /// <summary>
        /// Clone this into a FeederCustomTestDataElementFlyweight.
        /// </summary>
        /// <returns>A FeederCustomTestDataElementFlyweight instance</returns>
        public FeederCustomTestDataElementFlyweight CloneFlyweight()
        {
            return new FeederCustomTestDataElementFlyweight(this);
        }

        #endregion
    }
}
