/*
 * A versioned record holding an integer id and a name, which it can save and load as a JSON-style
 * key dictionary or as a binary stream. Binary writing and reading first handle the base data,
 * then branch on Version: versions 0 and 1 use a fixed field layout, and every other version goes
 * through BSON. IsDataValid accepts a record only when the id is positive and the name is
 * non-empty. Randomize fills all three values from a parameter dictionary, falling back to the
 * static parameter defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    public class FeederAsnGlobal : BaseVersionedData, IDataValidator, IEquatable<FeederAsnGlobal>, IKey, IName, IRandomize
    {
        /// <summary>
        /// Latest version of software that saved data in file.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        public const string ClassName = "FeederAsnGlobal";

        public const string RandomizeVersionKey = ClassName + ".Version";

        public const string RandomizeIdKey = ClassName + ".Id";

        public const string RandomizeNameKey = ClassName + ".Name";

        /// <summary>
        /// Also reused as the table label for the id in GetMonitorContent.
        /// </summary>
        private const string JsonKeyId = "ID";

        private const string JsonKeyName = "N";

        private int _id;

        private string _name;

        [DataMember]
        public int Id { get { return _id; } set { _id = value; } }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                // Values are trimmed and cut to at most 255 characters. The AsnGlobal constructor
                // and both Read methods assign _name directly, so they skip this.
                ConfigParameter.SetMember(ref _name, value, 255, RandomizeNameKey,
                                          ConfigParameter.SetMemberOptions.Trim | ConfigParameter.SetMemberOptions.Truncate);
            }
        }

        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        public override int DictionaryCapacity { get { return 5; } }

        /// <summary>
        /// The id alone is the key, so two records with the same id but different names share a
        /// key.
        /// </summary>
        public object Key { get { return _id; } }

        public FeederAsnGlobal()
        {
        }

        /// <summary>
        /// Fields are copied straight from the source without trimming or truncation. A null data
        /// argument throws on the first access.
        /// </summary>
        public FeederAsnGlobal(AsnGlobal data)
        {
            _id = data.Id;
            _name = data.Name;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
                                                                                   IDictionary
                                                                                       <string, RandomizeParameter>
                                                                                       parameters)
        {
            // Passes this class's current version and version key so the shared utility can
            // resolve parameters for the requested version.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public bool IsDataValid()
        {
            // For example, id 0 with name "A" fails, and id 5 with a null or "" name fails.
            return (0 < _id) && !String.IsNullOrEmpty(_name);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);

            // The 0 given here matches the 0 fallback that Read passes to GetInt for the same key.
            builder.AddEntry(JsonKeyId, _id, 0)
                   .AddEntry(JsonKeyName, _name);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer deserializer = new JsonDeserializer(reader);

            _id = deserializer.GetInt(JsonKeyId, 0);
            _name = deserializer.GetString(JsonKeyName);
        }

        public override void Write(BinaryWriter writer)
        {
            // Base data comes before the version switch, mirroring Read, which calls base.Read and
            // then branches on Version. Changing this order on one side breaks round-tripping.
            base.Write(writer);

            switch(Version)
            {
                // Listed first but taken for any version other than 0 and 1, including the current
                // version 2.
                default:
                    JsonObject.WriteBson(this, writer);
                    break;

                // Legacy layout: a 32-bit id, the name, then an end-of-record marker. Read must
                // consume exactly this sequence.
                case 0:
                case 1:
                    writer.Write(_id);
                    writer.WriteVarString1(_name);
                    writer.WriteEndOfRecord();
                    break;

            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            switch(Version)
            {
                default:
                    JsonObject.ReadBson(this, reader);
                    break;

                case 0:
                case 1:
                    _id = reader.ReadInt32();
                    // Reads into the field by ref, bypassing the Name setter.
                    reader.ReadVarString1(ref _name);
                    reader.ReadEndOfRecord();
                    break;

            }
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.TableKeyValueRecord("Version", Version);
            writer.TableKeyValueRecord(JsonKeyId, _id);
            writer.TableKeyValueRecord("Name", _name);

            return writer.ToString();
        }

        public bool Equals(FeederAsnGlobal other)
        {
            // String.Equals on two strings is ordinal and treats two null names as equal.
            bool result = base.Equals(other) && _id.Equals(other._id)
                          && String.Equals(_name, other._name);

            return result;
        }

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
                                                                                             CurrentVersionValue);

        /// <summary>
        /// The lower bound of 1 keeps randomized ids above zero, so they pass the id check in
        /// IsDataValid.
        /// </summary>
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);

        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey,
                                                                                                       RandomizeStringCase
                                                                                                           .MixedCase, 8,
                                                                                                       24);

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            // Assigned through the property, so trimming and truncation apply, unlike _id just
            // above.
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
        }
    }
}
