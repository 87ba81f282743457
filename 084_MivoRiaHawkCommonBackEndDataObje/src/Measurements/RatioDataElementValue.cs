/*
 * Wraps an optional RatioData as a data element value, with versioned binary and JSON
 * serialization, deep cloning, equality, random generation for tests and an HTML table cell for
 * monitoring. The binary path writes the base fields, then the ratio, then an end-of-record
 * marker, and reading must consume them in that same order. The JSON form is a two-entry array
 * holding the version and then the ratio. Randomize picks a version and then uses a random boolean
 * to decide whether a ratio is generated at all.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable()]
    [DataContract()]
    public class RatioDataElementValue : BaseDataElementValue, IEquatable<RatioDataElementValue>
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "RatioDataElementValue";

        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeIsNullKey = ClassName + ".IsNull";
        
        /// <summary>
        /// Entry count of the JSON array: index 0 is the version and index 1 is the ratio.
        /// Read(JsonObject) validates against this size.
        /// </summary>
        private const int JsonSizeV1 = 2;
        
        private RatioData _value;

        [DataMember()]
        public RatioData ValueRatio
        {
            get => _value;
            set => _value = value;
        }

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Counts as null both when no ratio is set and when its denominator is zero. For example,
        /// a ratio of 3/0 reports IsNull even though _value is not null.
        /// </summary>
        public override bool IsNull => 0d == (_value?.Denominator ?? 0d);

        public RatioDataElementValue()
        {
            return;
        }

        /// <summary>
        /// SetValue uses an "as" cast, so an argument that is not a RatioData leaves the value null
        /// instead of throwing.
        /// </summary>
        public RatioDataElementValue(object value)
        {
            SetValue(value);
        }

        public RatioDataElementValue(RatioData value)
        {
            _value = value;
            return;
        }

        public RatioDataElementValue(RatioDataElementValue copyFrom): base(copyFrom)
        {
            // Copies the ratio so that the clone and the source do not share one RatioData
            // instance. A null source value stays null.
            if (null != copyFrom._value)
                _value = new RatioData(copyFrom._value);
            return;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public override object Clone() => new RatioDataElementValue(this);

        /// <summary>
        /// The allowed version list holds only CurrentVersionValue, so randomized instances get
        /// version 1 unless the parameters supply another range.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
        private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);

    #region Binary Reading and Writing
        public override void Write(BinaryWriter writer)
        {
            // Base fields come first so that Read(BinaryReader) can restore them before it reads
            // the ratio.
            base.Write(writer);
            BinaryFileUtility.WriteObject(writer, _value);
            BinaryFileUtility.WriteEndOfRecord(writer);
            return;
        }

        public override void Write(out JsonObject writer)
        {
            List<JsonObject> writers = new List<JsonObject>(JsonSizeV1);
            writers.Add(new JsonObject(Version));
            writers.Add(JsonObject.ConvertObjectToJsonObject(_value));
            writer = new JsonObject(writers);
            return;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadObject(reader, ref _value, false);
            BinaryFileUtility.ReadEndOfRecord(reader);
            return;
        }

        public override void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> jsons = reader.ArrayObject;
            int index = 0;

            // Unlike the binary path, the JSON path sets Version here and does not call base.Read.
            Version = (byte)jsons[index++].IntegerObject;
            JsonObject.ConvertJsonObjectToObject<RatioData>(jsons[index++], ref _value, true);
        }
    #endregion

        public bool Equals(RatioDataElementValue other)
        {
            // Both the base fields and the ratios must match.
            bool value = base.Equals(other) && ObjectUtility.Equals(_value, other._value);
            return value;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // Cleared first so that a true isNull leaves no ratio from an earlier call.
            _value = null;
            bool isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (false == isNull) _value = RandomizeUtility.RandomizeObject<RatioData>(parameters);
            return;
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // When there is no ratio, a non-breaking space keeps the empty cell visible and the
            // table columns aligned.
            if (null != _value) writer.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _value));
            else writer.Td("&nbsp;");
            return writer.ToString();
        }

        public override object GetValue()
        {
            return _value;
        }

        public override void SetValue(object value)
        {
            _value = value as RatioData;
            return;
        }
    }

}
