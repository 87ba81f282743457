/*
 * Holds one BGP synthetic test run as the base run record plus a BgpData container, whose RawData
 * is pointed back at this run whenever it is set, copied, updated or read.
 * GetTransactionStepRawData turns item N of that container into a per-peer
 * SyntheticNodeBgpRawItemData view. Binary, JSON and XML reading and writing all handle the base
 * fields first and the BgpData last. Only the binary form puts a BGP version byte between them.
 * Report aggregation derives availability and run-count metrics from HasErrorAny and the helper's
 * run count, and passes any other metric to the base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Monitor;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Net;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{

    public class SyntheticNodeBgpRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeBgpRawData>
    {

        /// <summary>
        /// Written after the base fields in the binary record; the VersionBgp setter and
        /// WriteNoEndOfRecord both check the stored version against this value.
        /// </summary>
        public const byte CurrentVersionValueBgp = 1;
        public const byte CurrentJsonVersion = 1;
        public const string ClassName = "SyntheticNodeBgpRawData";

        public const string RandomizeVersionBgpKey = "SyntheticNodeBgpRawData.Version";
        public const string RandomizeErrorCodeKey = "SyntheticNodeBgpRawData.ErrorCode";
        public const string RandomizeReceiveBytesKey = "SyntheticNodeBgpRawData.ReceiveBytes";

        private const string JsonKeyReturnCode = "ReturnCode";
        private const string JsonSubkeyReceiveBytes = "Receive";

        private static readonly RandomizeParameter RandomizeVersionBgp = new RandomizeParameter(RandomizeVersionBgpKey, new long[] { CurrentVersionValueBgp });

        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, new long[] { 0, 0, 0, 0, 0, 2, 3, 5 });

        private static readonly RandomizeParameter RandomizeReceiveBytes = new RandomizeParameter(RandomizeReceiveBytesKey, 100, 10000);

        private delegate IMeasurement GetMeasurementFn(SyntheticNodeBgpRawData data);

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public byte VersionBgp { get { return _versionBgp; } private set { _versionBgp = ValidateVersionForReading(value, CurrentVersionValueBgp); } }

        private byte _versionBgp = CurrentVersionValueBgp;

        private BgpData _bgpData;

        /// <summary>
        /// A null assignment is ignored, so the field keeps its earlier container. Any other value
        /// is stored as-is, not copied, and its RawData is repointed to this run.
        /// </summary>
        public BgpData Bgp
        {
            get
            {
                return _bgpData;
            }
            set
            {
                if (value != null)
                {
                    _bgpData = value;
                    _bgpData.RawData = this;
                }
            }
        }
        /// <summary>
        /// Returns the live item list of the current container, so adding or removing entries
        /// changes this run's data directly.
        /// </summary>
        public List<BgpDataItem> ListItems { get { return _bgpData?.ListItems; } }

        /// <summary>
        /// Builds a new list on every call, so callers may extend the result without touching the
        /// base registration. No BGP-specific dimensions are added here.
        /// </summary>
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                List<AvailableLightCustomReportNonDateKey> result = new List<AvailableLightCustomReportNonDateKey>();
                result.AddRange(base.RegisteredDimensions);
                return result;
            }
        }

        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> result = new List<AvailablePartitionTestReportMetricType>();
                result.AddRange(base.RegisteredMetrics);
                return result;
            }
        }

        /// <summary>
        /// Starts with an empty container that is already linked back to this run, so later Read
        /// and Randomize calls have an object to fill.
        /// </summary>
        public SyntheticNodeBgpRawData() : base()
        {
            _bgpData = new BgpData() { RawData = this };
        }

        /// <summary>
        /// The container is rebuilt from the source's container with the flag true, not shared. A
        /// source without a container yields an empty one. Either way the result is relinked to
        /// this copy, so it never points at the source run.
        /// </summary>
        public SyntheticNodeBgpRawData(SyntheticNodeBgpRawData copyFrom) : base(copyFrom)
        {
            _versionBgp = copyFrom._versionBgp;
            if (copyFrom._bgpData != null)
            {
                _bgpData = new BgpData(copyFrom._bgpData, true);
            }
            else
            {
                _bgpData = new BgpData();
            }
            _bgpData.RawData = this;
        }

        /// <summary>
        /// The base layer is asked for version 4 whatever version is requested. Only the BGP
        /// version key follows the version argument.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> newParams = BaseSyntheticNodeCustomRawData.GetVersionParameters((byte)4, parameters);
            return RandomizeUtility.GetVersionParameters(version, newParams, CurrentVersionValueBgp, RandomizeVersionBgpKey);
        }

        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            SyntheticNodeBgpRawData convertedOther = other as SyntheticNodeBgpRawData;
            if (convertedOther == null)
                return false;
            return Equals(convertedOther);
        }

        /// <summary>
        /// The BGP version is compared when either side came from binary. Example: a JSON-read run
        /// compared with a binary-read run still has its versions compared, because only binary
        /// carries that byte. The item class compares versions only when both sides are binary.
        /// </summary>
        public bool Equals(SyntheticNodeBgpRawData other)
        {
            bool otherFromBinary = IsReadFromBinary || other.IsReadFromBinary;
            var result = base.Equals(other) &&
                    (!otherFromBinary || _versionBgp.Equals(other._versionBgp)) &&
                    ObjectUtility.Equals(_bgpData, other._bgpData);
            return result;
        }

        public override byte JsonVersion
        {
            get
            {
                return CurrentJsonVersion;
            }
        }

        public override void Clear()
        {
            base.Clear();
            _bgpData.Clear();
        }

        public override object Clone()
        {
            return new SyntheticNodeBgpRawData(this);
        }

        /// <summary>
        /// Step indexes are 1-based. With three items, index 3 maps to ListItems[2], while 0 or 4
        /// returns null. A prevData of the item type is reused and overwritten in place, so the
        /// caller's earlier view changes. No schedule override is passed, so the view takes this
        /// run's ActualRuntimeUtc.
        /// </summary>
        public override BaseSyntheticNodeRawData GetTransactionStepRawData(ushort transactionStepIndex, BaseSyntheticNodeRawData prevData = null)
        {
            BaseSyntheticNodeRawData result = null;

            if (transactionStepIndex >= 1)
            {
                int countBgpDataItems = _bgpData.CountItems;
                // This checks that transactionStepIndex is at most CountItems.
                if (transactionStepIndex <= countBgpDataItems)
                {
                    SyntheticNodeBgpRawItemData tmpResult = prevData as SyntheticNodeBgpRawItemData;
                    if (tmpResult == null)
                    {
                        tmpResult = new SyntheticNodeBgpRawItemData();
                    }
                    tmpResult.Update(this, _bgpData?.ListItems[transactionStepIndex - 1], transactionStepIndex, null);
                    result = tmpResult;
                }
            }
            return result;
        }

        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Trace-route graphs take the whole container and the helper's UtcNow, or the current
            // time without a helper. True is returned whatever metricType is.
            if (measurement is TraceRouteGraphData traceRouteGraph)
            {
                traceRouteGraph.Aggregate(_bgpData, helperData?.UtcNow ?? DateTime.UtcNow);
                return true;
            }

            bool success = false;

            // By default, AvailablePartitionTestReportMetricType.CountRuns.
            int count = helperData.CountRuns;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.AvailabilityReturnCode:
                    // When aggregating availability for data writing purposes (read from SLA report scripts), SLA "?|?" values get replaced with good availability.
                    // Hence, while aggregating data for reading, this is the best place to account for such cases and update the return code accordingly.
                    success = AggregatePercentageMeasurement(measurement, HasErrorAny && !helperData.IsSLAPurged ? 0 : count, count);
                    break;
                case AvailablePartitionTestReportMetricType.AvailabilityAssertion:
                case AvailablePartitionTestReportMetricType.AvailabilityCount:
                    // These two metrics ignore the SLA purge flag, so a failed run always
                    // contributes 0 of count.
                    success = AggregatePercentageMeasurement(measurement, HasErrorAny ? 0 : count, count);
                    break;
                case AvailablePartitionTestReportMetricType.UnavailabilityReturnCode:
                    // The inverse of availability: a failed run adds count of count, and a clean
                    // run adds 0 of count.
                    success = AggregatePercentageMeasurement(measurement, HasErrorAny ? count : 0, count);
                    break;
                case AvailablePartitionTestReportMetricType.CountRuns:
                    // Same CountRuns metric is used for many different report types. To be able to
                    // use the same aggregating function for all of them we do not cast measurement "locally"
                    // to AvailabilityReturnCodeMeasurement, but expect it to be already "cast back" to
                    // general type.
                    // This is a bit of work around for "contravariance" (if there is such a concept in C#)
                    // Eventually, we need to cast it back to Measurement, not to IMeasurement, since
                    // Meashrement implements IMeasuremenMerge, that is mandatory to make it work.
                    if (measurement is Measurement convertedMeasurement)
                    {
                        convertedMeasurement.IncrementCounter(count);
                        success = true;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.CountRunsDownloads:
                case AvailablePartitionTestReportMetricType.CountMonitoringRunTimeoutSayonara:
                    // Only failed runs add to these counters. A clean run leaves the measurement
                    // untouched and the method returns false.
                    if (HasErrorAny)
                    {
                        if (measurement is Measurement convertedMeasurement2)
                        {
                            convertedMeasurement2.IncrementCounter(count);
                            success = true;
                        }
                    }
                    break;
                default:
                    // Metrics not handled here go to the base class unchanged.
                    success = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }
            return success;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clearing first empties the container, so randomized items are not added on top of
            // existing ones. The version goes through the property, so it is validated like a read
            // value.
            Clear();
            base.Randomize(parameters);
            VersionBgp = RandomizeUtility.RandomByte(parameters, RandomizeVersionBgp);
            _bgpData.Randomize(parameters);
        }

        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            // Result data of any other type is ignored entirely, and even the base fields stay
            // unchanged.
            if (!(data is SyntheticNodeBgpTestResultsData convertedData))
            {
                return;
            }

            base.Update(data, useTransactionValue);

            // The container is replaced by one built from the results' Bgp with the flag false,
            // then relinked, since the constructor leaves RawData unset.
            _bgpData = new BgpData(convertedData.Bgp, false);
            _bgpData.RawData = this;
        }

        #region Reading and writing

        override public void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // Reading must match the write order: base fields, version byte, then container. The
            // link is restored after reading in case reading replaced it.
            _versionBgp = reader.ReadByte();
            _bgpData.Read(reader);
            _bgpData.RawData = this;
        }

        override public void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The version field is passed by ref, so the check may update the stored version
            // before the returned byte is written.
            writer.Write(ValidateVersionForWriting(ref _versionBgp, CurrentVersionValueBgp));
            _bgpData.Write(writer);
        }

        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);
            // The JSON and XML paths carry no BGP version byte, which is why Equals compares
            // versions only when binary reading is involved.
            _bgpData.Read(dictionary);
        }

        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);
            _bgpData.Write(dictionary);
        }

        public override void Read(XmlNode parent)
        {
            base.Read(parent);
            _bgpData.Read(parent);
        }

        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
            _bgpData.Write(parent, document);
        }

        #endregion

        /// <summary>
        /// To generate the monitoring page results any class inheriting from SyntheticBase should override this method
        /// </summary>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            HtmlWriter builder = new HtmlWriter();
            builder.Append(base.GetMonitorHeaderAdditional(format));
            // This header cell pairs with the content cell added in GetMonitorContentAdditional,
            // so the two must be added or removed together.
            builder.Th("BGP-Data");
            return builder.ToString();
        }

        /// <summary>
        /// To generate the monitoring page results any class inheriting from SyntheticBase should override this method
        /// </summary>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter builder = new HtmlWriter();
            builder.Append(base.GetMonitorContentAdditional(format));
            builder.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _bgpData));
            return builder.ToString();
        }

    }
}
