/*
 * Holds one sampled figure: an adjusted value, an optional non-sampled (original) value and an
 * optional standard error, plus a version byte kept by the base class. The same three fields
 * travel through three formats. Binary Write/Read append them after the base record and close with
 * an end-of-record marker. JSON uses a fixed four-slot array. An HTML key-value table serves
 * monitoring. Each Read must consume fields in exactly the order its Write emits them, or later
 * fields shift. Randomize fills every field from the caller's parameter dictionary, using the
 * static parameters whose keys are the public constants. Comparison orders by value, then by
 * non-sampled value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    public class SampledData : BaseVersionedData, ICloneable, IComparable<SampledData>, IEquatable<SampledData>, IRandomize, IJsonReaderWriter
    {
        /// <summary>
        /// Reported through CurrentVersion and passed to GetVersionParameters as the current
        /// version when randomize parameters are chosen per version.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        public const string ClassName = "SampledData";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeHasOriginalValueKey = ClassName + ".HasOriginalValue";
        public const string RandomizeHasStandardErrorKey = ClassName + ".HasStandardError";
        public const string RandomizeStandardErrorKey = ClassName + ".StandardError";
        public const string RandomizeOriginalValueKey = ClassName + ".OriginalValue";
        public const string RandomizeValueKey = ClassName + ".Value";

        /// <summary>
        /// Slot count of the version-1 JSON array (version, value, non-sampled value, standard
        /// error); Write sizes its list with it and Read passes it to ValidateArray before
        /// indexing.
        /// </summary>
        private const int JsonSizeV1 = 4;

        private double? _standardError;

        private double? _nonSampledValue;

        private double _value;

        #region Properties

        [DataMember]
        public double? StandardError { get => _standardError; set => _standardError = value; }

        /// <summary>
        /// Unlike Value and StandardError this property has no DataMember, so data-contract
        /// serialization leaves it out; the binary and JSON formats still carry it.
        /// </summary>
        public double? NonSampledValue { get => _nonSampledValue; set => _nonSampledValue = value; }

        [DataMember]
        public double Value { get => _value; set => _value = value; }

        public override byte CurrentVersion => CurrentVersionValue;
        #endregion Properties

        #region Constructor

        public SampledData()
            : base()
        {
        }

        /// <summary>
        /// Same as the four-argument constructor with no non-sampled value.
        /// </summary>
        public SampledData(double value, double? standardError, bool roundToInteger)
            : this(value, null, standardError, roundToInteger)
        {
        }

        public SampledData(double value, double? nonSampledValue, double? standardError, bool roundToInteger)
            : base()
        {
            if (roundToInteger)
            {
                // Math.Round uses round-half-to-even by default, so 2.5 becomes 2 and 3.5 becomes
                // 4; the int result is then stored back as a double.
                _value = (int)Math.Round(value);
            }
            else
            {
                _value = value;
            }

            _nonSampledValue = nonSampledValue;
            _standardError = standardError;
        }

        /// <summary>Copy constructor.</summary>
        /// <param name="copyFrom">Bean to copy from.</param>
        public SampledData(SampledData copyFrom)
            : base()
        {
            // Only these three fields are copied; the base part comes from its parameterless
            // constructor, not from copyFrom.
            _value = copyFrom._value;
            _nonSampledValue = copyFrom._nonSampledValue;
            _standardError = copyFrom._standardError;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Hands the shared helper this class's current version and version key, so the
            // caller's dictionary is matched to this class's version.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public object Clone()
        {
            return new SampledData(this);
        }

        public int CompareTo(object obj)
        {
            var e = obj as SampledData;
            // When the argument is not a SampledData, including null, this instance reports itself
            // as less than it.
            return e != null ? CompareTo(e) : -1;
        }

        public int CompareTo(SampledData other)
        {
            var result = _value.CompareTo(other._value);

            // If the values are equal, then sort by non-sampled value.
            if (result == 0)
            {
                // Ties on value are broken by the non-sampled value, with null first. At equal
                // values of 5, (5, null) against (5, 3) gives -1, (5, 3) against (5, null) gives
                // 1, and two nulls give 0. The standard error never takes part in ordering.
                if (_nonSampledValue != null)
                {
                    result = other._nonSampledValue != null ? _nonSampledValue.Value.CompareTo(other._nonSampledValue.Value) : 1;
                }
                else
                {
                    result = other._nonSampledValue != null ? -1 : 0;
                }
            }

            return result;
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // Order is base record, value, non-sampled value, standard error, end marker; Read
            // below depends on this exact sequence.
            writer.Write(_value);
            BinaryFileUtility.WriteNullable(writer, _nonSampledValue);
            BinaryFileUtility.WriteNullable(writer, _standardError);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Read the data.
        /// </summary>
        /// <param name="reader">A BinaryReader.</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            _value = reader.ReadDouble();
            // The nullable fields are read with the same helper pair used by Write, so null and
            // present values round-trip.
            BinaryFileUtility.ReadNullable(reader, out _nonSampledValue);
            BinaryFileUtility.ReadNullable(reader, out _standardError);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Write the data into Json object.
        /// </summary>
        /// <param name="writer">The JsonObject write to.</param>
        public void Write(out JsonObject writer)
        {
            var array = new List<JsonObject>(JsonSizeV1);
            var version = Version;
            array.Add(new JsonObject(version));
            array.Add(new JsonObject(_value));
            // A missing value becomes an empty JsonObject placeholder instead of being dropped, so
            // each field keeps its fixed slot and the array always has four entries.
            if (_nonSampledValue != null)
            {
                array.Add(new JsonObject(_nonSampledValue.Value));
            }
            else
            {
                array.Add(new JsonObject());
            }

            if (_standardError != null)
            {
                array.Add(new JsonObject(_standardError.Value));
            }
            else
            {
                array.Add(new JsonObject());
            }

            writer = new JsonObject(array);
        }

        /// <summary>
        /// Read the data from Json object.
        /// </summary>
        /// <param name="reader">The JsonObject read from.</param>
        public void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            var array = reader.ArrayObject;
            var arrayIndex = 0;
            // The first slot restores the version byte; the remaining slots are read by position
            // in the order Write produced them.
            Version = (byte)array[arrayIndex++].IntegerObject;
            _value = array[arrayIndex++].FloatObject;
            var fieldObject = array[arrayIndex++];
            // A null slot maps back to null; any other slot is read as a float.
            _nonSampledValue = fieldObject.IsNull ? (double?)null : fieldObject.FloatObject;
            fieldObject = array[arrayIndex++];
            _standardError = fieldObject.IsNull ? (double?)null : fieldObject.FloatObject;
        }

        public override string GetMonitorContent(MivoRia.Common.Interfaces.Core.MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // "N0" shows whole numbers with group separators in the current culture, e.g. 1234.6
            // shows as 1,235 under an English culture. The optional rows appear only when their
            // fields are set.
            writer.TableKeyValueRecord("Adjusted-Value", _value.ToString("N0"));
            if (_nonSampledValue != null)
            {
                writer.TableKeyValueRecord("Original-Value", _nonSampledValue.Value.ToString("N0"));
            }
            if (_standardError != null)
            {
                writer.TableKeyValueRecord("Standard-Error", _standardError.Value.ToString("N0"));
            }
            return writer.ToString();
        }

        /// <summary>Checks if the current object equals another object.</summary>
        /// <param name="other">The other object to compare to.</param>
        /// <returns>True for the mentioned case.</returns>
        public bool Equals(SampledData other)
        {
            // Nullable Equals treats two nulls as equal and a null as unequal to any value.
            // Double.Equals treats NaN as equal to NaN, unlike the == operator.
            var result =
                base.Equals(other)
                && _standardError.Equals(other._standardError)
                && _value.Equals(other._value)
                && _nonSampledValue.Equals(other._nonSampledValue);

            return result;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _value = RandomizeUtility.RandomDouble(parameters, RandomizeValue);
            // Each optional field is gated by its own boolean draw, and a false draw sets the
            // field to null, so no earlier value survives a randomize.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasOriginalValue))
            {
                _nonSampledValue = RandomizeUtility.RandomDouble(parameters, RandomizeOriginalValue);
            }
            else
            {
                _nonSampledValue = null;
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasStandardError))
            {
                _standardError = RandomizeUtility.RandomDouble(parameters, RandomizeStandardError);
            }
            else 
            {
                _standardError = null;
            }
        }

        #endregion Constructor

        #region Memebers
        /// <summary>
        /// Defaults passed to RandomizeUtility by Randomize; each one carries the matching public
        /// key constant.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeHasOriginalValue =
            new RandomizeParameter(RandomizeHasOriginalValueKey, 1, 1, 1, 0);
        private static readonly RandomizeParameter RandomizeHasStandardError =
            new RandomizeParameter(RandomizeHasStandardErrorKey, 1, 1, 1, 0);
        private static readonly RandomizeParameter RandomizeStandardError =
            new RandomizeParameter(RandomizeStandardErrorKey, 1, 10);
        private static readonly RandomizeParameter RandomizeOriginalValue =
            new RandomizeParameter(RandomizeOriginalValueKey, 1, 10);
        private static readonly RandomizeParameter RandomizeValue =
            new RandomizeParameter(RandomizeValueKey, 1, 10);

        #endregion Memebers
    }
}
