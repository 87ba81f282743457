/*
 * Holds one emulated user-agent type record as versioned data for the feeder: a short id, a name
 * and a user-agent string. A record is built from the EmulatedPlusUserAgentType entity, from
 * explicit values, or from random values drawn through the static RandomizeParameter definitions.
 * It round-trips as a JSON-style dictionary under the short keys ID, N and UAS. The binary Write
 * and Read let the base class handle its own part first and then embed that dictionary as BSON, so
 * the two methods must keep the same order. Key, IsDataValid and Equals all work from the same
 * three fields, and Equals also includes the base comparison.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// This class implements all the handling for the 'EmulatedPlusUserAgentType' feeder.
    /// It is also intended to be used as a member data object within the 'DataSet' class.
    /// It also keeps track of the current feed version
    /// </summary>
    [Serializable, DataContract]
    public class FeederEmulatedPlusUserAgentType : BaseVersionedData,
        IDataValidator, IEquatable<FeederEmulatedPlusUserAgentType>,
        // ReSharper disable once RedundantExtendsListEntry
        IKey, IName,
        // ReSharper disable once RedundantExtendsListEntry
        IRandomize
    {
        #region Constants

        /// <summary>
        /// Reported through CurrentVersion, and used as the fixed version for both Randomize and
        /// GetVersionParameters.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "FeederEmulatedPlusUserAgentType";

        public const string RandomizeVersionKey = "FeederEmulatedPlusUserAgentType.Version";
        public const string RandomizeIdKey = "FeederEmulatedPlusUserAgentType.Id";
        public const string RandomizeNameKey = "FeederEmulatedPlusUserAgentType.Name";
        public const string RandomizeUserAgentStringKey = "FeederEmulatedPlusUserAgentType.UserAgentString";

        #endregion

        #region Fields & Properties

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Default random ids lie in the range 1 to 250, so a default random record passes the
        /// positive-id check in IsDataValid.
        /// </summary>
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 250);
        /// <summary>
        /// Length bounds for random English strings: names use 2 and 10, user-agent strings use 8
        /// and 24.
        /// </summary>
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, 2, 10);
        private static readonly RandomizeParameter RandomizeUserAgentString = new EnglishStringRandomizeParameter(RandomizeUserAgentStringKey, 8, 24);

        /// <summary>
        /// Read looks fields up by these same keys, so renaming one leaves data written under the
        /// old key unread.
        /// </summary>
        private const string JsonKeyId = "ID";
        private const string JsonKeyName = "N";
        private const string JsonKeyUserAgentString = "UAS";

        private short _id;
        [DataMember]
        // ReSharper disable once ConvertToAutoProperty
        public short Id { get { return _id; } set { _id = value; } }

        private string _name;
        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                // Each assignment goes through ConfigParameter.SetMember with a limit of 128 and
                // the Trim and EmptyToNull options, so the stored value can differ from the one
                // assigned; Randomize and the constructors use this setter, while Read writes
                // _name directly.
                ConfigParameter.SetMember(ref _name, value, 128, RandomizeNameKey,
                    ConfigParameter.SetMemberOptions.Trim | ConfigParameter.SetMemberOptions.EmptyToNull);
            }
        }
        
        /// <summary>
        /// Unlike Name, it is stored exactly as given, with no trimming or length limit.
        /// </summary>
        private string _userAgentString;
        [DataMember]
        // ReSharper disable once ConvertToAutoProperty
        public string UserAgentString { get { return _userAgentString; } set { _userAgentString = value; } }

        #endregion

        #region BaseVersionedData

        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        public override int DictionaryCapacity { get { return 25; } }

        #endregion

        #region IKey

        /// <summary>
        /// The boxed _id, so two records with the same id have equal keys whatever their name.
        /// </summary>
        public object Key { get { return _id; } }

        #endregion

        #region Constructor

        public FeederEmulatedPlusUserAgentType() { }

        public FeederEmulatedPlusUserAgentType(EmulatedPlusUserAgentType data)
            : this(data.Id, data.Name, data.UserAgentString)
        {
        }

        /// <summary>
        /// The id is stored directly, while the name goes through its setter.
        /// </summary>
        public FeederEmulatedPlusUserAgentType(
            short id, string name, string userAgentString)
        {
            _id = id;
            Name = name;
            UserAgentString = userAgentString;
        }

        #endregion

        #region IDataValidator

        /// <summary>
        /// Valid only when the id is above zero and both strings are non-empty; for example, id 0,
        /// or a name of null or "", yields false.
        /// </summary>
        public bool IsDataValid()
        { return 0 < _id && !String.IsNullOrEmpty(_name) && !String.IsNullOrEmpty(_userAgentString); }

        #endregion

        #region IRandomize

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        { return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey); }

        /// <summary>
        /// Version is drawn first, then id, name and user-agent string, each from the caller's
        /// dictionary together with the matching static default; the id is drawn as a byte and
        /// widened to short, so a random id can't exceed 255.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _id = RandomizeUtility.RandomByte(parameters, RandomizeId);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
            UserAgentString = RandomizeUtility.RandomString(parameters, RandomizeUserAgentString);
        }

        #endregion

        #region JSON Serialization & Deserialization

        /// <summary>
        /// Emits the three fields through the fluent builder under the same keys that Read expects.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var jsonWriter = new JsonSerializationBuilder(writer);

            jsonWriter
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyName, _name)
                .AddEntry(JsonKeyUserAgentString, _userAgentString);
        }

        /// <summary>
        /// Fields are assigned directly, bypassing the Name setter, so a name read back is kept
        /// exactly as it was stored.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var jsonReader = new JsonDeserializer(reader);

            _id = jsonReader.GetShort(JsonKeyId);
            _name = jsonReader.GetString(JsonKeyName);
            _userAgentString = jsonReader.GetString(JsonKeyUserAgentString);
        }

        #endregion

        #region File Writing

        /// <summary>
        /// Writes the value to the given <see cref="BinaryWriter"/>
        /// </summary>
        /// <param name="writer"><see cref="BinaryWriter"/> in which the value will be written to</param>
        public override void Write(System.IO.BinaryWriter writer)
        {
            // The base data comes first and the BSON body second; Read consumes them in the same
            // order, so changing the order in only one method breaks the stream.
            base.Write(writer);
            JsonObject.WriteBson(this, writer, true, 4);
        }

        /// <summary>
        /// Reads a value from the given <see cref="BinaryReader"/>
        /// </summary>
        /// <param name="reader"><see cref="BinaryReader"/> to read a value from</param>
        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader);
        }

        #endregion

        #region Monitor Content

        /// <summary>
        /// <see cref="IMonitorQuery.GetMonitorContent"/>
        /// </summary>
        /// <param name="format"><see cref="MonitorFormat"/>
        /// representing in which format the content should be displayed in</param>
        /// <returns>The content for the monitor</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var result = new HtmlWriter();

            result.TableKeyValueRecord("Version", Version);
            result.TableKeyValueRecord(JsonKeyId, _id);
            result.TableKeyValueRecord("Name", _name);
            result.TableKeyValueRecord("User-Agent-String", _userAgentString);

            return result.ToString();
        }

        #endregion

        #region Equals

        public bool Equals(FeederEmulatedPlusUserAgentType other)
        {
            // Combines the base comparison with the id and an ordinal comparison of the name and
            // user-agent strings.
            var result = base.Equals(other) &&
                _id.Equals(other._id) &&
                string.Equals(_name, other._name) &&
                string.Equals(_userAgentString, other._userAgentString);

            return result;
        }

        #endregion
    }
}
