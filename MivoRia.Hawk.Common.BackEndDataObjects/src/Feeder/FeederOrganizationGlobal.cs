/*
 * Carries an organization record made of an integer id and a name. It converts the record between
 * an EF entity, JSON dictionaries, a versioned binary stream, an HTML monitor table and random
 * test data. Binary Write and Read run the base class part first, then choose a layout from
 * Version. Version 2 hands the body to JsonObject's BSON helpers; every other version uses id,
 * name and an end-of-record marker in fixed order. Randomize and GetVersionParameters share the
 * same parameter keys.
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
    public class FeederOrganizationGlobal : BaseVersionedData
                                            , IDataValidator
                                            , System.IEquatable<FeederOrganizationGlobal>
                                            , IKey
                                            , IName
                                            , IRandomize
    {
        public const byte CurrentVersionValue = 2;
        public const string ClassName = "FeederOrganizationGlobal";
        public const string RandomizeVersionKey = "FeederOrganizationGlobal.Version";
        public const string RandomizeIdKey = "FeederOrganizationGlobal.Id";
        public const string RandomizeNameKey = "FeederOrganizationGlobal.Name";
        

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
            // Values set here pass through ConfigParameter.SetMember with a 255 limit and the name
            // key, but the EF constructor and both Read methods assign _name without it.
            set => ConfigParameter.SetMember(ref _name, value, 255, RandomizeNameKey, ConfigParameter.SetMemberOptions.Name);
        }

        public override byte CurrentVersion => CurrentVersionValue;

        public override int DictionaryCapacity => 4 + 1;

        /// <summary>
        /// The id, boxed, serves as the key; records sharing an id produce equal keys regardless of
        /// name.
        /// </summary>
        public object Key => _id;

        private int _id;
        private string _name;

        #endregion

        /// <summary>
        /// JSON field names shared by Write and Read; renaming one breaks reading of data written
        /// with the other name.
        /// </summary>
        private const string JsonKeyId = "ID";
        private const string JsonKeyName = "N";

        public FeederOrganizationGlobal()
        {}

        /// <summary>
        /// Convert from EF to this object
        /// </summary>
        /// <param name="data">EF data</param>
        public FeederOrganizationGlobal(OrganizationGlobal data)
        {
            // Copies entity fields directly without the Name setter; Version stays as the base
            // class initializes it.
            _id = data.Id;
            _name = data.Name;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Supplies this class's current version and version key so callers only pass the
            // requested version and their parameters.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        
        public bool IsDataValid()
        {
            // Requires id above zero and a name that is neither null nor empty; for example id 5
            // with name "A" passes, id 0 with any name fails.
            return 0 < _id && false == string.IsNullOrEmpty(_name);
        }
        
        #region Serialize

        /// <summary>
        /// Defaults fed to Randomize next to the caller's dictionary: the only version listed is
        /// the current one, id bounds are 1 and 100, and names use a capitalised first letter with
        /// length bounds 8 and 24.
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
            // Writing the base part before the body matches Read, which calls base.Read before
            // reading any field.
            base.Write(writer);

            // For version 2 the body is BSON built from this object. Otherwise the id goes out as
            // Int32, the name via WriteVarString1, and an end-of-record marker closes the record;
            // Read expects exactly this order.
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

            // Layout is selected from Version once base.Read has run, so it must match the branch
            // Write took for that version.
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
            // Emits Version, ID and Name rows; the id row reuses the JSON key as its label.
            writer.TableKeyValueRecord("Version", Version);
            writer.TableKeyValueRecord(JsonKeyId, _id);
            writer.TableKeyValueRecord("Name", _name);
            return writer.ToString();
        }
        #endregion Monitor

        #region Equals

        public bool Equals(FeederOrganizationGlobal other)
        {
            // Base equality is checked first and short-circuits the rest; string.Equals is
            // ordinal, so null equals null but not an empty name.
            bool result = base.Equals(other)
                            && _id.Equals(other._id)
                            && string.Equals(_name, other._name);
            return result;
        }

        #endregion Equals

        #region Randomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Drawing Version first fixes the layout the object will serialize with. Name is set
            // through its property and so passes SetMember, unlike _id, which is assigned
            // directly.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
        }

        #endregion
    }
}
