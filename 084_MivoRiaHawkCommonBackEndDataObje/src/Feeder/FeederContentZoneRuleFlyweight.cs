using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Web;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.IO.DataContract;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    ///     A flyweight data object for a ContentZoneRule used in a FeederGroup definition.
    /// </summary>
    [DataContract]
    public class FeederContentZoneRuleFlyweight : BaseVersionedData, ICloneable, IDataValidator, IEquatable<FeederContentZoneRuleFlyweight>, IKey, IJsonReaderWriterByteDictionary,
        IDataContractBackingTypePostRead, IRandomize
    {
        /// <summary>
        ///     The current version value used when serializing.
        /// </summary>
        public const byte CurrentVersionValue = 4;

        /// <summary>
        ///     Name of the class.
        /// </summary>
        public const string ClassName = "FeederContentZoneRuleFlyweight";

        /// <summary>
        ///     The randomize version key.
        /// </summary>
        public const string RandomizeVersionKey = "FeederContentZoneRuleFlyweight.Version";

        /// <summary>
        ///     The randomize id key.
        /// </summary>
        public const string RandomizeIdKey = "FeederContentZoneRuleFlyweight.Id";

        /// <summary>
        ///     The randomize content zone rule type key.
        /// </summary>
        public const string RandomizeContentZoneRuleTypeKey = "FeederContentZoneRuleFlyweight.ContentZoneRuleType";

        /// <summary>
        ///     The randomize regex flags key.
        /// </summary>
        public const string RandomizeRegexFlagsKey = "FeederContentZoneRuleFlyweight.RegexFlags";

        /// <summary>
        ///     The randomize regex pattern key.
        /// </summary>
        public const string RandomizeRegexPatternKey = "FeederContentZoneRuleFlyweight.RegexPattern";

        /// <summary>
        ///     The randomize rule flags key.
        /// </summary>
        public const string RandomizeRuleFlagsKey = "FeederContentZoneRuleFlyweight.RuleFlags";

        /// <summary>
        ///     The maximum Regex pattern length to store.
        /// </summary>
        public const int MaxRegexPatternLength = 1024;

        /// <summary>
        ///     The size of the serialized JSON with version 1.
        /// </summary>
        private const int JsonSizeV1 = 5;

        /// <summary>
        ///     The size of the serialized JSON with version 2.
        /// </summary>
        private const int JsonSizeV2 = 6;

        /// <summary>
        ///     The key for <see cref="ContentZoneRuleType" /> in the JSON serialization dictionary.
        /// </summary>
        private const string JsonKeyContentZoneRuleType = "CZ";

        /// <summary>
        ///     The key for <see cref="Id" /> in the JSON serialization dictionary.
        /// </summary>
        private const string JsonKeyId = "ID";

        /// <summary>
        ///     The key for <see cref="RegexFlags" /> in the JSON serialization dictionary.
        /// </summary>
        private const string JsonKeyRegexFlags = "RF";

        /// <summary>
        ///     The key for <see cref="RegexPattern" /> in the JSON serialization dictionary.
        /// </summary>
        private const string JsonKeyRegexPattern = "RP";

        /// <summary>
        ///     The key for <see cref="RuleFlags" /> in the JSON serialization dictionary.
        /// </summary>
        private const string JsonKeyRuleFlags = "R";

        /// <summary>
        ///     The key for <see cref="ContentZoneRuleType" /> in the byte keyed JSON serialization dictionary.
        /// </summary>
        private const byte ByteKeyContentZoneRuleType = 1;

        /// <summary>
        ///     The key for <see cref="Id" /> in the byte keyed JSON serialization dictionary.
        /// </summary>
        private const byte ByteKeyId = 2;

        /// <summary>
        ///     The key for <see cref="RegexFlags" /> in the byte keyed JSON serialization dictionary.
        /// </summary>
        private const byte ByteKeyRegexFlags = 3;

        /// <summary>
        ///     The key for <see cref="RegexPattern" /> in the byte keyed JSON serialization dictionary.
        /// </summary>
        private const byte ByteKeyRegexPattern = 4;

        /// <summary>
        ///     The key for <see cref="RuleFlags" /> in the byte keyed JSON serialization dictionary.
        /// </summary>
        private const byte ByteKeyRuleFlags = 5;

        /// <summary>
        ///     The randomize parameter for the version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });

        /// <summary>
        ///     The randomize parameter for the identifier.
        /// </summary>
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1L, 10L);

        /// <summary>
        ///     The randomize parameter for the regex pattern.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRegexPattern = new EnglishStringRandomizeParameter(RandomizeRegexPatternKey, RandomizeStringCase.Lower, 16, 32);

        /// <summary>
        ///     The randomize parameter for the regex flags.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRegexFlags = new RandomizeParameter(RandomizeRegexFlagsKey, 0L, 3L);

        /// <summary>
        ///     The randomize parameter for the rule flags.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRuleFlags = new RandomizeParameter(RandomizeRuleFlagsKey, 0L, 2L);

        /// <summary>
        ///     The randomize parameter for the content zone rule type.
        /// </summary>
        private static readonly RandomizeParameter RandomizeContentZoneRuleType = new RandomizeParameter(RandomizeContentZoneRuleTypeKey, 1L, 4L);

        /// <summary>
        ///     Regex parsing an IP address range of the form "start - end".
        /// </summary>
        private static readonly Regex RegexIPRange = new Regex("^\\s*([0-9a-f:\\.]+)\\s*-\\s*([0-9a-f:\\.]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        ///     Identifier for the ContentZoneRule record this data object represents.
        /// </summary>
        private int _id;

        /// <summary>
        ///     Type of the content zone rule.
        /// </summary>
        private AvailableContentZoneRuleType _contentZoneRuleType;

        /// <summary>
        ///     Value to use when <see cref="ContentZoneRuleType" /> is options are set for this rule.
        /// </summary>
        private AvailableContentZoneRuleFlags _ruleFlags;

        /// <summary>
        ///     Flags to use with the <see cref="Regex" /> options when <see cref="_contentZoneRuleType" /> is <see cref="AvailableContentZoneRuleType.RegExHost" />,
        ///     <see cref="AvailableContentZoneRuleType.RegExHostPath" />, or <see cref="AvailableContentZoneRuleType.RegExUrl" />.
        /// </summary>
        private int? _regexFlags;

        /// <summary>
        ///     The regular expression pattern to use depending on the rule type.
        /// </summary>
        private string _regexPattern;

        /// <summary>
        ///     Flag indicating whether this object was read from the byte dictionary serialization, which is
        ///     done when the object is read with the DataContractSerializer. If so, the base data is ignored
        ///     for purposes of determining if this object is equal to a rule passed to Equals.
        /// </summary>
        private bool _isReadFromByteDictionary;

        /// <summary>
        ///     The starting IP address for this range rule, or null if <see cref="_contentZoneRuleType" /> is not
        ///     set to <see cref="AvailableContentZoneRuleType.RegExIPAddressRange" />.
        /// </summary>
        private IPAddress _ipAddressStart;

        /// <summary>
        ///     The ending IP address for this range rule, or null if <see cref="_contentZoneRuleType" /> is not
        ///     set to <see cref="AvailableContentZoneRuleType.RegExIPAddressRange" />.
        /// </summary>
        private IPAddress _ipAddressEnd;

        /// <summary>
        ///     The Regex that was compiled from <see cref="_regexPattern" />, or null if no value was set or
        ///     an error occurred compiling the pattern.
        /// </summary>
        private Regex _regex;

        /// <summary>
        ///     The restricted IP data if this rule is defined to match against IP addresses.
        /// </summary>
        private RestrictedIPData _restrictedIpDataObject;

        /// <summary>
        ///     Initializes a new instance of the <see cref="FeederContentZoneRuleFlyweight" /> class.
        /// </summary>
        public FeederContentZoneRuleFlyweight()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FeederContentZoneRuleFlyweight" /> class.
        /// </summary>
        /// <param name="data">The entity object to create from.</param>
        public FeederContentZoneRuleFlyweight(ContentZoneRule data)
        {
            _id = data.Id;
            _contentZoneRuleType = (AvailableContentZoneRuleType)data.ContentZoneRuleTypeId;
            _regexFlags = data.RegexFlags;
            // Assigned through the property rather than the field so the length limit is applied
            // and the regex or IP range is rebuilt; the rule type must already be set above
            // because the rebuild depends on it.
            RegexPattern = data.RegexPattern;
            _ruleFlags = (AvailableContentZoneRuleFlags)data.RuleFlags.GetValueOrDefault();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FeederContentZoneRuleFlyweight" /> class using the given object's
        ///     fields.
        /// </summary>
        /// <param name="copyFrom">The object to copy from.</param>
        public FeederContentZoneRuleFlyweight(FeederContentZoneRuleFlyweight copyFrom)
            : base(copyFrom)
        {
            _id = copyFrom._id;
            _contentZoneRuleType = copyFrom._contentZoneRuleType;
            _regexFlags = copyFrom._regexFlags;
            // Goes through the property so the copy builds its own regex and IP range objects from
            // the pattern instead of sharing the source's.
            RegexPattern = copyFrom.RegexPattern;
            _ruleFlags = copyFrom._ruleFlags;
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this object was read via the data contract serialization.
        /// </summary>
        public bool WasReadViaDataContract
        {
            get
            {
                return _isReadFromByteDictionary;
            }

            set
            {
                // Any assignment, including false, sets the flag to true; it cannot be cleared
                // through this setter.
                _isReadFromByteDictionary = true;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether, when <see cref="ContentZoneRuleType" /> is RegexHost or RegExHost and peth,
        ///     that the host should be parsed
        ///     from the request; e.g., the URI in the request is expected to be an absolure URI.
        /// </summary>
        public bool HasRuleFlagRequest
        {
            get
            {
                // No flags at all is treated the same as the Request flag being set, so a rule
                // with zero flags still matches against the request.
                return _ruleFlags == 0 || 0 < (_ruleFlags & AvailableContentZoneRuleFlags.Request);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether, when <see cref="ContentZoneRuleType" /> is RegexHost or RegExHost and peth,
        ///     that the host should be taken
        ///     from the Referer header (if it is an absolute URI) in the request and used for the host and path.
        /// </summary>
        public bool HasRuleFlagReferrer
        {
            get
            {
                return 0 < (_ruleFlags & AvailableContentZoneRuleFlags.ReferrerHeader);
            }
        }

        /// <summary>
        ///     Gets or sets identifier for the ContentZoneRule record this data object represents.
        /// </summary>
        [DataMember]
        public int Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        /// <summary>
        ///     Gets or sets type of the content zone rule.
        /// </summary>
        [DataMember]
        public AvailableContentZoneRuleType ContentZoneRuleType
        {
            get
            {
                return _contentZoneRuleType;
            }

            set
            {
                _contentZoneRuleType = value;
            }
        }

        /// <summary>
        ///     Gets or sets flags to use with the <see cref="Regex" /> options when <see cref="_contentZoneRuleType" /> is
        ///     <see cref="AvailableContentZoneRuleType.RegExHost" />,
        ///     <see cref="AvailableContentZoneRuleType.RegExHostPath" />, or <see cref="AvailableContentZoneRuleType.RegExUrl" />.
        /// </summary>
        [DataMember]
        public int? RegexFlags
        {
            get
            {
                return _regexFlags;
            }

            set
            {
                _regexFlags = value;
            }
        }

        /// <summary>
        ///     Gets or sets the regular expression pattern to use depending on the rule type.
        /// </summary>
        [DataMember]
        public string RegexPattern
        {
            get
            {
                return _regexPattern;
            }

            set
            {
                // Limits the stored pattern to MaxRegexPatternLength before the derived regex or
                // IP range is rebuilt.
                ConfigParameter.SetMember(ref _regexPattern, value, MaxRegexPatternLength, RandomizeRegexPatternKey);
                UpdateRegexPatternObject();
            }
        }

        /// <summary>
        ///     Gets or sets value to use when <see cref="ContentZoneRuleType" /> is options are set for this rule.
        /// </summary>
        [DataMember]
        public AvailableContentZoneRuleFlags RuleFlags
        {
            get
            {
                return _ruleFlags;
            }

            set
            {
                _ruleFlags = value;
            }
        }

        /// <summary>
        ///     Gets a value indicating the current version of this class.
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        /// <summary>
        ///     Gets the initial capacity for <see cref="BaseVersionedData.DictionaryList" />.
        /// </summary>
        public override int DictionaryCapacity
        {
            get
            {
                // Initial capacity of the dictionary list used by the base class.
                return 11;
            }
        }

        /// <summary>
        ///     Gets the fixed size of a serialized list format. This allows <see cref="BaseSerializableList{T}" /> to
        ///     calculate the next starting record offset.
        /// </summary>
        public virtual int JsonSize
        {
            get
            {
                // The array form has 5 entries in version 1 and 6 from version 2 on, where the
                // rule flags are appended.
                return (Version > 1) ? JsonSizeV2 : JsonSizeV1;
            }
        }

        /// <summary>
        ///     Gets an object representing the key of this record; use this for dictionary key.
        /// </summary>
        public object Key
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        ///     Gets the randomize parameters for the given version.
        /// </summary>
        /// <param name="version">The version to get the parameters for.</param>
        /// <param name="parameters">The parameters to adjust.</param>
        /// <returns>The parameters for the given version.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Adjusts the randomize parameters for the given version using this class's current
            // version and version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        ///     Gets a clone of this object.
        /// </summary>
        /// <returns>The new cloned instance.</returns>
        public object Clone()
        {
            return new FeederContentZoneRuleFlyweight(this);
        }

        /// <summary>
        ///     Checks if the data within this object is valid.
        /// </summary>
        /// <returns>True if data is valid; false otherwise.</returns>
        public bool IsDataValid()
        {
            // A rule is valid only with a positive id, a non-zero rule type and a non-empty
            // pattern; the flags are not checked.
            return 0 < _id && 0 < (byte)_contentZoneRuleType && !string.IsNullOrEmpty(_regexPattern);
        }

        /// <summary>
        ///     Writes the data object to a JSON object using the given writer. This method is used by the JSON
        ///     serialization system to serialize to JSON. Override only if using the default system.
        /// </summary>
        /// <param name="writer">The writer to use to serialize the data object.</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder temp = new JsonSerializationBuilder(writer);

            temp
                .AddEntry(JsonKeyContentZoneRuleType, (long)_contentZoneRuleType)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyRegexFlags, _regexFlags)
                .AddEntry(JsonKeyRegexPattern, _regexPattern)
                .AddEntry(JsonKeyRuleFlags, (long)_ruleFlags);
        }

        /// <summary>
        ///     Reads the data object from the given a JSON object using the given reader. This method is used by the JSON
        ///     deserialization system to deserialize from JSON. Override only if using the default system.
        /// </summary>
        /// <param name="reader">The reader to use to deserialize the data object.</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer temp = new JsonDeserializer(reader);

            _contentZoneRuleType = (AvailableContentZoneRuleType)temp.GetLong(JsonKeyContentZoneRuleType);
            _id = temp.GetInt(JsonKeyId);
            _regexFlags = temp.GetIntNullable(JsonKeyRegexFlags);
            // The field is set directly, so no length limit is applied, and the derived objects
            // are rebuilt explicitly below once the rule type is also known.
            _regexPattern = temp.GetString(JsonKeyRegexPattern);
            _ruleFlags = (AvailableContentZoneRuleFlags)temp.GetLong(JsonKeyRuleFlags);

            UpdateRegexPatternObject();
        }

        /// <summary>
        ///     Writes the data object to a JSON object using the given writer. This method is used by the JSON
        ///     serialization system to serialize to JSON. Override only if using the default system.
        /// </summary>
        /// <param name="writer">The writer to use to serialize the data object.</param>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            JsonSerializationByteBuilder temp = new JsonSerializationByteBuilder(writer);

            temp
                .AddEntry(ByteKeyContentZoneRuleType, (long)_contentZoneRuleType)
                .AddEntry(ByteKeyId, _id)
                .AddEntry(ByteKeyRegexFlags, _regexFlags)
                .AddEntry(ByteKeyRegexPattern, _regexPattern)
                .AddEntry(ByteKeyRuleFlags, (long)_ruleFlags);
        }

        /// <summary>
        ///     Reads the data object from the given a JSON object using the given reader. This method is used by the JSON
        ///     deserialization system to deserialize from JSON. Override only if using the default system.
        /// </summary>
        /// <param name="reader">The reader to use to deserialize the data object.</param>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            // Marks the object so that Equals ignores the base versioned data when comparing
            // against it.
            _isReadFromByteDictionary = true;

            JsonByteDeserializer temp = new JsonByteDeserializer(reader);

            // Read as a byte although it was written as a long, so rule type values must stay
            // within a byte.
            _contentZoneRuleType = (AvailableContentZoneRuleType)temp.GetByte(ByteKeyContentZoneRuleType);
            _id = temp.GetInt(ByteKeyId);
            _regexFlags = temp.GetIntNullable(ByteKeyRegexFlags);
            _regexPattern = temp.GetString(ByteKeyRegexPattern);
            _ruleFlags = (AvailableContentZoneRuleFlags)temp.GetLong(ByteKeyRuleFlags);

            UpdateRegexPatternObject();
        }

        /// <summary>
        ///     Callback after data contract serialization in case extra work is needed.
        /// </summary>
        public void OnPostDataContractRead()
        {
            // Data contract reading sets the pattern before the rule type may be known, so the
            // derived objects are rebuilt again once everything is in place.
            UpdateRegexPatternObject();
        }

        /// <summary>
        ///     Writes the data object to the given writer in Protocol Buffer format.
        /// </summary>
        /// <param name="writer">The stream writer to use when writing bytes.</param>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // Version 4 and later use the byte-keyed BSON form, version 3 the string-keyed BSON
            // form, and versions 1 and 2 a fixed binary layout; reads must follow the same
            // branches in the same field order.
            byte version = Version;

            if (3 < version)
            {
                JsonObject.WriteByteBson(this, writer, true, CurrentVersionValue);
            }
            else if (2 < version)
            {
                JsonObject.WriteBson(this, writer, true, CurrentVersionValue);
            }
            else
            {
                writer.Write(_id);
                writer.Write((byte)_contentZoneRuleType);
                writer.WriteVarString1(_regexPattern);
                writer.WriteNullable(_regexFlags);

                if (1 < version)
                {
                    // The rule flags are written as a single byte, so flag values above 255 are
                    // lost in the version 2 binary layout.
                    writer.Write((byte)_ruleFlags);
                }

                writer.WriteEndOfRecord();
            }
        }

        /// <summary>
        ///     Reads the data object from the given reader containing Protocol Buffer format bytes.
        /// </summary>
        /// <param name="reader">The stream reader to use when reading bytes.</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            byte version = Version;

            if (3 < version)
            {
                JsonObject.ReadByteBson(this, reader, true);
            }
            else if (2 < version)
            {
                JsonObject.ReadBson(this, reader, true);
            }
            else
            {
                _id = reader.ReadInt32();
                _contentZoneRuleType = (AvailableContentZoneRuleType)reader.ReadByte();
                string regexPattern = null;
                reader.ReadVarString1(ref regexPattern);
                reader.ReadNullable(out _regexFlags);

                // The pattern is assigned only after the rule type has been read so the rebuild of
                // the derived objects sees the correct type.
                RegexPattern = regexPattern;

                // Version 1 data has no rule flags, so they reset to zero, which
                // HasRuleFlagRequest treats as Request.
                _ruleFlags = 0;

                if (1 < version)
                {
                    _ruleFlags = (AvailableContentZoneRuleFlags)reader.ReadByte();
                }

                reader.ReadEndOfRecord();
            }
        }

        /// <summary>
        ///     Writes the data object to a JsonObject with an array of values. This method is used by the JSON
        ///     serialization system to serialize to JSON. Override only if using <see cref="Write(out JsonObject)" />.
        /// </summary>
        /// <param name="writer">The writer to use to serialize the data object.</param>
        public void Write(out JsonObject writer)
        {
            // We put a version number (assume non-negative) at the start.

            List<JsonObject> temp = new List<JsonObject>(JsonSize);

            byte version = Version;

            temp.Add(new JsonObject((long)version)); // 0
            temp.Add(new JsonObject((long)_id)); // 1
            temp.Add(new JsonObject((long)(byte)_contentZoneRuleType)); // 2
            temp.Add(new JsonObject(_regexPattern)); // 3
            // A null regex flags value is written as 0; the array reader maps 0 back to null, so
            // null and 0 are not distinguished in this format.
            temp.Add(new JsonObject((long)(_regexFlags ?? 0))); // 4

            if (version > 1)
            {
                temp.Add(new JsonObject((long)(byte)_ruleFlags)); // 5
            }

            writer = new JsonObject(temp);
        }

        /// <summary>
        ///     Reads the data object from a JsonObject with an array of values. This method is used by the JSON
        ///     deserialization system to deserialize from JSON. Override only if using <see cref="Read(JsonObject)" />.
        /// </summary>
        /// <param name="reader">The reader to use to deserialize the data object.</param>
        public void Read(JsonObject reader)
        {
            // The version is read before the full size is known, so the array is first checked for
            // the version 1 size of 5 and then, once the version is set, for the size that version
            // needs.
            reader.ValidateArray(JsonSizeV1);

            IList<JsonObject> temp = reader.ArrayObject;
            int count = 0;

            Version = (byte)temp[count++].IntegerObject; // 0

            byte version = Version;

            reader.ValidateArray(JsonSize);

            _id = (int)temp[count++].IntegerObject; // 1
            _contentZoneRuleType = (AvailableContentZoneRuleType)temp[count++].IntegerObject; // 2

            string regexPattern = temp[count++].StringObject; // 3

            _regexFlags = (int)temp[count++].IntegerObject; // 4

            // A stored 0 is turned back into null to reverse the writer's mapping of null to 0.
            if (_regexFlags == 0)
            {
                _regexFlags = null;
            }

            // Assigned after the rule type has been read so the regex or IP range is built for the
            // correct type.
            RegexPattern = regexPattern;

            _ruleFlags = 0;

            if (version > 1)
            {
                _ruleFlags = (AvailableContentZoneRuleFlags)temp[count++].IntegerObject; // 5
            }
        }

        /// <summary>
        ///     Returns header information that is coma separated in a single line. It is used for creating a Monitors File.
        /// </summary>
        /// <param name="format">
        ///     Format of the output.
        /// </param>
        /// <returns>A formatted string.</returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer
                .Table().Tr()
                .Th("Version")
                .Th(JsonKeyId)
                .Th("Content-Zone<br/>Rule-Type")
                .Th("Regex-Pattern")
                .Th("Regex-Pattern (optimized)")
                .Th("Regex-Flags")
                .Th("Rule-Flags")
                .TrEnd();

            return writer.ToString();
        }

        /// <summary>
        ///     Returns a formatted string with the field data contained in this object. The instance
        ///     HeaderToString can be used to obtain the names ofthe fields.
        /// </summary>
        /// <param name="format">
        ///     Format of the output.
        /// </param>
        /// <returns>A formatted string.</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer
                .Tr()
                .Td(Version, "right")
                .Td(_id, "right")
                .Td(_contentZoneRuleType, "center")
                .Td(_regexPattern != null ? HttpUtility.HtmlEncode(_regexPattern) : "&nbsp;")
                .Td(_regex != (Regex)null ? HttpUtility.HtmlEncode(_regex.ToString()) : "&nbsp;")
                .Td(_regexFlags != (int?)null ? EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags>(_regexFlags.Value, false) : "&nbsp;")
                .Td(0 < _ruleFlags ? EnumerationUtility.GetBitFlagsString<AvailableContentZoneRuleFlags>((long)_ruleFlags, false) : "&nbsp;")
                .TrEnd();

            return writer.ToString();
        }

        /// <summary>
        ///     Checks if this object is equal to other.
        /// </summary>
        /// <param name="other">The object to check equality against.</param>
        /// <returns>True if both are equivalent; false otherwise.</returns>
        public bool Equals(FeederContentZoneRuleFlyweight other)
        {
            // When either side came from the byte dictionary read, the base versioned data is
            // skipped, because that read does not restore it.
            bool flag1 = _isReadFromByteDictionary || other._isReadFromByteDictionary;

            return (flag1 || base.Equals(other))
                && string.Equals(_regexPattern, other._regexPattern)
                && (_regexFlags.GetValueOrDefault().Equals(other._regexFlags.GetValueOrDefault())
                && _id.Equals(other._id)
                && _contentZoneRuleType.Equals(other._contentZoneRuleType))
                && _ruleFlags.Equals(other._ruleFlags);
        }

        /// <summary>
        ///     Randomizes the data within this instance. Use with unit tests.
        /// </summary>
        /// <param name="parameters">The parameters to use for randomization.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = parameters.RandomByte(RandomizeVersion);
            // The regex flags are set before the pattern so that preparing the regex during
            // assignment uses the new flags.
            _regexFlags = parameters.RandomByte(RandomizeRegexFlags);
            RegexPattern = parameters.RandomString(RandomizeRegexPattern);
            _id = parameters.RandomInt(RandomizeId);
            // The rule type is assigned after the pattern, so the regex built during that
            // assignment reflects the previous rule type; callers that need the derived objects
            // must rebuild them afterwards.
            _contentZoneRuleType = (AvailableContentZoneRuleType)parameters.RandomByte(RandomizeContentZoneRuleType);

            byte version = Version;
            // Rule flags are only randomized from version 2 on, matching the formats that store
            // them.
            _ruleFlags = 0;

            if (version > 1)
            {
                _ruleFlags = (AvailableContentZoneRuleFlags)parameters.RandomByte(RandomizeRuleFlags);
            }
        }

        /// <summary>
        ///     Gets a bool value indicating if this instance matches the given URI and/or string according to
        ///     the rule data.
        /// </summary>
        /// <param name="uri">The URI to test.</param>
        /// <param name="address">The address to test.</param>
        /// <returns>True it this instance matches; false otherwise.</returns>
        public bool IsMatch(Uri uri, IPAddress address)
        {
            bool retVal = false;
            string str = null;

            switch (_contentZoneRuleType)
            {
                case AvailableContentZoneRuleType.RegExIPAddressRange:
                {
                    if (address != (IPAddress)null)
                    {
                        // A pattern parsed into restricted IP data takes precedence; the start/end
                        // byte comparison is used only when the "start - end" form parsed.
                        if (_restrictedIpDataObject != (RestrictedIPData)null)
                        {
                            retVal = _restrictedIpDataObject.IsMatch(address);
                        }
                        else if (_ipAddressEnd != (IPAddress)null)
                        {
                            // The compares are on 4-byte unsigned integer values in network-byte order (big endian).
                            // Read MSB to LSB wiith bytes, so we can prcess IPv4 and IPv6 addresses, although we really only expect IPv4 to be defined (prob will not expand around IPv6 here).

                            byte[] addressBytes = address.GetAddressBytes();
                            byte[] ipAddressStartBytes = _ipAddressStart.GetAddressBytes();
                            byte[] ipAddressEndBytes = _ipAddressEnd.GetAddressBytes();

                            int count = addressBytes.Length;

                            // Bytes are only compared when all three addresses have the same
                            // length, so an IPv6 address tested against an IPv4 range, or the
                            // reverse, never matches.
                            if (count == ipAddressStartBytes.Length && count == ipAddressEndBytes.Length)
                            {
                                retVal = IPAddressUtility.IsInIpRange(addressBytes, ipAddressStartBytes, ipAddressEndBytes, 0);
                            }
                        }
                    }

                    break;
                }

                case AvailableContentZoneRuleType.RegExHost:
                {
                    if ((Uri)null != uri)
                        str = uri.Authority;
                    break;
                }

                case AvailableContentZoneRuleType.RegExHostPath:
                {
                    if ((Uri)null != uri)
                    {
                        // Joins authority and absolute path with nothing between them; the
                        // absolute path already starts with "/", giving e.g. "example.com/a/b"
                        // with no query or fragment.
                        str = string.Format(CultureInfo.InvariantCulture, "{0}{1}", uri.Authority, uri.AbsolutePath);
                    }

                    break;
                }

                case AvailableContentZoneRuleType.RegExUrl:
                {
                    if ((Uri)null != uri)
                        str = uri.ToString();
                    break;
                }

                default:
                {
                    break;
                }
            }

            // Only the host, host-and-path and URL rule types set this string, so an IP range rule
            // never reaches the regex match, and a null URI leaves the result false.
            if (str != (string)null)
            {
                // Both the compiled regex and the raw pattern and flags are passed, so matching
                // can still be attempted when preparing the compiled regex left it null.
                retVal = RegularExpressionUtility.IsMatch(str, _regex, _regexPattern, _regexFlags, RegularExpressionUtility.ReplacementFilterType.None);
            }

            return retVal;
        }

        /// <summary>
        ///     Updates the <see cref="_regex" /> member variable (object) by processing the pattern with
        ///     the current flags.
        /// </summary>
        public void UpdateRegexPatternObject()
        {
            // Every derived object is cleared first so a rule whose pattern or type changed never
            // keeps matching against values left over from its previous state.
            _regex = null;
            _restrictedIpDataObject = null;
            _ipAddressStart = null;
            _ipAddressEnd = null;

            // An empty or null pattern leaves every derived object null, so such a rule never
            // matches anything.
            if (!string.IsNullOrEmpty(_regexPattern))
            {
                switch (_contentZoneRuleType)
                {
                    case AvailableContentZoneRuleType.RegExIPAddressRange:
                    {
                        // The range pattern is anchored only at the start, so text after the end
                        // address is ignored.
                        Match match = RegexIPRange.Match(_regexPattern);

                        if (match.Success)
                        {
                            // The end address is parsed only if the start address parsed, so a
                            // non-null end address always means a non-null start address.
                            if (IPAddress.TryParse(match.Groups[1].ToString(), out _ipAddressStart))
                                IPAddress.TryParse(match.Groups[2].ToString(), out _ipAddressEnd);
                        }
                        else
                        {
                            // Any IP pattern not in "start - end" form is handed to the restricted
                            // IP parser, and the result is kept only if it produced an IPv4 or
                            // IPv6 definition.
                            _restrictedIpDataObject = new RestrictedIPData();

                            _restrictedIpDataObject.Parse(_regexPattern, true);

                            if (!_restrictedIpDataObject.IsIPv4 && !_restrictedIpDataObject.IsIPv6)
                                _restrictedIpDataObject = null;
                        }

                        break;
                    }

                    default:
                    {
                        // The pattern is passed by reference, so preparing the regex may rewrite
                        // the stored pattern; this is why the monitor output shows the pattern and
                        // the optimized regex separately.
                        RegularExpressionUtility.PrepareRegex(ref _regexPattern, _regexFlags, out _regex);

                        break;
                    }
                }
            }
        }
    }
}
