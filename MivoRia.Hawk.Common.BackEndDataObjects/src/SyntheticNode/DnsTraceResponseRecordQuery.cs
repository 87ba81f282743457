using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    ///     DnsTraceResponseRecordQuery contains the data for the DNS Trace response record query.
    /// </summary>
    [Serializable]
    [CPDataContract(55)]
    [DataContract]
    [SuppressMessage("Microsoft.Design", "CA1036")]
    public class DnsTraceResponseRecordQuery
        : BaseVersionedData, IBinaryReaderWriter, ICloneable, IComparable<DnsTraceResponseRecordQuery>,
        IEquatable<DnsTraceResponseRecordQuery>, IJsonReaderWriter, IJsonReaderWriterDictionary, IRandomize
    {
        #region Public Constants

        /// <summary>
        ///     CurrentVersion value used when serialized to binary and JSON data.  It is initially 1 for DnsTrace V1.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        ///     ClassName used for updating.
        /// </summary>
        public const string ClassName = "DnsTraceResponseRecordQuery";

        /// <summary>
        ///     Key for reading/writing Version parameter from/to a Randomize configuration.  Sets the version number for the
        ///     Randomized data.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        ///     Key for reading/writing Name parameter from/to a Randomize configuration.  This is a random English name.
        /// </summary>
        public const string RandomizeNameKey = ClassName + ".Name";

        /// <summary>
        ///     Key for reading/writing Type parameter from/to a Randomize configuration.  Uses the DNS type values 1, 5 and 2
        ///     (A, CNAME and NS).
        /// </summary>
        public const string RandomizeTypeKey = ClassName + ".Type";

        #endregion Public Constants

        #region Private Constants

        /// <summary>
        ///     Size of the JSON array.
        /// </summary>
        private const int JsonSizeV1 = 4;

        /// <summary>
        ///     Value of the JSON key for Class.
        /// </summary>
        private const string JsonKeyClass = "C";

        /// <summary>
        ///     Value of the JSON key for Name.
        /// </summary>
        private const string JsonKeyName = "N";

        /// <summary>
        ///     Value of the JSON key for Type.
        /// </summary>
        private const string JsonKeyType = "T";

        /// <summary>
        ///     Binary key for Class.
        /// </summary>
        private const byte ByteKeyClass = 1;

        /// <summary>
        ///     Binary key for Name.
        /// </summary>
        private const byte ByteKeyName = 2;

        /// <summary>
        ///     Binary key for Type.
        /// </summary>
        private const byte ByteKeyType = 3;

        /// <summary>
        ///     Max length for Name.
        /// </summary>
        private const int NameMaxLength = 255;

        #endregion Private Constants

        #region Private Static Members

        /// <summary>
        ///     Randomize parameter for Version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, new long[] { 1L });

        /// <summary>
        ///     Randomize parameter for Name.
        /// </summary>
        private static readonly RandomizeParameter RandomizeName =
            new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.Lower, 6, 12);

        /// <summary>
        ///     Randomize parameter for Type.
        /// </summary>
        private static readonly RandomizeParameter RandomizeType =
            new RandomizeParameter(RandomizeTypeKey, new long[] { 1L, 5L, 2L });

        #endregion Private Static Members

        #region Private Members

        /// <summary>
        ///     Name to query for. Need not be fully qualified with the closing "dot".
        /// </summary>
        private string _name;

        /// <summary>
        ///     DNS Class descriptor.
        /// </summary>
        private AvailableDnsTraceClass _class = AvailableDnsTraceClass.In;

        /// <summary>
        ///     DNS Type descriptor.
        /// </summary>
        private AvailableDnsQueryType _type;
        #endregion Private Members

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DnsTraceResponseRecordQuery" /> class.
        /// </summary>
        public DnsTraceResponseRecordQuery()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="DnsTraceResponseRecordQuery" /> class as a copy of another.
        /// </summary>
        /// <param name="copyFrom">Instance to copy from.</param>
        public DnsTraceResponseRecordQuery(DnsTraceResponseRecordQuery copyFrom)
            : base(copyFrom)
        {
            // The string is shared by reference with the source; strings are immutable, so the
            // copy stays independent.
            _class = copyFrom._class;
            _name = copyFrom._name;
            _type = copyFrom._type;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        ///     Gets or sets the DNS Class descriptor.
        /// </summary>
        [CPMember(ByteKeyClass, JsonKey = JsonKeyClass)]
        [DataMember]
        public AvailableDnsTraceClass DnsClass
        {
            get
            {
                return _class;
            }

            set
            {
                _class = value;
            }
        }

        /// <summary>
        ///     Gets or sets the DNS Type descriptor.
        /// </summary>
        [CPMember(ByteKeyType, JsonKey = JsonKeyType)]
        [DataMember]
        public AvailableDnsQueryType DnsType
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
            }
        }

        /// <summary>
        ///     Gets or sets the Name.  String up to 255 characters.
        /// </summary>
        [CPMember(ByteKeyName, JsonKey = JsonKeyName)]
        [DataMember]
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                // Every write to the name passes through here, so leading and trailing spaces are
                // trimmed and the 255 character limit is applied.
                ConfigParameter.SetMember(ref _name, value, NameMaxLength, RandomizeNameKey, ConfigParameter.SetMemberOptions.TrimSpaces);
            }
        }

        /// <summary>
        ///     Gets the current version of the data.
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        /// <summary>
        ///     Gets the size of the JSON array.
        /// </summary>
        public virtual int JsonSize
        {
            get
            {
                return JsonSizeV1;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        ///     Gets the Randomize parameters for the given version.
        /// </summary>
        /// <param name="version">Version of the data.</param>
        /// <param name="parameters">Existing parameters.</param>
        /// <returns>Parameters for the version.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Picks the randomize parameter set for the requested data version, keyed by the
            // version parameter of this class.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        ///     Returns a string that represents the current object.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // The trailing dot is filtered only for display; the stored name keeps any dot it was
            // given.
            builder.AppendFormat(CultureInfo.InvariantCulture, "{0}: type {1}, class {2}", DnsTraceData.FilterTrailingDot(_name), _type, _class);
            return builder.ToString();
        }

        /// <summary>
        ///     Creates a copy of this instance.
        /// </summary>
        /// <returns>The copy.</returns>
        public object Clone()
        {
            return new DnsTraceResponseRecordQuery(this);
        }

        /// <summary>
        ///     Writes the data in binary form.
        /// </summary>
        /// <param name="writer">Binary writer.</param>
        public override void Write(BinaryWriter writer)
        {
            // The order of fields here is the binary format itself: base data, name, type as two
            // bytes, class as one byte, then the end of record marker. Read must take them in the
            // same order and widths, or every later field shifts.
            base.Write(writer);
            BinaryFileUtility.WriteVarString1(writer, _name);
            writer.Write((ushort)_type);
            writer.Write((byte)_class);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        ///     Reads the data in binary form.
        /// </summary>
        /// <param name="reader">Binary reader.</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadVarString1(reader, ref _name);
            // Type is stored as an unsigned 16 bit value and class as a single byte, matching the
            // widths used by Write.
            _type = (AvailableDnsQueryType)reader.ReadUInt16();
            _class = (AvailableDnsTraceClass)reader.ReadByte();
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        ///     Writes the data as a JSON array.
        /// </summary>
        /// <param name="writer">The JSON object written.</param>
        public void Write(out JsonObject writer)
        {
            // The array is positional: index 0 is Version, then Name, Type and Class. Read depends
            // on this order, and JsonSize must equal the number of items added here.
            List<JsonObject> list = new List<JsonObject>(JsonSize);
            list.Add(new JsonObject((long)Version));
            list.Add(new JsonObject(_name));
            list.Add(new JsonObject((long)_type));
            list.Add(new JsonObject((long)_class));
            writer = new JsonObject((IList<JsonObject>)list);
        }

        /// <summary>
        ///     Reads the data from a JSON array.
        /// </summary>
        /// <param name="reader">The JSON object to read.</param>
        public void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> list = reader.ArrayObject;
            int index = 0;
            // The version is read before the full length check so that JsonSize is only checked
            // against the array once Version holds the value stored in the data; the first check
            // only guarantees the four V1 slots exist.
            Version = (byte)list[index++].IntegerObject;
            reader.ValidateArray(JsonSize);
            // Assigned through the Name property, not the field, so the loaded value is trimmed of
            // spaces and held to the 255 character limit, as on any other set.
            Name = list[index++].StringObject;
            // The integer is narrowed to int before the enum cast; no range check is made, so a
            // value outside the defined DNS types is kept as a bare number.
            _type = (AvailableDnsQueryType)(int)list[index++].IntegerObject;
            _class = (AvailableDnsTraceClass)(int)list[index++].IntegerObject;
        }

        /// <summary>
        ///     Writes the data to a JSON dictionary.
        /// </summary>
        /// <param name="writer">The JSON dictionary.</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
            // The third argument of each entry is the default; the dictionary Read below falls
            // back to the same defaults (null name, type 0, class In) when a key is absent.
            builder.AddEntry(JsonKeyName, _name, null)
                .AddEntry(JsonKeyType, (long)_type, 0L)
                .AddEntry(JsonKeyClass, (long)_class, (long)AvailableDnsTraceClass.In);
        }

        /// <summary>
        ///     Reads the data from a JSON dictionary.
        /// </summary>
        /// <param name="reader">The JSON dictionary.</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            JsonDeserializer deserializer = new JsonDeserializer(reader);
            // Goes through the Name property so dictionary input gets the same trimming and length
            // limit as array input.
            Name = deserializer.GetString(JsonKeyName, null);
            _type = (AvailableDnsQueryType)deserializer.GetUShort(JsonKeyType, 0);
            // When the class key is absent the class falls back to In, the same default a new or
            // cleared instance has.
            _class = (AvailableDnsTraceClass)deserializer.GetByte(JsonKeyClass, (byte)AvailableDnsTraceClass.In);
        }

        /// <summary>
        ///     Gets the monitor table header.
        /// </summary>
        /// <param name="format">Monitor format.</param>
        /// <returns>The header.</returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            html.Table().Tr().Th("Name").Th("Type").Th("Class").TrEnd();
            return html.ToString();
        }

        /// <summary>
        ///     Gets the monitor table content.
        /// </summary>
        /// <param name="format">Monitor format.</param>
        /// <returns>The content.</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            // Cells follow the same Name, Type, Class order as the header row.
            html.Tr().Td(_name).Td(_type).Td(_class).TrEnd();
            return html.ToString();
        }

        /// <summary>
        ///     Compares this instance with another for equality.
        /// </summary>
        /// <param name="other">Other instance.</param>
        /// <returns>True if equal.</returns>
        public bool Equals(DnsTraceResponseRecordQuery other)
        {
            // Casting to the base type makes the base comparison run on the versioned data alone.
            // The other instance is dereferenced for its fields, so a null argument is not handled
            // here.
            bool equal = base.Equals((BaseVersionedData)other)
                && string.Equals(_name, other._name)
                && _type.Equals(other._type)
                && _class.Equals(other._class);
            return equal;
        }

        /// <summary>
        ///     Compares this instance with another by Name.
        /// </summary>
        /// <param name="other">Other instance.</param>
        /// <returns>Comparison result.</returns>
        public int CompareTo(DnsTraceResponseRecordQuery other)
        {
            // Only Name is compared, ignoring case, so two queries differing only in type or class
            // sort as equal while Equals reports them as different. A null name sorts before any
            // non-null name.
            return string.Compare(_name, other._name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        ///     Fills the instance with random data.
        /// </summary>
        /// <param name="parameters">Randomize parameters.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Class is not randomized and keeps whatever value it already has, In for a new
            // instance.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // The randomize parameter offers the values 1, 5 and 2, so randomized data holds only
            // those three types unless the parameters replace them.
            _type = (AvailableDnsQueryType)RandomizeUtility.RandomUShort(parameters, RandomizeType);
            // The random lower case word of 6 to 12 letters gets ".net" appended, so a generated
            // name is 10 to 16 characters, for example "harbour.net"; it is set through Name and
            // so stays under the length limit.
            Name = string.Format(CultureInfo.InvariantCulture, "{0}.net", RandomizeUtility.RandomString(parameters, RandomizeName));
        }

        /// <summary>
        ///     Resets the instance to its defaults.
        /// </summary>
        public void Clear()
        {
            // Restores the same defaults as a new instance: class In, no name and type 0. Version
            // is left unchanged.
            _class = AvailableDnsTraceClass.In;
            _name = null;
            _type = default(AvailableDnsQueryType);
        }

        #endregion Public Methods
    }
}
