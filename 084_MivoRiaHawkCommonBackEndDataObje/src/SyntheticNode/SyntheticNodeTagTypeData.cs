#pragma warning disable IDE0066 // Convert switch statement to expression

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
#if !SERVER_BACKEND_FRONTEND
    /// <summary>
    /// A measurement (metric or counter) as synthetic node tag type data. This object is part of the 
    /// data packet object to encapsulate the data of node synthetic tests.
    /// <para>
    /// Note this class is derived from an unversioned class, for now for convinence. The external web client packet is still 3.1 V1.
    /// </para>
    /// </summary>
    [DataContract]
    public class SyntheticNodeTagTypeData : BaseZoneData, IComparable<SyntheticNodeTagTypeData>, IEquatable<SyntheticNodeTagTypeData>
    {
        #region
        private static readonly RandomizeParameter RandomizeVersionTagType = new RandomizeParameter(RandomizeVersionTagTypeKey, 1);
        private static readonly RandomizeParameter RandomizeTagType = new RandomizeParameter(RandomizeTagTypeKey, 0, 8);
        private static readonly RandomizeParameter RandomizeCountHosts = new RandomizeParameter(RandomizeCountHostsKey, 1, 10); 
        #endregion
        private byte _countHosts;
        private AvailableTagType _tagType;
        private byte _versionTagType = CurrentVersionValueTagType;

        /// <summary>
        /// Current version value.
        /// <para>
        /// Version 1: inital.
        /// </para>
        /// </summary>
        public const byte CurrentVersionValueTagType = 1;

        public const string RandomizeVersionTagTypeKey = "SyntheticNodeTagTypeData.Version";

        public const string RandomizeTagTypeKey = "SyntheticNodeTagTypeData.TagTypeId";

        public const string RandomizeCountHostsKey = "SyntheticNodeTagTypeData.CountHosts";

        internal const string JsonKeyTagType = "TagType";

        private const string JsonSubKeyCountHosts = "Host";

        private const string JsonSubKeyId = "Id";

        /// <summary>
        /// Mandatory field. Equals to the hash key.
        /// </summary>
        [DataMember]
        public AvailableTagType TagTypeId { get { return _tagType; } set { _tagType = value; } }

        /// <summary>
        /// Count of external hosts. Key could by synthetic agent id.
        /// </summary>
        [DataMember]
        public byte CountHosts { get { return _countHosts; } set { _countHosts = value; } }

        /// <summary>
        /// Version.
        /// <para>
        /// Version 1: inital.
        /// </para>
        /// </summary>
        [IgnoreDataMember]
        public byte VersionTagType
        {
            get { return _versionTagType; }
            private set { _versionTagType = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueTagType); }
        }

        public override byte JsonVersion
        {
            get { return 1; }
        }

        public override object Key
        {
            get { return _tagType; }
        }

        public override bool UseTotalBytes
        {
            get { return true; }
        }

        public SyntheticNodeTagTypeData() : base()
        {
        }

        public SyntheticNodeTagTypeData(AvailableTagType tagType) : base()
        {
            _tagType = tagType;
        }

        public SyntheticNodeTagTypeData(SyntheticNodeTagTypeData copyFrom) : base(copyFrom)
        {
            _countHosts = copyFrom._countHosts;
            _tagType = copyFrom._tagType;
            _versionTagType = copyFrom._versionTagType;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var result = BaseZoneData.GetVersionParameters(5, parameters);

            return RandomizeUtility.GetVersionParameters(version, result, CurrentVersionValueTagType, RandomizeVersionTagTypeKey);
        }

        /// <summary>
        /// Key based comparing.
        /// <para>
        /// Return zero for no difference (equal). Return negative integers for less than (lower) and return positive integers for greater than (higher). Any value has a meaning only as sign. 
        /// </para>
        /// <para></para>
        /// </summary>
        /// <param name="other">Another similar object.</param>
        /// <returns>Zero for no difference, negative for less than (lower) and positive for greater than (higher).</returns>
        public override int CompareTo(object other)
        {
            var otherSyntheticNodeTagTypeData = other as SyntheticNodeTagTypeData;
            if (null != otherSyntheticNodeTagTypeData)
                return CompareTo(otherSyntheticNodeTagTypeData);

            return -1;
        }

        public int CompareTo(SyntheticNodeTagTypeData other)
        {
            return _tagType.CompareTo(other._tagType);
        }

        /// <summary>
        /// Measurement data as text for debugging purpose. Text format is subject to change without notice.
        /// </summary>
        /// <returns>Textual representation as single line.</returns>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            result.AppendFormat(CultureInfo.InvariantCulture, "{0} - {1}", _tagType, base.ToString());

            if (0 < _countHosts)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", hosts={0}", _countHosts);
            }

            return result.ToString();
        }

        #region ICloneable members

        public override object Clone()
        {
            return new SyntheticNodeTagTypeData(this);
        }

        #endregion ICloneable members

        #region IIOInterface members

        /// <summary>
        /// The record on the file.
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionTagType, CurrentVersionValueTagType));
            writer.Write((byte)_tagType);
            writer.Write(_countHosts);
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            _versionTagType = reader.ReadByte();
            _tagType = (AvailableTagType)reader.ReadByte();
            _countHosts = reader.ReadByte();
        }

        public override void Write(out JsonObject writer)
        {
            var tmp = new Dictionary<string, JsonObject>();
            writer = new JsonObject(tmp);
            Write(tmp);
        }

        /// <summary>
        /// Write in dictionary format for use in json.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            var dictionaryData = JsonObject.GetJsonDictionaryForWriting(dictionary, ((byte)_tagType).ToString(CultureInfo.InvariantCulture));
            base.Write(dictionaryData);
            var dictionaryCounters = JsonObject.GetJsonDictionaryForWriting(dictionaryData, JsonSubKeyCounters);

            if (0 < _countHosts)
                dictionaryCounters[JsonSubKeyCountHosts] = new JsonObject(_countHosts);
        }

        /// <summary>
        /// Read from dictionary format from json.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            Clear();
            if (null != dictionary && 0 < dictionary.Count)
            {
                foreach (var kvp in dictionary)
                {
                    if (byte.TryParse(kvp.Key, out byte tagType))
                    {
                        _tagType = (AvailableTagType)tagType;
                        ReadDictionary(kvp.Value.DictionaryObject);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Read from json object.
        /// </summary>
        /// <param name="dictionary"></param>
        public override void ReadDictionary(IDictionary<string, JsonObject> dictionary)
        {
            base.ReadDictionary(dictionary);

            var dictionaryCounters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonSubKeyCounters);

            if (null != dictionaryCounters)
            {
                if (dictionaryCounters.TryGetValue(JsonSubKeyCountHosts, out var jsonObjectHost) && jsonObjectHost.IsInteger)
                    _countHosts = MathUtility.ValidateByte(jsonObjectHost.IntegerObject, byte.MaxValue, byte.MinValue);
            }
        }

        public override void Write(XmlNode parent, XmlDocument document)
        {
            var node = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTagType, false);

            // add it as an attribute, most convienient
            _ = XmlUtility.GetXmlAttributeForWritingValue(node, document, JsonSubKeyId.LowercaseFirstCharacter(), (byte)_tagType);

            base.Write(node, document);

            var nodeCountHosts = XmlUtility.GetXmlNodeForWriting(node, document, JsonSubKeyCounters);

            if (0 < _countHosts)
                _ = XmlUtility.GetXmlNodeForWritingValue(nodeCountHosts, document, JsonSubKeyCountHosts, _countHosts);
        }

        public override void Read(XmlNode parent)
        {
            Clear();
            var nodeTagType = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTagType);

            if (null != nodeTagType)
                ReadNode(nodeTagType);
        }

        public override void ReadNode(XmlNode parent)
        {
            base.ReadNode(parent);

            var nodeId = XmlUtility.GetXmlAttributeForReading(parent, JsonSubKeyId.LowercaseFirstCharacter());
            if (null != nodeId)
            {
                if (byte.TryParse(nodeId.Value, out byte id))
                    _tagType = (AvailableTagType)id;
            }

            var nodeCounters = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyCounters);

            if (null != nodeCounters)
            {
                var nodeCountHosts = XmlUtility.GetXmlNodeForReading(nodeCounters, JsonSubKeyCountHosts);

                if (null != nodeCountHosts)
                    _countHosts = XmlUtility.GetXmlNodeByte(nodeCountHosts);
            }
        }

        #endregion IIOInterface members

        #region IEquatable<SyntheticNodeTagTypeData> members

        public bool Equals(SyntheticNodeTagTypeData other)
        {
            var result = base.Equals(other) &&
                (!IsReadFromBinary || !other.IsReadFromBinary || _versionTagType.Equals(other._versionTagType)) &&
                _tagType.Equals(other._tagType) &&
                _countHosts.Equals(other._countHosts);

            return result;
        }

        #endregion IEquatable<SyntheticNodeTagTypeData> members

        #region IIORandomize

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            VersionTagType = parameters.RandomByte(RandomizeVersionTagType);
            _tagType = (AvailableTagType)parameters.RandomByte(RandomizeTagType);
            _countHosts = parameters.RandomByte(RandomizeCountHosts);
        }

        #endregion IIORandomize

        #region IMonitorHeaderContentFooter members

        public override void Clear()
        {
            base.Clear();

            _tagType = (AvailableTagType)0;
            _countHosts = 0;
        }

        #endregion IMonitorHeaderContentFooter members

        #region IMeasurementAggregate

        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool result = false;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.SyntheticExternalHostnames:
                    // sum the hostnames, if one test host measurements  will sum up to max uint16.max etc if many synthetic nodes with full set of hostnames in hosts group.
                    if (0 < _countHosts)
                    {
                        measurement.Aggregate(_countHosts);
                        result = true;
                    }
                    break;
                default:
                    result = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }

            return result;
        }

        public override void FinalizeResults()
        {
            base.FinalizeResults();

            var countRecords = _listMetrics.Count;

            if (0 < countRecords)
            {
                ExternalHostData external = new ExternalHostData(true, true);

                for (int i = 0; i < countRecords; i++)
                {
                    external.Add(_listMetrics[i]);
                }

                _countHosts = (byte)Math.Min(byte.MaxValue, external.CountHosts);
            }
        }

        #endregion IMeasurementAggregate

        #region IMacroHandler

        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            return HandleMacros(keyword, parameters, out result, HandleMacros);
        }

        public override bool HandleMacros(string keyword, string[] parameters, out string result, StringUtility.MacroDelegate delMacro)
        {
            result = null;

            keyword = keyword.ToLowerInvariant();

            switch (keyword)
            {
                case "counterhost":
                    result = _countHosts.ToString();
                    break;
                case "tagtypeid":
                    result = ((byte)_tagType).ToString();
                    break;
                default:
                    base.HandleMacros(keyword, parameters, out result, delMacro);
                    break;
            }

            return null != result;
        }

        #endregion IMacroHandler

        #region Header content footer

        protected override string GetMonitorHeaderKey(MonitorFormat format)
        {
            return "Tag-Type";
        }

        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            var fmt = new HtmlWriter();

            fmt.Th("Hosts");

            return fmt.ToString();
        }

        protected override string GetMonitorContentKey(MonitorFormat format)
        {
            return _tagType.ToString();
        }

        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            var fmt = new HtmlWriter();

            fmt.Td(0 < _countHosts ? _countHosts.ToString(CultureInfo.InvariantCulture) : "&nbsp;", "right");

            return fmt.ToString();
        }

        #endregion Header content footer
    }
#endif
}
