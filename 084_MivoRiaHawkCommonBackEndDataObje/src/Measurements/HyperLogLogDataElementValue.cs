/*
 * Wraps a HyperLogLogMeasurement so it can move through the same binary, JSON, equality,
 * randomization and monitor paths as other data element values. Each serializer handles the base
 * class fields first and then the single measurement, so each reader must consume data in the same
 * order its writer produced it. SetValue accepts either a ready measurement or a raw HyperLogLog,
 * which it wraps. Any other type is ignored and the current value stays. The element counts as
 * null whenever no measurement is held.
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
    [Serializable]
    [DataContract]
    public class HyperLogLogDataElementValue : BaseDataElementValue, IEquatable<HyperLogLogDataElementValue>
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "HyperLogLogDataElementValue";

        public HyperLogLogMeasurement HyperLogLogValue { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;

        public override bool IsNull => HyperLogLogValue == null;

        public HyperLogLogDataElementValue()
        {
        }

        public HyperLogLogDataElementValue(object value)
        {
            SetValue(value);
        }

        /// <summary>
        /// Only the reference is assigned, so the clone and the source share one measurement
        /// object, and aggregating into one changes what the other reports.
        /// </summary>
        public HyperLogLogDataElementValue(HyperLogLogDataElementValue copyFrom) : base(copyFrom)
        {
            HyperLogLogValue = copyFrom.HyperLogLogValue;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public override object Clone() => new HyperLogLogDataElementValue(this);

        public override void Write(BinaryWriter writer)
        {
            // The order is base fields, then the measurement, then the end-of-record marker.
            // Read(BinaryReader) depends on exactly this order.
            base.Write(writer);
            BinaryFileUtility.WriteObject(writer, HyperLogLogValue);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Write(out JsonObject w)
        {
            var d = new Dictionary<string, JsonObject>();
            Write(d);
            w = new JsonObject(d);
        }

        public override void Write(IDictionary<string, JsonObject> w)
        {
            // The key-casing flag must match the false passed in Read(IDictionary) so that keys
            // written here are found again.
            base.WriteWithKeyCasing(w, false);
            w[JsonKeyHyperLogLogValue] = JsonObject.ConvertObjectToJsonObject(HyperLogLogValue);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // A property cannot be passed by ref, so the current value goes through a local and is
            // stored back after reading.
            var hyperLogLogValue = HyperLogLogValue;
            BinaryFileUtility.ReadObject(reader, ref hyperLogLogValue);
            HyperLogLogValue = hyperLogLogValue;
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override void Read(JsonObject r)
        {
            // Resetting first means a null or non-dictionary input leaves the element null instead
            // of keeping a stale measurement.
            HyperLogLogValue = null;
            if (r?.IsDictionary ?? false)
                Read(r.DictionaryObject);
        }

        public override void Read(IDictionary<string, JsonObject> r)
        {
            base.ReadWithKeyCasing(r, false);
            JsonObject o;
            // When the key is absent, the existing measurement is kept. Only Read(JsonObject)
            // clears it beforehand.
            if (r.TryGetValue(JsonKeyHyperLogLogValue, out o))
            {
                HyperLogLogMeasurement hyperLogLogValue = null;
                JsonObject.ConvertJsonObjectToObject(o, ref hyperLogLogValue);
                HyperLogLogValue = hyperLogLogValue;
            }
        }

        public bool Equals(HyperLogLogDataElementValue other)
        {
            return base.Equals(other)
                   && ObjectUtility.Equals(HyperLogLogValue, other.HyperLogLogValue);
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version falls back to CurrentVersionValue through RandomizeVersion unless the
            // parameters override it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (!isNull)
                HyperLogLogValue = RandomizeUtility.RandomizeObject<HyperLogLogMeasurement>(parameters);
            else
                HyperLogLogValue = null;
        }

        /// <summary>
        /// A null measurement still produces a table cell, just an empty one.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format) => HtmlUtility.Td(HyperLogLogValue != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, HyperLogLogValue) : "");

        public override object GetValue() => HyperLogLogValue;

        public override void SetValue(object value)
        {
            // A HyperLogLogMeasurement is stored by reference. A bare HyperLogLog is wrapped,
            // leaving the measurement at its field-default threshold of 128.
            if (value is HyperLogLogMeasurement)
            {
                HyperLogLogValue = (HyperLogLogMeasurement)value;
            }
            else if (value is HyperLogLog)
            {
                HyperLogLogValue = new HyperLogLogMeasurement((HyperLogLog)value);
            }
        }

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);
        public const string RandomizeVersionKey = "HyperLogLogDataElementValue.Version";
        public const string RandomizeIsNullKey = "HyperLogLogDataElementValue.IsNull";
        private const int JsonSizeV1 = 2;
        private const string JsonKeyHyperLogLogValue = "h";
    }
}
