/*
 * Carries a domain record made of an integer id and a name. It moves the record between an EF
 * entity, JSON dictionaries, a versioned binary stream, an HTML monitor table and random test
 * data. The binary Write and Read pair first defer to the base class, then pick a layout from
 * Version. Version 2 goes through JsonObject's BSON helpers with this object; any other version
 * uses a fixed sequence of id, name and end-of-record marker. Randomize and GetVersionParameters
 * share the same parameter keys, so each field is addressed by one key.
 */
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
    public class FeederDomainGlobal : BaseVersionedData
                                      , System.IEquatable<FeederDomainGlobal>
                                      , IDataValidator
                                      , IKey
                                      , IName
                                      , IRandomize
    {
        public const byte CurrentVersionValue = 2;
        public const string ClassName = "FeederDomainGlobal";
        public const string RandomizeVersionKey = "FeederDomainGlobal.Version";
        public const string RandomizeIdKey = "FeederDomainGlobal.Id";
        public const string RandomizeNameKey = "FeederDomainGlobal.Name";
        

        #region Members

        [DataMember]
        public int Id
        {
            get => _id;
            set => _id = value;
        }

        [DataMember]
        public string Name
        {
            get => _name;
            // Only assignments through this property go through ConfigParameter.SetMember with the
            // 255 limit and the name key; the EF constructor and both Read methods write _name
            // directly.
            set => ConfigParameter.SetMember(ref _name, value, 255, RandomizeNameKey, ConfigParameter.SetMemberOptions.Name);
        }

        public override byte CurrentVersion => CurrentVersionValue;

        public override int DictionaryCapacity => 4 + 1;

        /// <summary>
        /// Boxes the id as the lookup key, so two records with the same id give equal keys even
        /// when their names differ.
        /// </summary>
        public object Key => _id;

        private int _id;
        private string _name;

        #endregion

        /// <summary>
        /// Field names inside the JSON dictionary; Write and Read must use the same keys, and the
        /// monitor table reuses the id key as its row label.
        /// </summary>
        private const string JsonKeyId = "ID";
        private const string JsonKeyName = "N";

        public FeederDomainGlobal()
        {}

        /// <summary>
        /// Convert from EF to this object
        /// </summary>
        /// <param name="data">EF data</param>
        public FeederDomainGlobal(DomainGlobal data)
        {
            // Fields are copied straight from the entity, skipping the Name setter, and Version is
            // left as the base class sets it.
            _id = data.Id;
            _name = data.Name;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Passes this class's current version and version key along with the caller's
            // arguments, so callers need not supply either.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public bool IsDataValid()
        {
            // Valid only with a positive id and a non-empty name: id 0 or -3 fails, as does a null
            // or empty name, while a name of spaces passes.
            return 0 < _id && false == string.IsNullOrEmpty(_name);
        }
        #region Serialize

        /// <summary>
        /// Defaults that Randomize passes beside the caller's dictionary: a version list holding
        /// only the current version, id bounds 1 and 100, and an English name with a capital first
        /// letter and length bounds 8 and 24.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.FirstLetter, 8, 24);

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var builder = new JsonSerializationBuilder(writer);
            builder.AddEntry(JsonKeyId, _id)
                    .AddEntry(JsonKeyName, _name);
        }
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var json = new JsonDeserializer(reader);
            _id = json.GetInt(JsonKeyId);
            _name = json.GetString(JsonKeyName);
        }

        public override void Write(BinaryWriter writer)
        {
            // The base part goes first, and Read calls base.Read at the same point, so both sides
            // agree on where the body starts.
            base.Write(writer);

            // Version 2 stores the body as BSON built from this object. Any other value writes the
            // id as Int32, the name with WriteVarString1 and then an end-of-record marker, in the
            // order Read repeats.
            switch (Version)
            {
                case 2:
                    JsonObject.WriteBson(this, writer);
                    break;
                default:
                    writer.Write(_id);
                    writer.WriteVarString1(_name);
                    writer.WriteEndOfRecord();
                    break;
            }
        }
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // The branch depends on Version as it stands after base.Read, so the stream must hold
            // the layout Write chose for that version.
            switch (Version)
            {
                case 2:
                    JsonObject.ReadBson(this, reader);
                    break;
                default:
                    _id = reader.ReadInt32();
                    reader.ReadVarString1(ref _name);
                    reader.ReadEndOfRecord();
                    break;
            }
        }

        #endregion Serialize

        #region Monitor

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // Rows come out as Version, ID and Name, with the id row labelled by its JSON key.
            writer.TableKeyValueRecord("Version", Version);
            writer.TableKeyValueRecord(JsonKeyId, _id);
            writer.TableKeyValueRecord("Name", _name);
            return writer.ToString();
        }
        #endregion Monitor

        #region Equals

        public bool Equals(FeederDomainGlobal other)
        {
            // Checks the base part first and stops at the first mismatch; names compare ordinally,
            // so two null names are equal but a null name never equals an empty one.
            bool result = base.Equals(other)
                            && _id.Equals(other._id)
                            && string.Equals(_name, other._name);
            return result;
        }

        #endregion Equals

        #region Randomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is drawn first so the object carries the version it later serializes with.
            // Name goes through its setter, so the random string gets the same SetMember handling
            // as any assignment, while _id is written directly.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
        }

        #endregion
    }
}
