/*
 * Holds what is known about one IP address seen on a trace route: address, ASN, city id, country
 * id, host name, a host-name hash and a set of internet-service details ids. The record is
 * versioned. Its binary and JSON forms write the first six fields for every version, add the
 * host-name hash from version 2 and the ids set from version 3, and reading follows the same order
 * and gates. It can also render itself as an HTML table row for monitoring and fill itself with
 * random values from keyed parameters. The UpdateMembers overloads fill in missing fields from
 * other sources until ASN, city, country and host name are all present, and they do nothing after
 * that.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    public class TraceRouteIpAddressLookupData : BaseVersionedData, ICloneable, IEquatable<TraceRouteIpAddressLookupData>, IJsonReaderWriter, IKey, IMonitorHeaderContentFooter, IRandomize
    {
        /// <summary>
        /// Version written for new records; Write, Read, JsonSize and Randomize all branch on
        /// Version against the thresholds 1 and 2.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        public const string ClassName = "TraceRouteIpAddressLookupData";

        /// <summary>
        /// Keys under which callers can pass their own RandomizeParameter values to Randomize,
        /// overriding the static defaults below.
        /// </summary>
        public const string RandomizeVersionKey = "TraceRouteIpAddressLookupData.Version";
        public const string RandomizeAddressKey = "TraceRouteIpAddressLookupData.Address";
        public const string RandomizeASNKey = "TraceRouteIpAddressLookupData.ASN";
        public const string RandomizeCityIdKey = "TraceRouteIpAddressLookupData.CityId";
        public const string RandomizeCountryIdKey = "TraceRouteIpAddressLookupData.CountryId";
        public const string RandomizeCountSetInternetServiceDetailsIdsKey = "TraceRouteIpAddressLookupData.CountSetInternetServiceDetailsIds";
        public const string RandomizeHasAddressKey = "TraceRouteIpAddressLookupData.HasAddress";
        public const string RandomizeHasASNKey = "TraceRouteIpAddressLookupData.HasASN";
        public const string RandomizeHasCityIdKey = "TraceRouteIpAddressLookupData.HasCityId";
        public const string RandomizeHasHostNameKey = "TraceRouteIpAddressLookupData.HasHostName";
        public const string RandomizeHostNameKey = "TraceRouteIpAddressLookupData.HostName";
        public const string RandomizeInternetServiceDetailsIdsKey = "TraceRouteIpAddressLookupData.InternetServiceDetailsIds";

        /// <summary>
        /// Length of the JSON array for version 1: version, host name, address, ASN, city id and
        /// country id.
        /// </summary>
        private const int JsonSizeV1 = 6;

        /// <summary>
        /// Version 2 appends the host-name hash.
        /// </summary>
        private const int JsonSizeV2 = 7;

        /// <summary>
        /// Version 3 appends the internet-service details ids.
        /// </summary>
        private const int JsonSizeV3 = 8;

        /// <summary>
        /// Caps the ids set in AddInternetServiceDetails and is also the limit passed to
        /// ConfigParameter.SetMember by the HostName setter.
        /// </summary>
        private const int MaxInternetServiceDetails = 255;

        /// <summary>
        /// Default ranges used by Randomize when the parameters dictionary has no entry for the
        /// key; for example, country ids are drawn from 0 to 200 and the count of ids from 0 to 2.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeAddress = new RandomizeParameter(RandomizeAddressKey, 500, 1000);
        private static readonly RandomizeParameter RandomizeASN = new RandomizeParameter(RandomizeASNKey, 10000, 100000);
        private static readonly RandomizeParameter RandomizeCityId = new RandomizeParameter(RandomizeCityIdKey, 1000, 10000);
        private static readonly RandomizeParameter RandomizeCountryId = new RandomizeParameter(RandomizeCountryIdKey, 0, 200);
        private static readonly RandomizeParameter RandomizeCountSetInternetServiceDetailsIds = new RandomizeParameter(RandomizeCountSetInternetServiceDetailsIdsKey, 0, 2);
        private static readonly RandomizeParameter RandomizeHasAddress = new BooleanRandomizeParameter(RandomizeHasAddressKey, 75);
        private static readonly RandomizeParameter RandomizeHasASN = new BooleanRandomizeParameter(RandomizeHasASNKey, 75);
        private static readonly RandomizeParameter RandomizeHasCityId = new BooleanRandomizeParameter(RandomizeHasCityIdKey, 75);
        private static readonly RandomizeParameter RandomizeHasHostName = new BooleanRandomizeParameter(RandomizeHasHostNameKey, 75);
        private static readonly RandomizeParameter RandomizeHostName = new EnglishStringRandomizeParameter(RandomizeHostNameKey, 8, 16);
        private static readonly RandomizeParameter RandomizeSetInternetServiceDetailsIds = new RandomizeParameter(RandomizeInternetServiceDetailsIdsKey, 1, 100);

        private byte _countryId;
        private int? _asn;
        private int? _cityId;
        private IPAddressStruct? _address;
        private string _hostName;
        private ulong? _hostNameHashDJB2;
        /// <summary>
        /// True once ASN, city id, a non-zero country id and a non-empty host name are all set;
        /// both UpdateMembers overloads return early while it is true.
        /// </summary>
        private bool _hasSetAllMembers;

        [DataMember]
        public IPAddress Address
        {
            // Builds a new IPAddress from the stored struct on each get, or returns null when no
            // address is set.
            get { return _address.HasValue ? _address.Value.ToIPAddressObject() : null; }
            set { _address = IPAddressStruct.FromIPAddress(value); }
        }

        [DataMember]
        public byte[] AddressBytes
        {
            // Exposes the raw address bytes for serialization, or null when no address is set.
            get { return _address.HasValue ? _address.Value.GetAddressBytes() : null; }
            set { }
        }

        [IgnoreDataMember]
        public IPAddressStruct? AddressStruct
        {
            get { return _address; }
            set { _address = value; }
        }

        [DataMember]
        public int? ASN
        {
            get { return _asn; }
            set { _asn = value; }
        }

        [DataMember]
        public int? CityId
        {
            get { return _cityId; }
            set { _cityId = value; }
        }

        [DataMember]
        public byte CountryId
        {
            get { return _countryId; }
            set { _countryId = value; }
        }

        public int CountInternetServiceDetailsIds
        {
            // A null set counts as zero, so callers and Equals need no null check.
            get { return SetInternetServiceDetailsIds != null ? SetInternetServiceDetailsIds.Count : 0; }
        }

        [DataMember]
        public string HostName
        {
            get { return _hostName; }
            set { ConfigParameter.SetMember(ref _hostName, value, MaxInternetServiceDetails, RandomizeHostNameKey); }
        }

        [IgnoreDataMember]
        public ulong? HostNameHashDJB2
        {
            get { return _hostNameHashDJB2; }
            set { _hostNameHashDJB2 = value; }
        }

        /// <summary>
        /// Picks the expected JSON array length from Version: 0 or 1 gives 6, 2 gives 7, and 3 or
        /// higher gives 8.
        /// </summary>
        private int JsonSize
        {
            get
            {
                byte version = Version;
                if (version <= 1)
                {
                    return JsonSizeV1;
                }
                if (version <= 2)
                {
                    return JsonSizeV2;
                }
                return JsonSizeV3;
            }
        }

        [DataMember]
        public HashSet<int> SetInternetServiceDetailsIds { get; set; }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// The nullable address struct, boxed; null when the record has no address.
        /// </summary>
        public object Key
        {
            get { return _address; }
        }

        public TraceRouteIpAddressLookupData()
        {
        }

        /// <summary>
        /// Assigns the fields directly, without the HostName setter, and leaves the ids set null;
        /// the completeness flag is then recomputed from the given values.
        /// </summary>
        public TraceRouteIpAddressLookupData(IPAddressStruct address, int? asn, int? cityId, byte countryId, string hostName, ulong? hostNameHashDJB2 = null)
        {
            _address = address;
            _asn = asn;
            _cityId = cityId;
            _countryId = countryId;
            _hostName = hostName;
            _hostNameHashDJB2 = hostNameHashDJB2;
            UpdateHasSetAllMembers();
        }

        /// <summary>
        /// The ids set is copied into a new HashSet, so later changes to the clone's set do not
        /// reach the source.
        /// </summary>
        public TraceRouteIpAddressLookupData(TraceRouteIpAddressLookupData copyFrom)
            : base(copyFrom)
        {
            _address = copyFrom._address;
            _asn = copyFrom._asn;
            _cityId = copyFrom._cityId;
            _countryId = copyFrom._countryId;
            _hostName = copyFrom._hostName;
            _hostNameHashDJB2 = copyFrom._hostNameHashDJB2;
            if (copyFrom.SetInternetServiceDetailsIds != null)
            {
                SetInternetServiceDetailsIds = new HashSet<int>(copyFrom.SetInternetServiceDetailsIds);
            }
            UpdateHasSetAllMembers();
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public object Clone()
        {
            return new TraceRouteIpAddressLookupData(this);
        }

        /// <summary>
        /// The field order here must match Read exactly: base data, host name, address, ASN, city
        /// id, country byte, then the hash for version 2 and above, the ids for version 3 and
        /// above, and an end-of-record marker.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            BinaryFileUtility.WriteVarString1(writer, _hostName);
            BinaryFileUtility.WriteNullableIPAddress(writer, _address);
            BinaryFileUtility.WriteNullable(writer, _asn);
            BinaryFileUtility.WriteNullable(writer, _cityId);
            writer.Write(_countryId);
            byte version = Version;
            if (version > 1)
            {
                BinaryFileUtility.WriteNullable(writer, _hostNameHashDJB2);
                if (version > 2)
                {
                    BinaryFileUtility.WriteIntCollection1(writer, SetInternetServiceDetailsIds);
                }
            }
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Produces a positional JSON array, not an object, so Read depends only on element order;
        /// the capacity comes from JsonSize for the current Version.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            List<JsonObject> jsonValues = new List<JsonObject>(JsonSize);
            byte version = Version;
            jsonValues.Add(new JsonObject(version));
            jsonValues.Add(new JsonObject(_hostName));
            jsonValues.Add(new JsonObject(_address != null ? _address.ToString() : null));
            // ASN and city id are widened to nullable long for the JSON value.
            jsonValues.Add(new JsonObject(_asn == null ? (long?)null : (long?)_asn.Value));
            jsonValues.Add(new JsonObject(_cityId == null ? (long?)null : (long?)_cityId.Value));
            jsonValues.Add(new JsonObject(_countryId));
            if (version > 1)
            {
                jsonValues.Add(new JsonObject(_hostNameHashDJB2));
                if (version > 2)
                {
                    if (SetInternetServiceDetailsIds == null)
                    {
                        jsonValues.Add(JsonObject.Null);
                    }
                    else
                    {
                        jsonValues.Add(new JsonObject(SetInternetServiceDetailsIds.Select(s => new JsonObject(s)).ToList()));
                    }
                }
            }
            writer = new JsonObject(jsonValues);
        }

        /// <summary>
        /// Reads in the same order Write uses; the version comes from base.Read, so it must run
        /// first.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            byte version = Version;
            BinaryFileUtility.ReadVarString1(reader, ref _hostName);
            BinaryFileUtility.ReadNullableIPAddress(reader, ref _address);
            BinaryFileUtility.ReadNullable(reader, out _asn);
            BinaryFileUtility.ReadNullable(reader, out _cityId);
            _countryId = reader.ReadByte();
            // Reset before the version checks so a version 1 or 2 record does not keep a hash or
            // ids set from an earlier read into this object.
            _hostNameHashDJB2 = null;
            SetInternetServiceDetailsIds = null;
            if (version > 1)
            {
                BinaryFileUtility.ReadNullable(reader, out _hostNameHashDJB2);
                if (version > 2)
                {
                    SetInternetServiceDetailsIds = BinaryFileUtility.ReadIntHashSet1(reader);
                }
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public void Read(JsonObject reader)
        {
            // The first check only ensures the version element exists; the second check, after
            // Version is set, enforces the full length for that version, for example 8 elements
            // for version 3.
            reader.ValidateArray(JsonSizeV1);

            IList<JsonObject> jsonValues = reader.ArrayObject;
            int j = 0;
            Version = (byte)jsonValues[j++].IntegerObject;
            reader.ValidateArray(JsonSize);

            byte version = Version;
            // The host name goes through the property setter, while the other fields are assigned
            // directly.
            HostName = jsonValues[j++].StringObject;
            _address = jsonValues[j++].IPAddressStruct;
            _asn = (int?)jsonValues[j++].IntegerObject;
            // A stored ASN of 0 is read back as null, and so is a city id of 0 below.
            if ((int?)0 == _asn)
            {
                _asn = null;
            }
            _cityId = (int?)jsonValues[j++].IntegerObject;
            if ((int?)0 == _cityId)
            {
                _cityId = null;
            }
            _countryId = (byte)jsonValues[j++].IntegerObject;
            _hostNameHashDJB2 = null;
            SetInternetServiceDetailsIds = null;
            if (version > 1)
            {
                JsonObject jsonValue = jsonValues[j++];
                // A non-integer value such as JSON null leaves the hash null.
                if (jsonValue.IsInteger)
                {
                    _hostNameHashDJB2 = (ulong?)jsonValue.IntegerObject;
                }
                if (version > 2)
                {
                    jsonValue = jsonValues[j++];
                    // Anything other than an array leaves the set null; elements of the array that
                    // are not integers are skipped.
                    if (jsonValue.IsArray)
                    {
                        SetInternetServiceDetailsIds = new HashSet<int>();
                        foreach (var json in jsonValue.ArrayObject)
                        {
                            if (json.IsInteger)
                            {
                                SetInternetServiceDetailsIds.Add((int)json.IntegerObject);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The column order here must match the cell order in GetMonitorContent.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            html.Table().
                Tr().Th("Address").Th("ASN").Th("City-ID").Th("Country-ID").Th("Host-Name").Th("Internet-Service<br/>Details-Ids").TrEnd();
            return html.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            // A missing address shows as NA and other missing values as a non-breaking space. The
            // host-name cell falls back to the hash in decimal when there is no name.
            html.Tr().
                Td(_address.HasValue ? _address.ToString() : "NA").
                Td(_asn.HasValue ? _asn.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;", "right").
                Td(_cityId.HasValue ? _cityId.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;", "right").
                Td(_countryId.ToString(CultureInfo.InvariantCulture), "right").
                Td(_hostName ?? (_hostNameHashDJB2.HasValue ? _hostNameHashDJB2.Value.ToString() : null)).
                Td(SetInternetServiceDetailsIds != null ? string.Join(",", SetInternetServiceDetailsIds) : "&nbsp;", "right").
                TrEnd();
            return html.ToString();
        }

        public bool Equals(TraceRouteIpAddressLookupData other)
        {
            // Addresses are compared by their bytes. Host names match if the strings are equal or
            // if this record has a hash equal to the other's, so two records with different names
            // but the same hash compare equal. The ids are compared first by count.
            bool equal = base.Equals(other) && _asn.Equals(other._asn) && _cityId.Equals(other._cityId) && _countryId.Equals(other._countryId) &&
                ObjectUtility.Equals(_address.HasValue ? _address.Value.GetAddressBytes() : null, other._address.HasValue ? other._address.Value.GetAddressBytes() : null) &&
                (string.Equals(_hostName, other._hostName) || (_hostNameHashDJB2.HasValue && _hostNameHashDJB2.Equals(other._hostNameHashDJB2))) && CountInternetServiceDetailsIds.Equals(other.CountInternetServiceDetailsIds);
            // The sets are compared only when the counts are non-zero, so a null set and an empty
            // set are treated as equal.
            if (equal && CountInternetServiceDetailsIds > 0)
            {
                equal = SetInternetServiceDetailsIds.SetEquals(other.SetInternetServiceDetailsIds);
            }
            return equal;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first so fields that are not drawn stay null or zero; the host-name hash
            // is never randomized.
            Clear();
            // Always put the version first.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasAddress))
            {
                _address = RandomizeUtility.RandomIPAddressStruct(false);
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasASN))
            {
                _asn = RandomizeUtility.RandomInt(parameters, RandomizeASN);
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeCityId))
            {
                _cityId = RandomizeUtility.RandomInt(parameters, RandomizeCityId);
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHostName))
            {
                HostName = RandomizeUtility.RandomString(parameters, RandomizeHostName);
            }
            _countryId = RandomizeUtility.RandomByte(parameters, RandomizeCountryId);
            // Ids are only generated for version 3 and above. Between 0 and 2 values are drawn,
            // and duplicates collapse, so the set can end up smaller than the drawn count.
            SetInternetServiceDetailsIds = null;
            if (version > 2)
            {
                var count = RandomizeUtility.RandomInt(parameters, RandomizeCountSetInternetServiceDetailsIds);
                if (count > 0)
                {
                    SetInternetServiceDetailsIds = new HashSet<int>();
                    for (int i = 0; i < count; i++)
                    {
                        SetInternetServiceDetailsIds.Add(RandomizeUtility.RandomInt(parameters, RandomizeSetInternetServiceDetailsIds));
                    }
                }
            }
        }

        /// <summary>
        /// Version and the completeness flag are left as they are.
        /// </summary>
        public void Clear()
        {
            _address = null;
            _asn = null;
            _cityId = null;
            _countryId = 0;
            _hostName = null;
            _hostNameHashDJB2 = null;
            SetInternetServiceDetailsIds = null;
        }

        /// <summary>
        /// Merges what a ping or trace route carries: its details ids are united into the set, and
        /// its host name and hash fill only empty or null fields. Address, ASN, city and country
        /// are not touched here.
        /// </summary>
        public void UpdateMembers(IAddressHostProperties pingOrTraceRoute, bool isAddressPrivate)
        {
            if (_hasSetAllMembers || pingOrTraceRoute == null)
            {
                return;
            }
            // Only IPingProperties carries details ids; other IAddressHostProperties supply just
            // the host name and hash.
            IPingProperties ping = pingOrTraceRoute as IPingProperties;
            if (ping != null)
            {
                if (ping.SetInternetServiceDetailsIds != null && ping.SetInternetServiceDetailsIds.Count > 0)
                {
                    if (SetInternetServiceDetailsIds == null)
                    {
                        SetInternetServiceDetailsIds = new HashSet<int>();
                    }
                    SetInternetServiceDetailsIds.UnionWith(ping.SetInternetServiceDetailsIds);
                }
            }
            if (string.IsNullOrEmpty(_hostName))
            {
                _hostName = pingOrTraceRoute.HostName;
            }
            if (_hostNameHashDJB2 == null)
            {
                _hostNameHashDJB2 = pingOrTraceRoute.HostNameHashDJB2;
            }
            UpdateHasSetAllMembers();
        }

        /// <summary>
        /// Fills ASN, city id, country id and host name from another lookup when they are missing
        /// here, treating a country id of 0 as missing. Existing values win, and the address, hash
        /// and ids are not copied.
        /// </summary>
        public void UpdateMembers(TraceRouteIpAddressLookupData data)
        {
            if (_hasSetAllMembers || data == null)
            {
                return;
            }
            if (_asn == null)
            {
                _asn = data._asn;
            }
            if (_cityId == null)
            {
                _cityId = data._cityId;
            }
            if (_countryId == 0)
            {
                _countryId = data._countryId;
            }
            if (string.IsNullOrEmpty(_hostName))
            {
                _hostName = data._hostName;
            }
            UpdateHasSetAllMembers();
        }

        /// <summary>
        /// Creates the set on first use. Once it holds 255 ids, further ids are dropped without
        /// notice; adding an id already present does not change the count.
        /// </summary>
        public void AddInternetServiceDetails(int id)
        {
            if (SetInternetServiceDetailsIds == null)
            {
                SetInternetServiceDetailsIds = new HashSet<int>();
            }
            if (SetInternetServiceDetailsIds.Count < MaxInternetServiceDetails)
            {
                SetInternetServiceDetailsIds.Add(id);
            }
        }

        /// <summary>
        /// Only ASN, city id, country id and host name decide completeness; the address, hash and
        /// ids play no part.
        /// </summary>
        private void UpdateHasSetAllMembers()
        {
            _hasSetAllMembers = _asn != null && _cityId != null && _countryId > 0 && !string.IsNullOrEmpty(_hostName);
        }
    }
}
