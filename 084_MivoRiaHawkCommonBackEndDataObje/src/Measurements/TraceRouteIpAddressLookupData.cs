/*
 * Holds what a trace route lookup learned about one IP address: the address, an optional ASN, a
 * city id, a country id, a host name with an optional hash, and a set of internet service detail
 * ids. Instances are written and read as binary records and as JSON arrays, and the version number
 * decides which trailing fields are present. Randomize fills a record with random values, and the
 * monitor methods render it as HTML table rows. The two UpdateMembers overloads merge missing
 * members from other sources until SetHasAllMembers reports that the record is complete.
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
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    public class TraceRouteIpAddressLookupData : BaseVersionedData, ICloneable, IEquatable<TraceRouteIpAddressLookupData>,
        IJsonReaderWriter, IKey, IMonitorHeaderContentFooter, IRandomize
    {
        #region Version
        /// <summary>
        /// Version 1 has the six base fields, version 2 adds the host name hash, and version 3 adds
        /// the set of internet service detail ids.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        #endregion Version

        #region ClassName
        public const string ClassName = "TraceRouteIpAddressLookupData";
        #endregion ClassName

        #region Randomize
        #region Keys
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeAddressKey = ClassName + ".Address";
        public const string RandomizeASNKey = ClassName + ".ASN";
        public const string RandomizeCityIdKey = ClassName + ".CityId";
        public const string RandomizeCountryIdKey = ClassName + ".CountryId";
        public const string RandomizeCountSetInternetServiceDetailsIdsKey = ClassName + ".CountSetInternetServiceDetailsIds";
        public const string RandomizeHasAddressKey = ClassName + ".HasAddress";
        public const string RandomizeHasASNKey = ClassName + ".HasASN";
        public const string RandomizeHasCityIdKey = ClassName + ".HasCityId";
        public const string RandomizeHasHostNameKey = ClassName + ".HasHostName";
        public const string RandomizeHostNameKey = ClassName + ".HostName";
        public const string RandomizeInternetServiceDetailsIdsKey = ClassName + ".InternetServiceDetailsIds";
        #endregion Keys

        #region Objects
        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long) CurrentVersionValue);
        static readonly RandomizeParameter RandomizeAddress = new RandomizeParameter(RandomizeAddressKey, 500, 1000);
        static readonly RandomizeParameter RandomizeASN = new RandomizeParameter(RandomizeASNKey, 10000, 100000);
        static readonly RandomizeParameter RandomizeCityId = new RandomizeParameter(RandomizeCityIdKey, 1000, 10000);
        static readonly RandomizeParameter RandomizeCountryId = new RandomizeParameter(RandomizeCountryIdKey, 0, 200);
        static readonly RandomizeParameter RandomizeCountSetInternetServiceDetailsIds = new RandomizeParameter(RandomizeCountSetInternetServiceDetailsIdsKey, 0, 2);
        /// <summary>
        /// Each Has flag decides in Randomize whether its member gets a value at all; a member
        /// whose flag fails stays null after Clear.
        /// </summary>
        static readonly RandomizeParameter RandomizeHasAddress = new BooleanRandomizeParameter(RandomizeHasAddressKey, 75);
        static readonly RandomizeParameter RandomizeHasASN = new BooleanRandomizeParameter(RandomizeHasASNKey, 75);
        static readonly RandomizeParameter RandomizeHasCityId = new BooleanRandomizeParameter(RandomizeHasCityIdKey, 75);
        static readonly RandomizeParameter RandomizeHasHostName = new BooleanRandomizeParameter(RandomizeHasHostNameKey, 75);
        static readonly RandomizeParameter RandomizeHostName = new EnglishStringRandomizeParameter(RandomizeHostNameKey, 8, 16);
        /// <summary>
        /// Each drawn id goes into a HashSet, so duplicate draws shrink the set below the drawn
        /// count.
        /// </summary>
        static readonly RandomizeParameter RandomizeSetInternetServiceDetailsIds = new RandomizeParameter(RandomizeInternetServiceDetailsIdsKey, 1, 100);
        #endregion Objects
        #endregion Randomize

        #region Sizes

        /// <summary>
        /// These sizes count JSON array elements, one per field: V1 is 6, V2 is 7 and V3 is 8.
        /// </summary>
        private const int JsonSizeV1 = 1 // Version
                                       + 1 // HostName
                                       + 1 // Address
                                       + 1 // ASN
                                       + 1 // CityId
                                       + 1;// CountryId

        private const int JsonSizeV2 = JsonSizeV1
                                       + 1;// HostNameHashDJB2

        private const int JsonSizeV3 = JsonSizeV2
                                       + 1;// SetInternetServiceDetailsIds

        /// <summary>
        /// Caps the set in AddInternetServiceDetails and is also the limit passed to
        /// ConfigParameter.SetMember for HostName.
        /// </summary>
        private const int MaxInternetServiceDetails = 255;

        private int JsonSize
        {
            // Version 3 gives 8 and version 2 gives 7; any version of 1 or below falls back to 6.
            get => Version > 2 ? JsonSizeV3 : Version > 1 ? JsonSizeV2 : JsonSizeV1;
        }

        #endregion Sizes

        #region Fields&Const

        private byte _countryId;
        private int? _asn;
        private int? _cityId;
        private IPAddressStruct? _address;
        private string _hostName;
        private ulong? _hostNameHashDJB2;

        /// <summary>
        /// True once ASN, city id, a non-zero country id and a non-empty host name are all present;
        /// both UpdateMembers overloads return early while it is set. Only the constructors and the
        /// UpdateMembers methods recompute it.
        /// </summary>
        private bool _hasSetAllMembers;

        #endregion Fields&Const

        #region Properties

        [DataMember]
        public IPAddress Address
        {
            // Returns null when no address is stored.
            get => _address?.ToIPAddressObject();
            set => _address = IPAddressStruct.FromIPAddress(value);
        }

        [DataMember]
        public byte[] AddressBytes
        {
            // Exposed only for the data contract; the empty setter discards incoming bytes, so
            // only Address restores the address there.
            get => _address?.GetAddressBytes();
            set { }
        }

        [IgnoreDataMember]
        public IPAddressStruct? AddressStruct
        {
            get => _address;
            set => _address = value;
        }

        [DataMember]
        public int? ASN
        {
            get => _asn;
            set => _asn = value;
        }

        [DataMember]
        public int? CityId
        {
            get => _cityId;
            set => _cityId = value;
        }

        [DataMember]
        public byte CountryId
        {
            get => _countryId;
            set => _countryId = value;
        }

        /// <summary>
        /// A null set counts as 0, so null and empty sets look alike to Equals.
        /// </summary>
        public int CountInternetServiceDetailsIds => SetInternetServiceDetailsIds?.Count ?? 0;

        [DataMember]
        public string HostName
        {
            get => _hostName;
            // Only this setter applies the SetMember rules; the constructors, binary Read and
            // UpdateMembers write _hostName directly, while JSON Read and Randomize go through
            // this setter.
            set => ConfigParameter.SetMember(ref _hostName, value, MaxInternetServiceDetails, RandomizeHostNameKey, ConfigParameter.SetMemberOptions.None);
        }

        [IgnoreDataMember]
        public ulong? HostNameHashDJB2
        {
            get => _hostNameHashDJB2;
            set => _hostNameHashDJB2 = value;
        }

        [DataMember]
        public HashSet<int> SetInternetServiceDetailsIds { get; set; } = null;

        #endregion Properties

        #region VersionProperties

        public override byte CurrentVersion => CurrentVersionValue;

        #endregion VersionProperties

        #region IKey

        /// <summary>
        /// Boxes the nullable struct, so the key is null when no address is set.
        /// </summary>
        public object Key => _address;

        #endregion IKey

        #region Construction

        public TraceRouteIpAddressLookupData()
        {
        }

        /// <summary>
        /// The id set is not a parameter here and stays null.
        /// </summary>
        public TraceRouteIpAddressLookupData(IPAddressStruct address, int? asn, int? cityId,
                                             byte countryId, string hostName, ulong? hostNameHashDJB2 = null)
        {
            _address = address;
            _asn = asn;
            _cityId = cityId;
            _countryId = countryId;
            _hostName = hostName;
            _hostNameHashDJB2 = hostNameHashDJB2;
            SetHasAllMembers();
        }

        public TraceRouteIpAddressLookupData(TraceRouteIpAddressLookupData copyFrom)
          : base(copyFrom)
        {
            _address = copyFrom._address;
            _asn = copyFrom._asn;
            _cityId = copyFrom._cityId;
            _countryId = copyFrom._countryId;
            _hostName = copyFrom._hostName;
            _hostNameHashDJB2 = copyFrom._hostNameHashDJB2;
            // Copies into a new HashSet so the clone and the source never share one set.
            if (copyFrom.SetInternetServiceDetailsIds != null)
              SetInternetServiceDetailsIds = new HashSet<int>(copyFrom.SetInternetServiceDetailsIds);
            SetHasAllMembers();
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
          IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion Construction

        #region Utility

        public object Clone()
        {
            return new TraceRouteIpAddressLookupData(this);
        }

        #endregion Utility

        #region IO

        /// <summary>
        /// The field order must match Read(BinaryReader) exactly, and the version gates must agree,
        /// or every later field is read misaligned.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            BinaryFileUtility.WriteVarString1(writer, _hostName);
            BinaryFileUtility.WriteNullableIPAddress(writer, _address);
            BinaryFileUtility.WriteNullable(writer, _asn);
            BinaryFileUtility.WriteNullable(writer, _cityId);
            writer.Write(_countryId);

            var version = Version;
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

        public void Write(out JsonObject writer)
        {
            // Capacity comes from JsonSize, which already reflects the current Version.
            var data = new List<JsonObject>(JsonSize);

            var version = Version;
            data.Add(new JsonObject(version));
            data.Add(new JsonObject(_hostName));
            // The address goes out as text and comes back through the IPAddressStruct accessor in
            // Read(JsonObject).
            data.Add(new JsonObject(_address?.ToString()));
            data.Add(new JsonObject(_asn));
            data.Add(new JsonObject(_cityId));
            data.Add(new JsonObject(_countryId));
            if (version > 1)
            {
                data.Add(new JsonObject(_hostNameHashDJB2));
                if (version > 2)
                {
                    // A null set is written as JSON null, which Read maps back to a null set,
                    // while an empty set is written as an empty array and read back as an empty
                    // set.
                    data.Add(SetInternetServiceDetailsIds == null ? JsonObject.Null : new JsonObject(SetInternetServiceDetailsIds.Select(s => new JsonObject(s)).ToList()));
                }
            }

            writer = new JsonObject(data);
        }

        /// <summary>
        /// The version is taken after base.Read, and the gates below follow it just as Write does.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            var version = Version;

            BinaryFileUtility.ReadVarString1(reader, ref _hostName);
            BinaryFileUtility.ReadNullableIPAddress(reader, ref _address);
            BinaryFileUtility.ReadNullable(reader, out _asn);
            BinaryFileUtility.ReadNullable(reader, out _cityId);
            _countryId = reader.ReadByte();
            // Hash and set are reset first so that version 1 or 2 records never keep values left
            // over from an earlier state.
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

        /// <summary>
        /// The version is element 0, so a V1-sized check comes first; once Version is set, the
        /// second check uses the size for that version, e.g. a version 2 array must hold 7
        /// elements.
        /// </summary>
        public void Read(JsonObject reader)
        {
            // Need backward compatibility with V1
            reader.ValidateArray(JsonSizeV1);
            var items = reader.ArrayObject;
            var itemIndex = 0;
            Version = (byte)items[itemIndex++].IntegerObject;

            // Read with V3, but only with items for the version
            reader.ValidateArray(JsonSize);
            var version = Version;

            HostName = items[itemIndex++].StringObject;
            _address = items[itemIndex++].IPAddressStruct;
            _asn = (int?)items[itemIndex++].IntegerObject;
            // A stored 0 becomes null for ASN and city id, so an ASN of 0 written by Write comes
            // back as null.
            if (0 == _asn) _asn = null;
            _cityId = (int?)items[itemIndex++].IntegerObject;
            if (0 == _cityId) _cityId = null;
            _countryId = (byte)items[itemIndex++].IntegerObject;

            _hostNameHashDJB2 = null;
            SetInternetServiceDetailsIds = null;
            if (version > 1)
            {
                var json = items[itemIndex++];
                // A non-integer element such as JSON null leaves the hash null.
                if (json.IsInteger) _hostNameHashDJB2 = (ulong)json.IntegerObject;
                if (version > 2)
                {
                    json = items[itemIndex++];
                    // A non-array value leaves the set null, and non-integer elements inside the
                    // array are skipped.
                    if (json.IsArray)
                    {
                        SetInternetServiceDetailsIds = new HashSet<int>();
                        foreach (var item in json.ArrayObject)
                        {
                            if (item.IsInteger) SetInternetServiceDetailsIds.Add((int)item.IntegerObject);
                        }
                    }
                }
            }
        }

        #endregion IO

        #region JsonMonitorWriter

        /// <summary>
        /// The six columns must stay in the same order as the cells written by GetMonitorContent.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var w = new HtmlWriter();
            w.Table()
              .Tr()
                .Th("Address")
                .Th("ASN")
                .Th("City-ID")
                .Th("Country-ID")
                .Th("Host-Name")
                .Th("Internet-Service<br/>Details-Ids")
              .TrEnd();

            return w.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var w = new HtmlWriter();
            // The host cell falls back to the hash when the name is null, and it is empty when
            // both are missing.
            w.Tr()
              .Td(_address.HasValue ? _address.ToString() : "NA")
              .Td(_asn.HasValue ? _asn.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;", "right")
              .Td(_cityId.HasValue ? _cityId.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;", "right")
              .Td(_countryId.ToString(CultureInfo.InvariantCulture), "right")
              .Td(_hostName ?? _hostNameHashDJB2?.ToString())
              .Td(SetInternetServiceDetailsIds != null ? string.Join(",", SetInternetServiceDetailsIds) : "&nbsp;", "right")
            .TrEnd();

            return w.ToString();
        }

        #endregion JsonMonitorWriter

        #region IEquatable<TraceRouteIpAddressLookupData>

        /// <summary>
        /// ASN, city, country and address bytes must match. Host names must be equal, or both
        /// hashes must be equal and this one non-null; two null names count as equal. The sets are
        /// compared by count first, so a null set equals an empty one.
        /// </summary>
        public bool Equals(TraceRouteIpAddressLookupData other)
        {
            var result = base.Equals(other)
                         && _asn.Equals(other._asn)
                         && _cityId.Equals(other._cityId)
                         && _countryId.Equals(other._countryId)
                         && ObjectUtility.Equals(_address?.GetAddressBytes(), other._address?.GetAddressBytes())
                         && (string.Equals(_hostName, other._hostName)
                         || (_hostNameHashDJB2.HasValue && _hostNameHashDJB2.Equals(other._hostNameHashDJB2)))
                         && CountInternetServiceDetailsIds.Equals(other.CountInternetServiceDetailsIds);
            
            // SetEquals runs only when this set has members; the equal count already shows the
            // other set is non-null then.
            if (result && CountInternetServiceDetailsIds > 0)
                result = SetInternetServiceDetailsIds.SetEquals(other.SetInternetServiceDetailsIds);
            
            return result;
        }

        #endregion IEquatable<TraceRouteIpAddressLookupData>

        #region IRandomize

        /// <summary>
        /// Clear runs first so members whose Has flag fails end up null. The hash is never drawn,
        /// and the set is filled only for versions above 2.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasAddress))
                _address = RandomizeUtility.RandomIPAddressStruct(false);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasASN))
                _asn = RandomizeUtility.RandomInt(parameters, RandomizeASN);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCityId))
                _cityId = RandomizeUtility.RandomInt(parameters, RandomizeCityId);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasHostName))
                HostName = RandomizeUtility.RandomString(parameters, RandomizeHostName);
            // The country is always drawn, and its range starts at 0, which SetHasAllMembers
            // treats as missing.
            _countryId = RandomizeUtility.RandomByte(parameters, RandomizeCountryId);

            SetInternetServiceDetailsIds = null;
            if (version > 2)
            {
                // A count of 0 leaves the set null rather than empty.
                var count = RandomizeUtility.RandomInt(parameters, RandomizeCountSetInternetServiceDetailsIds);
                if (count > 0)
                {
                    SetInternetServiceDetailsIds = new HashSet<int>();
                    for (var i = 0; i < count; i++)
                        SetInternetServiceDetailsIds.Add(RandomizeUtility.RandomInt(parameters, RandomizeSetInternetServiceDetailsIds));
                }
            }
        }

        #endregion IRandomize

        #region Misc.

        /// <summary>
        /// Version and _hasSetAllMembers are left as they are.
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
        /// Service ids are merged only when the source is also an IPingProperties with a non-empty
        /// set. Host name and hash are taken only when missing here. Because completeness ignores
        /// the set and the hash, a record that already has ASN, city, country and host name stops
        /// taking new ids too.
        /// </summary>
        public void UpdateMembers(IAddressHostProperties pingOrTraceRoute, bool isAddressPrivate)
        {
            if (_hasSetAllMembers || pingOrTraceRoute == null) return;

            var pingData = pingOrTraceRoute as IPingProperties;
            if (pingData != null)
            {
                if (pingData.SetInternetServiceDetailsIds?.Count > 0)
                {
                    if (SetInternetServiceDetailsIds == null)
                        SetInternetServiceDetailsIds = new HashSet<int>();
                    SetInternetServiceDetailsIds.UnionWith(pingData.SetInternetServiceDetailsIds);
                }
            }

            if (string.IsNullOrEmpty(_hostName))
                _hostName = pingOrTraceRoute.HostName;
            if (!_hostNameHashDJB2.HasValue)
                _hostNameHashDJB2 = pingOrTraceRoute.HostNameHashDJB2;

            SetHasAllMembers();
        }

        public void UpdateMembers(TraceRouteIpAddressLookupData data)
        {
            // This merge only runs on records that still lack some member, and it then only
            // fills members that are empty; it also reads data without a null check.
            if (_hasSetAllMembers) return;

            // Address, hash and the id set are never merged from data.
            if (!_asn.HasValue) _asn = data._asn;
            if (!_cityId.HasValue) _cityId = data._cityId;
            // A country id of 0 counts as missing, in line with SetHasAllMembers.
            if (_countryId == 0) _countryId = data._countryId;
            if (string.IsNullOrEmpty(_hostName)) _hostName = data._hostName;

            SetHasAllMembers();
        }

        /// <summary>
        /// Once the set holds 255 ids, new ids are dropped silently; adding an id that is already
        /// present changes nothing.
        /// </summary>
        public void AddInternetServiceDetails(int id)
        {
            if (SetInternetServiceDetailsIds == null)
                SetInternetServiceDetailsIds = new HashSet<int>();
            if (SetInternetServiceDetailsIds.Count < MaxInternetServiceDetails)
                SetInternetServiceDetailsIds.Add(id);
        }

        private void SetHasAllMembers()
        {
            // For example, ASN 1, city 2, country 0 and host "a" give false because the country is
            // 0.
            _hasSetAllMembers = _asn.HasValue && _cityId.HasValue && 0 < _countryId && !string.IsNullOrEmpty(_hostName);
        }

        #endregion Misc.
    }
}
