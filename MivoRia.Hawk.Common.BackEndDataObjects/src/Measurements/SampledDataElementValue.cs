/*
 * Wraps one SampledData as a data element value, where a missing value means IsNull. Binary output
 * writes the base record, then the object, then an end-of-record marker, and reading mirrors that
 * order. JSON output is an empty object when there is no value and otherwise delegates to the
 * value itself. Reading JSON clears the value for a null reader and otherwise fills the existing
 * value or a new one. Randomizing, the monitor HTML and the generic GetValue/SetValue accessors
 * all work on that same single field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    public class SampledDataElementValue : BaseDataElementValue, IEquatable<SampledDataElementValue>
	{
		#region Constants
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "SampledDataElementValue";
        public const string RandomizeVersionKey = "SampledDataElementValue.Version";
        public const string RandomizeIsNullKey = "SampledDataElementValue.IsNull";
        #endregion

		#region Data Members
        /// <summary>
        /// The only state of this class; null is the IsNull case and is written as an empty JSON
        /// object.
        /// </summary>
        private SampledData _value;

        // ReSharper disable InconsistentNaming
        private const int JsonSizeV1 = 2;

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);
        #endregion

		#region Properties
        [DataMember]
        public SampledData ValueSampled
        {
            get => _value;
            set => _value = value;
        }

        public override byte CurrentVersion => CurrentVersionValue;
		
		public override bool IsNull => (null == _value);
		
		public SampledData Measurement => _value;
        #endregion

		#region CTB
		public SampledDataElementValue()
        {

        }

        [SuppressMessage("Microsoft.Usage", "CA2214")]
        public SampledDataElementValue(object value)
        {
            // Delegates to SetValue, so construction follows the same type rule as later
            // assignments.
            SetValue(value);
        }

        public SampledDataElementValue(SampledData value)
        {
            _value = value;
        }

        public SampledDataElementValue(SampledDataElementValue copyFrom) : base(copyFrom)
        {
            if (null != copyFrom._value)
            {
                // A new SampledData is built from the source, so the copy does not hold the same
                // instance; a null source stays null.
                _value = new SampledData(copyFrom._value);
            }
        }
        #endregion
		
        #region Generic Methods
        /// <summary>
        /// Applies only this class's version key to the given parameters for the requested version.
        /// </summary>
        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }
        #endregion

        #region Object Methods
        public override object Clone()
        {
            return new SampledDataElementValue(this);
        }
        #endregion

        #region IBinaryReaderWriter Members
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // Writes the object and then the end-of-record marker; Read(BinaryReader) consumes
            // them in the same order.
            writer.WriteObject(_value);
            writer.WriteEndOfRecord();
		}

        public override void Write(out JsonObject writer)
        {
            if (null == _value)
            {
                writer = new JsonObject();
            }
            else
            {
                _value.Write(out writer);
            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            reader.ReadObject(ref _value, false);
            reader.ReadEndOfRecord();
        }

        public override void Read(JsonObject reader)
        {
            if (reader.IsNull)
            {
                _value = null;
            }
            else
            {
                // An existing value is reused and overwritten by the read; a new one is created
                // only when none is present.
                if (null == _value)
                {
                    _value = new SampledData();
                }
                _value.Read(reader);
            }
        }
        
        public bool Equals(SampledDataElementValue other)
        {
            // Equal only when the base state and the wrapped values both match.
            bool ret = (
                base.Equals(other) 
                && ObjectUtility.Equals(_value, other._value)
                );
            return ret;
        }
        #endregion

        #region IRandomize Members
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // Cleared first so that a null draw does not keep the previous value; otherwise a
            // random SampledData is generated from the same parameters.
            _value = null;
            bool isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (!isNull)
            {
                _value = RandomizeUtility.RandomizeObject<SampledData>(parameters);
            }
        }
        #endregion

        #region IMonitorQuery Members
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter output = new HtmlWriter();

            if (null != _value)
            {
                output.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _value));
            }
            else
            {
                // A non-breaking space keeps the table cell present when there is no value.
                output.Td("&nbsp;");
            }

            return output.ToString();
        }
        #endregion

        #region IDataElement Methods
        public override object GetValue()
        {
            return _value;
        }
        
        public override void SetValue(object value)
        {
            // Arguments that are not SampledData become null rather than throwing, which makes
            // IsNull true.
            _value = value as SampledData;
        }
        #endregion
    }
}
