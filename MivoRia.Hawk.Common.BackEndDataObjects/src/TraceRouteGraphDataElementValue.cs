/*
 * Wraps a TraceRouteGraphData value so that it can be stored, compared and shown as a data
 * element. The binary form writes the base fields, then the graph object, then an end-of-record
 * marker, and Read consumes them in the same order. The JSON form is a two-element array holding
 * the version and the converted graph. IsNull, GetValue, SetValue and GetMonitorContent expose the
 * wrapped value to the element framework.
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

namespace MivoRia.Hawk.Common.BackEndDataObjects
{
    [Serializable]
    [DataContract]
    public class TraceRouteGraphDataElementValue : BaseDataElementValue, IEquatable<TraceRouteGraphDataElementValue>
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "TraceRouteGraphDataElementValue";
        public const string RandomizeVersionKey = "TraceRouteGraphDataElementValue.Version";
        public const string RandomizeIsNullKey = "TraceRouteGraphDataElementValue.IsNull";

        /// <summary>
        /// Gives the number of entries in the JSON array, the version and the graph. Write builds
        /// exactly this many entries, and Read validates the array against the same size.
        /// </summary>
        private const int JsonSizeV1 = 2;

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);
        
        private TraceRouteGraphData _value;

        [DataMember]
        public TraceRouteGraphData ValueTraceRouteGraph
        {
            get => _value;
            set => _value = value;
        }

        public override byte CurrentVersion => CurrentVersionValue;

        #region Constructors
        public TraceRouteGraphDataElementValue()
            : base()
        {
        }

        /// <summary>
        /// SetValue is virtual and is called from this constructor. If a derived class overrides
        /// it, the override runs before the derived constructor body has executed.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214")]
        public TraceRouteGraphDataElementValue(object value)
            : base()
        {
            SetValue(value);
        }

        /// <summary>
        /// Stores the given instance itself without copying it. Later changes made through the
        /// caller's reference therefore show through this element.
        /// </summary>
        public TraceRouteGraphDataElementValue(TraceRouteGraphData value)
        {
            _value = value;
        }

        public TraceRouteGraphDataElementValue(TraceRouteGraphDataElementValue copyFrom)
            : base(copyFrom)
        {
            // The copy receives its own TraceRouteGraphData built by the copy constructor, while a
            // null source stays null.
            if (null != copyFrom._value)
            {
                _value = new TraceRouteGraphData(copyFrom._value);
            }
        }

        #endregion

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public override object Clone()
        {
            return new TraceRouteGraphDataElementValue(this);
        }
        #region BaseVersionedData

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            BinaryFileUtility.WriteObject(writer, _value);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Produces the array [version, graph], and Read(JsonObject) expects entries in this exact
        /// position order.
        /// </summary>
        public override void Write(out JsonObject writer)
        {
            var curData = new List<JsonObject>(JsonSizeV1)
            {
                new JsonObject(Version),
                JsonObject.ConvertObjectToJsonObject(_value),
            };
            writer = new JsonObject(curData);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadObject(reader, ref _value);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            var curData = reader.ArrayObject;

            var index = 0;

            // Entries are read by position, so the version must come before the graph.
            Version = (byte)curData[index++].IntegerObject;
            
            JsonObject.ConvertJsonObjectToObject(curData[index++], ref _value, true);
        }

        #endregion BaseVersionedData

        public bool Equals(TraceRouteGraphDataElementValue other)
        {
            if (!base.Equals(other))
            {
                return false;
            }
            var result = ObjectUtility.Equals(_value, other._value);
            return result;
        }

        #region IRandomize

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // Whether the value is null is decided first. When it is not null, a random graph is
            // built from the same parameter dictionary.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull))
            {
                _value = null;
            }
            else
            {
                _value = RandomizeUtility.RandomizeObject<TraceRouteGraphData>(parameters);
            }
        }

        #endregion

        /// <summary>
        /// A graph that exists but has no paths also counts as null, not only a missing graph.
        /// </summary>
        public override bool IsNull => null == _value || (0 == _value.CountPaths);

        public override string GetMonitorContent(MonitorFormat format)
        {
            var result = new HtmlWriter();

            if (null != _value)
            {
                result.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _value));
            }
            else
            {
                // An empty cell still gets a non-breaking space so the table column keeps its
                // shape.
                result.Td("&nbsp;");
            }

            return result.ToString();
        }

        public override object GetValue()
        {
            return _value;
        }

        public override void SetValue(object value)
        {
            // Any object that is not a TraceRouteGraphData, including null, leaves the value null
            // instead of throwing.
            _value = value as TraceRouteGraphData;
        }
    }
}
