/*
 * Holds one city record taken from the GeographyCity entity and converts it to and from a
 * short-keyed JSON dictionary, a versioned binary record, an HTML monitor table and random test
 * data. The entity constructor copies values straight into the fields. Binary Write and Read call
 * the base first. They then switch to BSON when Version is above 1, or else use a fixed legacy
 * layout that carries no coordinates. IsDataValid, Equals and Key work on the same fields for
 * checks, comparison and dictionary lookup. Randomize sets Version before anything else because
 * coordinates are only generated for versions above 2.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {

#region FeederGeographyCity

    /// <summary>
    ///     FeederGeographyCity
    /// </summary>
    public class FeederGeographyCity :
        BaseVersionedData, IDataValidator, IEquatable<FeederGeographyCity>, IKey, IName, IRandomize {
        /// <summary>
        /// Version 3 is the highest. Binary Write uses BSON for any Version above 1, and Randomize
        /// adds coordinates only above 2, so both tests depend on this value.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        public const string ClassName = "FeederGeographyCity";
        /// <summary>
        /// Keys under which each default Randomize parameter below is built; every field that
        /// Randomize sets has its own key.
        /// </summary>
        public const string RandomizeVersionKey = "FeederGeographyCity.Version";
        public const string RandomizeAbbreviationKey = "FeederGeographyCity.Abbreviation";
        public const string RandomizeCountryIdKey = "FeederGeographyCity.CountryId";
        public const string RandomizeIdKey = "FeederGeographyCity.Id";
        public const string RandomizeNameKey = "FeederGeographyCity.Name";
        public const string RandomizeStateIdKey = "FeederGeographyCity.StateId";
        public const string RandomizeLatitudeKey = "FeederGeographyCity.Latitude";
        public const string RandomizeLongitudeKey = "FeederGeographyCity.Longitude";

        /// <summary>
        /// Defaults for Randomize: the version parameter holds CurrentVersionValue, the numeric
        /// ones take two bounds, and the string ones take a case rule and two bounds.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeCountryId = new RandomizeParameter(RandomizeCountryIdKey, 1, 10);
        /// <summary>
        /// StateId's range starts at 0, which IsDataValid accepts and which the monitor shows as a
        /// blank cell.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStateId = new RandomizeParameter(RandomizeStateIdKey, 0, 100);

        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.AnyCase, 8, 24);
        private static readonly RandomizeParameter RandomizeAbbreviation = new EnglishStringRandomizeParameter(RandomizeAbbreviationKey, RandomizeStringCase.AnyCase, 2, 8);
        private static readonly RandomizeParameter RandomizeLatitude = new RandomizeParameter(RandomizeLatitudeKey, -179, 179);
        private static readonly RandomizeParameter RandomizeLongitude = new RandomizeParameter(RandomizeLongitudeKey, -179, 179);

        /// <summary>
        /// Short JSON property names shared by the dictionary Write and Read; a key changed in one
        /// place but not the other stops that value from round-tripping.
        /// </summary>
        private const string JsonKeyAbbreviation = "AB";

        private const string JsonKeyCountryId = "CI";

        private const string JsonKeyId = "ID";

        private const string JsonKeyName = "N";

        private const string JsonKeyStateId = "SI";

        private const string JsonKeyLatitude = "LT";

        private const string JsonKeyLongitude = "LG";
        /// <summary>Id</summary>
        private int _id;
        /// <summary>CountryId</summary>
        private short _countryId;
        /// <summary>StateId</summary>
        private int _stateId;
        /// <summary>Abbreviation</summary>
        private string _abbreviation;
        /// <summary>Name</summary>
        private string _name;

        /// <summary>
        ///     Get or Set the Abbreviation
        /// </summary>
        [DataMember]
        public string Abbreviation
        {
            get { return _abbreviation; }
            set {
                // Goes through ConfigParameter.SetMember with 8 and the abbreviation's randomize
                // key instead of plain assignment; the entity constructor and both Read methods
                // write _abbreviation directly and never pass through here.
                ConfigParameter.SetMember(ref _abbreviation, value, 8, RandomizeAbbreviationKey, ConfigParameter.SetMemberOptions.CopyValue | ConfigParameter.SetMemberOptions.CombineNullAndDefault);
            }
        }

        /// <summary>
        ///     Get or Set the CountryId
        /// </summary>
        [DataMember]
        public short CountryId
        {
            get { return _countryId; }
            set { _countryId = value; }
        }

        /// <summary>Get or Set the Id</summary>
        [DataMember]
        public int Id
        {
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
                // Same call as Abbreviation but with 255; only Randomize goes through this setter,
                // while the constructor and Read write _name directly.
                ConfigParameter.SetMember(ref _name, value, 255, RandomizeNameKey, ConfigParameter.SetMemberOptions.CopyValue | ConfigParameter.SetMemberOptions.CombineNullAndDefault);
            }
        }

        /// <summary>
        ///     Get or Set the StateId
        /// </summary>
        [DataMember]
        public int StateId
        {
            get { return _stateId; }
            set { _stateId = value; }
        }

        /// <summary>
        ///     Get or Set the Latitude
        /// </summary>
        [DataMember]
        // ReSharper disable once UnusedMember.Global
        public float? Latitude { get; set; }
        /// <summary>
        ///     Get or Set the Longitude
        /// </summary>
        [DataMember]
        // ReSharper disable once UnusedMember.Global
        public float? Longitude { get; set; }
        #region Base Overrides

        public override byte CurrentVersion {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity {
            get { return 11; }
        }
        #endregion

        #region IKey

        public object Key {
            // Boxes _id, the same int that IsDataValid requires to be positive.
            get { return _id; }
        }
        #endregion

        #region Constructor

        public FeederGeographyCity() {
        }

        /// <summary>ctor</summary>
        /// <param name="data"></param>
        public FeederGeographyCity(GeographyCity data) {
            // Copies the entity's values directly; a null StateId becomes 0, which the monitor
            // then shows as blank.
            _id = data.Id;
            _countryId = data.CountryId;
            _stateId = data.StateId.GetValueOrDefault();
            _abbreviation = data.Abbreviation;
            _name = data.Name;

            // Coordinates go through the auto-properties and stay null when the entity has none.
            Latitude = data.Latitude;
            Longitude = data.Longitude;
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Adds every field under its short key, including the coordinates even when they are null;
        /// the dictionary Read must use the same keys.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer) {
            var x = new JsonSerializationBuilder(writer);
            x.AddEntry(JsonKeyAbbreviation, _abbreviation);
            x.AddEntry(JsonKeyCountryId, _countryId);
            x.AddEntry(JsonKeyId, _id);
            x.AddEntry(JsonKeyName, _name);
            x.AddEntry(JsonKeyStateId, _stateId);
            x.AddEntry(JsonKeyLatitude, Latitude);
            x.AddEntry(JsonKeyLongitude, Longitude);
        }

        public override void Read(IDictionary<string, JsonObject> reader) {
            var x = new JsonDeserializer(reader);
            _abbreviation = x.GetString(JsonKeyAbbreviation);
            _countryId = x.GetShort(JsonKeyCountryId);
            _id = x.GetInt(JsonKeyId);
            _name = x.GetString(JsonKeyName);
            _stateId = x.GetInt(JsonKeyStateId);
            Latitude = x.GetFloatNullable(JsonKeyLatitude);
            Longitude = x.GetFloatNullable(JsonKeyLongitude);
		
        }

        public override void Write(BinaryWriter writer) {
            // Base data is written first so that Read can call base.Read at the same point before
            // testing Version.
            base.Write(writer);
            //  NOTE: If this method is changed then the DictionaryCapacity must also be changed.

            if (1 < Version) {
                // Serialize data using BSON.
                this.WriteBson(writer);
                // Returning here skips the legacy layout, so records with Version 2 or 3 contain
                // only the BSON form after the base data.
                return;
            }

            // Version 1 layout: Int32 id, Int16 country id, Int32 state id, two variable strings
            // and an end-of-record marker. Latitude and Longitude are not written, so a version 1
            // record drops them.
            writer.Write(_id);
            writer.Write(_countryId);
            writer.Write(_stateId);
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

            // Must read the same widths in the same order as the legacy branch of Write; one wrong
            // width shifts every later field.
            _id = reader.ReadInt32();
            _countryId = reader.ReadInt16();
            _stateId = reader.ReadInt32();
            reader.ReadVarString1(ref _abbreviation);
            reader.ReadVarString1(ref _name);

            reader.ReadEndOfRecord();
        }
        #endregion

        #region Monitor

        public override string GetMonitorContent(MonitorFormat format) {
            var x = new HtmlWriter();
            x.TableKeyValueRecord("Version", Version);
            x.TableKeyValueRecord(JsonKeyId, _id);
            x.TableKeyValueRecord("Country-ID", _countryId);
            // A state id of 0 or below shows as a non-breaking space so the HTML cell is not
            // empty; otherwise it is formatted with the invariant culture.
            x.TableKeyValueRecord("State-ID", 0 < _stateId ? _stateId.ToString(CultureInfo.InvariantCulture) : "&nbsp;");
            x.TableKeyValueRecord("Abbreviation", _abbreviation ?? "&nbsp;");
            x.TableKeyValueRecord("Name", _name);
            // Null coordinates also show as a non-breaking space.
            x.TableKeyValueRecord("Latitude", this.Latitude?.ToString() ?? "&nbsp;");
            x.TableKeyValueRecord("Longitude", this.Longitude?.ToString() ?? "&nbsp;");
            return x.ToString();
        }
        #endregion

        #region IDataValidator

        public bool IsDataValid() {
            // Only id, country id and name are required. For example, Id 12 with CountryId 0 and a
            // name gives false. State id, abbreviation and coordinates may be absent.
            return (0 < _id && 0 < _countryId && !string.IsNullOrEmpty(_name));
        }
        #endregion

        public bool Equals(FeederGeographyCity other) {
            // Compares the base data first, then every field. Strings compare ordinally, with two
            // nulls counted as equal, and the nullable coordinates go through
            // ObjectUtility.Equals.
            var result = base.Equals(other) && _id.Equals(other._id) && _countryId.Equals(other._countryId) &&
                         _stateId.Equals(other._stateId) && string.Equals(_abbreviation, other._abbreviation) &&
                         string.Equals(_name, other._name) &&
                         ObjectUtility.Equals(Latitude, other.Latitude) &&
                         ObjectUtility.Equals(Longitude, other.Longitude);
            return result;
        }

        #region Randomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            // Version is chosen first because the coordinate branch below reads it; the default
            // parameter holds CurrentVersionValue.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _countryId = RandomizeUtility.RandomShort(parameters, RandomizeCountryId);
            _stateId = RandomizeUtility.RandomInt(parameters, RandomizeStateId);
            // The strings go through the property setters, unlike the numeric fields above.
            Abbreviation = RandomizeUtility.RandomString(parameters, RandomizeAbbreviation);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
            // Coordinates are generated only from version 3 up; at version 2 or lower they keep
            // their previous value, which is null on a new object.
            if (2 < Version)
            {
                Latitude = RandomizeUtility.RandomFloat(parameters, RandomizeLatitude);
                Longitude = RandomizeUtility.RandomFloat(parameters, RandomizeLongitude);
            }
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            // Passes this class's current version and version key to the shared helper.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion
    }
#endregion
}
