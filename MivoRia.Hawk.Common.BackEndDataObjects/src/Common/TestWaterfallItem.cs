/*
 * Wraps one waterfall metric, always created as a SyntheticNodeWaterfallMetric, together with a
 * version byte and a waterfall type, and carries it through the binary, JSON, clone, compare,
 * equality, randomize and HTML monitor paths. Both Read methods first learn the version. For
 * versions below 2 they then consume an extra type value, replace the metric through
 * CreateWaterfallMetric and let it read the rest. The Write methods mirror that order, so the
 * version alone decides whether the type slot is present. Comparison and monitor output are handed
 * to the metric, and the item only trims the metric's leading row markup.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using ProtoBuf;

using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    [Serializable]
    [DataContract]
    [SuppressMessage("Microsoft.Design", "CA1036")]
    public class TestWaterfallItem : BaseVersionedData, ICloneable, IComparable<TestWaterfallItem>, IEquatable<TestWaterfallItem>, IJsonReaderWriter, IRandomize
    {
        #region Classes and Enumerations
        /// <summary>
        /// Every member resolves to the same value, 0, so a type cast from any other integer falls
        /// outside the named members.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034")]
        public enum WaterfallType
        {
            SyntheticNode,
            // names the node's jobs use for items that hold a SyntheticNodeWaterfallMetric
            HttpMetric = SyntheticNode,
            SyntheticWaterfallObjectType = SyntheticNode,
            Metric = SyntheticNode, Page = SyntheticNode
        };
        #endregion

        #region Constants and Fields
        public const byte CurrentVersionValue = 2;
        public const string ClassName = "TestWaterfallItem";
        public const string RandomizeWaterfallTypeKey = ClassName + ".WaterfallType";
        public const string RandomizeVersionKey = ClassName + ".Version";
        private static readonly RandomizeParameter RandomizeWaterfallType = new RandomizeParameter(RandomizeWaterfallTypeKey, 0);
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// For version 1 and earlier the JSON array holds three entries in order: the version, the
        /// waterfall type as an integer, and the metric's JSON.
        /// </summary>
        private const byte JsonSizeV1 = 3;  // one integer value for the Waterfall Type and the BinaryObject value
        /// <summary>
        /// From version 2 the type entry is gone, and this size is also the minimum that Read
        /// checks before the version is known.
        /// </summary>
        private const byte JsonSizeV2 = 2;  // one integer value for the Version

        private const string WaterfallTypeSynthetic = "SN";

        private WaterfallType _waterfallType;
        private ITestWaterfallMetric _waterfallMetric;

        private ushort _index = 0;
        #endregion

        #region Properties


        /// <summary>
        /// Gets or sets the TestWaterfallItem Binary Object, which is currently an instance of TestWaterfallItem.BaseWaterfallMetric.
        /// This helps detect the object's Serializable type and start the Serialization process with the method IBinaryObject.Read(..) if it's different from NULL.
        /// </summary>
        /// <value>
        /// The base waterfall metric.
        /// </value>
        [DataMember]
        public BaseWaterfallMetric BaseWaterfallMetric
        {
            get
            {
                // Returns null when no metric is set or when it is another ITestWaterfallMetric
                // implementation.
                return WaterfallMetric as BaseWaterfallMetric;
            }
            set
            {
                // A null assignment is ignored, so this setter cannot clear the metric;
                // WaterfallMetric accepts any value, including null.
                if (value != null)
                {
                    _waterfallMetric = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the waterfall metric.
        /// </summary>
        /// <value>
        /// The waterfall metric.
        /// </value>
        public ITestWaterfallMetric WaterfallMetric
        {
            get { return _waterfallMetric; }
            set { _waterfallMetric = value; }
        }


        /// <summary>
        /// Gets or sets the waterfall type (value)
        /// </summary>
        /// <value>
        /// The type of the waterfall.
        /// </value>
        [DataMember]
        public WaterfallType WaterfallTypeValue
        {
            get { return _waterfallType; }
            set { }
        }

        /// <summary>
        /// Gets or sets the waterfall metric index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public ushort Index
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// Gets the size of the json.
        /// </summary>
        /// <value>
        /// The size of the json.
        /// </value>
        public int JsonSize
        {
            get
            {
                // Version 0 or 1 gives 3 and any later version gives 2; the JSON Read uses this
                // for its second size check and the JSON Write uses it for list capacity.
                if (Version <= 1)
                {
                    return JsonSizeV1;
                }
                else
                {
                    return JsonSizeV2;
                }
            }
        }

        /// <summary>
        /// Gets IBinaryObject.Version
        /// </summary>
        public override byte CurrentVersion { get { return CurrentVersionValue; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TestWaterfallItem" /> class.
        /// </summary>
        public TestWaterfallItem()
        {
        }

        public TestWaterfallItem(SyntheticNodeWaterfallMetric metric)
        {
            _waterfallMetric = metric;
        }

        public TestWaterfallItem(WaterfallType type, ITestWaterfallMetric metric)
        {
            _waterfallMetric = metric;
        }

        public TestWaterfallItem(TestWaterfallItem copyFrom)
            : base(copyFrom)
        {
            // The source metric must be non-null, since Clone is called on it directly; the copy
            // holds whatever that Clone returns.
            _waterfallMetric = (ITestWaterfallMetric)copyFrom._waterfallMetric.Clone();
        }
        #endregion
        #region Public Methods
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public static string GetWaterfallTypeAcronym(WaterfallType waterfallType)
        {
            // Every waterfall type maps to the same acronym, since the enum has only one distinct
            // value.
            return WaterfallTypeSynthetic;
        }

        #region ICloneable
        public object Clone()
        {
            return new TestWaterfallItem(this);
        }
        #endregion

        #region IComparable
        public int CompareTo(TestWaterfallItem other)
        {
            // Ordering is decided entirely by the two metrics; type and version take no part.
            return TestWaterfall.CompareTestWaterfallMetrics(_waterfallMetric, other._waterfallMetric);
        }
        #endregion

        #region IBinaryWriter
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // Older versions write the type as a single byte between the base data and the metric,
            // matching what Read consumes; for example Version 1 writes the base data, then byte
            // 0, then the metric.
            if (Version < CurrentVersionValue)
            {
                writer.Write((byte)(int)_waterfallType);
            }
            _waterfallMetric.Write(writer);
        }
        #endregion

        #region IBinaryReader
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            byte version = Version;
            // The type is reset first so current-version data, which carries no type byte, still
            // resolves to SyntheticNode.
            _waterfallType = WaterfallType.SyntheticNode;
            if (version < CurrentVersionValue)
            {
                _waterfallType = (WaterfallType)reader.ReadByte();
            }

            // Any metric already held is replaced with a fresh instance before reading.
            CreateWaterfallMetric();

            // Only a type of 0 reads the metric; any other byte leaves the fresh metric unread and
            // forces the type back to SyntheticNode.
            if (_waterfallType == WaterfallType.SyntheticNode)
            {
                _waterfallMetric.Read(reader);
                return;
            }

            _waterfallType = WaterfallType.SyntheticNode;
        }
        #endregion

        #region IJsonWriter
        public void Write(out JsonObject writer)
        {
            List<JsonObject> jsonObjects = new List<JsonObject>(JsonSize);
            byte version = Version;
            jsonObjects.Add(new JsonObject(version));
            // The type slot exists only below the current version, so the array has three entries
            // for version 1 and two for version 2, matching JsonSize.
            if (version < CurrentVersionValue) jsonObjects.Add(new JsonObject((int)_waterfallType));

            JsonObject jsonObject;
            _waterfallMetric.Write(out jsonObject);
            jsonObjects.Add(jsonObject);

            writer = new JsonObject(jsonObjects);
        }
        #endregion

        #region IJsonReader
        public void Read(JsonObject reader)
        {
            // The array is first checked against the smaller version 2 size, just enough to read
            // the version; the exact check follows once Version is set, because JsonSize depends
            // on it.
            reader.ValidateArray(JsonSizeV2);
            IList<JsonObject> jsonObjects = reader.ArrayObject;
            int index = 0;
            Version = (byte)jsonObjects[index++].IntegerObject;

            // Now that we know the Version of the data validate the array JSON size
            reader.ValidateArray(JsonSize);

            byte version = Version;
            _waterfallType = WaterfallType.SyntheticNode;
            if (version < CurrentVersionValue)
            {
                // For older data the type sits at index 1 and the metric at index 2; otherwise the
                // metric is at index 1.
                _waterfallType = (WaterfallType)jsonObjects[index++].IntegerObject;
            }

            CreateWaterfallMetric();

            if (_waterfallType == WaterfallType.SyntheticNode)
            {
                _waterfallMetric.Read(jsonObjects[index++]);
                return;
            }

            _waterfallType = WaterfallType.SyntheticNode;
        }
        #endregion

        #region IMonitorWrite

        /// <summary>
        /// Gets the monitor header.
        /// </summary>
        /// <returns>The Monitor Header in HTML</returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter monitorWriter = new HtmlWriter();

            monitorWriter.Table().Tr();

            string fullTableString = _waterfallMetric.GetMonitorHeader(format);
            // The metric renders a whole table, so everything up to and including its first row
            // tag is dropped and its cells continue the row opened above; with no row tag, nothing
            // from the metric is appended.
            int rowIndex = fullTableString.IndexOf("<tr>", StringComparison.OrdinalIgnoreCase);
            if (rowIndex > -1)
            {
                monitorWriter.Append(fullTableString.Substring(rowIndex + 4));
            }

            return monitorWriter.ToString();
        }

        /// <summary>
        /// Gets the monitor content.
        /// </summary>
        /// <returns>The Monitor Content in HTML</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter monitorWriter = new HtmlWriter();

            monitorWriter.Tr();

            string fullTableString = _waterfallMetric.GetMonitorContent(format);
            // Drops the first four characters, which assumes the metric content starts with its
            // own row tag; content shorter than four characters makes Substring throw.
            monitorWriter.Append(fullTableString.Substring(4));

            return monitorWriter.ToString();
        }
        #endregion
        #region IEquatable

        public bool Equals(TestWaterfallItem other)
        {
            // Both metrics are cast to SyntheticNodeWaterfallMetric, so the comparison presumes
            // that implementation on both sides; the waterfall type is not compared.
            bool isEqual = base.Equals(other) && ObjectUtility.Equals<SyntheticNodeWaterfallMetric>((SyntheticNodeWaterfallMetric)_waterfallMetric, (SyntheticNodeWaterfallMetric)other._waterfallMetric);
            return isEqual;
        }

        #endregion
        #region IRandomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // The waterfall type is not randomized and keeps its current value.
            _waterfallMetric = (ITestWaterfallMetric)RandomizeUtility.RandomizeObject<SyntheticNodeWaterfallMetric>(parameters);
        }
        #endregion
        #endregion
        #region Private Methods
        /// <summary>
        /// Creates and allocates the appropriate BWM implementation
        /// that is used in our Waterfall Metric.
        /// </summary>
        private void CreateWaterfallMetric()
        {
            // Always the synthetic node implementation, matching the only value the enum has.
            _waterfallMetric = new SyntheticNodeWaterfallMetric();
        }

        #endregion
    }
}
