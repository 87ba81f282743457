using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    ///     One resource record of a DNS trace response (answer, authority or additional section):
    ///     the query fields plus TTL, the record data (Info) and the ASNs of an address record.
    /// </summary>
    [Serializable]
    [CPDataContract(56)]
    [DataContract]
    public class DnsTraceResponseRecordAnswer
        : BaseVersionedData, ICloneable, IComparable<DnsTraceResponseRecordAnswer>, IEquatable<DnsTraceResponseRecordAnswer>,
        IJsonReaderWriter, IJsonReaderWriterDictionary, IRandomize
    {
        /// <summary>
        /// RandomizeVersion offers only 1, so a randomized record always carries this version.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "DnsTraceResponseRecordAnswer";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeNameKey = ClassName + ".Name";
        public const string RandomizeTypeKey = ClassName + ".Type";
        public const string RandomizeTtlKey = ClassName + ".TTL";

        /// <summary>
        /// Length of the positional JSON array. The elements are version, name, type, class, TTL,
        /// info and ASN list, in that order.
        /// </summary>
        private const int JsonSizeV1 = 7;
        private const string JsonKeyClass = "C";
        private const string JsonKeyName = "N";
        private const string JsonKeyType = "T";
        private const string JsonKeyTtl = "L";
        private const string JsonKeyInfo = "I";
        private const string JsonKeyAsnValues = "A";
        /// <summary>
        /// Length limit passed to the Name setter. Info has no limit applied here.
        /// </summary>
        private const int NameMaxLength = 255;
        /// <summary>
        /// Caps the number of ASNs written in binary. The count goes out as a single byte, so this
        /// must stay at 255 or below.
        /// </summary>
        private const int MaxAsnValues = 32;

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { 1L });
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.Lower, 6, 12);
        private static readonly RandomizeParameter RandomizeType = new RandomizeParameter(RandomizeTypeKey, new long[] { 1L, 5L, 2L });
        /// <summary>
        /// TTL is drawn from 1 to 86400 seconds, which is one day.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTtl = new RandomizeParameter(RandomizeTtlKey, 1L, 86400L);

        private string _name;
        /// <summary>
        /// Starts as IN. Clear restores the same value, and the dictionary JSON form uses it as its
        /// default.
        /// </summary>
        private AvailableDnsTraceClass _class = AvailableDnsTraceClass.In;
        private AvailableDnsTraceType _type;
        private uint _ttl;
        private string _info;
        private List<uint> _listAsnValues;

        public DnsTraceResponseRecordAnswer()
        {
        }

        public DnsTraceResponseRecordAnswer(DnsTraceResponseRecordAnswer copyFrom)
            : base(copyFrom)
        {
            _name = copyFrom._name;
            _class = copyFrom._class;
            _type = copyFrom._type;
            _ttl = copyFrom._ttl;
            _info = copyFrom._info;
            // Copies the ASN list so that changing the clone's list leaves the source alone.
            // Strings are immutable and are shared.
            _listAsnValues = copyFrom._listAsnValues == null ? null : new List<uint>(copyFrom._listAsnValues);
        }

        /// <summary>Gets or sets the class; a value outside the defined classes reads as IN.</summary>
        [CPMember(1, JsonKey = JsonKeyClass)]
        [DataMember]
        public AvailableDnsTraceClass DnsClass
        {
            get { return Enum.IsDefined(typeof(AvailableDnsTraceClass), _class) ? _class : AvailableDnsTraceClass.In; }
            set { _class = value; }
        }

        /// <summary>Gets the class as stored, without the range check.</summary>
        public AvailableDnsTraceClass DnsClassNoCheck => _class;

        [CPMember(2, JsonKey = JsonKeyName)]
        [DataMember]
        public string Name
        {
            get { return _name; }
            set { ConfigParameter.SetMember(ref _name, value, NameMaxLength, RandomizeNameKey, ConfigParameter.SetMemberOptions.TrimSpaces); }
        }

        [CPMember(3, JsonKey = JsonKeyType)]
        [DataMember]
        public AvailableDnsTraceType DnsType
        {
            get { return _type; }
            set { _type = value; }
        }

        [CPMember(4, JsonKey = JsonKeyTtl)]
        [DataMember]
        public uint TTL
        {
            get { return _ttl; }
            set { _ttl = value; }
        }

        /// <summary>Record data: the address of A/AAAA records, the target name of CNAME/NS/MX, the text of TXT.</summary>
        [CPMember(5, JsonKey = JsonKeyInfo)]
        [DataMember]
        public string Info
        {
            get { return _info; }
            set { _info = value; }
        }

        [CPMember(6, JsonKey = JsonKeyAsnValues, Max = MaxAsnValues)]
        [DataMember]
        public List<uint> ListAsnValues
        {
            get { return _listAsnValues; }
            set { _listAsnValues = value; }
        }

        /// <summary>
        /// A6 counts as address based too. Its Info is therefore parsed as an IP address in
        /// CreateGroupItem, and Randomize gives it an address and an ASN.
        /// </summary>
        public bool IsDnsTypeAddressBased =>
            _type == AvailableDnsTraceType.TypeARecord || _type == AvailableDnsTraceType.TypeAaaaRecord || _type == AvailableDnsTraceType.TypeA6Record;

        public override byte CurrentVersion => CurrentVersionValue;

        public virtual int JsonSize => JsonSizeV1;

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        ///     Makes the trace item of this record: name, type, class, TTL and data, with the address
        ///     parsed from the data of an address record. The resolved order is the rank of the item
        ///     among the distinct record data of the response; items are sorted afterwards.
        /// </summary>
        public DnsTraceDataLevelGroupItem CreateGroupItem(byte resolvedOrder)
        {
            var item = new DnsTraceDataLevelGroupItem
            {
                Name = _name,
                DnsType = _type,
                DnsClass = _class,
                TTL = _ttl,
                Info = _info,
                AssociatedAnswer = this,
            };
            // Info that does not parse as an address leaves Address unset instead of failing.
            // Other record types never get an Address.
            if (IsDnsTypeAddressBased && IPAddress.TryParse(_info, out var address))
            {
                item.Address = address;
            }
            return item;
        }

        /// <summary>Two records are the same answer when name, type and data match (TTL and ASNs are ignored).</summary>
        public bool AreAnswersTheSame(DnsTraceResponseRecordAnswer other)
        {
            // Class is not compared either. A trailing dot and letter case are ignored, so
            // "Example.com." matches "example.com".
            return other != null && _type == other._type &&
                   string.Equals(DnsTraceData.FilterTrailingDot(_name), DnsTraceData.FilterTrailingDot(other._name), StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(DnsTraceData.FilterTrailingDot(_info), DnsTraceData.FilterTrailingDot(other._info), StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}: type {1}, class {2}, ttl {3}, {4}", DnsTraceData.FilterTrailingDot(_name), _type, _class, _ttl, _info);
        }

        public object Clone()
        {
            return new DnsTraceResponseRecordAnswer(this);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            BinaryFileUtility.WriteVarString1(writer, _name);
            // Type is written as 2 bytes and class as 1. An enum value wider than that is
            // truncated by the cast and reads back as a different value.
            writer.Write((ushort)_type);
            writer.Write((byte)_class);
            writer.Write(_ttl);
            BinaryFileUtility.WriteVarString1(writer, _info);
            // ASNs beyond the 32nd are dropped, so a longer list does not survive a binary round
            // trip.
            int count = Math.Min(MaxAsnValues, _listAsnValues?.Count ?? 0);
            writer.Write((byte)count);
            for (int i = 0; i < count; i++)
            {
                writer.Write(_listAsnValues[i]);
            }
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Fields must be read in exactly the order Write puts them.
            BinaryFileUtility.ReadVarString1(reader, ref _name);
            _type = (AvailableDnsTraceType)reader.ReadUInt16();
            _class = (AvailableDnsTraceClass)reader.ReadByte();
            _ttl = reader.ReadUInt32();
            BinaryFileUtility.ReadVarString1(reader, ref _info);
            int count = reader.ReadByte();
            // A count of zero gives null, so an empty list that is written out comes back as null.
            _listAsnValues = 0 < count ? new List<uint>(count) : null;
            for (int i = 0; i < count; i++)
            {
                _listAsnValues.Add(reader.ReadUInt32());
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public void Write(out JsonObject writer)
        {
            var asnValues = new List<JsonObject>();
            _listAsnValues?.ForEach(asn => asnValues.Add(new JsonObject((long)asn)));
            var list = new List<JsonObject>(JsonSize)
            {
                new JsonObject((long)Version),
                new JsonObject(_name),
                new JsonObject((long)_type),
                new JsonObject((long)_class),
                new JsonObject((long)_ttl),
                new JsonObject(_info),
                new JsonObject((IList<JsonObject>)asnValues),
            };
            writer = new JsonObject((IList<JsonObject>)list);
        }

        public void Read(JsonObject reader)
        {
            // The first check needs only the V1 size, enough to read Version. The second check
            // uses JsonSize, which a subclass may make depend on that version.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> list = reader.ArrayObject;
            int index = 0;
            Version = (byte)list[index++].IntegerObject;
            reader.ValidateArray(JsonSize);
            // Goes through the Name setter, so trimming and the length limit apply here, unlike
            // the other fields.
            Name = list[index++].StringObject;
            _type = (AvailableDnsTraceType)(int)list[index++].IntegerObject;
            _class = (AvailableDnsTraceClass)(int)list[index++].IntegerObject;
            _ttl = (uint)list[index++].IntegerObject;
            _info = list[index++].StringObject;
            JsonObject asnValues = list[index++];
            _listAsnValues = null;
            // An ASN element that is not an array, or is empty, leaves the list null.
            if (asnValues.IsArray && 0 < asnValues.ArrayObject.Count)
            {
                _listAsnValues = new List<uint>(asnValues.ArrayObject.Count);
                foreach (JsonObject asn in asnValues.ArrayObject)
                {
                    _listAsnValues.Add((uint)asn.IntegerObject);
                }
            }
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            // The defaults here (type 0, class IN) must match the ones used by the dictionary
            // Read.
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonKeyName, _name, null)
                .AddEntry(JsonKeyType, (long)_type, 0L)
                .AddEntry(JsonKeyClass, (long)_class, (long)AvailableDnsTraceClass.In)
                .AddEntry(JsonKeyTtl, _ttl)
                .AddEntry(JsonKeyInfo, _info, null)
                .AddEntry(JsonKeyAsnValues, _listAsnValues);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            var deserializer = new JsonDeserializer(reader);
            Name = deserializer.GetString(JsonKeyName, null);
            // Type is read as ushort and class as byte, the same widths as the binary form.
            _type = (AvailableDnsTraceType)deserializer.GetUShort(JsonKeyType, 0);
            _class = (AvailableDnsTraceClass)deserializer.GetByte(JsonKeyClass, (byte)AvailableDnsTraceClass.In);
            _ttl = deserializer.GetUInt(JsonKeyTtl);
            _info = deserializer.GetString(JsonKeyInfo, null);
            deserializer.GetList(JsonKeyAsnValues, out _listAsnValues);
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            html.Table().Tr().Th("Name").Th("Type").Th("Class").Th("TTL").Th("Info").Th("ASNs").TrEnd();
            return html.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            // ASNs appear comma separated. A null list gives an empty cell.
            html.Tr().Td(_name).Td(_type).Td(_class).Td(_ttl).Td(_info).Td(_listAsnValues == null ? string.Empty : string.Join(",", _listAsnValues)).TrEnd();
            return html.ToString();
        }

        public bool Equals(DnsTraceResponseRecordAnswer other)
        {
            // A null list and an empty ASN list count as equal. Both counts are 0, and the
            // sequence check is skipped when either side is null.
            return other != null && base.Equals((BaseVersionedData)other)
                && string.Equals(_name, other._name)
                && _type == other._type
                && _class == other._class
                && _ttl == other._ttl
                && string.Equals(_info, other._info)
                && ((_listAsnValues?.Count ?? 0) == (other._listAsnValues?.Count ?? 0))
                && (_listAsnValues == null || other._listAsnValues == null || System.Linq.Enumerable.SequenceEqual(_listAsnValues, other._listAsnValues));
        }

        /// <summary>Orders by name, then type, then data (names and data ignoring case).</summary>
        public int CompareTo(DnsTraceResponseRecordAnswer other)
        {
            // Class and TTL are not compared, so records that differ only there sort as equal.
            int result = string.Compare(_name, other._name, StringComparison.OrdinalIgnoreCase);
            if (result == 0) result = _type.CompareTo(other._type);
            if (result == 0) result = string.Compare(_info, other._info, StringComparison.OrdinalIgnoreCase);
            return result;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // Type is set before Info and the ASN list because IsDnsTypeAddressBased reads it.
            _type = (AvailableDnsTraceType)RandomizeUtility.RandomUShort(parameters, RandomizeType);
            Name = string.Format(CultureInfo.InvariantCulture, "{0}.net", RandomizeUtility.RandomString(parameters, RandomizeName));
            _ttl = (uint)RandomizeUtility.RandomInt(parameters, RandomizeTtl);
            _info = IsDnsTypeAddressBased
                ? string.Format(CultureInfo.InvariantCulture, "10.0.{0}.{1}", _ttl % 256, 1 + _ttl % 254)
                : string.Format(CultureInfo.InvariantCulture, "{0}.net", RandomizeUtility.RandomString(parameters, RandomizeName));
            // The ASN is 64512 plus TTL % 1000. TTL 300 gives 64812, and the range is
            // 64512..65511.
            _listAsnValues = IsDnsTypeAddressBased ? new List<uint> { 64512 + _ttl % 1000 } : null;
        }

        public void Clear()
        {
            // Class goes back to IN, not the enum default, to match the field initializer.
            _class = AvailableDnsTraceClass.In;
            _name = null;
            _type = default(AvailableDnsTraceType);
            _ttl = 0;
            _info = null;
            _listAsnValues = null;
        }
    }
}
