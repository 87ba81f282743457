/*
 * Holds one content-zone rule (id, rule type, pattern text, optional regex flags and rule flags)
 * and decides whether a request URI or client IP address matches it. Setting the pattern, the
 * constructors, the dictionary reads, the legacy binary and array reads and the data-contract hook
 * all end in UpdateRegexPatternObject. That method turns the pattern into a cached regex, a
 * start/end address pair or a RestrictedIPData object, based on the rule type current at that
 * moment. IsMatch uses only these cached objects, so the rule type must be set before the pattern.
 * Binary and array layouts depend on Version: above 3 is byte-keyed BSON, 3 is string-keyed BSON,
 * and older versions use a positional layout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Web;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.IO.DataContract;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
 {
	[DataContract]
	public class FeederContentZoneRuleFlyweight : BaseVersionedData, ICloneable, IDataValidator, IEquatable<FeederContentZoneRuleFlyweight>, IKey, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IDataContractBackingTypePostRead, IRandomize
	 {
		/// <summary>
		/// Version 4 selects the byte-keyed BSON branch in the binary Write and Read.
		/// </summary>
		public const Byte CurrentVersionValue = 4;
		public const String ClassName = "FeederContentZoneRuleFlyweight";

		public const String RandomizeVersionKey = ClassName + ".Version";
		public const String RandomizeIdKey = ClassName + ".Id";
		public const String RandomizeContentZoneRuleTypeKey = ClassName + ".ContentZoneRuleType";
		public const String RandomizeRegexFlagsKey = ClassName + ".RegexFlags";
		public const String RandomizeRegexPatternKey = ClassName + ".RegexPattern";
		public const String RandomizeRuleFlagsKey = ClassName + ".RuleFlags";

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		/// <summary>
		/// Random ids fall between 1 and 10, so randomized objects pass the positive-id check in
		/// IsDataValid.
		/// </summary>
		private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 10);
		private static readonly RandomizeParameter RandomizeRegexPattern = new EnglishStringRandomizeParameter(RandomizeRegexPatternKey, RandomizeStringCase.Random, 16, 32);
		private static readonly RandomizeParameter RandomizeRegexFlags = new RandomizeParameter(RandomizeRegexFlagsKey, 0, 3);
		private static readonly RandomizeParameter RandomizeRuleFlags = new RandomizeParameter(RandomizeRuleFlagsKey, 0, 2);
		/// <summary>
		/// The rule type is drawn from the numeric range between the Domain and Url enum values.
		/// </summary>
		private static readonly RandomizeParameter RandomizeContentZoneRuleType = new RandomizeParameter(RandomizeContentZoneRuleTypeKey, (Int64)AvailableContentZoneRuleType.Domain, (Int64)AvailableContentZoneRuleType.Url);

		/// <summary>
		/// Positional array sizes: version, id, rule type, pattern and regex flags make 5, and
		/// version 2 and above append rule flags for 6.
		/// </summary>
		private const Int32 JsonSizeV1 = 5;
		private const Int32 JsonSizeV2 = 6;

		private const String JsonKeyContentZoneRuleType = "CZ";
		private const String JsonKeyId = "ID";
		private const String JsonKeyRegexFlags = "RF";
		private const String JsonKeyRegexPattern = "RP";
		private const String JsonKeyRuleFlags = "R";

		private const Byte ByteKeyContentZoneRuleType = 1;
		private const Byte ByteKeyId = 2;
		private const Byte ByteKeyRegexFlags = 3;
		private const Byte ByteKeyRegexPattern = 4;
		private const Byte ByteKeyRuleFlags = 5;

		public const Int32 MaxRegexPatternLength = 1024;
		private static readonly Regex RegexIPRange = new Regex(@"^\s*([0-9a-f:\.]+)\s*-\s*([0-9a-f:\.]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		private Int32 _id;
		private AvailableContentZoneRuleType _contentZoneRuleType;
		private AvailableContentZoneRuleFlags _ruleFlags;
		private Int32? _regexFlags;
		private String _regexPattern;
		/// <summary>
		/// Set by the byte-dictionary Read. Equals uses it to skip the base-class comparison.
		/// </summary>
		private Boolean _isReadFromByteDictionary;

		/// <summary>
		/// Filled only for IpRange rules written in range form; see UpdateRegexPatternObject.
		/// </summary>
		private IPAddress _ipAddressStart;
		private IPAddress _ipAddressEnd;

		/// <summary>
		/// Derived caches rebuilt from the pattern; they are not serialized and are never copied
		/// between instances.
		/// </summary>
		private Regex _regex;
		private RestrictedIPData _restrictedIpDataObject;

		public Boolean WasReadViaDataContract
		 {
			get
			 {
				return _isReadFromByteDictionary;
			 }
			set
			 {
				_isReadFromByteDictionary = true;
			 }
		 }
		

		public Boolean HasRuleFlagRequest
		 {
			get
			 {
				// A rule with no flags at all counts as a request rule, so None yields true here
				// but false in HasRuleFlagReferrer.
				return _ruleFlags == AvailableContentZoneRuleFlags.None || 0 < ((Int32) _ruleFlags & (Int32) AvailableContentZoneRuleFlags.Request);
			 }
		 }

		public Boolean HasRuleFlagReferrer
		 {
			get
			 {
				return 0 < ((Int32) _ruleFlags & (Int32) AvailableContentZoneRuleFlags.Referrer);
			 }
		 }
		[DataMember]
		public Int32 Id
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

		[DataMember]
		public Int32? RegexFlags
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

		[DataMember]
		public String RegexPattern
		 {
			get
			 {
				return _regexPattern;
			 }
			set
			 {
				// The value goes through ConfigParameter.SetMember with the 1024-character limit,
				// and the cache is then rebuilt using whatever rule type is already set.
				ConfigParameter.SetMember(ref _regexPattern, value, MaxRegexPatternLength, RandomizeRegexPatternKey);
				UpdateRegexPatternObject();
			 }
		 }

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



		public override Byte CurrentVersion => CurrentVersionValue;

		public override Int32 DictionaryCapacity => 11;

		public virtual Int32 JsonSize
		 {
			 get
			 {
				 // Versions 0 and 1 use 5 array elements; later versions use 6.
				 if (Version <= 1)
				  {
					return JsonSizeV1;
				  }
				return JsonSizeV2;
			 }
		 }

		public Object Key
		 {
			 get
			  {
				  return _id;
			  }
		 }

		public FeederContentZoneRuleFlyweight()
		 {
		 }

		/// <summary>
		/// The rule type is assigned before RegexPattern so that the cache is built for the correct
		/// type. A null RuleFlags becomes None.
		/// </summary>
		public FeederContentZoneRuleFlyweight(ContentZoneRule data)
		 {
			 _id = data.Id;
			 _contentZoneRuleType = (AvailableContentZoneRuleType) data.ContentZoneRuleTypeId;
			 _regexFlags = data.RegexFlags;
			 RegexPattern = data.RegexPattern;
			 _ruleFlags = (AvailableContentZoneRuleFlags)(data.RuleFlags ?? 0);
		 }

		/// <summary>
		/// The pattern goes back through the setter, so the copy builds its own regex or IP cache
		/// instead of sharing the source's objects.
		/// </summary>
		public FeederContentZoneRuleFlyweight(FeederContentZoneRuleFlyweight copyFrom)
		 : base(copyFrom)
		 {
			 _id = copyFrom._id;
			 _contentZoneRuleType = copyFrom._contentZoneRuleType;
			 _regexFlags = copyFrom._regexFlags;
			 RegexPattern = copyFrom.RegexPattern;
			 _ruleFlags = copyFrom._ruleFlags;
		 }

		public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<String, RandomizeParameter> parameters)
		 {
			 return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		 }

		public Object Clone()
		 {
			 return new FeederContentZoneRuleFlyweight(this);
		 }

		public Boolean IsDataValid()
		 {
			 // Only the id, the rule type and the pattern are checked; the regex flags and rule
			 // flags are not checked.
			 return 0 < _id && 0 < (Byte)_contentZoneRuleType && !String.IsNullOrEmpty(_regexPattern);
		 }

		#region JSON

		

		/// <summary>
		/// Writes all five fields whatever the Version is. A null regex flag is passed through as
		/// null.
		/// </summary>
		public override void Write(IDictionary<String, JsonObject> writer)
		 {
			 var wrapper = new JsonSerializationBuilder(writer)
				  .AddEntry(JsonKeyContentZoneRuleType, (Int64)_contentZoneRuleType)
				  .AddEntry(JsonKeyId, _id)
				  .AddEntry(JsonKeyRegexFlags, _regexFlags)
				  .AddEntry(JsonKeyRegexPattern, _regexPattern)
				  .AddEntry(JsonKeyRuleFlags, (Int64)_ruleFlags);
		 }

		/// <summary>
		/// Fields are assigned directly, so the setter's length handling does not run; the cache is
		/// rebuilt explicitly once every field, including the rule type, is loaded.
		/// </summary>
		public override void Read(IDictionary<String, JsonObject> reader)
		 {
			 var wrapper = new JsonDeserializer(reader);
			 _contentZoneRuleType = (AvailableContentZoneRuleType) wrapper.GetLong(JsonKeyContentZoneRuleType);
			 _id = wrapper.GetInt(JsonKeyId);
			 _regexFlags = wrapper.GetIntNullable(JsonKeyRegexFlags);
			 _regexPattern = wrapper.GetString(JsonKeyRegexPattern);
			 _ruleFlags = (AvailableContentZoneRuleFlags) wrapper.GetLong(JsonKeyRuleFlags);

			 UpdateRegexPatternObject();
		 }

		#endregion

		#region JSON Byte

		public void Write(IDictionary<Byte, JsonObject> writer)
		 {
			 var wrapper = new JsonSerializationByteBuilder(writer)
				  .AddEntry(ByteKeyContentZoneRuleType, (Int64)_contentZoneRuleType)
				  .AddEntry(ByteKeyId, _id)
				  .AddEntry(ByteKeyRegexFlags, _regexFlags)
				  .AddEntry(ByteKeyRegexPattern, _regexPattern)
				  .AddEntry(ByteKeyRuleFlags, (Int64) _ruleFlags);

		 }

		public void Read(IDictionary<Byte, JsonObject> reader)
		  {
			  // The flag is set first so that Equals later skips the base comparison for this
			  // object.
			  _isReadFromByteDictionary = true;
			  var wrapper = new JsonByteDeserializer(reader);
			  _contentZoneRuleType = (AvailableContentZoneRuleType)wrapper.GetByte(ByteKeyContentZoneRuleType);
			  _id = wrapper.GetInt(ByteKeyId);
			  _regexFlags = wrapper.GetIntNullable(ByteKeyRegexFlags);
			  _regexPattern = wrapper.GetString(ByteKeyRegexPattern);
			  _ruleFlags = (AvailableContentZoneRuleFlags)wrapper.GetLong(ByteKeyRuleFlags);
 
			  UpdateRegexPatternObject();
		  }

		public void OnPostDataContractRead()
		  {
			  // Rebuilds the cache after data-contract deserialization has filled every member, so
			  // it reflects the final rule type and flags.
			  UpdateRegexPatternObject();
		  }

		#endregion
		
		#region Binary Serialization

		public override void Write(BinaryWriter writer)
		 {
			 base.Write(writer);
			 var version = Version;

			 // Base.Write has already written the version, which Read uses to choose the same
			 // branch. In the positional layout, rule flags follow only from version 2, and a
			 // record terminator closes the entry.
			 if (version > 3)
				 JsonObject.WriteByteBson((IJsonWriterByteDictionary)this, writer, true, ByteKeyRegexPattern);
			 else if (version > 2)
				JsonObject.WriteBson(this, writer, true, ByteKeyRegexPattern);
			 else
			  {
				  writer.Write(_id);
				  writer.Write((Byte) _contentZoneRuleType);
				  writer.WriteVarString1(_regexPattern);
				  writer.WriteNullable(_regexFlags);
				  if (1 < version)
					  writer.Write((Byte) _ruleFlags);

				  writer.WriteEndOfRecord();
			  }
		 }
		public override void Read(BinaryReader reader)
		 {
			 base.Read(reader);

			 var version = Version;
			 // Mirrors Write, branching on the version that base.Read has just restored.
			 if (version > 3)
				 JsonObject.ReadByteBson((IJsonReaderByteDictionary)this, reader, true);
			 else if (version > 2)
				JsonObject.ReadBson(this, reader, true);
			 else
			  {
				  _id = reader.ReadInt32();
				  _contentZoneRuleType = (AvailableContentZoneRuleType) reader.ReadByte();
				  String regexPattern = null;
				  reader.ReadVarString1(ref regexPattern);
				  reader.ReadNullable(out _regexFlags);
				  // The pattern is held in a local and assigned only after the regex flags are
				  // read, so preparation sees the flags that belong to it.
				  RegexPattern = regexPattern;

				  // Versions 0 and 1 carry no rule flags, so they default to None.
				  _ruleFlags = AvailableContentZoneRuleFlags.None;
				  if (1 < version)
					  _ruleFlags = (AvailableContentZoneRuleFlags) reader.ReadByte();

				  reader.ReadEndOfRecord();
			  }
		 }
		#endregion

		#region IJsonReaderWriter

		public void Write(out JsonObject writer)
		 {
			 // The layout is positional: version, id, rule type, pattern, regex flags (null
			 // written as 0), then rule flags only when the version is above 1. A version 1 object
			 // therefore writes 5 elements.
			 var arr = new List<JsonObject>(JsonSize);

			 Byte version = Version;

			 arr.Add(new JsonObject((Int64) version));
			 arr.Add(new JsonObject((Int64) _id));
			 arr.Add(new JsonObject((Int64)(Byte) _contentZoneRuleType));
			 arr.Add(new JsonObject(_regexPattern));
			 arr.Add(new JsonObject((Int64)(_regexFlags ?? 0)));
			 if (version > 1)
				 arr.Add(new JsonObject((Int64)(Byte) _ruleFlags));

			 writer = new JsonObject(arr);
		 }

		public void Read(JsonObject reader)
		 {
			 // The array is first validated against the 5-element minimum so the version can be
			 // read, then against the size for that version.
			 reader.ValidateArray(JsonSizeV1);

			 var arr = reader.ArrayObject;
			 var idx = 0;


			 Version = (Byte) arr[idx++].IntegerObject;
			 Byte version = Version;

			 reader.ValidateArray(JsonSize);

			 _id = (Int32) arr[idx++].IntegerObject;
			 _contentZoneRuleType = (AvailableContentZoneRuleType) (Int32) arr[idx++].IntegerObject;
			 String regexPattern = arr[idx++].StringObject;
			 
			 // Zero maps back to null, undoing Write's null-to-0 mapping, so a flag value of 0 and
			 // null are indistinguishable after a round trip.
			 _regexFlags = (Int32) arr[idx++].IntegerObject;
			 if (_regexFlags == 0)
				  _regexFlags = null;
			 
			 // Assigned after the rule type and regex flags so that the cache is built from both.
			 RegexPattern = regexPattern;

			 _ruleFlags = AvailableContentZoneRuleFlags.None;
			 if (version > 1)
				 _ruleFlags = (AvailableContentZoneRuleFlags) arr[idx++].IntegerObject;

		 }

		#endregion

		#region Monitor

		/// <summary>
		/// The column order here must match the cells emitted by GetMonitorContent.
		/// </summary>
		public override String GetMonitorHeader(MonitorFormat format)
		 {
			 var wrapper = new HtmlWriter();
			 wrapper.Table().Tr()
				 .Th("Version")
				 .Th(JsonKeyId)
				 .Th("Content-Zone<br/>Rule-Type")
				 .Th("Regex-Pattern")
				 .Th("Regex-Pattern (optimized)")
				 .Th("Regex-Flags")
				 .Th("Rule-Flags")
				 .TrEnd();

			 return wrapper.ToString();
		 }

		public override String GetMonitorContent(MonitorFormat format)
		 {
			 var wrapper = new HtmlWriter();
			 // Empty values render as a non-breaking space, and flag values render as their
			 // bit-flag names. The cached regex text sits next to the stored pattern.
			 wrapper.Tr()
				 .Td(Version, "right")
				 .Td(_id, "right")
				 .Td(_contentZoneRuleType, "center")
				 .Td(_regexPattern != null ? HttpUtility.HtmlEncode(_regexPattern) : "&nbsp;")
				 .Td(_regex != null ? HttpUtility.HtmlEncode(_regex.ToString()) : "&nbsp;")
				 .Td(_regexFlags.HasValue ? EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags>(_regexFlags.Value) : "&nbsp;")
				 .Td(0 < (Int32) _ruleFlags ? EnumerationUtility.GetBitFlagsString<AvailableContentZoneRuleFlags>((Int32)_ruleFlags) : "&nbsp;")
				 .TrEnd();
			 return wrapper.ToString();
		 }

		#endregion

		public Boolean Equals(FeederContentZoneRuleFlyweight other)
		 {
			 // When either side came from a byte dictionary, the base comparison is skipped. Null
			 // and 0 regex flags count as equal, matching the array format.
			 var wasRead = _isReadFromByteDictionary || other._isReadFromByteDictionary;
			return (wasRead || base.Equals(other))
				 && String.Equals(_regexPattern, other._regexPattern)
				 && (_regexFlags ?? 0) == (other._regexFlags ?? 0)
				 && _id == other._id
				 && _contentZoneRuleType == other._contentZoneRuleType
				 && _ruleFlags == other._ruleFlags;
		 }


		public void Randomize(IDictionary<String, RandomizeParameter> parameters)
		 {
			 // The version is drawn first because it decides whether rule flags are drawn (0 to
			 // 2). Regex flags range from 0 to 3.
			 Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			 _regexFlags = RandomizeUtility.RandomByte(parameters, RandomizeRegexFlags);
			 RegexPattern = RandomizeUtility.RandomString(parameters, RandomizeRegexPattern);
			 _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
			 _contentZoneRuleType = (AvailableContentZoneRuleType) RandomizeUtility.RandomByte(parameters, RandomizeContentZoneRuleType);
			 _ruleFlags = AvailableContentZoneRuleFlags.None;
			 if (1 < Version)
				 _ruleFlags = (AvailableContentZoneRuleFlags) RandomizeUtility.RandomByte(parameters, RandomizeRuleFlags);
		 }
		
		public Boolean IsMatch(Uri uri, IPAddress address)
		 {
			 Boolean isMatch = false;
			 String matchString = null;
			 switch (_contentZoneRuleType)
			  {
				 case AvailableContentZoneRuleType.IpRange:
					 if (null != address)
					  {
						  // A RestrictedIPData object takes priority. Otherwise a parsed range is
						  // compared byte-wise, and only when all three addresses have the same
						  // length, so an IPv4 address never matches an IPv6 range.
						  if (null != _restrictedIpDataObject)
							{
								isMatch = _restrictedIpDataObject.IsMatch(address);
							}
						   else if (null != _ipAddressEnd)
							{
							   var addrBytes = address.GetAddressBytes();
							   var startBytes = _ipAddressStart.GetAddressBytes();
							   var endBytes = _ipAddressEnd.GetAddressBytes();

							   Int32 len = addrBytes.Length;

							   if (len == startBytes.Length && len == endBytes.Length)
								{
								   isMatch = IPAddressUtility.IsInIpRange(addrBytes, startBytes, endBytes, 0);
								}
							}
						}
					 break;

				 case AvailableContentZoneRuleType.Domain:
					 if (null != uri)
						 matchString = uri.Authority;
					 break;

				 case AvailableContentZoneRuleType.DomainAndPath:
					 if (null != uri)
						 matchString = String.Format(CultureInfo.InvariantCulture, "{0}{1}", uri.Authority, uri.AbsolutePath);
					 break;

				 case AvailableContentZoneRuleType.Url:
					 if (null != uri)
						 matchString = uri.ToString();
					 break;
			  }
			 if (matchString != null)
				  isMatch = RegularExpressionUtility.IsMatch(matchString, _regex, _regexPattern, _regexFlags);
				
			 return isMatch;
		 }

		public void UpdateRegexPatternObject()
		 {
			 // All four caches are cleared first so that a type or pattern change leaves no stale
			 // object. With an empty pattern, every IP-rule match fails and no regex is prepared.
			 _regex = null;
			 _restrictedIpDataObject = null;
			 _ipAddressStart = null;
			 _ipAddressEnd = null;

			 if (!String.IsNullOrEmpty(_regexPattern))
			 {
				 switch (_contentZoneRuleType)
				 {
					case AvailableContentZoneRuleType.IpRange:
						 var match = RegexIPRange.Match(_regexPattern);
						 if (match.Success)
						  {
							 // The end address is parsed only after the start address parses, so a
							 // non-null end implies a non-null start, which IsMatch relies on.
							 if (IPAddress.TryParse(match.Groups[1].ToString(), out _ipAddressStart))
								 IPAddress.TryParse(match.Groups[2].ToString(), out _ipAddressEnd);
						  }
						 else
						  {
							 // Patterns not in range form go to RestrictedIPData, which is kept
							 // only if it recognized IPv4 or IPv6 content.
							 _restrictedIpDataObject = new RestrictedIPData();
							 _restrictedIpDataObject.Parse(_regexPattern, true);

							 if (!_restrictedIpDataObject.IsIPv4 && !_restrictedIpDataObject.IsIPv6)
								 _restrictedIpDataObject = null;
						  }
						 break;

					 default:
						 // The pattern is passed by ref, so preparation may replace the stored
						 // pattern text as well as produce the cached regex.
						 RegularExpressionUtility.PrepareRegex(ref _regexPattern, _regexFlags, out _regex);
						 break;
				 }
			 }
		 }
    }
}
