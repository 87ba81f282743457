using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// The geography of an IP range without the range itself: country, state, city, ISP, ASN and
    /// the other ids of the geography_ip_range table. FeederGeographyIpRange adds the range; the
    /// real-user records carry GlimpseGeographyIpRangeFlyweight.
    /// </summary>
    [DataContract]
    [Serializable]
    public class FeederGeographyIpRangeFlyweight : BaseVersionedData, ICloneable, IDataValidator, IEquatable<FeederGeographyIpRangeFlyweight>, IBinaryReaderWriterNoEndOfRecord, IRandomize
    {
        #region Constants

        /// <summary>
        /// Versions up to 3 are written field by field; version 4 writes the fixed-length layout.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        /// <summary>
        /// Country ids of this value and above are not valid countries.
        /// </summary>
        public const short MaxCountryId = 250;

        public const string RandomizeVersionKey = "FeederGeographyIpRangeFlyweight.Version";
        public const string RandomizeIdKey = "FeederGeographyIpRangeFlyweight.Id";
        public const string RandomizeAsnKey = "FeederGeographyIpRangeFlyweight.Asn";

        /// <summary>
        /// Read looks up the same short keys, so renaming one drops that field from JSON written
        /// before.
        /// </summary>
        private const string JsonKeyCountryId = "C";
        private const string JsonKeyStateId = "S";
        private const string JsonKeyCityId = "Ci";
        private const string JsonKeyPostalCode = "P";
        private const string JsonKeyIspId = "I";
        private const string JsonKeyAsnValues = "A";
        private const string JsonKeyContinentId = "Co";
        private const string JsonKeyDomainId = "D";
        private const string JsonKeyOrganizationId = "O";

        /// <summary>
        /// ASN values are stored as a comma separated list, the first non-private one counts.
        /// </summary>
        private static readonly char[] AsnSeparators = { ',', ' ', ';' };

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 200);
        private static readonly RandomizeParameter RandomizeAsn = new RandomizeParameter(RandomizeAsnKey, 1, 65000);

        #endregion

        #region Data Members

        private short _countryId;
        private int _stateId;
        private int _cityId;
        private string _postalCode;
        private int _ispId;
        private string _asnValues;
        private byte _continentId;
        private int? _domainId;
        private int _organizationId;

        #endregion

        #region Properties

        /// <summary>
        /// Stored unchecked; CountryIdValidated admits 1 through MaxCountryId inclusive, so 250
        /// passes and 0, 251 or a negative id gives 0.
        /// </summary>
        [DataMember]
        public short CountryId { get { return _countryId; } set { _countryId = value; } }

        /// <summary>
        /// The country id, or 0 when it is outside the known countries.
        /// </summary>
        public short CountryIdValidated { get { return 0 < _countryId && _countryId <= MaxCountryId ? _countryId : (short)0; } }

        [DataMember]
        public int StateId { get { return _stateId; } set { _stateId = value; } }

        [DataMember]
        public int CityId { get { return _cityId; } set { _cityId = value; } }

        [DataMember]
        public string PostalCode { get { return _postalCode; } set { _postalCode = value; } }

        [DataMember]
        public int IspId { get { return _ispId; } set { _ispId = value; } }

        [DataMember]
        public string AsnValues { get { return _asnValues; } set { _asnValues = value; } }

        /// <summary>
        /// The first ASN of AsnValues, null when there is none.
        /// </summary>
        public int? Asn
        {
            get
            {
                // Parsed again on every get; a list with no positive id, such as "AS0", gives
                // null.
                int asn = ParseFirstIdFromAsnValues(_asnValues);
                return 0 < asn ? asn : (int?)null;
            }
        }

        [DataMember]
        public byte ContinentId { get { return _continentId; } set { _continentId = value; } }

        [DataMember]
        public int? DomainId { get { return _domainId; } set { _domainId = value; } }

        [DataMember]
        public int OrganizationId { get { return _organizationId; } set { _organizationId = value; } }

        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        #endregion

        #region Constructors

        public FeederGeographyIpRangeFlyweight()
        {
        }

        /// <summary>
        /// Null ids from the row become 0, except DomainId, which keeps null.
        /// </summary>
        public FeederGeographyIpRangeFlyweight(GeographyIpRange data)
        {
            _countryId = data.CountryId.GetValueOrDefault();
            _stateId = data.StateId.GetValueOrDefault();
            _cityId = data.CityId.GetValueOrDefault();
            _postalCode = data.PostalCode;
            _ispId = data.IspId.GetValueOrDefault();
            _asnValues = data.AsnValues;
            _continentId = data.ContinentId.GetValueOrDefault();
            _domainId = data.DomainId;
            _organizationId = data.OrganizationId.GetValueOrDefault();
        }

        public FeederGeographyIpRangeFlyweight(FeederGeographyIpRangeFlyweight copyFrom)
            : base(copyFrom)
        {
            CopyFrom(copyFrom);
        }

        #endregion

        #region Static Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Folds each value into a one-byte checksum (rotate left, then xor).
        /// </summary>
        public static void ApplyChecksum(ref byte checksum, params long[] values)
        {
            // The order of the values matters, and only the low 16 bits of each count, as its two
            // low bytes are xored. Example: checksum 0x81, value 0x0102: the rotate gives 0x03,
            // the folded value is 0x03, the result 0x00.
            foreach (long value in values)
            {
                checksum = (byte)(((checksum << 1) | (checksum >> 7)) ^ (byte)(value ^ (value >> 8)));
            }
        }

        /// <summary>
        /// The first positive id of a list such as "AS13335, 15169"; 0 when there is none.
        /// </summary>
        public static int ParseFirstIdFromAsnValues(string asnValues)
        {
            if (string.IsNullOrEmpty(asnValues))
            {
                return 0;
            }

            // The space is also a separator, so "AS 13335" splits into "AS", which fails to parse,
            // and "13335", which is returned. Parts that are not numbers, overflow an int or are
            // not positive are skipped.
            foreach (string part in asnValues.Split(AsnSeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                string digits = part.StartsWith("AS", StringComparison.OrdinalIgnoreCase) ? part.Substring(2) : part;
                if (int.TryParse(digits, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) && 0 < id)
                {
                    return id;
                }
            }

            return 0;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Version is not reset.
        /// </summary>
        public virtual void Clear()
        {
            _countryId = 0;
            _stateId = 0;
            _cityId = 0;
            _postalCode = null;
            _ispId = 0;
            _asnValues = null;
            _continentId = 0;
            _domainId = null;
            _organizationId = 0;
        }

        public virtual object Clone()
        {
            return new FeederGeographyIpRangeFlyweight(this);
        }

        /// <summary>
        /// Sets only the fields of this class; base state is not copied here.
        /// </summary>
        public void CopyFrom(FeederGeographyIpRangeFlyweight copyFrom)
        {
            _countryId = copyFrom._countryId;
            _stateId = copyFrom._stateId;
            _cityId = copyFrom._cityId;
            _postalCode = copyFrom._postalCode;
            _ispId = copyFrom._ispId;
            _asnValues = copyFrom._asnValues;
            _continentId = copyFrom._continentId;
            _domainId = copyFrom._domainId;
            _organizationId = copyFrom._organizationId;
        }

        public bool Equals(FeederGeographyIpRangeFlyweight other)
        {
            // The postal code and ASN list are compared ordinally, so "AS1" and "as1" differ
            // although Asn is 1 for both.
            return other != null
                && base.Equals(other)
                && _countryId == other._countryId
                && _stateId == other._stateId
                && _cityId == other._cityId
                && string.Equals(_postalCode, other._postalCode, StringComparison.Ordinal)
                && _ispId == other._ispId
                && string.Equals(_asnValues, other._asnValues, StringComparison.Ordinal)
                && _continentId == other._continentId
                && _domainId == other._domainId
                && _organizationId == other._organizationId;
        }

        public virtual bool IsDataValid()
        {
            // Only signs are checked; 0 ids pass, and country ids above MaxCountryId are not
            // rejected.
            return 0 <= _countryId && 0 <= _stateId && 0 <= _cityId;
        }

        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Ids use the bounds 1 and 200, within MaxCountryId. Postal codes are padded to five
            // digits, e.g. 42 gives "00042". ContinentId is 1 plus the country id mod 7, e.g.
            // country 200 gives 5.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _countryId = RandomizeUtility.RandomShort(parameters, RandomizeId);
            _stateId = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _cityId = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _postalCode = RandomizeUtility.RandomInt(parameters, RandomizeId).ToString("D5", CultureInfo.InvariantCulture);
            _ispId = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _asnValues = RandomizeUtility.RandomInt(parameters, RandomizeAsn).ToString(CultureInfo.InvariantCulture);
            _continentId = (byte)(1 + (_countryId % 7));
            _domainId = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _organizationId = RandomizeUtility.RandomInt(parameters, RandomizeId);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Unlike the NoEndOfRecord pair, this adds the end-of-record marker, which Read expects
        /// after the fields.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            WriteNoEndOfRecord(writer);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            ReadNoEndOfRecord(reader);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Version 4 and above use the fixed-length layout (WriteNoEndOfRecordFixedLength), which
        /// a derived class extends with its own fixed fields first.
        /// </summary>
        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.Write(writer);
            if (Version > 3)
            {
                WriteNoEndOfRecordFixedLength(writer);
                return;
            }

            writer.Write(_countryId);
            writer.Write(_stateId);
            writer.Write(_cityId);
            BinaryFileUtility.WriteVarString1(writer, _postalCode);
            writer.Write(_ispId);
            BinaryFileUtility.WriteVarString1(writer, _asnValues);
            writer.Write(_continentId);
            // The value is written even when null, as 0, so this slot is always 5 bytes and the
            // reader consumes both parts.
            writer.Write(_domainId.HasValue);
            writer.Write(_domainId.GetValueOrDefault());
            writer.Write(_organizationId);
        }

        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.Read(reader);
            // This must branch the same way as the writer, after the base part, or the fields are
            // read in the wrong layout.
            if (Version > 3)
            {
                ReadNoEndOfRecordFixedLength(reader);
                return;
            }

            _countryId = reader.ReadInt16();
            _stateId = reader.ReadInt32();
            _cityId = reader.ReadInt32();
            BinaryFileUtility.ReadVarString1(reader, ref _postalCode);
            _ispId = reader.ReadInt32();
            BinaryFileUtility.ReadVarString1(reader, ref _asnValues);
            _continentId = reader.ReadByte();
            bool hasDomainId = reader.ReadBoolean();
            int domainId = reader.ReadInt32();
            _domainId = hasDomainId ? domainId : (int?)null;
            _organizationId = reader.ReadInt32();
        }

        /// <summary>
        /// Fixed-length layout: ids only (postal code and ASN list are variable and left out), the
        /// first ASN in their place.
        /// </summary>
        protected virtual void WriteNoEndOfRecordFixedLength(BinaryWriter w)
        {
            // 27 bytes in all: 2 for the country, 1 for the continent and 4 for each of the six
            // ints.
            w.Write(_countryId);
            w.Write(_stateId);
            w.Write(_cityId);
            w.Write(_ispId);
            // Only the first ASN survives: "AS13335, 15169" is written as 13335 and read back as
            // "13335"; with no ASN, 0 is written.
            w.Write(Asn.GetValueOrDefault());
            w.Write(_continentId);
            w.Write(_domainId.GetValueOrDefault());
            w.Write(_organizationId);
        }

        protected virtual void ReadNoEndOfRecordFixedLength(BinaryReader r)
        {
            // The postal code is not read in this layout, so it keeps whatever value the instance
            // had.
            _countryId = r.ReadInt16();
            _stateId = r.ReadInt32();
            _cityId = r.ReadInt32();
            _ispId = r.ReadInt32();
            int asn = r.ReadInt32();
            _asnValues = 0 < asn ? asn.ToString(CultureInfo.InvariantCulture) : null;
            _continentId = r.ReadByte();
            int domainId = r.ReadInt32();
            // Null was written as 0, and any value of 0 or less reads back as null, so a stored
            // DomainId of 0 does not survive.
            _domainId = 0 < domainId ? domainId : (int?)null;
            _organizationId = r.ReadInt32();
        }

        public override void Write(IDictionary<string, JsonObject> w)
        {
            base.Write(w);
            JsonSerializationBuilder builder = new JsonSerializationBuilder(w);
            builder.AddEntry(JsonKeyCountryId, _countryId)
                .AddEntry(JsonKeyStateId, _stateId)
                .AddEntry(JsonKeyCityId, _cityId)
                .AddEntry(JsonKeyPostalCode, _postalCode)
                .AddEntry(JsonKeyIspId, _ispId)
                .AddEntry(JsonKeyAsnValues, _asnValues)
                .AddEntry(JsonKeyContinentId, _continentId)
                .AddEntry(JsonKeyDomainId, _domainId)
                .AddEntry(JsonKeyOrganizationId, _organizationId);
        }

        public override void Read(IDictionary<string, JsonObject> r)
        {
            base.Read(r);
            JsonDeserializer def = new JsonDeserializer(r);
            _countryId = def.GetShort(JsonKeyCountryId);
            _stateId = def.GetInt(JsonKeyStateId);
            _cityId = def.GetInt(JsonKeyCityId);
            _postalCode = def.GetString(JsonKeyPostalCode);
            _ispId = def.GetInt(JsonKeyIspId);
            _asnValues = def.GetString(JsonKeyAsnValues);
            _continentId = def.GetByte(JsonKeyContinentId);
            // Unlike the fixed binary layout, JSON keeps the postal code, the full ASN list and a
            // DomainId of 0.
            _domainId = def.GetIntNullable(JsonKeyDomainId);
            _organizationId = def.GetInt(JsonKeyOrganizationId);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter hb = new HtmlWriter();
            hb.TableKeyValueRecord("Country-ID", _countryId);
            hb.TableKeyValueRecord("State-ID", _stateId);
            hb.TableKeyValueRecord("City-ID", _cityId);
            hb.TableKeyValueRecord("Postal-Code", _postalCode ?? "&nbsp;");
            hb.TableKeyValueRecord("ISP-ID", _ispId);
            hb.TableKeyValueRecord("ASN-Values", _asnValues ?? "&nbsp;");
            hb.TableKeyValueRecord("Continent-ID", _continentId);
            hb.TableKeyValueRecord("Domain-ID", _domainId.HasValue ? _domainId.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;");
            hb.TableKeyValueRecord("Organization-ID", _organizationId);
            return hb.ToString();
        }

        #endregion
    }
}
