/*
 * Holds one custom test data element: an integer id and a numeric value whose precision depends on
 * the version. Version 1 stores the value as a 32-bit float in binary and reads it as a float from
 * dictionary JSON, while version 2 uses a double. The element can be written as binary, as a JSON
 * array and as a keyed JSON dictionary. Data-contract properties give the front end finite numbers
 * in place of NaN and infinities. Id serves as the key, CompareTo orders by id and then value, and
 * Equals allows a small tolerance on the value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable, CPDataContract(64)]
    [DataContract]
    public class SyntheticNodeCustomTestDataElementMetric : BaseVersionedData, IBinaryReaderWriter, ICloneable, IComparable<SyntheticNodeCustomTestDataElementMetric>, IEquatable<SyntheticNodeCustomTestDataElementMetric>, IKey, IJsonReaderWriter, IJsonReaderWriterDictionary, IRandomize
    {
        #region CODE ANALYSIS

        /// <summary>
        /// Version 2 selects the 8-byte double encoding in Write, Read and the dictionary Read, and
        /// version 1 selects the 4-byte single.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        public const string ClassName = "SyntheticNodeCustomTestDataElementMetric";

        public const string RandomizeVersionKey = ClassName + ".Version";

        public const string RandomizeIdKey = ClassName + ".Id";

        public const string RandomizeValueKey = ClassName + ".Value";

        public const string RandomizeValueCastToIntKey = ClassName + ".CastValueToInt";

        /// <summary>
        /// Lists version 1 and CurrentVersionValue, the two encodings the read and write methods
        /// branch on.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { 1, CurrentVersionValue });

        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, 0, 1000000);

        private static readonly RandomizeParameter RandomizeValueCastToInt = FalseBooleanRandomizeParameter.Instance;

        #endregion

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        #region JSON

        /// <summary>
        /// The array form has three entries: version, id, value.
        /// </summary>
        private const int JsonSizeV1 = 3;
        private const string JsonKeyId = "I";
        private const string JsonKeyValue = "VA";

        private const byte ByteKeyId = 1;
        private const byte ByteKeyValue = 2;

        #endregion

        #region Members

        private int _id;

        [CPMember(ByteKeyId, JsonKey = JsonKeyId)]
        [DataMember]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private double _value;

        /// <summary>
        /// Left out of data-contract output; the front end gets the value through ValueForFrontEnd
        /// as "Value" and ValueDoubleForFrontEnd as "ValueDouble".
        /// </summary>
        [CPMember(ByteKeyValue, JsonKey = JsonKeyValue)]
        [IgnoreDataMember]
        public double Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// NaN maps to 0, positive infinity to Single.MaxValue and negative infinity to
        /// Single.MinValue. A finite double beyond float range, e.g. 1e40, still casts to infinity.
        /// </summary>
        [DataMember(Name = "Value", IsRequired = false)]
        public float ValueForFrontEnd
        {
            get
            {
                if (double.IsNaN(_value))
                    return default(float);
                if (Double.PositiveInfinity == _value)
                    return Single.MaxValue;
                if (Double.NegativeInfinity == _value)
                    return Single.MinValue;

                return (float)_value;
            }

            set
            {
                Value = value;
            }
        }

        /// <summary>
        /// Same mapping as ValueForFrontEnd but to the Double bounds; finite values pass through
        /// unchanged.
        /// </summary>
        [DataMember(Name = "ValueDouble", IsRequired = false)]
        public double ValueDoubleForFrontEnd
        {
            get
            {
                if (double.IsNaN(_value))
                    return default(double);
                if (Double.PositiveInfinity == _value)
                    return Double.MaxValue;
                if (Double.NegativeInfinity == _value)
                    return Double.MinValue;

                return _value;
            }

            set
            {
                Value = value;
            }
        }

        /// <summary>
        /// Boxes the id for the IKey contract, so two elements with the same id share a key
        /// whatever their values.
        /// </summary>
        public object Key
        {
            get
            {
                return _id;
            }
        }

        #endregion

        #region Ctor

        public SyntheticNodeCustomTestDataElementMetric()
        {

        }

        public SyntheticNodeCustomTestDataElementMetric(int id, double value)
        {
            _id = id;
            _value = value;
        }

        public SyntheticNodeCustomTestDataElementMetric(SyntheticNodeCustomTestDataElementMetric copyFrom)
            :
            base(copyFrom)
        {
            _id = copyFrom._id;
            _value = copyFrom._value;
        }

        #endregion

        #region GetVersionParameters

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region CompareTo

        /// <summary>
        /// Orders by id first and uses the value only to break ties, e.g. (1, 5.0) sorts before (2,
        /// 0.0) and (3, 1.5) before (3, 2.5). Double.CompareTo places NaN below every number.
        /// </summary>
        public int CompareTo(SyntheticNodeCustomTestDataElementMetric other)
        {
            int result = _id.CompareTo(other._id);
            if (0 == result)
                result = _value.CompareTo(other._value);

            return result;
        }

        #endregion

        #region Binary Write/Read

        /// <summary>
        /// Version 1 narrows the value to a 4-byte single, e.g. 0.1 comes back as about
        /// 0.100000001. Write and Read must see the same Version for the stream to line up.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_id);
            if (1 == Version)
            {
                writer.Write((float)_value);
            }
            else
            {
                writer.Write(_value);
            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            _id = reader.ReadInt32();
            if (1 == Version)
            {
                _value = reader.ReadSingle();
            }
            else
            {
                _value = reader.ReadDouble();
            }
        }

        #endregion

        #region JSON Write/Read

        /// <summary>
        /// The array form has no version branch and always carries the full _value.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            List<JsonObject> jsonObjects = new List<JsonObject>(JsonSizeV1);
            jsonObjects.Add(new JsonObject(Version));
            jsonObjects.Add(new JsonObject(_id));
            jsonObjects.Add(new JsonObject(_value));
            writer = new JsonObject(jsonObjects);
        }

        /// <summary>
        /// Reads the same three positions Write produces, after ValidateArray is given the expected
        /// size.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> jsonArray = reader.ArrayObject;

            int index = 0;
            Version = (byte)jsonArray[index++].IntegerObject;
            _id = (int)jsonArray[index++].IntegerObject;
            _value = jsonArray[index++].FloatObject;
        }

        /// <summary>
        /// Adds the id and value under "I" and "VA" to the base fields. The value is written at
        /// full precision, and the matching Read narrows it for version 1.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            writer[JsonKeyId] = new JsonObject(_id);
            writer[JsonKeyValue] = new JsonObject(_value);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);

            JsonDeserializer dr = new JsonDeserializer(reader);
            _id = dr.GetInt(JsonKeyId);
            if (1 == Version)
            {
                _value = dr.GetFloat(JsonKeyValue);
            }
            else
            {
                _value = dr.GetDouble(JsonKeyValue);
            }
        }


        #endregion

        #region GetMonitorHeader, GetMonitorContent

        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter result = new HtmlWriter();
            result.Table()
                .Tr().Th("ID").Th("Value").TrEnd();
            return result.ToString();
        }

        /// <summary>
        /// Emits one table row with the value to three decimals in the invariant culture, e.g. 2.5
        /// becomes "2.500"; GetMonitorHeader supplies the opening table and column headings.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter result = new HtmlWriter();
            result.Tr()
                .Td(_id)
                .Td(_value.ToString("f3", CultureInfo.InvariantCulture))
                .TrEnd();
            return result.ToString();
        }

        #endregion

        #region ICloneable, IEquatable

        public virtual object Clone()
        {
            return new SyntheticNodeCustomTestDataElementMetric(this);
        }

        /// <summary>
        /// Values within 0.00001 count as equal, e.g. 1.000004 and 1.000001. A NaN value never
        /// matches because the difference is NaN and the comparison is false.
        /// </summary>
        public bool Equals(SyntheticNodeCustomTestDataElementMetric other)
        {
            const double epsilonTest = 0.00001;
            bool result =
                base.Equals(other)
                && _id.Equals(other._id)
                && (Math.Abs(_value - other._value) < epsilonTest);
            return result;
        }

        #endregion

        #region Randomize

        /// <summary>
        /// Version is drawn first because it decides whether the value is drawn as a float or a
        /// double.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Base data not needed for monitor group aggregation and will only increase package size 
            // Version is due to aggregation on same server
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            if (1 == Version)
            {
                _value = RandomizeUtility.RandomFloat(parameters, RandomizeValue);
            }
            else
            {
                _value = RandomizeUtility.RandomDouble(parameters, RandomizeValue);
            }
            // The Int32 cast truncates toward zero, e.g. 12.9 becomes 12.
            if (RandomizeUtility.RandomBoolean(RandomizeValueCastToIntKey, parameters, RandomizeValueCastToInt))
            {
                _value = (Int32)_value;
            }
        }

        #endregion
    }
}
