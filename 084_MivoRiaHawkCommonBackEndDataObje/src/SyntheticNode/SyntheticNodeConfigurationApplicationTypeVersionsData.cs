/*
 * Holds, for each application version type, a list of version strings, and carries that map
 * through binary, byte-keyed JSON, array JSON and protobuf forms. The binary path writes the
 * base-class data and then hands this object to JsonObject.WriteByteBson under a byte key. The
 * byte-keyed Write/Read pair stores the map as a flat list of alternating keys and version arrays,
 * while the array JSON form is Version followed by a dictionary keyed by the type's byte value as
 * text. Both JSON readers set a flag that Equals uses to skip the base comparison. Randomize fills
 * test data, Add grows lists without duplicates, and SortAndReverseVersions orders each list
 * highest version first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Wrapper that gives each version list its own message, since a protobuf map value cannot
    /// itself be a repeated field.
    /// </summary>
    [ProtoContract]
    public class VersionTypeConfig
    {
        [ProtoMember(1)]
        public List<string>? Versions { get; set; }
    }

    /// <summary>
    /// Equality, cloning and every serialization form work from the single field
    /// _dictionaryVersionTypeConfig.
    /// </summary>
    [CPDataContract(15)]
    public class SyntheticNodeConfigurationApplicationTypeVersionsData : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeConfigurationApplicationTypeVersionsData>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "SyntheticNodeConfigurationApplicationTypeVersionsData";

        /// <summary>
        /// A list can be null when copied or set through protobuf with a null list; the readers
        /// never store empty lists, and Add creates lists on demand.
        /// </summary>
        private Dictionary<AvailableApplicationVersionType, List<string>> _dictionaryVersionTypeConfig = new Dictionary<AvailableApplicationVersionType, List<string>>(DefaultCapacity);

        /// <summary>
        /// Serves binary and text serialization; protobuf uses the separate property below under
        /// the same member number.
        /// </summary>
        [CPMember(1, UsageFlags = CPMemberAttribute.Usage.BinarySerialization | CPMemberAttribute.Usage.TextSerialization)]
        [CPMember(Name = "$Value$Value", Max = byte.MaxValue)]
        public Dictionary<AvailableApplicationVersionType, List<string>> DictionaryVersionTypeConfig
        {
            get { return _dictionaryVersionTypeConfig; }
            set { _dictionaryVersionTypeConfig = value; }
        }
        
        /// <summary>
        /// Protobuf view of the same field. The getter builds a new dictionary on every call, with
        /// enum keys as int and each list reference wrapped, not copied, in a VersionTypeConfig.
        /// The setter replaces the field, casting each key through byte, and a null value sets the
        /// field to null.
        /// </summary>
        [CPMember(1, UsageFlags = CPMemberAttribute.Usage.ProtoBufSerialization)]
        [CPMember(Name = "$Value$Value", Max = byte.MaxValue)]
        public Dictionary<int, VersionTypeConfig>? DictionaryVersionTypeConfigProto
        { 
            get 
            {
                return _dictionaryVersionTypeConfig?.ToDictionary(kv => (int)kv.Key, kv => new VersionTypeConfig { Versions = kv.Value }); 
            }
            set 
            {
                _dictionaryVersionTypeConfig = value?.ToDictionary(kv => (AvailableApplicationVersionType)(byte)kv.Key, kv => kv.Value.Versions!)!;
            }
        }

        public SyntheticNodeConfigurationApplicationTypeVersionsData() { }
        /// <summary>
        /// Deep copy: each list is copied into a new list so edits to the clone leave the source
        /// untouched, while a null list stays null; the field initializer has already made the
        /// empty target dictionary.
        /// </summary>
        public SyntheticNodeConfigurationApplicationTypeVersionsData(SyntheticNodeConfigurationApplicationTypeVersionsData copyFrom)
            : base(copyFrom)
        {
            foreach(var keyValue in copyFrom._dictionaryVersionTypeConfig)
            {
                _dictionaryVersionTypeConfig[keyValue.Key] = keyValue.Value != null ? new List<string>(keyValue.Value) : null!;
            }
        }

        public object Clone()
        {
            return new SyntheticNodeConfigurationApplicationTypeVersionsData(this);
        }

        /// <summary>
        /// Comparer for List.Sort that puts higher versions first. Parts are compared as integers
        /// from left to right, so "1.10" precedes "1.9" because 9.CompareTo(10) is -1.
        /// </summary>
        private static int CompareToVersionStringsDescendingOrder(string a, string b)
        {
            // Null or empty strings sort after any non-empty one, and two of them compare equal.
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return string.IsNullOrEmpty(a) ? (string.IsNullOrEmpty(b) ? 0 : 1) : -1;

            int result = 0;
            var aParts = a.Split('.');
            var bParts = b.Split('.');

            var aLength = aParts.Length;
            var bLength = bParts.Length;

            for (int i = 0; i < aLength && i < bLength; i++)
            {
                var aPart = aParts[i];
                var bPart = bParts[i];

                var aPartInvalid = !int.TryParse(aPart, out var aPartInt);
                var bPartInvalid = !int.TryParse(bPart, out var bPartInt);
                // A part that isn't an int sorts its string after one whose part parses; if both
                // fail, the strings tie at once and later parts are never compared, so "1.x.5" and
                // "1.y.2" are equal.
                if (aPartInvalid || bPartInvalid) return aPartInvalid ? (bPartInvalid ? 0 : 1) : -1;

                result = bPartInt.CompareTo(aPartInt);
                if (result != 0) return result;
            }

            // All shared parts match, so the longer string comes first: for "1.2" against "1.2.3",
            // bLength 3 compared to aLength 2 gives 1 and "1.2" sorts after.
            return bLength.CompareTo(aLength);
        }

        /// <summary>
        /// Produces "Key - v1, v2; Key - v3" from the enum names, skipping types whose list is null
        /// or empty.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            List<string>? valueList;

            foreach(var keyValue in _dictionaryVersionTypeConfig)
            {
                valueList = keyValue.Value;
                if (0 < (valueList?.Count ?? 0))
                {
                    if (0 < result.Length) result.Append("; ");
                    result.Append($"{keyValue.Key} - {string.Join(", ", keyValue.Value.ToArray())}");
                }
            }

            return result.ToString();
        }
	
        /// <summary>
        /// Byte-keyed form: one flat list under key 1 holding, for each type, its numeric value
        /// followed by an array of its versions, so type 2 with ["1.0"] adds 2 and ["1.0"]. Unlike
        /// Write(out JsonObject), a type with a null or empty list is still written, with an empty
        /// array.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);

            // Capacity 10 fits two items per entry for the default five types.
            List<JsonObject> l = new List<JsonObject>(DefaultCapacity * JsonSize);

            List<string> versionList;
            List<JsonObject> jsonVersionList;
            int versionCount;

            const byte DictionaryVersion = 1;

            foreach (var keyValue in _dictionaryVersionTypeConfig)
            {
                versionList = keyValue.Value;
                versionCount = versionList?.Count ?? 0;
                jsonVersionList = new List<JsonObject>(versionCount);
                for (int index = 0; index < versionCount; index++) jsonVersionList.Add(new JsonObject(versionList![index]));
                l.Add(new JsonObject((uint)keyValue.Key));
                l.Add(new JsonObject(jsonVersionList));
            }

            writer[DictionaryVersion] = new JsonObject(l);
        }

        private const byte ByteKeyDictionaryVersionTypeConfig = 1;
        private const int DefaultCapacity = 5;

        private const int JsonSize = 2;
        /// <summary>
        /// Set true by both JSON readers and false by the binary reader; Equals skips the base
        /// comparison when either side has it set.
        /// </summary>
        private bool _isJsonSerialization = false;

        /// <summary>
        /// Reverses the byte-keyed Write: walks the flat list two items at a time, key then version
        /// array, into a fresh dictionary. Types without versions are skipped, and a missing or
        /// non-array entry leaves the map cleared.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            _isJsonSerialization = true;

            JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);

            JsonObject? jsonObject;

            const byte DictionaryVersion = 1;

            if (reader.TryGetValue(DictionaryVersion, out jsonObject) && jsonObject.IsArray)
            {
                var list = jsonObject.ArrayObject;
                var count = list.Count;

                // count is the number of flat items, twice the number of types, so this capacity
                // covers every entry.
                _dictionaryVersionTypeConfig = new Dictionary<AvailableApplicationVersionType, List<string>>(count + DefaultCapacity);

                for (int index = 0; index < count; index += 2)
                {
                    // The numeric key passes through MathUtility.ValidateByte with a byte.MaxValue
                    // bound before being cast to the enum.
                    AvailableApplicationVersionType key = (AvailableApplicationVersionType)MathUtility.ValidateByte(list[index].IntegerObject, byte.MaxValue);
                    var versionsList = list[index + 1].ArrayObject;
                    var versionListCount = versionsList?.Count ?? 0;
                    if (0 < versionListCount)
                    {
                        List<string> valueList = new List<string>(versionListCount);
                        for (int jndex = 0; jndex < versionListCount; jndex++) valueList.Add(versionsList![jndex].StringObject);
                        _dictionaryVersionTypeConfig[key] = valueList;
                    }
                }
            }
            else
            {
                _dictionaryVersionTypeConfig.Clear();
            }
        }

        /// <summary>
        /// Base data first, then this object's byte-keyed content under key 1; Read(BinaryReader)
        /// consumes them in the same order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            JsonObject.WriteByteBson(this, writer, true, ByteKeyDictionaryVersionTypeConfig);
        }

        public override void Read(BinaryReader reader)
        {
            // Reset before reading so an object read from binary is compared with its base data
            // included.
            _isJsonSerialization = false;

            base.Read(reader);
            JsonObject.ReadByteBson(this, reader, true);
        }

        /// <summary>
        /// Array JSON form: [Version, {"&lt;type byte&gt;": [versions]}], so type 3 holding "2.1"
        /// becomes "3": ["2.1"]. Types whose list is null or empty are left out, and
        /// Read(JsonObject) expects this two-element shape.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            List<JsonObject> l = new List<JsonObject>(JsonSize);

            var internalVersion = Version;

            Dictionary<string, JsonObject> versionTypeConfigDictionary = new Dictionary<string, JsonObject>(Count);

            List<string>? valueList;
            List<JsonObject> valueJsonList;
            int versionCount;

            foreach (var keyValue in _dictionaryVersionTypeConfig)
            {
                valueList = keyValue.Value;
                versionCount = valueList?.Count ?? 0;
                if (0 == versionCount) continue;

                valueJsonList = new List<JsonObject>(versionCount);
                for (int index = 0; index < versionCount; index++)
                {
                    valueJsonList.Add(new JsonObject(valueList![index]));
                }
                versionTypeConfigDictionary[((byte)keyValue.Key).ToString()] = new JsonObject(valueJsonList);
            }

            l.Add(new JsonObject(internalVersion));
            l.Add(new JsonObject(versionTypeConfigDictionary));

            writer = new JsonObject(l);
        }

        public void Read(JsonObject reader)
        {
		    _isJsonSerialization = true;

            // Checked against JsonSize, the two elements Write(out JsonObject) produces, before
            // they are indexed.
            reader.ValidateArray(JsonSize);

            var l = reader.ArrayObject;
            int i = 0;

            // Version comes first, matching the write order, and its integer is truncated to a
            // byte.
            Version = (byte)l[i++].IntegerObject;

            var internalVersion = Version;

            var jsonDictionaryVersionTypeConfig = l[i++];

            // Emptied whatever the second element holds, so a non-dictionary value yields an empty
            // map.
            _dictionaryVersionTypeConfig.Clear();

            if (jsonDictionaryVersionTypeConfig.IsDictionary)
            {
                var versionTypeConfigDictionary = jsonDictionaryVersionTypeConfig.DictionaryObject;

                foreach(var kv in versionTypeConfigDictionary)
                {
                    // Keys that aren't decimal byte text, such as "300" or "abc", are ignored.
                    if (!byte.TryParse(kv.Key, out var versionTypeKeyConfigValue)) continue;

                    var versionsConfigJson = kv.Value.ArrayObject;

                    var versionCount = versionsConfigJson?.Count ?? 0;

                    if (0 == versionCount) continue;

                    List<string> valueList = new List<string>(versionCount);


                    for (int index = 0; index < versionCount; index++) 
                    {
                        var versionString = versionsConfigJson![index].StringObject;
                        // Empty version strings are dropped, and a type whose strings were all
                        // empty is not stored at all.
                        if (!string.IsNullOrEmpty(versionString)) valueList.Add(versionString);
                    }

                    if (0 < valueList.Count)  _dictionaryVersionTypeConfig[(AvailableApplicationVersionType)versionTypeKeyConfigValue] = valueList;
                }
            }
        }

        /// <summary>
        /// Opens the HTML table and writes the two header cells; GetMonitorContent supplies the
        /// rows.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.Table().Tr().Th("Application-Version-Type").Th("Versions").TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// One row per type with versions; LatestPreviousStable gets "(Previous Stable)" appended
        /// directly to its name.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            List<string>? valueList;

            foreach(var keyValue in _dictionaryVersionTypeConfig)
            {
                valueList = keyValue.Value;                
                if (0 < (valueList?.Count ?? 0)) writer.Tr().Td(keyValue.Key.ToString() + ((AvailableApplicationVersionType.LatestPreviousStable == keyValue.Key) ? "(Previous Stable)" : string.Empty)).Td(string.Join(", ", valueList!.ToArray())).TrEnd();
            }
            
            return writer.ToString();
        }

        /// <summary>
        /// Equal when base data match (unless either side came from JSON), both hold the same
        /// number of types, and each type maps to lists of equal length with equal strings in the
        /// same order, so ["1.0","2.0"] and ["2.0","1.0"] differ. String.Equals compares ordinally.
        /// </summary>
        public bool Equals(SyntheticNodeConfigurationApplicationTypeVersionsData other)
        {
            var isJsonSerializationComparison = _isJsonSerialization || other._isJsonSerialization;
            var result = (isJsonSerializationComparison || base.Equals(other)) && Count.Equals(other.Count);

            var sourceCount = Count;
            if (result && 0 < sourceCount)
            {
                // A snapshot of the keys lets each index be looked up in both dictionaries.
                var keyList = _dictionaryVersionTypeConfig.Keys.ToList();
                for (int index = 0; index < sourceCount; index++)
                {
                    var sourceList = _dictionaryVersionTypeConfig[keyList[index]];
                    if (!other._dictionaryVersionTypeConfig.TryGetValue(keyList[index], out var destinationList))
                    {
                        result = false;
                        break;
                    }
                    var count = sourceList.Count;
                    if (count != destinationList.Count)
                    {
                        result = false;
                        break;
                    }

                    for (int jndex = 0; jndex < count; jndex++)
                    {
                        result = sourceList[jndex].Equals(destinationList[jndex]);
                        if (!result) break;
                    }
                    
                    if (!result) break;
                }
            }

            return result;
        }
        
        public const string RandomizeVersionKey = ClassName + ".Version";
        /// <summary>
        /// Each parameter pairs a public key with default bounds and is resolved by
        /// RandomizeUtility together with the caller's parameters dictionary; the version defaults
        /// to CurrentVersionValue.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        public const string RandomizeApplicationVersionKey = ClassName + ".ApplicationVersion";
        private static readonly RandomizeParameter RandomizeApplicationVersion = new RandomizeParameter(RandomizeApplicationVersionKey, byte.MinValue, byte.MaxValue);

        public const string RandomizeApplicationVersionTypeKey = ClassName + ".ApplicationVersionType";
        /// <summary>
        /// Type keys are drawn between 1 and the numeric value of LatestPreviousStable.
        /// </summary>
        private static readonly RandomizeParameter RandomizeApplicationVersionType = new RandomizeParameter(RandomizeApplicationVersionTypeKey, 1, (byte)AvailableApplicationVersionType.LatestPreviousStable);

        public const string RandomizeCountApplicationVersionsPerTypeKey = ClassName + ".CountApplicationVersionsPerType";
        private static readonly RandomizeParameter RandomizeCountApplicationVersionsPerType = new RandomizeParameter(RandomizeCountApplicationVersionsPerTypeKey, 1, 5);
        
        public const string RandomizeCountApplicationVersionsTypeKey = ClassName + ".CountApplicationVersionsType";
        private static readonly RandomizeParameter RandomizeCountApplicationVersionsType = new RandomizeParameter(RandomizeCountApplicationVersionsTypeKey, 1, 3);

        public const string RandomizeCountVersionPartsKey = ClassName + ".CountVersionParts";
        /// <summary>
        /// Each random version gets 4 or 5 dotted parts.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountVersionParts = new RandomizeParameter(RandomizeCountVersionPartsKey, (byte)4, (byte)5);

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter>? parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Replaces the content with random data. The number of types and the number of versions
        /// per type are each drawn once, so every generated list has the same length. The type key
        /// is drawn separately on each pass, so a repeated type overwrites the earlier list and
        /// fewer types than drawn may remain.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter>? parameters)
        {
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            var count = RandomizeUtility.RandomByte(parameters, RandomizeCountApplicationVersionsType);
            var countApplicationVersions = RandomizeUtility.RandomByte(parameters, RandomizeCountApplicationVersionsPerType);

            List<string>? versionList;
            // One builder is reused for every version string and cleared after each is stored.
            StringBuilder version = new StringBuilder();
            var countParts = (byte)0;

            for (byte index = 0; index < count; index++)
            {
                versionList = new List<string>();
                for (byte jndex = 0; jndex < countApplicationVersions; jndex++)
                {
                    countParts = RandomizeUtility.RandomByte(parameters, RandomizeCountVersionParts);
                    for (byte kndex = 0; kndex < countParts; kndex++) 
                    {
                        if (0 < kndex) version.Append('.');
                        version.Append(RandomizeUtility.RandomUShort(parameters, RandomizeApplicationVersion));
                    }
                    versionList.Add(version.ToString());
                    version.Clear();
                }
                _dictionaryVersionTypeConfig[(AvailableApplicationVersionType)RandomizeUtility.RandomByte(parameters, RandomizeApplicationVersionType)] = versionList;
            }
        }

        public void Clear()
        {
            _dictionaryVersionTypeConfig.Clear();
        }

        /// <summary>
        /// Returns false for a null or empty version and for one already in the type's list
        /// (List.Contains, ordinal); otherwise appends it, creating the list on first use, and
        /// returns true. The list is only created when a version will be added, so Add never leaves
        /// an empty list behind.
        /// </summary>
        public bool Add(AvailableApplicationVersionType versionType, string? version)
        {
            if (string.IsNullOrEmpty(version)) return false;

            if (!_dictionaryVersionTypeConfig.TryGetValue(versionType, out var versionList))
            {
                versionList = new List<string>();
                _dictionaryVersionTypeConfig[versionType] = versionList;
            }

            var result = !versionList.Contains(version);
            if (result) versionList.Add(version);
            return result;
        }

        /// <summary>
        /// Counts version types, not version strings.
        /// </summary>
        public int Count { get {return _dictionaryVersionTypeConfig.Count;}}

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Sorts each list holding two or more versions in place, highest version first, in a
        /// single pass with CompareToVersionStringsDescendingOrder; lists with one entry or none
        /// are left alone.
        /// </summary>
        public void SortAndReverseVersions()
        { 
            List<string>? valueList;

            foreach(var keyValue in _dictionaryVersionTypeConfig)
            {
                valueList = keyValue.Value;
                
                if (1 < (valueList?.Count ?? 0)) 
                {
                    valueList!.Sort(CompareToVersionStringsDescendingOrder);
                }                
            }    
        }
    }
}
