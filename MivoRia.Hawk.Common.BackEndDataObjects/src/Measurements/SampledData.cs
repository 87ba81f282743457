/*
 * Holds a sampling-scaled estimate in Value, with an optional unscaled value and an optional
 * standard error; RatioSampledMeasurement.GetCounterMetric builds one from its sampled figure, raw
 * figure and error. The object round-trips in two forms: a binary record whose base versioning
 * data comes first, and a fixed four-item JSON array led by the version. Each form's reader takes
 * fields in the same order its writer emits them, so a change to one side must be made to the
 * other. Randomize fills every field from the static parameters, leaving each nullable field
 * either set or empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// Sampled estimate with an optional unscaled value and standard error, stored in binary, JSON
    /// and data-contract form.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SampledData : BaseVersionedData, ICloneable, IComparable<SampledData>, IEquatable<SampledData>, IRandomize, IJsonReaderWriter
    {
        #region Constants

        public const byte CurrentVersionValue = 1;
        public const string ClassName = "SampledData";
        public const string RandomizeVersionKey = "SampledData.Version";
        public const string RandomizeHasOriginalValueKey = "SampledData.HasOriginalValue";
        public const string RandomizeHasStandardErrorKey = "SampledData.HasStandardError";
        public const string RandomizeStandardErrorKey = "SampledData.StandardError";
        public const string RandomizeOriginalValueKey = "SampledData.OriginalValue";
        public const string RandomizeValueKey = "SampledData.Value";

        #endregion

        #region Data memebers

        // ReSharper disable InconsistentNaming
        private const int JsonSizeV1 = 4;

        /// <summary>
        /// The version parameter holds only the current version value, so randomized instances
        /// always carry version 1.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);
        /// <summary>
        /// Drawn from three ones and a zero, so most random instances carry an original value.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasOriginalValue = new RandomizeParameter(RandomizeHasOriginalValueKey, new long[] { 1, 1, 1, 0 });
        /// <summary>
        /// The standard-error flag uses the same three-ones-and-a-zero draw as the original-value
        /// flag.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasStandardError = new RandomizeParameter(RandomizeHasStandardErrorKey, new long[] { 1, 1, 1, 0 });
        /// <summary>
        /// Standard error, original value and value are each drawn between bounds 1 and 10.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStandardError = new RandomizeParameter(RandomizeStandardErrorKey, 1, 10);
        private static readonly RandomizeParameter RandomizeOriginalValue = new RandomizeParameter(RandomizeOriginalValueKey, 1, 10);
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, 1, 10);

        /// <summary>
        /// Null means no error estimate exists; it becomes JSON null and is skipped in monitor
        /// output.
        /// </summary>
        private double? _standardError;
        /// <summary>
        /// Carries the unscaled figure, such as the raw ratio or percentage that
        /// RatioSampledMeasurement passes in.
        /// </summary>
        private double? _nonSampledValue;
        /// <summary>
        /// The scaled estimate; unlike the other two fields it is never empty.
        /// </summary>
        private double _value;

        #endregion

        #region Constructors

        public SampledData()
        {
        }

        /// <summary>
        /// Passes null as the unscaled value, so instances built here have none; on equal values
        /// they sort before instances that have one.
        /// </summary>
        public SampledData(double value, double? standardError, bool roundToInteger)
            : this(value, null, standardError, roundToInteger)
        {
        }

        public SampledData(double value, double? nonSampledValue, double? standardError, bool roundToInteger)
        {
            // Only the estimate is rounded; the unscaled value and standard error are stored
            // unchanged. Math.Round rounds halves to the even neighbour by default, so 2.5 becomes
            // 2 and 3.5 becomes 4.
            if (roundToInteger)
            {
                // Rounded to the nearest integer before being stored as a double: 2.6 becomes 3.
                _value = (int)Math.Round(value);
            }
            else
            {
                _value = value;
            }

            _nonSampledValue = nonSampledValue;
            _standardError = standardError;
        }

        /// <summary>
        /// Copies the three data fields one for one; Clone relies on this constructor.
        /// </summary>
        public SampledData(SampledData copyFrom)
        {
            _value = copyFrom._value;
            _nonSampledValue = copyFrom._nonSampledValue;
            _standardError = copyFrom._standardError;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Only StandardError and Value carry DataMember, so data-contract serialization leaves out
        /// NonSampledValue.
        /// </summary>
        [DataMember]
        public double? StandardError
        {
            get => _standardError;
            set => _standardError = value;
        }

        public double? NonSampledValue
        {
            get => _nonSampledValue;
            set => _nonSampledValue = value;
        }

        [DataMember]
        public double Value
        {
            get => _value;
            set => _value = value;
        }

        /// <summary>
        /// Supplies the version that the base class checks when versioned data is read or written.
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;
        #endregion

        #region Generic
        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }
        #endregion

        #region ICloneable
        public object Clone()
        {
            return (new SampledData(this));
        }
        #endregion

        #region IComparable
        public int CompareTo(object obj)
        {
            SampledData sampledObj = obj as SampledData;
            // Anything that is not a SampledData sorts before this one.
            return (null == sampledObj ? -1 : CompareTo(sampledObj));
        }

        /// <summary>
        /// Ordered by value; on ties an instance that has an unscaled value sorts after one that
        /// lacks it.
        /// </summary>
        public int CompareTo(SampledData other)
        {
            int ret = _value.CompareTo(other._value);
            if (0 == ret)
            {
                if (_nonSampledValue.HasValue)
                {
                    // When both sides have an unscaled value they are compared numerically: values
                    // 5 and 5 with unscaled values 3 and 4 give -1. The standard error never
                    // affects ordering.
                    ret = other._nonSampledValue.HasValue ? _nonSampledValue.Value.CompareTo(other._nonSampledValue.Value) : 1;
                }
                else
                {
                    ret = other._nonSampledValue.HasValue ? -1 : 0;
                }
            }
            return (ret);
        }
        #endregion

        #region Read/Write
        /// <summary>
        /// Field order here must match Read; both nullable fields use the same nullable encoding.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            // Base versioning data is written ahead of the fields, and Read calls base.Read first
            // to match.
            base.Write(writer);
            writer.Write(_value);
            // The same nullable encoding is read back by ReadNullable, so an empty field stays
            // empty rather than turning into 0.
            writer.WriteNullable(_nonSampledValue);
            writer.WriteNullable(_standardError);
            // The end-of-record marker is checked by ReadEndOfRecord in Read, which catches a
            // record whose field count does not match.
            writer.WriteEndOfRecord();
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            _value = reader.ReadDouble();
            reader.ReadNullable(out _nonSampledValue);
            reader.ReadNullable(out _standardError);
            reader.ReadEndOfRecord();
        }

        /// <summary>
        /// JSON form is a fixed four-item array of version, value, unscaled value and standard
        /// error, with JSON null standing in for a missing value.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            List<JsonObject> values = new List<JsonObject>(JsonSizeV1);
            byte ver = Version;
            // The version byte is widened to long because the JSON item is built from an integer.
            values.Add(new JsonObject((long)ver));
            values.Add(new JsonObject(_value));

            if (_nonSampledValue.HasValue)
            {
                values.Add(new JsonObject(_nonSampledValue.Value));
            }
            else
            {
                // An empty JsonObject keeps the slot filled, so the standard error always sits at
                // index 3 whether or not an unscaled value exists.
                values.Add(new JsonObject());
            }

            if (_standardError.HasValue)
            {
                values.Add(new JsonObject(_standardError.Value));
            }
            else
            {
                values.Add(new JsonObject());
            }

            writer = new JsonObject((IList<JsonObject>)values);
        }

        public void Read(JsonObject reader)
        {
            // The array must hold the four items Write produces before the positions below are
            // read.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> values = reader.ArrayObject;

            int index = 0;
            // The integer read from position 0 is narrowed to byte and assigned through the base
            // Version property.
            Version = (byte)values[index++].IntegerObject;
            _value = values[index++].FloatObject;
            JsonObject value = values[index++];
            // Testing IsNull keeps a missing value distinct from a stored 0.
            if (value.IsNull)
            {
                _nonSampledValue = null;
            }
            else
            {
                _nonSampledValue = value.FloatObject;
            }
            value = values[index++];
            if (value.IsNull)
            {
                _standardError = null;
            }
            else
            {
                _standardError = value.FloatObject;
            }
        }

        #endregion

        #region MonitorQuery
        public override string GetMonitorContent(MonitorFormat format)
        {
            // Rows for empty nullable fields are left out, so a table can have one, two or three
            // rows.
            HtmlWriter output = new HtmlWriter();

            // All three numbers are shown rounded to whole numbers with group separators.
            output.TableKeyValueRecord("Adjusted-Value", _value.ToString("N0"));

            if (_nonSampledValue.HasValue)
            {
                output.TableKeyValueRecord("Original-Value", _nonSampledValue.Value.ToString("N0"));
            }

            if (_standardError.HasValue)
            {
                // With N0 formatting, a small error such as 0.3 is shown as 0.
                output.TableKeyValueRecord("Standard-Error", _standardError.Value.ToString("N0"));
            }

            return (output.ToString());
        }
        #endregion

        #region IEquatable<SampledData>
        public bool Equals(SampledData other)
        {
            // Base data is compared first; the nullable fields are equal only when both have the
            // same value or both are empty.
            bool ret = (base.Equals(other)
                            && _standardError.Equals(other._standardError)
                            && _value.Equals(other._value)
                            && _nonSampledValue.Equals(other._nonSampledValue));
            return (ret);
        }
        #endregion

        #region IRandomize
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is drawn first, then the value, then each nullable field after its own
            // presence draw.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _value = RandomizeUtility.RandomDouble(parameters, RandomizeValue);

            // A false draw clears the field, so a repeat call cannot keep a value left by an
            // earlier one.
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
        #endregion
    }
}
