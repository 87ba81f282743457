/*
 * Wraps one SampledData measurement as a data element value, treated as null whenever no
 * measurement is held, and carries it through binary and JSON serialization, random test
 * generation and monitor HTML output. Binary Write and Read mirror each other: base fields first,
 * then the SampledData object, then an end-of-record marker, so changing one side means changing
 * the other. The JSON form is the measurement's own object. The copy constructor, and so Clone,
 * build a new SampledData from the source's rather than reusing the source's reference.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Collections.Generic;

using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.Randomize;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    public class SampledDataElementValue : BaseDataElementValue, IEquatable<SampledDataElementValue>
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "SampledDataElementValue";
        public const string RandomizeVersionKey = "SampledDataElementValue.Version";
        public const string RandomizeIsNullKey = "SampledDataElementValue.IsNull";
        private const int JsonSizeV1 = 2;

        /// <summary>
        /// The version is only ever drawn from a list holding the current version, 1.
        /// </summary>
        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(SampledDataElementValue.RandomizeVersionKey, new long[]{SampledDataElementValue.CurrentVersionValue});
        static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(SampledDataElementValue.RandomizeIsNullKey);

        [DataMember]
        public SampledData ValueSampled { get; set; }

        public override byte CurrentVersion
        {
            get { return SampledDataElementValue.CurrentVersionValue; }
        }

        public override bool IsNull
        {
            // Nullness is derived from the measurement alone, so setting ValueSampled to null is
            // enough to make the element null.
            get { return (this.ValueSampled == null); }
        }

        public SampledData Measurement
        {
            get { return ValueSampled; }
        }

        public SampledDataElementValue() : base()
        {
        }

	    public SampledDataElementValue(object value) : base()
	    {
		    // SetValue casts with "as", so an object that is not a SampledData leaves the value
		    // null instead of throwing.
		    SetValue(value);
	    }

        public SampledDataElementValue(SampledData value) : base()
        {
            ValueSampled = value;
        }

        public SampledDataElementValue(SampledDataElementValue copyFrom) : base(copyFrom)
        {
            // A null measurement in the source is left null here rather than becoming an empty
            // SampledData.
            if (copyFrom.ValueSampled != null)
                ValueSampled = new SampledData(copyFrom.ValueSampled);
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Version filtering is handed to the shared utility, keyed by this class's current
            // version and version parameter key.
            return RandomizeUtility.GetVersionParameters(version, parameters, SampledDataElementValue.CurrentVersionValue, SampledDataElementValue.RandomizeVersionKey);
        }

        public override object Clone()
        {
            return new SampledDataElementValue(this);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            BinaryFileUtility.WriteObject(writer, this.ValueSampled);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Write(out JsonObject writer)
        {
            // A null measurement is written as an empty JsonObject, not as a JSON null.
            if (ValueSampled == null)
                writer = new JsonObject();
            else
                ValueSampled.Write(out writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // A property cannot be passed by ref, so the current measurement goes through a local
            // and is assigned back after the read.
            SampledData val = ValueSampled;
            BinaryFileUtility.ReadObject<SampledData>(reader, ref val, false);
            ValueSampled = val;
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override void Read(JsonObject reader)
        {
            // A JSON null clears the measurement; otherwise an existing instance is reused and
            // filled, or a new one is created first.
            if (reader.IsNull)
            {
                ValueSampled = null;
            }
            else
            {
                if (ValueSampled == null)
                    ValueSampled = new SampledData();
                ValueSampled.Read(reader);
            }
        }

        public bool Equals(SampledDataElementValue other)
        {
            // The measurement is compared through ObjectUtility.Equals after the base fields
            // match.
            bool ret = base.Equals(other) &&
                    ObjectUtility.Equals(this.ValueSampled, other.ValueSampled);
            return(ret);
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn first, and the measurement is cleared before the null coin
            // toss, so a "null" outcome leaves no earlier value behind.
            this.Version = RandomizeUtility.RandomByte(parameters, SampledDataElementValue.RandomizeVersion);
            this.ValueSampled = null;

            bool isnull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (!isnull)
                this.ValueSampled = RandomizeUtility.RandomizeObject<SampledData>(parameters);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter hw = new HtmlWriter();
            // A non-breaking space keeps an empty table cell in place when there is no
            // measurement.
            if (ValueSampled != null)
                hw.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, ValueSampled));
            else
                hw.Td("&nbsp;");
            return hw.ToString();
        }

        public override object GetValue()
        {
            return ValueSampled;
        }

        public override void SetValue(object value)
        {
            // Any value that is not a SampledData, including null, clears the measurement.
            ValueSampled = value as SampledData;
        }
    }
}
