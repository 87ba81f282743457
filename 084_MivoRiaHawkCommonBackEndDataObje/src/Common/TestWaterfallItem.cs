#nullable enable

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// An aggregated item for any waterfall metric type.
    /// </summary>
    [Serializable]
    [DataContract]
    public class TestWaterfallItem : BaseVersionedData, ICloneable, IComparable<TestWaterfallItem>, IEquatable<TestWaterfallItem>, IJsonReaderWriter, IRandomize
    {
        private ITestWaterfallMetric? _waterfallMetric;
        private WaterfallType _waterfallType = WaterfallType.SyntheticNode;
        private ushort _index;

        /// <summary>
        /// Waterfall metric type.
        /// </summary>
        
        [DataMember]
        public BaseWaterfallMetric? BaseWaterfallMetric
        {
            // Yields null when the metric is not a BaseWaterfallMetric. The setter ignores null,
            // so a missing data member keeps the current metric.
            get => _waterfallMetric as BaseWaterfallMetric;
            set
            {
                if (value is not null)
                    _waterfallMetric = value;
            }
        }

        /// <summary>
        /// Unlike BaseWaterfallMetric, this setter accepts null.
        /// </summary>
        public ITestWaterfallMetric? WaterfallMetric
        {
            get => _waterfallMetric;
            set => _waterfallMetric = value;
        }

        /// <summary>
        /// Waterfall metric type.
        /// </summary>
        [DataMember]
        public WaterfallType WaterfallTypeValue { get => _waterfallType; set { } }

        public ushort Index
        {
            get => _index;
            set => _index = value;
        }

        /// <summary>
        /// JSON serialization array size.
        /// </summary>
        public int JsonSize => Version > 1 ? 2 : 3;

        #region BaseVersionedData

        /// <summary>
        /// Current version of this object
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        #endregion

        /// <summary>
        /// The current version of this object
        /// </summary>
        public const byte CurrentVersionValue = 2;

        public const string ClassName = "TestWaterfallItem";

        #region Randomize

        /// <summary>
        /// Waterfall item type randomize key.
        /// </summary>
        /// <remarks>
        /// Note that we can only generate at present the classic waterfall types.
        /// </remarks>
        private static readonly RandomizeParameter RandomizeWaterfallType = new RandomizeParameter($"{ClassName}.WaterfallType", (long)WaterfallType.SyntheticNode);

        /// <summary>
        /// Waterfall item version randomize key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter($"{ClassName}.Version", CurrentVersionValue);

        public const string RandomizeWaterfallTypeKey = $"{ClassName}.WaterfallType";
        public const string RandomizeVersionKey = $"{ClassName}.Version";

        #endregion

        #region Serialization

        private const byte JsonSizeV1 = 3;
        private const byte JsonSizeV2 = 2;

        // Binary file format acronyms
        private const string WaterfallTypeSynthetic = "SN";

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TestWaterfallItem()
        {
        }

        /// <summary>
        /// Construct with a synthetic node waterfall metric.
        /// </summary>
        /// <param name="metric"></param>
        public TestWaterfallItem(SyntheticNodeWaterfallMetric metric)
        {
            _waterfallMetric = metric;
        }

        /// <summary>
        /// Construct from a test waterfall metric.
        /// </summary>
        public TestWaterfallItem(WaterfallType type, ITestWaterfallMetric metric)
        {
            _waterfallMetric = metric;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="copyFrom"></param>
        public TestWaterfallItem(TestWaterfallItem copyFrom)
            : base(copyFrom)
        {
            // The source metric must be non-null and ICloneable, or the cast throws.
            _waterfallMetric = (ITestWaterfallMetric)((ICloneable)copyFrom._waterfallMetric!).Clone();
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Returns an IDictionary of RandomizeParameters given a version to generate against and the master IDictionary.
        /// </summary>
        /// <remarks>
        /// Will always return a RandomizeVersion parameter with the target version to override what is in the current version in the master.
        /// If filterDuplicates is passed in as true, then any other parameters not relative to this current version are going to
        /// be returned in the master as is.
        /// </remarks>
        /// <param name="version">The version to override to.</param>
        /// <param name="parameters">The master IDictionary of RandomizeParameters.</param>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Returns the waterfall type acronym string, ex., "SN" for synthetic node.
        /// </summary>
        public static string GetWaterfallTypeAcronym(WaterfallType waterfallType)
        {
            // Returns "SN" for every argument, since synthetic node is the only type.
            return WaterfallTypeSynthetic;
        }

        #endregion

        #region ICloneable implementation

        /// <summary>
        /// Clone this object;
        /// Note: Certain derived objects will want to hide this since they can provide a strong-type return value.
        /// </summary>
        /// <returns></returns>
        public object Clone() => new TestWaterfallItem(this);

        #endregion

        #region IComparable<TestWaterfallItem> implementation

        public int CompareTo(TestWaterfallItem? other) => TestWaterfall.CompareTestWaterfallMetrics(this._waterfallMetric, other._waterfallMetric);

        #endregion

        #region IBinaryReaderWriter implementation

        /// <summary>
        /// Write to binary format.
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // Version 1 streams carry a type byte before the metric. From version 2 on it is left
            // out because synthetic node is the only type. Read must make the same version check
            // in the same order.
            if (this.Version < 2)
                writer.Write((byte)this._waterfallType);

            _waterfallMetric!.Write(writer);
        }

        /// <summary>
        /// Read from binary format.
        /// </summary>
        /// <param name="reader"></param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // base.Read has already set Version from the stream, so this is the stored version,
            // not CurrentVersion.
            var version = this.Version;
            _waterfallType = WaterfallType.SyntheticNode;
            if (version < 2)
                _waterfallType = (WaterfallType)reader.ReadByte();

            // Always replaces any existing metric with a new SyntheticNodeWaterfallMetric before
            // reading into it.
            CreateWaterfallMetric();

            // If a version 1 stream names a type other than synthetic node, the metric is not read
            // and the type falls back to synthetic node.
            if (_waterfallType == WaterfallType.SyntheticNode)
                _waterfallMetric!.Read(reader);
            else
                _waterfallType = WaterfallType.SyntheticNode;
        }

        #endregion

        #region IJsonReaderWriter implementation

        /// <summary>
        /// Write all the data to the writer.
        /// </summary>
        /// <param name="writer">where to write the data</param>
        public void Write(out JsonObject writer)
        {
            // Array layout is version, then the type (version 1 only), then the metric's own JSON.
            var list = new List<JsonObject>(JsonSize);
            var version = this.Version;
            list.Add(new JsonObject(version));

            if (version < 2)
                list.Add(new JsonObject((int)_waterfallType));

            _waterfallMetric!.Write(out JsonObject jsonValue);
            list.Add(jsonValue);

            writer = new JsonObject(list);
        }

        /// <summary>
        /// Read all the data from the reader.
        /// </summary>
        /// <param name="reader">where to read the value from</param>
        public void Read(JsonObject reader)
        {
            // Checks the array against the smaller version 2 size (2) first, so the version
            // element can be read before the real size is known.
            reader.ValidateArray(JsonSizeV2);
            var list = reader.ArrayObject!;

            int index = 0;
            this.Version = (byte)list[index++].IntegerObject;

            // JsonSize depends on the Version just read. Version 1 has 3 elements [version, type,
            // metric] and version 2 has 2 [version, metric].
            reader.ValidateArray(JsonSize);
            var version = this.Version;

            _waterfallType = WaterfallType.SyntheticNode;
            if (version < 2)
                _waterfallType = (WaterfallType)(int)list[index++].IntegerObject;

            CreateWaterfallMetric();

            if (_waterfallType == WaterfallType.SyntheticNode)
                _waterfallMetric!.Read(list[index++]);
            else
                _waterfallType = WaterfallType.SyntheticNode;
        }

        #endregion

        #region IMonitorFormat implementation

        public override string GetMonitorHeader(MonitorFormat format)
        {
            var html = new HtmlWriter();
            // The metric's header is cut after its first "<tr>" so that only the row opened here
            // remains. If there is no "<tr>", nothing of the metric header is appended.
            html.Table().Tr();
            var content = _waterfallMetric!.GetMonitorHeader(format);
            var index = content.IndexOf("<tr>", StringComparison.OrdinalIgnoreCase);
            // Skip over '<tr>'
            if (-1 < index)
                html.Append(content.Substring(index + 4));

            return html.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();
            // Drops the first four characters on the assumption that the metric content begins
            // with "<tr>", which is replaced by the row opened here.
            html.Tr();
            var content = _waterfallMetric!.GetMonitorContent(format);
            // Skip over '<tr>'
            html.Append(content.Substring(4));

            return html.ToString();
        }

        #endregion

        #region IEquatable implementation

        public bool Equals(TestWaterfallItem? other)
        {
            var result = base.Equals(other)
                && ObjectUtility.Equals((SyntheticNodeWaterfallMetric?)_waterfallMetric, (SyntheticNodeWaterfallMetric?)other._waterfallMetric);
            return result;
        }

        #endregion

        #region IRandomize implementation

        /// <summary>
        /// Note that readwrite version is passed in the parameters and if not a representative waterfall type, then we will set an waterfall type.
        /// </summary>
        /// <param name="parameters"></param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn from the parameters (default CurrentVersionValue = 2), then a
            // synthetic node metric is randomized.
            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _waterfallMetric = RandomizeUtility.RandomizeObject<SyntheticNodeWaterfallMetric>(parameters);
        }

        #endregion


        #region private members

        /// <summary>
        /// Synthetic node is the only metric type that can be created.
        /// </summary>
        private void CreateWaterfallMetric()
        {
            _waterfallMetric = new SyntheticNodeWaterfallMetric();
        }

        #endregion

        #region Types

        /// <summary>
        /// Types of Waterfalls
        /// DO NOT CHANGE - we need to be able to distinguish synthetic nodes for now
        /// </summary>
        public enum WaterfallType
        {
            /// <summary>
            /// The numeric value is written as the version 1 type byte and JSON element, so it must
            /// stay 0.
            /// </summary>
            SyntheticNode = 0,
        }

        #endregion
    }
}
