/*
 * Holds one custom metric as an integer id with a double value, serialized in binary, as a
 * three-element JSON array and as a keyed JSON dictionary. The inherited Version sets the
 * precision: version 1 handles the value as a 4-byte float in the binary and dictionary forms, and
 * later versions keep the full double. The front-end properties expose the same field with NaN and
 * infinities replaced by finite numbers. Randomize picks the version first, so the value it draws
 * matches that version's precision.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Chart;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Core.BackEnd;
using MivoRia.Common.Interfaces.Core.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [CPDataContract((ushort)TestDataElementType.CustomMetric)]
    [DataContract]
    [Serializable]
    public class SyntheticNodeCustomTestDataElementMetric : BaseVersionedData,
                                                            IBinaryReaderWriter,
                                                            ICloneable,
                                                            IComparable<SyntheticNodeCustomTestDataElementMetric>,
                                                            IEquatable<SyntheticNodeCustomTestDataElementMetric>,
                                                            IKey,
                                                            IJsonReaderWriterDictionary
    {
        #region Constants
        
        public const          byte CurrentVersionValue            = 2;
        
        public const string ClassName                    = "SyntheticNodeCustomTestDataElementMetric";
        public const string RandomizeVersionKey          = "SyntheticNodeCustomTestDataElementMetric.Version";
        public const string RandomizeIdKey               = "SyntheticNodeCustomTestDataElementMetric.Id";
        public const string RandomizeValueKey            = "SyntheticNodeCustomTestDataElementMetric.Value";
        public const string RandomizeValueCastToIntKey   = "SyntheticNodeCustomTestDataElementMetric.CastValueToInt";
        
        /// <summary>
        /// Array form holds version, id and value.
        /// </summary>
        private const int    JsonSizeV1          = 3;
        
        private const string JsonKeyId           = "I";
        private const string JsonKeyValue        = "VA";
        
        private const byte   ByteKeyId           = 1;
        private const byte   ByteKeyValue        = 2;

        /// <summary>
        /// Version whose binary and dictionary forms hold the value as a float instead of a double.
        /// </summary>
        private const byte   VersionWithOnlyFloat = 1;
        
        #endregion

        #region Properties

        [CPMember(ByteKeyId, JsonKey = JsonKeyId)]          [DataMember] public int    Id      { get { return _id; } set { _id = value; } }
        [CPMember(ByteKeyValue, JsonKey = JsonKeyValue)] [IgnoreDataMember] public double Value { get { return _value; } set { _value = value; } }
        /// <summary>
        /// Serialized as "Value": NaN becomes 0, and positive or negative infinity becomes
        /// float.MaxValue or float.MinValue; finite values are narrowed to float.
        /// </summary>
        [DataMember(Name = "Value")]
        public float ValueForFrontEnd
        {
            get => double.IsNaN(_value) ? 0f :
                    _value == double.PositiveInfinity ? float.MaxValue :
                    _value == double.NegativeInfinity ? float.MinValue :
                    (float) _value;
            set => Value = value;
        }
        /// <summary>
        /// Serialized as "ValueDouble", with the same NaN and infinity replacements using double
        /// bounds and no narrowing.
        /// </summary>
        [DataMember(Name = "ValueDouble")]
        public double ValueDoubleForFrontEnd
        {
            get => double.IsNaN(_value) ? 0d :
                    _value == double.PositiveInfinity ? double.MaxValue :
                    _value == double.NegativeInfinity ? double.MinValue :
                    _value;
            set => Value = value;
        }

        #endregion
        
        #region BaseVersionedData

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        #endregion

        #region IKey

        public object Key
        {
            get { return _id; }
        }

        #endregion

        #region Randomize

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Version is drawn from the two supported values, the id from 1 to 1000 and the value from
        /// 0 to 1,000,000.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion           = new RandomizeParameter(RandomizeVersionKey, new long[] { VersionWithOnlyFloat, CurrentVersionValue });
        private static readonly RandomizeParameter RandomizeId                = new RandomizeParameter(RandomizeIdKey, 1, 1000);
        private static readonly RandomizeParameter RandomizeValue             = new RandomizeParameter(RandomizeValueKey, 0, 1000000);
        private static readonly RandomizeParameter RandomizeValueCastToInt    = FalseBooleanRandomizeParameter.Instance;
        #endregion
        
        #region Constructor

        public SyntheticNodeCustomTestDataElementMetric()
        {
        }                     

        public SyntheticNodeCustomTestDataElementMetric(int id, double value) : this()
        {
            _id    = id;
            _value = value;
        }                     

        public SyntheticNodeCustomTestDataElementMetric(SyntheticNodeCustomTestDataElementMetric copyFrom)
            :
            base(copyFrom)
        {
            _id    = copyFrom._id;
            _value = copyFrom._value;
        }

        #endregion
        
        #region IComparable<SyntheticNodeCustomTestDataElementMetric>
        
        /// <summary>
        /// Orders by id, then by exact value; unlike Equals there is no tolerance, so two equal
        /// metrics can still compare as non-zero.
        /// </summary>
        public int CompareTo(SyntheticNodeCustomTestDataElementMetric other)
        {
            var returnMe  = _id.CompareTo(other._id);
            if (returnMe == 0) returnMe = _value.CompareTo(other._value);
            return returnMe;
        }

        #endregion
        #region IBinaryReaderWriter
        
        /// <summary>
        /// Version 1 writes a 4-byte float and any other version an 8-byte double; Read picks the
        /// width from the Version left after base.Read.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_id);
            if (Version == VersionWithOnlyFloat) writer.Write((float)_value);
            else writer.Write(_value);
        }
        
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            _id    = reader.ReadInt32();
            if (Version == VersionWithOnlyFloat) _value = reader.ReadSingle();
            else _value = reader.ReadDouble();
        }
        
        #endregion
        
        #region IJsonReaderWriter

        /// <summary>
        /// The array form is [Version, id, value], and the value is written as a double whatever
        /// the version.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            List<JsonObject> list = new List<JsonObject>(JsonSizeV1);
            list.Add(new JsonObject(Version));
            list.Add(new JsonObject(_id));
            list.Add(new JsonObject(_value));
            writer = new JsonObject(list);
        }
        
        public void Read(JsonObject reader)
        {
            // The array is checked against the three-element size before the elements are read in
            // Write's order.
            reader.ValidateArray(JsonSizeV1);
            var list = reader.ArrayObject;
            int index = 0;
            Version = (byte)list[index++].IntegerObject;
            _id    = (int)list[index++].IntegerObject;
            _value = list[index++].FloatObject;
        }
        
        /// <summary>
        /// Written under "I" and "VA" after the base fields; the double is written even for version
        /// 1.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            writer[JsonKeyId] = new JsonObject(_id);
            writer[JsonKeyValue] = new JsonObject(_value);
        }
        /// <summary>
        /// Missing keys default to 0; for version 1, a stored 1.23456789 comes back through
        /// GetFloat at float precision.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            JsonDeserializer deserializer = new JsonDeserializer(reader);
            _id = deserializer.GetInt(JsonKeyId, 0);
            if (Version == VersionWithOnlyFloat) _value = deserializer.GetFloat(JsonKeyValue, 0f);
            else _value = deserializer.GetDouble(JsonKeyValue, 0D);
        }
        #endregion

        #region IMonitor
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.
                Table().
                Tr().Th("ID").Th("Value").TrEnd();
            return writer.ToString();
        }
        /// <summary>
        /// Writes one table row; the value is shown with three decimals in the invariant culture,
        /// so 2.5 shows as 2.500.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.
                Tr().Td(_id).Td(_value.ToString("f3", CultureInfo.InvariantCulture)).TrEnd();
            return writer.ToString();
        }
        #endregion
        #region ICloneable

        public virtual object Clone()
        {
            return new SyntheticNodeCustomTestDataElementMetric(this);
        }

        #endregion

        #region IEquatable<SyntheticNodeCustomTestDataElementMetric>
        
        /// <summary>
        /// Values within an absolute 0.00001 count as equal, so 1.0 matches 1.000005 but not
        /// 1.00002; NaN never matches, because the difference is NaN.
        /// </summary>
        public bool Equals(SyntheticNodeCustomTestDataElementMetric other)
        {
            bool returnMe = base.Equals(other) && _id.Equals(other._id) && Math.Abs(_value - other._value) < 0.00001;
            return returnMe;
        }
        
        #endregion

        #region IRandomize

        /// <summary>
        /// After the version-dependent draw, a true cast flag truncates the value toward zero, so
        /// 123.7 becomes 123.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _id   = RandomizeUtility.RandomInt(parameters, RandomizeId);
            if(Version == VersionWithOnlyFloat) _value = RandomizeUtility.RandomFloat(parameters, RandomizeValue);
            else _value = RandomizeUtility.RandomDouble(parameters, RandomizeValue);
            

            if (RandomizeUtility.RandomBoolean(RandomizeValueCastToIntKey, parameters, RandomizeValueCastToInt))
                _value = (int)_value;
        }
        
        #endregion

        #region Member Instances

        private int    _id;
        private double _value;

        #endregion
    }
}
