/*
 * Holds one Feeder blacklist entry (an id, a name, a regex pattern with optional flags, an
 * optional substitute name, a change date and an active flag) and tests host names against it
 * through IsMatch. The compiled _regex is derived from the pattern and flags, so it is rebuilt
 * whenever the pattern is set through its property and at the end of every read path.
 * Write(BinaryWriter) and Read(BinaryReader) choose a format from Version: a byte-keyed
 * dictionary, a string-keyed JSON dictionary or fixed field order. A separate positional JSON
 * array format also exists. Equals relaxes some comparisons for items read through the byte
 * dictionary or the positional array, because those paths do not carry the same state.
 */
#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.IO.DataContract;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Common.DataObjectsEF;
using ProtoBuf;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// For containing one data item in table "dbo.FeederBlackList" for the Feeder.
    /// </summary>
    /// <remarks>
    /// Feeder: Blacklist = list of hosts that are not to be monitored. This is specific to the Feeder, and not applicable for local hosts
    /// If there are any matching entries, then the host can not be listed.  
    /// 
    /// Note:  In 2.0, there is no creator utility class as this item is not configurable in the UI as of yet.  This means that there are
    /// not signals used by the CaptureServer nor Feeder to detect when the data itself has changed either.   As with the HostCollectionBlackList
    /// results become stale as new host collections are added.
    /// </remarks>
    [DataContract]
    public class FeederHostCollectionBlacklist : BaseVersionedData, IDataValidator, IEquatable<FeederHostCollectionBlacklist>, IIsActive, IKey, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IDataContractBackingTypePostRead, IName, IRandomize
    {
        #region Constructors

        public FeederHostCollectionBlacklist()
        {
        }

        public FeederHostCollectionBlacklist(int id)
        {
            _id = id;
        }

        /// <summary>
        /// Builds an active entry from the EF entity. _regexFlags is assigned before RegexPattern
        /// because the RegexPattern setter compiles the regex and must see the final flags.
        /// </summary>
        public FeederHostCollectionBlacklist(MivoRia.Hawk.Common.DataObjectsEF.HostCollectionBlacklist data)
        {
            _isActive = true;
            _id = data.Id;
            _name = data.Name;
            _regexFlags = data.RegexFlags;
            RegexPattern = data.RegexPattern;
            _substituteName = data.SubstituteName;

            _changeDate = data.ChangeDate;
        }

        #endregion

        #region Variables

        private bool _isActive; // Not serialized, so not used except when calling IsDataValid by the client -- server does not need this
        private DateTime _changeDate;
        private int _id;
        private int? _regexFlags;
        private string _name;
        private string _regexPattern;
        private string _substituteName;

        /// <summary>
        /// Exposes the flag that Read(IDictionary&lt;byte, JsonObject&gt;) sets. Equals uses it to
        /// skip the base-class comparison.
        /// </summary>
        public bool WasReadViaDataContract { get { return _isReadFromByteDictionary; } set { _isReadFromByteDictionary = value; } }

        #endregion

        #region Constants

        /// <summary>
        /// Write(BinaryWriter) checks version &gt; 2 to pick the byte-keyed dictionary format, so
        /// version 3 writes that format.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        public const string ClassName = "FeederHostCollectionBlacklist";

        /// <summary>
        /// These keys name the Randomize parameters, and the property setters also pass them to
        /// ConfigParameter.SetMember to identify the member.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";
        public const string RandomizeNameKey = ClassName + ".Name";
        public const string RandomizeRegexFlagsKey = ClassName + ".RegexFlags";
        public const string RandomizeRegexPatternKey = ClassName + ".RegexPattern";
        public const string RandomizeSubstituteNameKey = ClassName + ".SubstituteName";
        public const string RandomizeHasSubstituteNameKey = ClassName + ".HasSubstituteName";

        /// <summary>
        /// The only version value it offers is the current one, so randomized items default to the
        /// newest serialization format.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);
        private static readonly RandomizeParameter RandomizeRegexPattern = new EnglishStringRandomizeParameter(RandomizeRegexPatternKey, RandomizeStringCase.Capitalized, 16, 32);
        private static readonly RandomizeParameter RandomizeRegexFlags = new RandomizeParameter(RandomizeRegexFlagsKey, 0, 6);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.Sentence, 16, 32);
        private static readonly RandomizeParameter RandomizeSubstituteName = new EnglishStringRandomizeParameter(RandomizeSubstituteNameKey, RandomizeStringCase.Capitalized, 16, 32);
        private static readonly RandomizeParameter RandomizeHasSubstituteName = new BooleanRandomizeParameter(RandomizeHasSubstituteNameKey);


        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key, so
        /// callers can get a parameter set for a chosen version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// These limits are enforced by ConfigParameter.SetMember in the Name, RegexPattern and
        /// SubstituteName setters, not by the direct field writes in the read paths.
        /// </summary>
        public const int MaxNameLength = 128;
        public const int MaxRegexPatternLength = 64;
        public const int MaxSubstituteNameLength = 64;

        /// <summary>
        /// Read(JsonObject) sets this to true and Read(BinaryReader) clears it. Equals then ignores
        /// _isActive, because the positional array does not carry it.
        /// </summary>
        private bool _isJsonSerialization;
        private bool _isReadFromByteDictionary;
        /// <summary>
        /// The compiled form produced by PrepareRegex from _regexPattern and _regexFlags. Its text
        /// can differ from the stored pattern, which GetMonitorContent shows as the optimized
        /// pattern.
        /// </summary>
        private Regex _regex;
        #endregion

        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        #region Methods

        /// <summary>
        /// For checking the logical integrity of the item
        /// </summary>
        /// <returns></returns>
        public bool IsDataValid()
        {
            // The id must be positive. An inactive entry needs nothing else, while an active one
            // also needs a name, a pattern and a set change date. Example: id 5, inactive, name
            // null gives true; id 5, active, name "a", pattern "x", date MinValue gives false.
            return 0 < _id &&
                  (!_isActive || (!String.IsNullOrEmpty(_name) && !String.IsNullOrEmpty(_regexPattern) && !_changeDate.Equals(DateTime.MinValue)));
        }

        /// <summary>
        /// Rebuilds the regex once every data member has been assigned, so the result reflects the
        /// final pattern and flags whatever order the setters ran in.
        /// </summary>
        public void OnPostDataContractRead()
        {
            UpdateRegexPatternObject();
        }

        #endregion


        #region IJsonReaderWriter and Binary Serialization


        /// <summary>
        /// These keys are written into version-3 data and read back by Read. Changing one would
        /// make existing data load into the wrong field.
        /// </summary>
        private const byte ByteKeyChangeDate = 1;
        private const byte ByteKeyId = 2;
        private const byte ByteKeyIsActive = 3;
        private const byte ByteKeyName = 4;
        private const byte ByteKeyRegexFlags = 5;
        private const byte ByteKeyRegexPattern = 6;
        private const byte ByteKeySubstituteName = 7;

        /// <summary>
        /// Pairs each field with its byte key and the same default that Read uses when a key is
        /// absent.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            var builder = new JsonSerializationByteBuilder(writer);
            builder.AddEntry(ByteKeyChangeDate, _changeDate, default(DateTime))
            .AddEntry(ByteKeyId, _id, 0)
            .AddEntry(ByteKeyIsActive, _isActive, false)
            .AddEntry(ByteKeyName, _name, null)
            .AddEntry(ByteKeyRegexFlags, _regexFlags, default(int?))
            .AddEntry(ByteKeyRegexPattern, _regexPattern, null)
            .AddEntry(ByteKeySubstituteName, _substituteName, null);

        }
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            // Marks the item before reading, so a later Equals skips the base comparison for it.
            _isReadFromByteDictionary = true;
            var deserializer = new JsonByteDeserializer(reader);

            _changeDate = deserializer.GetDateTime(ByteKeyChangeDate, default(DateTime));
            _id = deserializer.GetInt(ByteKeyId, 0);
            _isActive = deserializer.GetBool(ByteKeyIsActive, false);
            _name = deserializer.GetString(ByteKeyName, null);
            _regexFlags = deserializer.GetIntNullable(ByteKeyRegexFlags, default(int?));
            _regexPattern = deserializer.GetString(ByteKeyRegexPattern, null);
            _substituteName = deserializer.GetString(ByteKeySubstituteName, null);

            // The fields above are assigned directly, bypassing the RegexPattern setter, so the
            // regex has to be rebuilt here from the loaded pattern and flags.
            UpdateRegexPatternObject();

        }

        public override int DictionaryCapacity { get { return 17; } }

        /// <summary>
        /// These short keys name the fields in the string-keyed dictionary used by the version-2
        /// binary format. They must match between Write and Read.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyId = "ID";
        private const string JsonKeyIsActive = "A";
        private const string JsonKeyName = "N";
        private const string JsonKeyRegexFlags = "RF";
        private const string JsonKeyRegexPattern = "RP";
        private const string JsonKeySubstituteName = "SN";

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var builder = new JsonSerializationBuilder(writer);
            builder.AddEntry(JsonKeyChangeDate, _changeDate, default(DateTime))
            .AddEntry(JsonKeyId, _id, 0)
            .AddEntry(JsonKeyIsActive, _isActive, false)
            .AddEntry(JsonKeyName, _name, null)
            .AddEntry(JsonKeyRegexFlags, _regexFlags, default(int?))
            .AddEntry(JsonKeyRegexPattern, _regexPattern, null)
            .AddEntry(JsonKeySubstituteName, _substituteName, null);
        }
        /// <summary>
        /// Mirrors Write key by key with the same defaults. Unlike the byte-keyed Read, it leaves
        /// _isReadFromByteDictionary unchanged.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserializer = new JsonDeserializer(reader);

            _changeDate = deserializer.GetDateTime(JsonKeyChangeDate, default(DateTime));
            _id = deserializer.GetInt(JsonKeyId, 0);
            _isActive = deserializer.GetBool(JsonKeyIsActive, false);
            _name = deserializer.GetString(JsonKeyName, null);
            _regexFlags = deserializer.GetIntNullable(JsonKeyRegexFlags, default(int?));
            _regexPattern = deserializer.GetString(JsonKeyRegexPattern, null);

            _substituteName = deserializer.GetString(JsonKeySubstituteName, null);

            // The rebuild is needed for the same reason as in the byte-keyed Read: pattern and
            // flags were set without the property setter.
            UpdateRegexPatternObject();

        }


        /// <summary>
        /// base.Write runs first and its data comes before the payload, and Read reads the base
        /// part first, so the version is known before the body format is chosen. Example: Version 3
        /// goes to WriteByteBson, 2 goes to WriteBson, and 1 or 0 goes to the field-by-field
        /// branch.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            byte version = Version;
            if (version > 2)
            {
                // This version switched to using Json dictionary of bytes as the binary data format, as to be readable and also much smaller / fast to send using Protocol same binary format as REST JSON
                JsonObject.WriteByteBson((IJsonWriterByteDictionary)this, writer, true);
            }
            else if (version > 1)
            {

                // This version switched to using Json as the binary data format, as to be readable and also much smaller / fast to send using Protocol BSON binary format as REST JSON
                JsonObject.WriteBson(this, writer, true);

            }
            else
            {
                // Fixed field order: id, active flag, name, pattern, substitute name, nullable
                // flags, change date, then an end-of-record marker. Read(BinaryReader) consumes
                // exactly this order.
                writer.Write(_id);
                writer.Write(_isActive);
                BinaryFileUtility.WriteVarString1(writer, _name);
                BinaryFileUtility.WriteVarString1(writer, _regexPattern);
                BinaryFileUtility.WriteVarString1(writer, _substituteName);
                BinaryFileUtility.WriteNullable(writer, _regexFlags);
                BinaryFileUtility.WriteDateTime(writer, _changeDate);
                BinaryFileUtility.WriteEndOfRecord(writer);

            }
        }

        public override void Read(BinaryReader reader)
        {
            // Cleared so that an item read from binary is compared with its _isActive value in
            // Equals.
            _isJsonSerialization = false;
            base.Read(reader);
            // Version is the value base.Read just loaded, so the branch matches the one Write took
            // for the same version.
            byte version = Version;
            if (version > 2)
            {
                JsonObject.ReadByteBson((IJsonReaderByteDictionary)this, reader, true);
            }
            else if (version > 1)
            {
                JsonObject.ReadBson(this, reader, true);

            }
            else
            {
                _id = reader.ReadInt32();
                _isActive = reader.ReadBoolean();
                BinaryFileUtility.ReadVarString1(reader, ref _name);
                // The pattern goes into a temporary and is assigned through the property only
                // after the flags are read, so the regex compiles with the stored flags.
                string tmp = null;
                BinaryFileUtility.ReadVarString1(reader, ref tmp);
                BinaryFileUtility.ReadVarString1(reader, ref _substituteName);
                BinaryFileUtility.ReadNullable(reader, out _regexFlags);
                RegexPattern = tmp; // property into all _regex updated
                BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
                BinaryFileUtility.ReadEndOfRecord(reader);

            }


        }

        /// <summary>
        /// For writing the item into the specified stream
        /// </summary>
        /// <param name="writer"></param>
        public void Write(out JsonObject writer)
        {
            // Produces a seven-element array (JsonSizeV1 = 2 + 5): version, id, name, flags,
            // pattern, substitute name and change date. _isActive is not included. Null flags are
            // written as 0.
            var elements = new List<JsonObject>(JsonSize);
            byte version = Version;
            elements.Add(new JsonObject((long)version));
            elements.Add(new JsonObject((long)_id));
            elements.Add(new JsonObject(_name));
            elements.Add(new JsonObject((long)(_regexFlags ?? 0)));
            elements.Add(new JsonObject(_regexPattern));
            elements.Add(new JsonObject(_substituteName));
            elements.Add(new JsonObject(_changeDate));
            writer = new JsonObject(elements);
        }

        /// <summary>
        /// For reading the item from the specified stream
        /// </summary>
        /// <param name="reader"></param>
        public void Read(JsonObject reader)
        {
            // Checks for at least the version-1 length before reading the version, then checks
            // again against JsonSize, which a subclass may override to expect more elements.
            _isJsonSerialization = true;
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> elements = reader.ArrayObject;
            int index = 0;
            Version = (byte)elements[index++].IntegerObject;
            reader.ValidateArray(JsonSize);
            _id = (int)elements[index++].IntegerObject;
            // Goes through the Name setter, which trims the value, refuses empty values and
            // applies MaxNameLength.
            Name = elements[index++].StringObject;
            _regexFlags = (int)(elements[index++].IntegerObject);
            // Restores the null that Write stored as 0, so explicit 0 flags also come back as
            // null.
            if (_regexFlags.Value == 0)
                _regexFlags = null;
            // The setter compiles the regex here using the flags already read just above.
            RegexPattern = elements[index++].StringObject;
            SubstituteName = elements[index++].StringObject;
            _changeDate = elements[index++].DateTimeObject;
        }

        /// <summary>
        /// This is the size of this record without any keys
        /// </summary>
        public virtual int JsonSize { get { return JsonSizeV1; } }
        private const int JsonSizeV1 = 2 + 5;

        #endregion

        #region String representation

        /// <summary>
        /// For getting a string for monitor HTML output
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            // Builds an HTML key/value table. The "&nbsp;" values fill otherwise blank cells for
            // missing pattern, flags or substitute name.
            string result;
            var hw = new HtmlWriter();

            hw.TableKeyValueRecord("Version", Version);
            hw.TableKeyValueRecord("ID", _id);
            hw.TableKeyValueRecord("Is-Active?", _isActive);
            hw.TableKeyValueRecord("Name", _name);
            hw.TableKeyValueRecord("Regex-Pattern", _regexPattern ?? "&nbsp;");
            // Adds an HTML-encoded row only when the compiled regex text differs from the stored
            // pattern.
            if (_regex != null && ! string.Equals(_regexPattern, _regex.ToString()))
                hw.TableKeyValueRecord("Regex-Pattern (optimized)", HttpUtility.HtmlEncode(_regex.ToString()));
            // Shows the flags as the names of their RegularExpressionUtility.RegexFlags bits
            // rather than as a number.
            hw.TableKeyValueRecord("Regex-Flags", _regexFlags.HasValue ? EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags>(_regexFlags.Value, false) : "&nbsp;");
            hw.TableKeyValueRecord("Substitute-Name", _substituteName ?? "&nbsp;");
            hw.TableKeyValueRecord("Change-Date (UTC)", _changeDate.GetString());

            result = hw.ToString();
            return result;
        }

        #endregion

        #region Implementation of IEquatable<FeederHostCollectionBlacklist>

        /// <summary>
        /// For simple logical comparison based on state
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(FeederHostCollectionBlacklist other)
        {
            // The base comparison is skipped if either side was read through the byte dictionary,
            // and _isActive is skipped if either side came from the positional array. Flags
            // compare with null treated as 0, so null and 0 are equal, which matches the
            // positional format's mapping.
            bool result = (_isReadFromByteDictionary || other._isReadFromByteDictionary ||  //  not valid to compare server converted version to a fresh server side version
                base.Equals(other)) &&
            _changeDate.Equals(other._changeDate) &&
            (_isJsonSerialization || other._isJsonSerialization || _isActive.Equals(other._isActive)) &&
            string.Equals(_substituteName, other._substituteName) &&
            string.Equals(_regexPattern, other._regexPattern) &&
            _regexFlags.GetValueOrDefault().Equals(other._regexFlags.GetValueOrDefault()) &&
                _id.Equals(other._id) &&
            string.Equals(_name, other._name);

            return result;
        }

        #endregion

        #region Implementation of IRandomize

        /// <summary>
        /// Draws every field from the parameters. Version comes from the parameter set, so older
        /// formats can be produced by supplying parameters from GetVersionParameters.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            // Cleared first so the substitute name stays null unless the HasSubstituteName draw
            // comes out true.
            _substituteName = null;
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSubstituteName))
                SubstituteName = RandomizeUtility.RandomString(parameters, RandomizeSubstituteName);
            // Flags are set before RegexPattern so that the setter compiles the regex with the new
            // flags.
            _regexFlags = RandomizeUtility.RandomByte(parameters, RandomizeRegexFlags);
            RegexPattern = RandomizeUtility.RandomString(parameters, RandomizeRegexPattern);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
        }

        #endregion


        /// <summary>
        /// Passes the compiled regex together with the pattern and flags, using no replacement
        /// filter. The result depends on _regex having been rebuilt after the last pattern or flags
        /// change.
        /// </summary>
        public bool IsMatch(string host)
        {
            return RegularExpressionUtility.IsMatch(host, _regex, _regexPattern, _regexFlags, RegularExpressionUtility.ReplacementFilterType.None);

        }

        public void UpdateRegexPatternObject()
        {
            // _regexPattern is passed by reference, so PrepareRegex can replace the stored pattern
            // text as well as producing _regex.
            RegularExpressionUtility.PrepareRegex(ref _regexPattern, _regexFlags, out _regex, false);

        }


        #region IIsActive, IKey
        [DataMember]
        public bool IsActive { get { return true; } set { _isActive = value; } }
        [DataMember]
        public DateTime ChangeDate { get { return _changeDate; } set { _changeDate = value; } }
        [DataMember]
        public int Id { get { return _id; } set { _id = value; } }
        /// <summary>
        /// Returns and sets the stored flag directly. The IsActive getter above returns true
        /// whatever is stored.
        /// </summary>
        public bool IsActiveActual { get { return _isActive; } set { _isActive = value; } }
        [DataMember]
        public string Name { get { return _name; } set { ConfigParameter.SetMember(ref _name, value, MaxNameLength, RandomizeNameKey, ConfigParameter.SetMemberOptions.RefuseEmptyValue | ConfigParameter.SetMemberOptions.Trim); } }
        [DataMember]
        public int? RegexFlags { get { return _regexFlags; } set { _regexFlags = value; } }
        [DataMember]
        public string RegexPattern { get { return _regexPattern; } set { ConfigParameter.SetMember(ref _regexPattern, value, MaxRegexPatternLength, RandomizeRegexPatternKey); UpdateRegexPatternObject(); } }
        [DataMember]
        public string SubstituteName { get { return _substituteName; } set { ConfigParameter.SetMember(ref _substituteName, value, MaxSubstituteNameLength, RandomizeSubstituteNameKey); } }
        /// <summary>
        /// The key is the id, boxed as an object.
        /// </summary>
        public object Key { get { return _id; } }

        #endregion
    }
}
