/*
 * Presents one BgpDataItem, usually one peer, as a transaction step of its parent
 * SyntheticNodeBgpRawData run. The internal Update methods copy the results object, monitor data,
 * total time and runtime from the parent, and derive ErrorCode and HasErrorAny from the item's
 * Status. Metric, aggregation and default dimension lookups try the item first and fall back to
 * the parent run. Serialization here adds only a version byte and the item to the base fields. The
 * parent link is not written by this class, so a freshly read object keeps whatever RawData it
 * had.
 */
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
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    public class SyntheticNodeBgpRawItemData : BaseSyntheticNodeRawData, IEquatable<SyntheticNodeBgpRawItemData>, IRandomize
    {

        public const byte CurrentVersionValueBgp = 1;

        public const string ClassName = "SyntheticNodeBgpRawItemData";

        public const string RandomizeVersionBgpKey = "SyntheticNodeBgpRawItemData.VersionBgp";

        private static readonly RandomizeParameter RandomizeVersionBgp = new RandomizeParameter(RandomizeVersionBgpKey, new long[] { CurrentVersionValueBgp });

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public byte VersionBgp { get { return _versionBgp; } private set { _versionBgp = ValidateVersionForReading(value, CurrentVersionValueBgp); } }

        private byte _versionBgp = CurrentVersionValueBgp;

        private SyntheticNodeBgpRawData _rawData;

        /// <summary>
        /// May be the same object as an entry in the parent's item list, because the run class
        /// passes list elements in directly. Changes made through this view then show in the run.
        /// </summary>
        private BgpDataItem _itemData;

        public BgpDataItem ItemData
        {
            get
            {
                return _itemData;
            }
            set
            {
                _itemData = value;
            }
        }

        public SyntheticNodeBgpRawData RawData
        {
            get
            {
                return _rawData;
            }
            set
            {
                _rawData = value;
            }
        }

        public override byte JsonVersion
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Combines the item's dimensions with the parent run's. Missing objects are replaced by
        /// fresh default instances, so the list still holds the default registrations when the view
        /// is unlinked.
        /// </summary>
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                List<AvailableLightCustomReportNonDateKey> result = new List<AvailableLightCustomReportNonDateKey>();
                result.AddRange((_itemData ?? new BgpDataItem()).RegisteredDimensions);
                result.AddRange((_rawData ?? new SyntheticNodeBgpRawData()).RegisteredDimensions);
                return result;
            }
        }

        /// <summary>
        /// Unlike dimensions, metrics come only from the item, never from the parent run.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> result = new List<AvailablePartitionTestReportMetricType>();
                result.AddRange((_itemData ?? new BgpDataItem()).RegisteredMetrics);
                return result;
            }
        }

        /// <summary>
        /// The URL always mirrors the parent run, and the setter discards any value. Both are null
        /// while no parent is linked.
        /// </summary>
        public override string Url { get { return _rawData?.Url; } set { } }

        public override ulong? UrlHashDJB2 { get { return _rawData?.UrlHashDJB2; } }

        public ushort TransactionStepIndex { get; set; }

        public SyntheticNodeBgpRawItemData()
        { }

        public SyntheticNodeBgpRawItemData(SyntheticNodeBgpRawData rawData, BgpDataItem itemData, ushort transactionStepIndex, DateTime? scheduleWindowOverride = null) : base()
        {
            Update(rawData, itemData, transactionStepIndex, scheduleWindowOverride);
        }

        /// <summary>
        /// By default the item object is shared with the source. A full copy builds a new item but
        /// keeps the source item's Parent. The parent run reference is always shared.
        /// </summary>
        public SyntheticNodeBgpRawItemData(SyntheticNodeBgpRawItemData copyFrom, bool doFullCopyOfItemData = false) : base(copyFrom)
        {
            _versionBgp = copyFrom._versionBgp;
            if (!doFullCopyOfItemData)
            {
                _itemData = copyFrom._itemData;
            }
            else
            {
                _itemData = new BgpDataItem(copyFrom._itemData);
                _itemData.Parent = copyFrom._itemData.Parent;
            }
            _rawData = copyFrom._rawData;
            TransactionStepIndex = copyFrom.TransactionStepIndex;
        }

        /// <summary>
        /// The base layer is always asked for version 16; only the BGP version key follows the
        /// version argument.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> newParams = BaseSyntheticNodeRawData.GetVersionParameters((byte)16, parameters);
            return RandomizeUtility.GetVersionParameters(version, newParams, CurrentVersionValueBgp, RandomizeVersionBgpKey);
        }

        public override object Clone()
        {
            // Produces a shallow view that shares both the item and the parent run with this one.
            return new SyntheticNodeBgpRawItemData(this, false);
        }

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            writer.Write(ValidateVersionForWriting(ref _versionBgp, CurrentVersionValueBgp));
            writer.WriteObject(_itemData);
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            _versionBgp = reader.ReadByte();
            // Reads into the field by reference, after the base fields and version byte, matching
            // the write order above. The parent run is not read here.
            reader.ReadObject(ref _itemData);
        }

        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);
            // Writing skips a missing item, while reading creates one first. A JSON or XML read
            // therefore always leaves an item present.
            _itemData?.Write(dictionary);
        }

        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);
            if (_itemData == null)
            {
                _itemData = new BgpDataItem();
            }
            _itemData.Read(dictionary);
        }

        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
            _itemData?.Write(parent, document);
        }

        public override void Read(XmlNode parent)
        {
            base.Read(parent);
            if (_itemData == null)
            {
                _itemData = new BgpDataItem();
            }
            _itemData.Read(parent);
        }

        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            SyntheticNodeBgpRawItemData convertedOther = other as SyntheticNodeBgpRawItemData;
            if (convertedOther == null)
                return false;
            return Equals(convertedOther);
        }

        public bool Equals(SyntheticNodeBgpRawItemData other)
        {
            // The item is always compared. Unlike the run-level class, the version is compared
            // only when both sides were read from binary.
            bool bothFromBinary = IsReadFromBinary && other.IsReadFromBinary;
            var result = base.Equals(other) && ObjectUtility.Equals(_itemData, other._itemData);
            if (result && bothFromBinary)
            {
                result = _versionBgp.Equals(other._versionBgp);
            }
            return result;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            VersionBgp = RandomizeUtility.RandomByte(parameters, RandomizeVersionBgp);
            // The item is replaced by a new randomized instance and is no longer tied to any
            // parent list. The parent run link is left as it was.
            _itemData = RandomizeUtility.RandomizeObject<BgpDataItem>(parameters);
        }

        public override void Clear()
        {
            base.Clear();
            // The parent run record may be shared with other per-peer views, so it is detached
            // rather than cleared.
            _rawData = null;
            _itemData?.Clear();
        }

        /// <summary>
        /// Only a zero ReturnCode is keyed directly as the int 0; any failing code is delegated to
        /// delGenerateObject. HasError maps to byte 0 or 10. Other keys try the item first and use
        /// the parent only if the item is missing or returns null.
        /// </summary>
        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object result = null;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.ReturnCode:
                    {
                        int tmpResult = ErrorCode;
                        if (tmpResult == 0)
                        {
                            result = tmpResult;
                        }
                        else
                        {
                            result = delGenerateObject(this, filter);
                        }
                        break;
                    }
                case AvailableLightCustomReportNonDateKey.HasError:
                    result = (ErrorCode == 0) ? (byte)0 : (byte)10;
                    break;
                case AvailableLightCustomReportNonDateKey.TimeWindow:
                    // Runs whose ActualRuntimeUtc give the same value after TruncateToMinute with
                    // argument 1 produce the same formatted string and group under one key.
                    result = (DateTimeUtility.GetString(DateTimeUtility.TruncateToMinute(ActualRuntimeUtc, 1), DateTimeUtility.Format.Date_Time_FullYear_Hyphen_Sec_Colon));
                    break;
                case AvailableLightCustomReportNonDateKey.TransactionStep:
                    result = TransactionStepIndex;
                    break;
                default:
                    result = _itemData?.GetDimensionKey(filter, delGenerateObject) ?? _rawData?.GetDimensionKey(filter, delGenerateObject);
                    break;
            }
            return result;
        }

        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            var result = _itemData?.GetMetricValue(metricType, helperData);
            // A null from the item means the metric was not produced there, so the parent run is
            // asked instead.
            return result ?? _rawData?.GetMetricValue(metricType, helperData);
        }

        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            if (measurement is TraceRouteGraphData traceRouteGraph)
            {
                traceRouteGraph.Aggregate(_itemData, helperData?.UtcNow ?? DateTime.UtcNow);
                return true;
            }

            // The item's bool result is never null once an item exists. The parent run is
            // therefore consulted only when _itemData is null, and a false from the item does not
            // fall through to it.
            var result = _itemData?.AggregateMeasurement(measurement, metricType, helperData) ?? _rawData?.AggregateMeasurement(measurement, metricType, helperData) ?? false;
            return result;
        }

        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            if (_rawData != null)
            {
                // The parent's return value is ignored. Success is judged only by whether it
                // produced a non-null result, and without a parent the answer is always false.
                _rawData.HandleMacros(keyword, parameters, out result);
            }
            return (result != null);
        }

        /// <summary>
        /// To generate the monitoring page results any class inheriting from SyntheticBase should override this method
        /// </summary>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            HtmlWriter builder = new HtmlWriter();
            // Unlike the run class, the base header is not included; only this single column is
            // produced.
            builder.Th("Bgp-Item");
            return builder.ToString();
        }

        /// <summary>
        /// To generate the monitoring page results any class inheriting from SyntheticBase should override this method
        /// </summary>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter builder = new HtmlWriter();
            // Without an item a non-breaking space keeps the cell present, so columns still line
            // up with the header.
            builder.Td((_itemData != null) ? (MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _itemData)) : "&nbsp;");
            return builder.ToString();
        }

        /// <summary>
        /// rawData must not be null because its ResultsObject is read first. _rawData is set before
        /// the inner Update, which falls back to _rawData.ActualRuntimeUtc when no override is
        /// given.
        /// </summary>
        internal void Update(SyntheticNodeBgpRawData rawData, BgpDataItem itemData, ushort transactionStepIndex, DateTime? scheduleWindowOverride = null)
        {
            ResultsObject = rawData.ResultsObject;

            _rawData = rawData;

            Update(itemData, transactionStepIndex, scheduleWindowOverride);

            MonitorRawData = _rawData?.MonitorRawData ?? _itemData?.Parent?.RawData?.MonitorRawData;
            MonitorVersion = _rawData?.MonitorVersion;

            // A missing parent gives a total time of 0 rather than leaving the previous value in
            // place.
            TotalTimeMSec = _rawData?.TotalTimeMSec ?? 0;
        }

        /// <summary>
        /// Needs either a schedule override or an already linked parent run, since otherwise
        /// _rawData is dereferenced for the runtime. A null item gives ErrorCode 0 and no error.
        /// </summary>
        internal void Update(BgpDataItem itemData, ushort transactionIndex, DateTime? scheduleWindowOverride = null)
        {
            _itemData = itemData;

            AddressStruct = _itemData?.PeerStruct;
            // The item's Status is cast to the error code, so any nonzero status marks the step as
            // failed.
            ErrorCode = (_itemData != null) ? (int)_itemData.Status : 0;
            HasErrorAny = (ErrorCode != 0);

            TransactionStepIndex = transactionIndex;

            ActualRuntimeUtc = scheduleWindowOverride ?? _rawData.ActualRuntimeUtc;
        }

        /// <summary>
        /// Clearing events may change the item's Status, so the error code and error flag are
        /// re-derived afterwards. Without an item nothing happens.
        /// </summary>
        public void ClearEvents(bool allowResetOfAsnPathValues = true)
        {
            if (_itemData != null)
            {
                _itemData.ClearEvents(allowResetOfAsnPathValues);
                ErrorCode = (int)_itemData.Status;
                HasErrorAny = (ErrorCode != 0);
            }
        }

    }
}
