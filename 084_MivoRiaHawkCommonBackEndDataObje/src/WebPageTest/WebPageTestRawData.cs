/*
 * Wraps one WebPageTest result record as synthetic-node raw data, with an optional chain of
 * following transaction steps linked through the next-step field. Metric, dimension, aggregation
 * and record queries go to the wrapped record first and fall back to the base class when the
 * record reports no success. The record's concrete type (plain run, step run or Lighthouse)
 * follows RecordType, and that type is rebuilt on randomize, binary read and JSON read. Binary and
 * JSON forms write the record type before the record. Writing fails while the type is NotSet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Orchestra;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    public class WebPageTestRawData : BaseSyntheticNodeRawData, IEquatable<WebPageTestRawData>, ISyntheticTestRawStepData
    {
        public new const byte CurrentVersionValueWpt = 1;
        public new const byte CurrentJsonVersion = 1;
        public new const string ClassName = "WebPageTestRawData";

        /// <summary>
        /// Held record; its concrete type follows RecordType. Assigning it through WptData also
        /// copies its ErrorCode onto this object.
        /// </summary>
        private WebPageTestRunDetailsRecord _wptData;
        /// <summary>
        /// Head of the following transaction steps; each step links to the next, so the chain ends
        /// at the first null.
        /// </summary>
        protected WebPageTestRawData _nextStepRawData;

        /// <summary>
        /// Builds a new list on each call: the run-record registries followed by the
        /// Lighthouse-record registries.
        /// </summary>
        internal new static List<IOrchestraDimensionRegistry> ListRegisteredDimensionsStatic
        {
            get
            {
                List<IOrchestraDimensionRegistry> list = new List<IOrchestraDimensionRegistry>();
                list.AddRange(WebPageTestRunDetailsRecord.ListRegisteredDimensionsStatic);
                list.AddRange(WebPageTestRunDetailsLighthouseRecord.ListRegisteredDimensionsStatic);
                return list;
            }
        }

        /// <summary>
        /// Same composition as the dimension registries: run-record metrics, then Lighthouse-record
        /// metrics, in a fresh list each time.
        /// </summary>
        internal new static IList<IOrchestraMetricRegistry> ListRegisteredMetricsStatic
        {
            get
            {
                List<IOrchestraMetricRegistry> list = new List<IOrchestraMetricRegistry>();
                list.AddRange(WebPageTestRunDetailsRecord.ListRegisteredMetricsStatic);
                list.AddRange(WebPageTestRunDetailsLighthouseRecord.ListRegisteredMetricsStatic);
                return list;
            }
        }

        #region Randomize

        public new const string RandomizeVersionWptKey = "WebPageTestRawData.VersionWpt";
        public new const string RandomizeRecordTypeKey = "WebPageTestRawData.RecordType";
        public new const string RandomizeHasNextStepKey = "WebPageTestRawData.HasNextStep";

        private static readonly RandomizeParameter RandomizeVersionWpt = new RandomizeParameter(RandomizeVersionWptKey, CurrentVersionValueWpt);
        /// <summary>
        /// Randomize picks the record type from these three values only, so NotSet is never
        /// produced.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRecordType = new RandomizeParameter(RandomizeRecordTypeKey,
            (long)AvailableWptRecordType.WebPageTestTestRun,
            (long)AvailableWptRecordType.WebPageTestStepRun,
            (long)AvailableWptRecordType.WebPageTestLighthouse);
        private static readonly RandomizeParameter RandomizeHasNextStep = new BooleanRandomizeParameter(RandomizeHasNextStepKey, 75);

        #endregion

        #region Variables

        private byte _versionWpt = CurrentVersionValueWpt;

        #endregion

        #region Properties

        public byte VersionWpt
        {
            get { return _versionWpt; }
            // Version values pass through the base class's read validation against
            // CurrentVersionValueWpt before being stored.
            private set { _versionWpt = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueWpt); }
        }

        public AvailableWptRecordType RecordType { get; set; }

        public WebPageTestRunDetailsRecord WptData
        {
            get => _wptData;
            // Keeps the base ErrorCode in step with the record, so a later record assignment
            // replaces any earlier error code.
            set
            {
                _wptData = value;
                ErrorCode = _wptData.ErrorCode;
            }
        }

        public byte TransactionStepIndex { get; set; }

        public byte RunNumber => WptData.RunNumber;

        #endregion

        #region Constructor

        public WebPageTestRawData()
        {
            _wptData = new WebPageTestRunDetailsRecord();
        }

        /// <summary>
        /// Copies deeply: the record is duplicated with its Lighthouse subtype kept, and the whole
        /// next-step chain is copied recursively, one constructor call per step.
        /// </summary>
        public WebPageTestRawData(WebPageTestRawData copyFrom)
            : base(copyFrom)
        {
            _versionWpt = copyFrom._versionWpt;
            RecordType = copyFrom.RecordType;
            if (copyFrom._wptData != null)
            {
                if (copyFrom._wptData is WebPageTestRunDetailsLighthouseRecord copyFromLighthouse)
                {
                    WptData = new WebPageTestRunDetailsLighthouseRecord(copyFromLighthouse);
                }
                else
                {
                    WptData = new WebPageTestRunDetailsRecord(copyFrom._wptData);
                }
            }
            else
            {
                // With no source record, the field is assigned directly, so the copied ErrorCode
                // from the base copy is left as it is.
                _wptData = new WebPageTestRunDetailsRecord();
            }
            TransactionStepIndex = copyFrom.TransactionStepIndex;
            if (copyFrom._nextStepRawData != null)
            {
                _nextStepRawData = new WebPageTestRawData(copyFrom._nextStepRawData);
            }
        }

        #endregion

        #region Protected methods

        protected virtual WebPageTestRawData CreateNextStepRawData()
        {
            return new WebPageTestRawData();
        }

        #endregion

        #region Public overrides

        public new static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Base parameters are adjusted first; the result is then adjusted again for the WPT
            // version under RandomizeVersionWptKey.
            var updatedParameters = BaseSyntheticNodeCustomRawData.GetVersionParameters(16, parameters);
            return RandomizeUtility.GetVersionParameters(version, updatedParameters, CurrentVersionValueWpt, RandomizeVersionWptKey);
        }

        public override void Aggregate(IOrchestraMetric metric, IOrchestraAggregator aggregator)
        {
            // The record answers first; the base only aggregates when the record returns false for
            // this metric.
            if (!WptData.Aggregate(metric, aggregator))
            {
                base.Aggregate(metric, aggregator);
            }
        }

        public override object GetDimension(IOrchestraDimension dimension)
        {
            // The record returns a success flag with the value; only on failure does the base
            // supply the dimension.
            var (success, value) = WptData.GetDimension(dimension);
            if (!success)
            {
                return base.GetDimension(dimension);
            }
            return value;
        }

        public override double? GetMetric(IOrchestraMetric metric)
        {
            // The metric's LookupId is cast straight to the report metric enum, so orchestra
            // lookup ids must share that enum's numbering. No helper data is passed here.
            var (success, value) = WptData.GetRunMetricValue((AvailablePartitionTestReportMetricType)metric.LookupId, null);
            if (!success)
            {
                value = base.GetMetric(metric);
            }
            return value;
        }

        public override object GetRecords(IOrchestraSubQuery subQuery)
        {
            // This subset name returns the record's request list; any other subset goes to the
            // base.
            if (subQuery.ReportSubsetName == @"synthetic_wpt_request_details")
            {
                return WptData.ListRequests;
            }
            return base.GetRecords(subQuery);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Resets the record, drops the whole next-step chain and sets the step index to 0. The new
        /// empty record also resets ErrorCode through the setter.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            WptData = new WebPageTestRunDetailsRecord();
            _nextStepRawData = null;
            TransactionStepIndex = 0;
        }

        public override object Clone()
        {
            return new WebPageTestRawData(this);
        }

        #endregion

        /// <summary>
        /// Index 0 returns this object after passing the next step to the timeout error-code
        /// adjustment. With a chain, the loop advances once per index: index 2 on this→s1→s2 yields
        /// s2, and index 3 on a two-item chain ends at null. Without a chain, index 1 returns this
        /// and any larger index returns null.
        /// </summary>
        public override BaseSyntheticNodeRawData GetTransactionStepRawData(ushort transactionStepIndex)
        {
            WebPageTestRawData stepData = this;
            if (transactionStepIndex == 0)
            {
                AdjustErrorCodeForTimeoutErrorInTransaction(_nextStepRawData);
            }
            else if (_nextStepRawData != null)
            {
                for (; 0 < transactionStepIndex && stepData != null; stepData = stepData._nextStepRawData, transactionStepIndex--) ;
            }
            else if (1 < transactionStepIndex)
            {
                stepData = null;
            }
            return stepData;
        }

        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            (bool success, object value) = WptData?.GetRunDimensionKey(filter) ?? (false, null);
            if (success)
            {
                return value;
            }
            switch (filter.FilterType)
            {
                // Numeric step numbers are never below 1, so the first object (index 0) and step 1
                // both report 1; for example, index 3 gives 3. Text-based filters use the delegate
                // and fall back to an empty string.
                case AvailableLightCustomReportNonDateKey.StepNumber:
                    if (!filter.IsFilterTextBased)
                    {
                        value = Math.Max(TransactionStepIndex, (byte)1);
                    }
                    else
                    {
                        value = delGenerateObject(this, filter) ?? string.Empty;
                    }
                    break;
                case AvailableLightCustomReportNonDateKey.StepIndex:
                // The delegate's name wins; otherwise index 2 gets the helper's default step name
                // for 2, and index 0 gets an empty string.
                case AvailableLightCustomReportNonDateKey.StepIndexOrPageName:
                    {
                        var generatedValue = delGenerateObject(this, filter);
                        if (generatedValue == null)
                        {
                            if (TransactionStepIndex > 0)
                            {
                                generatedValue = DataViewDimensionHelper.CreateDefaultTransactionStepName(TransactionStepIndex);
                            }
                            else
                            {
                                generatedValue = string.Empty;
                            }
                        }
                        value = generatedValue;
                    }
                    break;
                default:
                    value = base.GetDimensionKey(filter, delGenerateObject);
                    break;
            }
            return value;
        }

        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Same record-first pattern: the base aggregates the measurement only when the record
            // reports no success.
            var (success, value) = WptData.AggregateMeasurement(measurement, metricType, helperData);
            if (!success)
            {
                value = base.AggregateMeasurement(measurement, metricType, helperData);
            }
            return value;
        }

        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Unlike GetMetric, this path forwards the helper data to the record.
            var (success, value) = WptData.GetRunMetricValue(metricType, helperData);
            if (!success)
            {
                value = base.GetMetricValue(metricType, helperData);
            }
            return value;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Lets the record type be chosen at random.
            Randomize(parameters, null);
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters, AvailableWptRecordType? recordTypeOverride)
        {
            // Clearing first discards any previous record and next-step chain, so nothing from an
            // earlier state survives the randomization.
            Clear();

            base.Randomize(parameters);

            VersionWpt = RandomizeUtility.RandomByte(parameters, RandomizeVersionWpt);
            // An explicit override takes precedence; otherwise a random type is drawn from the
            // three allowed values.
            RecordType = recordTypeOverride ?? (AvailableWptRecordType)RandomizeUtility.RandomByte(parameters, RandomizeRecordType);
            WebPageTestRunDetailsRecord data = null;
            switch (RecordType)
            {
                case AvailableWptRecordType.WebPageTestTestRun:
                    data = new WebPageTestRunDetailsRecord();
                    break;
                case AvailableWptRecordType.WebPageTestStepRun:
                    data = new WebPageTestRunDetailsStepRecord();
                    break;
                case AvailableWptRecordType.WebPageTestLighthouse:
                    data = new WebPageTestRunDetailsLighthouseRecord();
                    break;
            }
            data.Randomize(parameters);
            // Assigned only after the record is randomized, so the ErrorCode copied by the setter
            // is the randomized one.
            WptData = data;
        }

        #region Interface: IEquatable<T>

        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            var o = other as WebPageTestRawData;
            if (o == null)
            {
                return false;
            }
            return Equals(o);
        }

        /// <summary>
        /// The WPT version counts only when either side was read from binary. The next-step chains
        /// are compared as well, through ObjectUtility.Equals.
        /// </summary>
        public bool Equals(WebPageTestRawData other)
        {
            return (!(IsReadFromBinary || other.IsReadFromBinary) ||
                    _versionWpt.Equals(other._versionWpt)) &&
                   ObjectUtility.Equals(WptData, other.WptData) &&
                   TransactionStepIndex.Equals(other.TransactionStepIndex) &&
                   ObjectUtility.Equals(_nextStepRawData, other._nextStepRawData);
        }

        #endregion

        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            // Result data of any other type leaves this object unchanged.
            if (!(data is WebPageTestRunResultsData wptData))
            {
                return;
            }

            // The record is copied rather than shared, and a Lighthouse result keeps its
            // Lighthouse subtype.
            WptData = wptData.ResultsRecordType == AvailableWptRecordType.WebPageTestLighthouse
                          ? new WebPageTestRunDetailsLighthouseRecord((WebPageTestRunDetailsLighthouseRecord)wptData.Record)
                          : new WebPageTestRunDetailsRecord(wptData.Record);
            RecordType = wptData.ResultsRecordType;
            // The base update runs after the new record is in place. The record's Url is cleared
            // only after it finishes.
            base.Update(data, useTransactionValue);
            WptData.Url = null;
        }

        #region Interface: IBinaryReadWrite

        /// <summary>
        /// Field order must match WriteNoEndOfRecord: base fields, version byte, record type byte,
        /// record, step index byte, next-step object.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // The stored version is read directly into the field, without the validation done by
            // the VersionWpt setter.
            _versionWpt = reader.ReadByte();
            RecordType = (AvailableWptRecordType)reader.ReadByte();
            WebPageTestRunDetailsRecord data = null;
            switch (RecordType)
            {
                case AvailableWptRecordType.WebPageTestTestRun:
                    data = new WebPageTestRunDetailsRecord();
                    break;
                case AvailableWptRecordType.WebPageTestStepRun:
                    data = new WebPageTestRunDetailsStepRecord();
                    break;
                case AvailableWptRecordType.WebPageTestLighthouse:
                    data = new WebPageTestRunDetailsLighthouseRecord();
                    break;
            }
            data.Read(reader);
            // Links the record back to this owner before it is assigned.
            data.RawData = this;
            WptData = data;
            TransactionStepIndex = reader.ReadByte();
            // Reads the next step in place, which restores the chain one object per step.
            BinaryFileUtility.ReadObject(reader, ref _nextStepRawData);
        }

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // Writes the validated version; the field is passed by ref, so the validation can
            // update it.
            writer.Write(ValidateVersionForWriting(ref _versionWpt, CurrentVersionValueWpt));
            // A record type of NotSet would leave a reader unable to choose the record class, so
            // writing stops here.
            if (RecordType == AvailableWptRecordType.NotSet)
            {
                throw new InvalidDataException(@"Record type not set");
            }
            writer.Write((byte)RecordType);
            WptData.Write(writer);
            writer.Write(TransactionStepIndex);
            writer.WriteObject(_nextStepRawData);
        }

        #endregion

        #region Interface: IJsonRawDataSerializer

        private const string JsonKeyWptData = @"WptData";
        private const string JsonKeyWptRecordType = @"WptRecordType";
        private const string JsonKeyWptTransactionStepIndex = @"WptTransactionStep";

        /// <summary>
        /// Writes the record type and step index always. The record goes under its own key only
        /// when present. No key for the next-step chain is added here.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);
            if (RecordType == AvailableWptRecordType.NotSet)
            {
                throw new InvalidDataException(@"Record type not set");
            }
            dictionary[JsonKeyWptRecordType] = new JsonObject((byte)RecordType);
            dictionary[JsonKeyWptTransactionStepIndex] = new JsonObject(TransactionStepIndex);
            if (WptData != null)
            {
                WptData.Write(out JsonObject wptJson);
                dictionary[JsonKeyWptData] = wptJson;
            }
        }

        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);
            // Both keys are read with the indexer, so they must be present in the dictionary.
            RecordType = (AvailableWptRecordType)dictionary[JsonKeyWptRecordType].IntegerObject;
            TransactionStepIndex = (byte)dictionary[JsonKeyWptTransactionStepIndex].IntegerObject;
            WebPageTestRunDetailsRecord data = null;
            switch (RecordType)
            {
                case AvailableWptRecordType.WebPageTestTestRun:
                    data = new WebPageTestRunDetailsRecord();
                    break;
                case AvailableWptRecordType.WebPageTestStepRun:
                    data = new WebPageTestRunDetailsStepRecord();
                    break;
                case AvailableWptRecordType.WebPageTestLighthouse:
                    data = new WebPageTestRunDetailsLighthouseRecord();
                    break;
            }
            // When the type is unknown or the record key is missing, WptData keeps whatever value
            // it had before the read.
            if (data != null && dictionary.TryGetValue(JsonKeyWptData, out var subDictionary))
            {
                data.Read(subDictionary);
                data.RawData = this;
                WptData = data;
            }
        }

        #endregion

        /// <summary>
        /// Prepares the base, then the record, then the next step; each step in the chain does the
        /// same in turn.
        /// </summary>
        public override void PrepareForCache()
        {
            base.PrepareForCache();
            WptData?.PrepareForCache();
            _nextStepRawData?.PrepareForCache();
        }

        /// <summary>
        /// Header cell paired with the content cell built in GetMonitorContentAdditional.
        /// </summary>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            var w = new HtmlWriter();
            w.Th("WPT-Data");
            return w.ToString();
        }

        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            var w = new HtmlWriter();
            w.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, WptData));
            return w.ToString();
        }

        public void ForceStepNameSerialization()
        {
        }

        /// <summary>
        /// These properties read the current record directly.
        /// </summary>
        public bool IsRepeatView => WptData.RunType == AvailableWptRunType.RepeatedRun;
        public int DeviceTypeId => WptData.DeviceTypeId;
        public string TransactionCommandFailure { get; set; }
        public override byte JsonVersion => CurrentJsonVersion;
        public override bool IsPageAvailable => !WptData.HasPageError;

        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                // Base dimensions come first, then the run-record dimensions, in a fresh list.
                List<AvailableLightCustomReportNonDateKey> list = new List<AvailableLightCustomReportNonDateKey>(base.RegisteredDimensions);
                list.AddRange(WebPageTestRunDetailsRecord.GetRegisteredDimensions());
                return list;
            }
        }
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> list = new List<AvailablePartitionTestReportMetricType>(base.RegisteredMetrics);
                list.AddRange(WebPageTestRunDetailsRecord.GetRegisteredMetrics());
                return list;
            }
        }

        #region ISyntheticTestRawStepData

        /// <summary>
        /// A value that is not a WebPageTestRawData makes the cast throw. Null clears the chain.
        /// </summary>
        public ISyntheticTestRawStepData NextStepData
        {
            get => _nextStepRawData;
            set => _nextStepRawData = (WebPageTestRawData)value;
        }

        public override BaseSyntheticNodeRawData NextStepObject
        {
            get { return _nextStepRawData; }
        }

        /// <summary>
        /// Step index 3 gives "3"; the first object (index 0) gives an empty string.
        /// </summary>
        public string StepName
        {
            get
            {
                if (TransactionStepIndex != 0)
                {
                    return TransactionStepIndex.ToString();
                }
                return string.Empty;
            }
            set { }
        }

        /// <summary>
        /// Null for index 0, otherwise the step index widened to ushort.
        /// </summary>
        public override ushort? StepNameIndex
        {
            get
            {
                if (TransactionStepIndex != 0)
                {
                    return (ushort)TransactionStepIndex;
                }
                return null;
            }
        }

        /// <summary>
        /// Base registries come first, followed by the run and Lighthouse registries from the
        /// static list.
        /// </summary>
        public override IList<IOrchestraDimensionRegistry> ListRegisteredDimensions
        {
            get
            {
                var registries = new List<IOrchestraDimensionRegistry>(base.ListRegisteredDimensions);
                registries.AddRange(ListRegisteredDimensionsStatic);
                return registries;
            }
        }

        public override IList<IOrchestraMetricRegistry> ListRegisteredMetrics
        {
            get
            {
                var registries = new List<IOrchestraMetricRegistry>(base.ListRegisteredMetrics);
                registries.AddRange(ListRegisteredMetricsStatic);
                return registries;
            }
        }
        #endregion
    }
}
