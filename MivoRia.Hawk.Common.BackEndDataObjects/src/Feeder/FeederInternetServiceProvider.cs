/*
 * Holds one internet service provider record copied from the InternetServiceProvider entity. It
 * converts the record to and from a short-keyed JSON dictionary, a versioned binary record, an
 * HTML monitor table and random test data. Binary Write and Read call the base first, then use
 * BSON when Version is above 1, which includes the current version 2, or else a fixed legacy
 * layout of id, abbreviation and name. IsDataValid requires a positive id and a name. Equals
 * compares the base data and all three fields, and Key exposes the id for dictionary lookup.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
    /// <summary>
    ///     FeederInternetServiceProvider
    /// </summary>
    [DataContract]
    public class FeederInternetServiceProvider :
        BaseVersionedData, IDataValidator, IEquatable<FeederInternetServiceProvider>, IKey, IName, IRandomize {
        /// <summary>
        /// At 2, the current version already passes the Version above 1 test in binary Write and
        /// Read, so only version 1 data uses the legacy layout.
        /// </summary>
        public const byte CurrentVersionValue = 2;
        public const string ClassName = "FeederInternetServiceProvider";
        public const string RandomizeVersionKey = "FeederInternetServiceProvider.Version";
        public const string RandomizeAbbreviationKey = "FeederInternetServiceProvider.Abbreviation";
        public const string RandomizeIdKey = "FeederInternetServiceProvider.Id";
        public const string RandomizeNameKey = "FeederInternetServiceProvider.Name";

        /// <summary>
        /// Defaults for Randomize: the version parameter holds CurrentVersionValue, the id takes
        /// two numeric bounds, and each string takes a case rule and two bounds.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.AnyCase, 8, 24);
        private static readonly RandomizeParameter RandomizeAbbreviation = new EnglishStringRandomizeParameter(RandomizeAbbreviationKey, RandomizeStringCase.AnyCase, 2, 8);
        /// <summary>
        /// Short JSON names shared by the dictionary Write and Read below.
        /// </summary>
        private const string JsonKeyAbbreviation = "AB";
        /// <summary>Id</summary>
        private int _id;

        private const string JsonKeyId = "ID";

        private const string JsonKeyName = "N";
        /// <summary>Abbreviation</summary>
        private string _abbreviation;
        /// <summary>Name</summary>
        private string _name;
        /// <summary>
        ///     Get or Set the Abbreviation
        /// </summary>
        [DataMember]
        public string Abbreviation {
            get { return _abbreviation; }
            set {
                // Goes through ConfigParameter.SetMember with 8 and the randomize key instead of
                // plain assignment; the constructor and both Read methods set _abbreviation
                // directly.
                ConfigParameter.SetMember(ref _abbreviation, value, 8, RandomizeAbbreviationKey, ConfigParameter.SetMemberOptions.CopyValue | ConfigParameter.SetMemberOptions.CombineNullAndDefault);
            }
        }
        /// <summary>Get or Set the Id</summary>
        [DataMember]
        public int Id {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        ///     Get or Set the Name
        /// </summary>
        [DataMember]
        public string Name {
            get { return _name; }
            set {
                // Passes 32 to SetMember; the direct field writes in the constructor and Read skip
                // this call.
                ConfigParameter.SetMember(ref _name, value, 32, RandomizeNameKey, ConfigParameter.SetMemberOptions.CopyValue | ConfigParameter.SetMemberOptions.CombineNullAndDefault);
            }
        }
        #region Base Overrides

        public override byte CurrentVersion {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity {
            get { return 7; }
        }
        #endregion

        #region IKey

        public object Key {
            // Returns the boxed _id, the value that IsDataValid requires to be positive.
            get { return _id; }
        }
        #endregion

        #region Constructor

        public FeederInternetServiceProvider() {
        }

        /// <summary>ctor</summary>
        /// <param name="data"></param>
        public FeederInternetServiceProvider(InternetServiceProvider data) {
            // Copies the entity's values straight into the fields, bypassing the setters.
            _id = data.Id;
            _abbreviation = data.Abbreviation;
            _name = data.Name;
        }
        #endregion
		 
        #region Serialization

        public override void Write(IDictionary<string, JsonObject> writer) {
            var x = new JsonSerializationBuilder(writer);
            // Writes all three fields under the short keys; the dictionary Read must use the same
            // keys.
            x.AddEntry(JsonKeyAbbreviation, _abbreviation);
            x.AddEntry(JsonKeyId, _id);
            x.AddEntry(JsonKeyName, _name);
        }

        public override void Read(IDictionary<string, JsonObject> reader) {
            var x = new JsonDeserializer(reader);
            _abbreviation = x.GetString(JsonKeyAbbreviation);
            _id = x.GetInt(JsonKeyId);
            _name = x.GetString(JsonKeyName);
		
        }

        public override void Write(BinaryWriter writer) {
            // Base data goes first, matching the base.Read call at the start of Read.
            base.Write(writer);
            //  NOTE: If this method is changed then the DictionaryCapacity must also be changed.

            if (1 < Version) {
                // Serialize data using BSON.
                this.WriteBson(writer);
                return;
            }

            // Version 1 layout: Int32 id, two variable strings and an end-of-record marker; Read
            // must follow the same order.
            writer.Write(_id);
            writer.WriteVarString1(_abbreviation);
            writer.WriteVarString1(_name);

            writer.WriteEndOfRecord();
        }
		
        public override void Read(BinaryReader reader) {
            base.Read(reader);
            //  NOTE: If this method is changed then the DictionaryCapacity must also be changed.

            if (1 < Version) {
                // Deserialize data using BSON.
                this.ReadBson(reader);
                return;
            }

            // Reads the same widths in the same order as the legacy branch of Write; any mismatch
            // shifts the later fields.
            _id = reader.ReadInt32();
            reader.ReadVarString1(ref _abbreviation);
            reader.ReadVarString1(ref _name);

            reader.ReadEndOfRecord();
        }
		
        #endregion
		
        #region Monitor

        public override string GetMonitorHeader(MonitorFormat format) {
            // Uses the shared key-value header to match the key/value rows built in
            // GetMonitorContent.
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }

        public override string GetMonitorContent(MonitorFormat format) {
            var x = new HtmlWriter();
            x.TableKeyValueRecord("Version", Version);
            x.TableKeyValueRecord(JsonKeyId, _id);
            // A null abbreviation becomes a non-breaking space so the cell is not empty; the name
            // is passed as it is.
            x.TableKeyValueRecord("Abbreviation", _abbreviation ?? "&nbsp;");
            x.TableKeyValueRecord("Name", _name);
            return x.ToString();
        }
        #endregion

        #region IDataValidator

        public bool IsDataValid() {
            // The abbreviation is optional: Id 4 with a name and no abbreviation is valid, while
            // Id 0 is not.
            return (0 < _id && !string.IsNullOrEmpty(_name));
        }
        #endregion

        public bool Equals(FeederInternetServiceProvider other) {
            // Compares the base data first, then the id, then the strings ordinally, with two
            // nulls counted as equal.
            var result = base.Equals(other) && _id.Equals(other._id) && string.Equals(_abbreviation, other._abbreviation) && string.Equals(_name, other._name);
            return result;
        }

        #region Randomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            // No field here depends on the chosen Version, unlike in the city class.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            Abbreviation = RandomizeUtility.RandomString(parameters, RandomizeAbbreviation);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            // Passes this class's current version and version key to the shared helper.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion
    }
}
