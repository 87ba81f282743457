/*
 * Holds one country record (id, abbreviation, name, continent and internet service region) and
 * converts it to and from a versioned binary stream, a JSON key dictionary, an HTML monitor table
 * and random test data. Binary Read and Write run the base class first and then branch on Version.
 * Versions above 2 go through the JsonObject BSON routines; lower versions write raw fields in a
 * fixed order. Randomize sets Version before anything else and fills only the fields that version
 * carries, so the random object matches its own version's layout.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

[Serializable]
[DataContract]
public class FeederCountry : BaseVersionedData, IDataValidator, IEquatable<FeederCountry>, IKey, IName, IRandomize
{
    /// <summary>
    /// Version 4 is the only value above 3, so only version 4 lets Randomize give
    /// InternetServiceRegionId a nonzero value.
    /// </summary>
    public const byte CurrentVersionValue = 4;
    public const string ClassName = "FeederCountry";
    public const string RandomizeVersionKey = "FeederCountry.Version";
    public const string RandomizeAbbreviationKey = ClassName + ".Abbreviation";
    public const string RandomizeContinentIdKey = ClassName + ".ContinentId";
    public const string RandomizeIdKey = ClassName + ".Id";
    public const string RandomizeInternetServiceRegionIdKey = ClassName + ".InternetServiceRegionId";
    public const string RandomizeNameKey = ClassName + ".Name";
    static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    /// <summary>
    /// Random abbreviations use 2 characters, which is within the limit of 4 that the Abbreviation
    /// setter passes.
    /// </summary>
    static readonly RandomizeParameter RandomizeAbbreviation = new EnglishStringRandomizeParameter(RandomizeAbbreviationKey, 2);
    /// <summary>
    /// Continent ids are drawn from 1 to 7, so a random record never uses 0, which the monitor
    /// output shows as an empty cell.
    /// </summary>
    static readonly RandomizeParameter RandomizeContinentId = new RandomizeParameter(RandomizeContinentIdKey, 1, 7);
    /// <summary>
    /// The upper bound of 250 fits in a byte, which matters because Randomize draws the id with
    /// RandomByte.
    /// </summary>
    static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 250);
    static readonly RandomizeParameter RandomizeInternetServiceRegionId = new RandomizeParameter(RandomizeInternetServiceRegionIdKey, 1, 4);
    static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, 8, 24);
    
    const string JsonKeyAbbreviation = "AB";
    const string JsonKeyContinentId = "CI";
    const string JsonKeyId = "ID";
    const string JsonKeyInternetServiceRegionId = "ISR";
    const string JsonKeyName = "N";
    byte _continentId;
    short _id;
    string _abbreviation;
    string _name;
    [DataMember]
    public string Abbreviation { get { return _abbreviation; } set { ConfigParameter.SetMember(ref _abbreviation, value, 4, RandomizeAbbreviationKey); } }
    [DataMember]
    public byte ContinentId { get { return _continentId; } set { _continentId = value; } }
    [DataMember]
    public short Id { get { return _id; } set { _id = value; } }
    [DataMember]
    public byte InternetServiceRegionId { get; set; }
    [DataMember]
    public string Name { get { return _name; } set { ConfigParameter.SetMember(ref _name, value, 128, RandomizeNameKey, ConfigParameter.SetMemberOptions.ReplaceWithRandomString | ConfigParameter.SetMemberOptions.RemoveControlCharacters); } }

    public override byte CurrentVersion => CurrentVersionValue;

    public override int DictionaryCapacity => 11;

    /// <summary>
    /// Boxes the short id, so keys compare as short values, not int.
    /// </summary>
    public object Key => _id;

    public FeederCountry() { }
    /// <summary>
    /// A missing continent or region becomes 0, which elsewhere means "not set".
    /// </summary>
    public FeederCountry(Country data)
        : this(data.Id, data.Abbreviation, data.Name, data.ContinentId.GetValueOrDefault(), data.InternetServiceRegionId.GetValueOrDefault())
    {
    }
    /// <summary>
    /// Id and continent are stored directly, while abbreviation and name go through their setters
    /// so the SetMember handling applies.
    /// </summary>
    public FeederCountry(short id, string abbreviation, string name, byte contintentId, byte internetServiceRegionId = 0)
    {
        _id = id;
        Abbreviation = abbreviation;
        _continentId = contintentId;
        Name = name;
        InternetServiceRegionId = internetServiceRegionId;
    }
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
        return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }
    public bool IsDataValid()
    {
        // Continent and region are not checked, so a record with 0 in both is still valid; an id
        // of 0 or below is invalid.
        return (0 < _id) && !string.IsNullOrEmpty(_name) && !string.IsNullOrEmpty(_abbreviation);
    }
    public override void Write(IDictionary<string, JsonObject> writer)
    {
        var jsonWriter = new JsonSerializationBuilder(writer);
        jsonWriter
            .AddEntry(JsonKeyAbbreviation, _abbreviation)
            .AddEntry(JsonKeyContinentId, _continentId)
            .AddEntry(JsonKeyId, _id)
            .AddEntry(JsonKeyInternetServiceRegionId, InternetServiceRegionId)
            .AddEntry(JsonKeyName, _name);
    }
    public override void Read(IDictionary<string, JsonObject> reader)
    {
        var jsonReader = new JsonDeserializer(reader);
        _abbreviation = jsonReader.GetString(JsonKeyAbbreviation);
        _continentId = jsonReader.GetByte(JsonKeyContinentId);
        _id = jsonReader.GetShort(JsonKeyId);
        InternetServiceRegionId = jsonReader.GetByte(JsonKeyInternetServiceRegionId);
        _name = jsonReader.GetString(JsonKeyName);
    }
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        var version = Version;
        // For example, version 3 or 4 uses BSON. Version 1 writes id, abbreviation and name.
        // Version 2 also writes the continent byte. Neither legacy layout stores the region.
        if (2 < version)
            JsonObject.WriteBson(this, writer, true, CurrentVersion);
        else
        {
            writer.Write(_id);
            BinaryFileUtility.WriteVarString1(writer, _abbreviation);
            BinaryFileUtility.WriteVarString1(writer, _name);
            // Field order here must match Read exactly, because the legacy layout has no keys.
            if (1 < version)
                writer.Write(_continentId);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }
    }
    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        var version = Version;
        if (2 < version)
            JsonObject.ReadBson(this, reader, true);
        else
        {
            _id = reader.ReadInt16();
            BinaryFileUtility.ReadVarString1(reader, ref _abbreviation);
            BinaryFileUtility.ReadVarString1(reader, ref _name);
            // Resets both fields because the legacy layouts may not carry them, and a reused
            // object would otherwise keep values from an earlier read.
            _continentId = 0;
            InternetServiceRegionId = 0;
            if (1 < version)
                _continentId = reader.ReadByte();
            BinaryFileUtility.ReadEndOfRecord(reader);
        }
    }
    public override string GetMonitorContent(MonitorFormat format)
    {
        var output = new HtmlWriter();
        output.TableKeyValueRecord(nameof(Version), Version);
        output.TableKeyValueRecord(JsonKeyId, _id);
        output.TableKeyValueRecord(nameof(Abbreviation), _abbreviation);
        output.TableKeyValueRecord(nameof(Name), _name);
        // A value of 0 shows as a non-breaking space so the HTML cell stays empty. Any other value
        // is cast to the enum and shows its name.
        output.TableKeyValueRecord("Continent-ID", (0 < _continentId) ? ((AvailableContinent)_continentId).ToString() : "&nbsp;");
        output.TableKeyValueRecord("Internet-Service-Region-ID", (0 < InternetServiceRegionId) ? ((AvailableInternetServiceRegion)InternetServiceRegionId).ToString() : "&nbsp;");
        return output.ToString();
    }
    public bool Equals(FeederCountry other)
    {
        return base.Equals(other)
            && _id.Equals(other._id)
            && _continentId.Equals(other._continentId)
            && InternetServiceRegionId.Equals(other.InternetServiceRegionId)
            && string.Equals(_abbreviation, other._abbreviation)
            && string.Equals(_name, other._name);
    }
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
        // Version must be set first because the branches below read it to decide which optional
        // fields to fill.
        Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
        _id = RandomizeUtility.RandomByte(parameters, RandomizeId);
        Abbreviation = RandomizeUtility.RandomString(parameters, RandomizeAbbreviation);
        Name = RandomizeUtility.RandomString(parameters, RandomizeName);
        var version = Version;
        _continentId = 0;
        InternetServiceRegionId = 0;
        // For example, version 2 or 3 gets a random continent and region 0, version 4 gets both,
        // and version 1 gets neither.
        if (1 < version)
        {
            _continentId = RandomizeUtility.RandomByte(parameters, RandomizeContinentId);
            if (3 < version)
                InternetServiceRegionId = RandomizeUtility.RandomByte(parameters, RandomizeInternetServiceRegionId);
        }
    }
}
