/*
 * Holds one group of ping probes for a single address, together with its country, state and city
 * IDs, a short list of ASN values, and a host name and matched prefix that each carry a 64-bit
 * DJB2 hash. Instances are written to and read from binary, JSON (long keys, or abbreviated keys
 * with chosen casing) and XML, and rendered as monitor HTML rows. A binary Read sets
 * IsReadFromBinary, which switches Equals to compare the hashes. PrepareForCache drops any string
 * whose hash is nonzero, keeping only the hash. Geo IDs come from AssignGeoIpValues or
 * AssignRouterHostData, and the lists grow through AddAsn and AddProbe.
 */
#pragma warning disable 1591

#region Using Directives

using MivoRia.Common.Core;
using MivoRia.Common.Core.Abstract;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

/// <summary>
/// A Data-Object to support the PingDataGroupProbe
/// </summary>
[CPDataContract(76)]
[DataContract]
public class PingProbeGroupData : BaseVersionedDataAutoMember, IEquatable<PingProbeGroupData>
{
    /// <summary>
    /// Binary layout version. Read and Write branch on the instance's Version: above 2 the strings
    /// are always present, and above 1 the probe list uses the format-2 collection routines.
    /// </summary>
    public const byte CurrentVersionValue = 3;

    public const string ClassName = nameof(PingProbeGroupData);
    /// <summary>
    /// The ListProbeData setter keeps only the first 6000 entries of a longer list. AddProbe checks
    /// against short.MaxValue instead.
    /// </summary>
    public const int MaxProbes = 6000;

    /// <summary>
    /// Each member has a long key and an abbreviated key. The long key is used by Read/Write on
    /// dictionaries and as the XML element name. The abbreviated key is used by the WithKeyCasing
    /// variants after GetJsonKey applies the casing.
    /// </summary>
    private const string JsonKeyAddress = "Address";
    private const string JsonKeyAddressAbbr = "AD";

    private const string JsonKeyAsnValues = "Asn";
    private const string JsonKeyAsnValuesAbbr = "AS";

    private const string JsonKeyCityId = "CityId";
    private const string JsonKeyCityIdAbbr = "CI";

    private const string JsonKeyCountryId = "CountryId";
    private const string JsonKeyCountryIdAbbr = "CO";

    private const string JsonKeyHostName = "Host";
    private const string JsonKeyHostNameAbbr = "H";

    private const string JsonKeyListProbes = "Probes";
    private const string JsonKeyListProbesAbbr = "LP";
    private const string JsonSubKeyProbe = "Probe";

    private const string JsonKeyMatchedPrefix = "MatchedPrefix";
    private const string JsonKeyMatchedPrefixAbbr = "MP";

    private const string JsonKeyStateId = "StateId";
    private const string JsonKeyStateIdAbbr = "ST";

    /// <summary>
    /// Member IDs given to the CPMember attributes below. Each member has a distinct value.
    /// </summary>
    private const byte ByteKeyAddress = 1;
    private const byte ByteKeyAsnValues = 2;
    private const byte ByteKeyCityId = 3;
    private const byte ByteKeyCountryId = 4;
    private const byte ByteKeyHostName = 5;
    private const byte ByteKeyListProbes = 6;
    private const byte ByteKeyMatchedPrefix = 7;
    private const byte ByteKeyStateId = 8;

    /// <summary>
    /// The ListAsnValues setter keeps only the first 10 values. AddAsn checks against 255, the most
    /// the one-byte count can hold.
    /// </summary>
    private const int MaxAsnValues = 10;

    private IPAddressStruct? _address;
    private List<PingProbeData> _listProbeData;
    private List<uint> _listAsnValues;
    private string _hostName;
    private string _matchedPrefix;

    [CPMember(ByteKeyAddress, RndHasValuePercentage = 100, JsonKey = JsonKeyAddressAbbr)]
    [DataMember]
    public IPAddressStruct? Address
    {
        get => _address;
        set => _address = value;
    }

    [CPMember(ByteKeyCityId, JsonKey = JsonKeyCityIdAbbr)]
    [DataMember]
    public int CityId { get; set; }

    /// <summary>
    /// A null list counts as zero. Binary Write stores this value as the ASN count byte.
    /// </summary>
    public byte CountAsnValues => (byte)(_listAsnValues?.Count ?? 0);
    public short CountProbes => (short)(_listProbeData?.Count ?? 0);

    [CPMember(ByteKeyCountryId, JsonKey = JsonKeyCountryIdAbbr)]
    [DataMember]
    public byte CountryId { get; set; }

    public override byte CurrentVersion => CurrentVersionValue;

    /// <summary>
    /// Returns the Dscp of the first probe that has one. With probe values null, 10, 20 the result
    /// is 10. It is null when there are no probes or none is set.
    /// </summary>
    public byte? Dscp
    {
        get
        {
            byte? value = null;
            for (var i = 0; i < CountProbes; i++)
            {
                var probe = _listProbeData[i];
                value = probe.Dscp;
                if (value.HasValue) break;
            }

            return value;
        }
    }

    /// <summary>
    /// Same scan as Dscp, applied to Ecn: the first non-null probe value wins.
    /// </summary>
    public byte? Ecn
    {
        get
        {
            byte? value = null;
            for (var i = 0; i < CountProbes; i++)
            {
                var probe = _listProbeData[i];
                value = probe.Ecn;
                if (value.HasValue) break;
            }

            return value;
        }
    }

    [CPMember(ByteKeyHostName, RndHasValuePercentage = 50, JsonKey = JsonKeyHostNameAbbr)]
    [DataMember]
    public string HostName
    {
        get => _hostName;
        set
        {
            // The hash is computed from the field after SetMember has stored it, so it matches
            // whatever SetMember kept under the 255 limit.
            ConfigParameter.SetMember(ref _hostName, value, 255, $"{ClassName}.HostName");
            HostNameHashDJB2 = HashUtility.DJB2_64(_hostName);
        }
    }

    /// <summary>
    /// Stored in binary output beside the name. It stays zero when the name is empty, and
    /// ForceHostNameSerialization sets it back to zero.
    /// </summary>
    public ulong HostNameHashDJB2 { get; private set; }

    /// <summary>
    /// Returns the stored hash. If the stored hash is zero but a name is present, it computes the
    /// hash from the name, as after ForceHostNameSerialization.
    /// </summary>
    public ulong HostNameHashDJB2OrComputed
    {
        get
        {
            var hash = HostNameHashDJB2;
            if (hash == 0 && !string.IsNullOrEmpty(_hostName))
                hash = HashUtility.DJB2_64(_hostName);
            return hash;
        }
    }

    /// <summary>
    /// True after a binary Read and false after any JSON or XML read. Only the instance's own flag
    /// is consulted in Equals. The copy constructor leaves it false.
    /// </summary>
    private bool IsReadFromBinary { get; set; }

    [CPMember(ByteKeyAsnValues, RndMinCount = 0, RndMaxCount = MaxAsnValues, RndMinValue = 1, RndMaxValue = 131070,
        JsonKey = JsonKeyAsnValuesAbbr)]
    [DataMember]
    public List<uint> ListAsnValues
    {
        get => _listAsnValues;
        set
        {
            // A list of 12 values becomes a new list holding the first 10. A list of 10 or fewer
            // is stored as the same reference, so later changes by the caller show up here.
            if (value?.Count > MaxAsnValues)
            {
                _listAsnValues = new List<uint>(MaxAsnValues);
                for (var i = 0; i < MaxAsnValues; i++) _listAsnValues.Add(value[i]);
            }
            else
            {
                _listAsnValues = value;
            }
        }
    }

    [CPMember(ByteKeyListProbes, RndName = "$Value",
        RndHasValuePercentage = 100, JsonKey = JsonKeyListProbesAbbr)]
    [DataMember]
    public List<PingProbeData> ListProbeData
    {
        get => _listProbeData;
        set
        {
            // Same rule as ListAsnValues, with MaxProbes as the cap. A list at or under the cap is
            // kept by reference.
            if (value?.Count > MaxProbes)
            {
                _listProbeData = new List<PingProbeData>(MaxProbes);
                for (var i = 0; i < MaxProbes; i++) _listProbeData.Add(value[i]);
            }
            else
            {
                _listProbeData = value;
            }
        }
    }

    [CPMember(ByteKeyMatchedPrefix, RndHasValuePercentage = 50, JsonKey = JsonKeyMatchedPrefixAbbr)]
    [DataMember]
    public string MatchedPrefix
    {
        get => _matchedPrefix;
        set
        {
            ConfigParameter.SetMember(ref _matchedPrefix, value, 255, $"{ClassName}.MatchedPrefix");
            MatchedPrefixHashDJB2 = HashUtility.DJB2_64(_matchedPrefix);
        }
    }

    public ulong MatchedPrefixHashDJB2 { get; private set; }

    public ulong MatchedPrefixHashDJB2OrComputed
    {
        get
        {
            var hash = MatchedPrefixHashDJB2;
            if (hash == 0 && !string.IsNullOrEmpty(_matchedPrefix))
                hash = HashUtility.DJB2_64(_matchedPrefix);
            return hash;
        }
    }

    [CPMember(ByteKeyStateId, JsonKey = JsonKeyStateIdAbbr)]
    [DataMember]
    public short StateId { get; set; }

    public PingProbeGroupData()
    {
    }

    /// <summary>
    /// Deep-copies the address, the ASN list and each probe. Strings and hashes are assigned to
    /// their backing members without the setters, so a zeroed hash is kept as is. Empty source
    /// lists leave this instance's lists null.
    /// </summary>
    public PingProbeGroupData(PingProbeGroupData copyFrom)
    {
        Version = copyFrom.Version;

        if (copyFrom._address.HasValue)
            _address = new IPAddressStruct(copyFrom._address.Value);

        CountryId = copyFrom.CountryId;
        CityId = copyFrom.CityId;
        // Bypassing the HostName setter keeps the source's hash instead of recomputing it.
        _hostName = copyFrom._hostName;
        HostNameHashDJB2 = copyFrom.HostNameHashDJB2;
        _matchedPrefix = copyFrom._matchedPrefix;
        MatchedPrefixHashDJB2 = copyFrom.MatchedPrefixHashDJB2;
        StateId = copyFrom.StateId;

        if (0 < copyFrom.CountAsnValues)
            _listAsnValues = new List<uint>(copyFrom._listAsnValues);

        var numberOfProbes = copyFrom.CountProbes;
        if (0 < numberOfProbes)
        {
            _listProbeData = new List<PingProbeData>(numberOfProbes);
            for (short i = 0; i < numberOfProbes; i++)
                _listProbeData.Add(new PingProbeData(copyFrom._listProbeData[i]));
        }
    }

    /// <summary>
    /// Delegates to RandomizeUtility, passing this class's current version and its label.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
        IDictionary<string, RandomizeParameter> parameters)
    {
        return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
            $"{ClassName}.Version");
    }

    public override object Clone()
    {
        var data = new PingProbeGroupData(this);
        return data;
    }

    public bool Equals(PingProbeGroupData other)
    {
        // When this instance came from binary, the base data and both hashes must match. A string
        // is compared only when its own hash is zero; otherwise the strings are compared directly.
        // For example, a binary-read copy with host hash H and a null name after PrepareForCache
        // equals any instance whose hash is H. The lists match when the counts agree and, for
        // nonzero counts, their elements are equal in order. A null list and an empty list both
        // count as zero.
        return !(other is null) &&
               (!IsReadFromBinary || base.Equals((BaseVersionedData)other)) &&
               _address.Equals(other._address) && CountryId.Equals(other.CountryId) &&
               CityId.Equals(other.CityId) && StateId.Equals(other.StateId) &&
               CountAsnValues.Equals(other.CountAsnValues) &&
               (CountAsnValues == 0 || _listAsnValues.SequenceEqual(other._listAsnValues)) &&
               (!IsReadFromBinary || HostNameHashDJB2.Equals(other.HostNameHashDJB2)) &&
               (IsReadFromBinary && HostNameHashDJB2 != 0 || _hostName == other._hostName) &&
               (!IsReadFromBinary || MatchedPrefixHashDJB2.Equals(other.MatchedPrefixHashDJB2)) &&
               (IsReadFromBinary && MatchedPrefixHashDJB2 != 0 || _matchedPrefix == other._matchedPrefix) &&
               CountProbes.Equals(other.CountProbes) &&
               (CountProbes == 0 || _listProbeData.SequenceEqual(other._listProbeData));
    }

    /// <summary>
    /// Column order must match the cells emitted by GetMonitorContentPivoted.
    /// </summary>
    public override string GetMonitorHeaderPivoted(MonitorFormat format)
    {
        var writer = new HtmlWriter();
        writer.Table()
            .Tr().Th(JsonKeyAddress)
            .Th("Country-ID")
            .Th("State-ID")
            .Th("City-Id")
            .Th("ASN-Values")
            .Th("Host-Name")
            .Th("Matched-Prefix")
            .Th(JsonKeyListProbes)
            .TrEnd();
        return writer.ToString();
    }

    /// <summary>
    /// The probes cell nests the monitor table built from the probe list's own pivoted header,
    /// content and footer.
    /// </summary>
    public override string GetMonitorContentPivoted(MonitorFormat format)
    {
        var writer = new HtmlWriter();
        // Zero IDs and empty values render as "&nbsp;" so the table keeps its columns. Names
        // dropped by PrepareForCache show their hash instead.
        writer.Tr().Td(_address)
            .Td(0 < CountryId ? MonitorQuerySingleton.GetMonitorAnchor(FeederCountryJob.Instance, (long)CountryId) : "&nbsp;")
            .Td(0 < StateId ? MonitorQuerySingleton.GetMonitorAnchor(FeederCountryStateJob.Instance, StateId) : "&nbsp;")
            .Td(0 < CityId ? MonitorQuerySingleton.GetMonitorAnchor(FeederCountryStateCityJob.Instance, (long)CityId) : "&nbsp;")
            .Td(0 < CountAsnValues ? string.Join("|", _listAsnValues) : "&nbsp;")
            .Td(!string.IsNullOrEmpty(_hostName) ? _hostName :
                0 < HostNameHashDJB2 ? $"hash={HostNameHashDJB2}" : "&nbsp;")
            .Td(!string.IsNullOrEmpty(_matchedPrefix) ? _matchedPrefix :
                0 < MatchedPrefixHashDJB2 ? $"hash={MatchedPrefixHashDJB2}" : "&nbsp;")
            .Td(0 < CountProbes
                ? MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listProbeData)
                : "&nbsp;")
            .TrEnd();
        return writer.ToString();
    }

    /// <summary>
    /// Field order must mirror Write exactly: address, country byte, state Int16, city Int32, ASN
    /// count byte then UInt32 values, host hash then optional string, prefix hash then optional
    /// string, probe list.
    /// </summary>
    public override void Read(BinaryReader r)
    {
        // Set before base.Read so Equals uses hash comparison even if a later read step throws.
        IsReadFromBinary = true;
        base.Read(r);

        // Version is only known after base.Read has filled it, and every later format branch
        // depends on it.
        var version = Version;

        BinaryFileUtility.ReadNullableIPAddress(r, ref _address);
        CountryId = r.ReadByte();
        StateId = r.ReadInt16();
        CityId = r.ReadInt32();
        // Reset first so that a reused instance does not keep old values when the stored count is
        // zero.
        _listAsnValues = null;
        var count = r.ReadByte();
        if (0 < count)
        {
            _listAsnValues = new List<uint>(count);
            for (byte i = 0; i < count; i++) _listAsnValues.Add(r.ReadUInt32());
        }

        _hostName = null;
        HostNameHashDJB2 = r.ReadUInt64();
        // Version 3 and later always carry the string. Older data carries it only when the hash is
        // nonzero. For example, version 2 with hash 0 has no string bytes, and the name stays
        // null.
        if (version > 2 || 0 < HostNameHashDJB2)
            BinaryFileUtility.ReadVarString1(r, ref _hostName);

        _matchedPrefix = null;
        MatchedPrefixHashDJB2 = r.ReadUInt64();
        if (version > 2 || 0 < MatchedPrefixHashDJB2)
            BinaryFileUtility.ReadVarString1(r, ref _matchedPrefix);

        // Must pair with Write: WriteCollection2 for versions above 1, WriteCollection1 otherwise.
        if (version > 1)
            BinaryFileUtility.ReadList2(r, ref _listProbeData);
        else
            BinaryFileUtility.ReadList1(r, ref _listProbeData);
    }

    /// <summary>
    /// Uses the long key names. The true flag only sets the casing used by the base class.
    /// </summary>
    public override void Read(IDictionary<string, JsonObject> r)
    {
        ReadPrivate(r, true, false);
    }

    /// <summary>
    /// Uses the abbreviated keys, cased as requested, for both the base members and the members of
    /// this class.
    /// </summary>
    public override void ReadWithKeyCasing(IDictionary<string, JsonObject> r, bool upperCase)
    {
        ReadPrivate(r, upperCase, true);
    }

    private void ReadPrivate(IDictionary<string, JsonObject> r, bool upperCase,
        bool useAbbreviationKeys)
    {
        // A null dictionary resets the instance to its cleared state.
        if (r == null)
        {
            Clear();
            IsReadFromBinary = false;
            return;
        }

        IsReadFromBinary = false;
        base.ReadWithKeyCasing(r, upperCase);

        var deserializer = new JsonDeserializer(r);
        _address = deserializer.GetIPAddressStructNullable(
            useAbbreviationKeys
                ? GetJsonKey(JsonKeyAddressAbbr, upperCase)
                : JsonKeyAddress, null);
        CountryId = deserializer.GetByte(
            useAbbreviationKeys
                ? GetJsonKey(JsonKeyCountryIdAbbr, upperCase)
                : JsonKeyCountryId, 0);
        StateId = (short)deserializer.GetShort(
            useAbbreviationKeys
                ? GetJsonKey(JsonKeyStateIdAbbr, upperCase)
                : JsonKeyStateId, 0);
        CityId = deserializer.GetInt(
            useAbbreviationKeys
                ? GetJsonKey(JsonKeyCityIdAbbr, upperCase)
                : JsonKeyCityId, 0);

        // Each JSON element's IntegerObject is cast to uint and added to the field directly, so
        // the setter's 10-value cap is not applied here.
        _listAsnValues = null;
        JsonObject obj;
        if (r.TryGetValue(
                useAbbreviationKeys
                    ? GetJsonKey(JsonKeyAsnValuesAbbr, upperCase)
                    : JsonKeyAsnValues, out obj))
        {
            var arr = obj.ArrayObject;
            var length = arr?.Count ?? 0;
            if (0 < length)
            {
                _listAsnValues = new List<uint>();
                for (var i = 0; i < length; i++) _listAsnValues.Add((uint)arr[i].IntegerObject);
            }
        }

        // Goes through the setter, which recomputes the hash, because JSON carries only the
        // string.
        HostName =
            deserializer.GetString(
                useAbbreviationKeys
                    ? GetJsonKey(JsonKeyHostNameAbbr, upperCase)
                    : JsonKeyHostName);
        MatchedPrefix =
            deserializer.GetString(
                useAbbreviationKeys
                    ? GetJsonKey(JsonKeyMatchedPrefixAbbr, upperCase)
                    : JsonKeyMatchedPrefix);

        // On the abbreviated path the casing is passed down to each probe. A missing key leaves
        // the probe list null.
        if (r.TryGetValue(
                useAbbreviationKeys
                    ? GetJsonKey(JsonKeyListProbesAbbr, upperCase)
                    : JsonKeyListProbes, out obj))
        {
            if (useAbbreviationKeys)
                JsonObject.ConvertJsonObjectToList(obj, ref _listProbeData, upperCase);
            else
                JsonObject.ConvertJsonObjectToList(obj, ref _listProbeData);
        }
        else
        {
            _listProbeData = null;
        }
    }

    /// <summary>
    /// Clears first, so a value that is not a dictionary leaves the instance empty.
    /// </summary>
    public void Read(JsonObject r)
    {
        Clear();
        IsReadFromBinary = false;
        if (r.IsDictionary) Read(r.DictionaryObject);
    }

    /// <summary>
    /// Clear runs first, so any element absent from the XML keeps its default value.
    /// </summary>
    public override void Read(XmlNode parent)
    {
        Clear();
        IsReadFromBinary = false;
        base.Read(parent);

        var xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyAddress);
        if (xmlNode != null)
            IPAddressStruct.TryParse(XmlUtility.GetXmlNodeString(xmlNode), out _address);

        // Splits on '|' and skips parts that fail to parse: "100|x|200" gives [100, 200]. Write
        // joins with PingData.AsnDelimiterString, so the two delimiters must agree.
        xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyAsnValues);
        if (xmlNode != null)
        {
            var strList = XmlUtility.GetXmlNodeString(xmlNode);
            var strListArr = strList?.Split('|');
            var length = strListArr?.Length ?? 0;
            if (0 < length)
            {
                _listAsnValues = new List<uint>(length);
                for (var i = 0; i < length; i++)
                    if (uint.TryParse(strListArr[i], out var val))
                        _listAsnValues.Add(val);
            }
        }

        xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyCountryId);
        if (xmlNode != null)
            CountryId = XmlUtility.GetXmlNodeByte(xmlNode);

        xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyStateId);
        if (xmlNode != null)
            StateId = XmlUtility.GetXmlNodeShort(xmlNode);

        xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyCityId);
        if (xmlNode != null)
            CityId = XmlUtility.GetXmlNodeInt(xmlNode);

        xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyHostName);
        // The setter recomputes the hash, since XML carries only the string.
        if (xmlNode != null)
            HostName = XmlUtility.GetXmlNodeString(xmlNode);

        xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyMatchedPrefix);
        if (xmlNode != null)
            MatchedPrefix = XmlUtility.GetXmlNodeString(xmlNode);

        xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyListProbes);
        if (xmlNode != null)
        {
            PingProbeData nodeData;
            var nodeEntriesList = xmlNode.SelectNodes(JsonSubKeyProbe);
            // Capped at short.MaxValue so the short loop counter cannot overflow.
            var numberNodeEntries = (short)Math.Min(short.MaxValue, nodeEntriesList.Count);
            if (0 < numberNodeEntries)
            {
                _listProbeData = new List<PingProbeData>(numberNodeEntries);
                for (short i = 0; i < numberNodeEntries; i++)
                {
                    nodeData = new PingProbeData();
                    nodeData.Read(nodeEntriesList[i]);
                    _listProbeData.Add(nodeData);
                }
            }
        }
    }

    /// <summary>
    /// Mirrors Read field for field. The string and list formats again depend on Version, so it
    /// must be set before writing.
    /// </summary>
    public override void Write(BinaryWriter w)
    {
        base.Write(w);

        var version = Version;

        BinaryFileUtility.WriteNullableIPAddress(w, _address);
        w.Write(CountryId);
        w.Write(StateId);
        w.Write(CityId);
        byte count = CountAsnValues;
        w.Write(count);
        for (byte i = 0; i < count; i++) w.Write(_listAsnValues[i]);

        w.Write(HostNameHashDJB2);
        // The string is written when the version is above 2, or when the hash is nonzero. Read
        // applies the same test, so the stream stays aligned.
        if (version > 2 || 0 < HostNameHashDJB2)
            BinaryFileUtility.WriteVarString1(w, _hostName);

        w.Write(MatchedPrefixHashDJB2);
        if (version > 2 || 0 < MatchedPrefixHashDJB2)
            BinaryFileUtility.WriteVarString1(w, _matchedPrefix);

        if (version > 1)
            BinaryFileUtility.WriteCollection2(w, _listProbeData);
        else
            BinaryFileUtility.WriteCollection1(w, _listProbeData);
    }

    /// <summary>
    /// Uses the long key names. WriteWithKeyCasing below uses the abbreviated keys.
    /// </summary>
    public override void Write(IDictionary<string, JsonObject> w)
    {
        WritePrivate(w, true, false);
    }

    public override void WriteWithKeyCasing(IDictionary<string, JsonObject> w, bool upperCase)
    {
        WritePrivate(w, upperCase, true);
    }

    private void WritePrivate(IDictionary<string, JsonObject> w, bool upperCase,
        bool useAbbreviationKeys)
    {
        base.WriteWithKeyCasing(w, upperCase);

        var builder = new JsonSerializationBuilder(w);
        builder.AddEntry(
                useAbbreviationKeys
                    ? GetJsonKey(JsonKeyAddressAbbr, upperCase)
                    : JsonKeyAddress, _address)
            .AddEntry(
                useAbbreviationKeys
                    ? GetJsonKey(JsonKeyCountryIdAbbr, upperCase)
                    : JsonKeyCountryId, CountryId)
            .AddEntry(
                useAbbreviationKeys
                    ? GetJsonKey(JsonKeyStateIdAbbr, upperCase)
                    : JsonKeyStateId, StateId)
            .AddEntry(
                useAbbreviationKeys
                    ? GetJsonKey(JsonKeyCityIdAbbr, upperCase)
                    : JsonKeyCityId, CityId);

        // The ASN key is written only when values exist, each as a long JsonObject. A missing key
        // reads back as a null list.
        var length = CountAsnValues;
        if (0 < length)
        {
            var objList = new List<JsonObject>(length);
            for (var i = 0; i < length; i++) objList.Add(new JsonObject((long)_listAsnValues[i]));
            w[
                    useAbbreviationKeys
                        ? GetJsonKey(JsonKeyAsnValuesAbbr, upperCase)
                        : JsonKeyAsnValues] =
                new JsonObject(objList);
        }

        builder.AddEntry(
                useAbbreviationKeys ? GetJsonKey(JsonKeyHostNameAbbr, upperCase) : JsonKeyHostName,
                _hostName)
            .AddEntry(
                useAbbreviationKeys
                    ? GetJsonKey(JsonKeyMatchedPrefixAbbr, upperCase)
                    : JsonKeyMatchedPrefix,
                _matchedPrefix);

        // The probes key is always set, whatever the list currently holds.
        w[
                useAbbreviationKeys
                    ? GetJsonKey(JsonKeyListProbesAbbr, upperCase)
                    : JsonKeyListProbes] =
            useAbbreviationKeys
                ? JsonObject.ConvertListToJsonObject(_listProbeData, upperCase)
                : JsonObject.ConvertListToJsonObject(_listProbeData);
    }

    /// <summary>
    /// Wraps the long-key dictionary in a single JsonObject, which Read(JsonObject) accepts.
    /// </summary>
    public void Write(out JsonObject w)
    {
        var dict = new Dictionary<string, JsonObject>();
        Write(dict);
        w = new JsonObject(dict);
    }

    /// <summary>
    /// Writes only nonzero IDs and non-empty strings and lists. Read clears first, so the omitted
    /// values come back as defaults.
    /// </summary>
    public override void Write(XmlNode parent, XmlDocument document)
    {
        base.Write(parent, document);

        if (_address.HasValue)
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyAddress, _address.Value);

        if (0 < CountAsnValues)
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyAsnValues,
                string.Join(PingData.AsnDelimiterString, _listAsnValues));

        if (0 < CountryId)
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyCountryId, CountryId);
        if (0 < StateId)
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyStateId, StateId);
        if (0 < CityId)
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyCityId, CityId);
        if (!string.IsNullOrEmpty(_hostName))
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyHostName, _hostName);
        if (!string.IsNullOrEmpty(_matchedPrefix))
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyMatchedPrefix,
                _matchedPrefix);

        short length = CountProbes;
        if (0 < length)
        {
            var nodeListProbes =
                XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyListProbes);

            for (short i = 0; i < length; i++)
            {
                // Each probe gets its own "Probe" child under "Probes", which Read selects by that
                // name.
                var nodeProbe = XmlUtility.GetXmlNodeForWriting(nodeListProbes, document,
                    JsonSubKeyProbe, false);
                _listProbeData[i].Write(nodeProbe, document);
            }
        }
    }

    /// <summary>
    /// Zero is rejected. Returns false once 255 values exist. Duplicates are not checked, and the
    /// MaxAsnValues cap is not applied here.
    /// </summary>
    public bool AddAsn(uint asn)
    {
        if (asn == 0) return false;
        if (_listAsnValues is null) _listAsnValues = new List<uint>();

        var ret = (CountAsnValues < 255);
        if (ret) _listAsnValues.Add(asn);
        return ret;
    }

    /// <summary>
    /// Null is rejected. The limit here is short.MaxValue, not MaxProbes.
    /// </summary>
    public bool AddProbe(PingProbeData data)
    {
        if (data is null) return false;
        if (_listProbeData is null) _listProbeData = new List<PingProbeData>();

        var ret = (CountProbes < short.MaxValue);
        if (ret) _listProbeData.Add(data);
        return ret;
    }

    /// <summary>
    /// The current IDs are passed by reference as starting values for the lookup. An ASN is
    /// requested only when needsAsn is true and PrepareAsnForAssignment agrees; the &amp;&amp;
    /// means the list is cleared for a private address only when needsAsn is set. If borderId stays
    /// 0, AddAsn ignores it.
    /// </summary>
    public void AssignGeoIpValues(AvailableGeoIpLookupOptions geoIpLookupOption, int? clientId,
        int? divisionId, bool needsAsn)
    {
        var cityId = CityId;
        var stateId = StateId;
        var countryId = CountryId;
        var borderId = 0;

        PingData.AssignGeoIpValues(geoIpLookupOption, _address, clientId, divisionId,
            needsAsn && PrepareAsnForAssignment(), ref cityId, ref stateId, ref countryId,
            ref borderId, null);

        CityId = cityId;
        // Narrowing casts: the state goes to short and the country to byte, matching the property
        // types.
        StateId = (short)stateId;
        CountryId = (byte)countryId;
        AddAsn((uint)borderId);
    }

    /// <summary>
    /// A null host is ignored. A missing state or city becomes 0. The ASN list and host name are
    /// left unchanged.
    /// </summary>
    public void AssignRouterHostData(FeederRouterHost routerHost)
    {
        if (routerHost is null) return;

        CountryId = (byte)routerHost.CountryId;
        StateId = (short)(routerHost.StateId ?? 0);
        CityId = routerHost.CityId ?? 0;
    }

    /// <summary>
    /// With the hash at zero, PrepareForCache keeps the prefix string, Equals compares the strings,
    /// and MatchedPrefixHashDJB2OrComputed recomputes the hash on demand.
    /// </summary>
    public void ForceBgpPrefixSerialization()
    {
        MatchedPrefixHashDJB2 = 0;
    }

    /// <summary>
    /// Same effect as ForceBgpPrefixSerialization, applied to the host name.
    /// </summary>
    public void ForceHostNameSerialization()
    {
        HostNameHashDJB2 = 0;
    }

    /// <summary>
    /// For a private address it discards any ASN values and returns false. Otherwise it returns
    /// true only while no ASN value is held.
    /// </summary>
    internal bool PrepareAsnForAssignment()
    {
        if (_address.HasValue && SyntheticNodeTraceRouteRawHopReportData.IsAddressPrivate(_address.Value))
        {
            _listAsnValues = null;
            return false;
        }

        return CountAsnValues == 0;
    }

    /// <summary>
    /// Keeps only the hash for each string whose hash is nonzero. Equals on a binary-read instance
    /// and the monitor cell both fall back to that hash. Each probe then prepares itself the same
    /// way.
    /// </summary>
    public void PrepareForCache()
    {
        if (0 < HostNameHashDJB2) _hostName = null;
        if (0 < MatchedPrefixHashDJB2) _matchedPrefix = null;

        if (0 < CountProbes)
            foreach (var data in _listProbeData)
                data.PrepareForCache();
    }
}
