/*
 * Carries the per-record context that report measurement aggregation reads while it runs: timing
 * and step values, the SLA purge state, sampling and run multipliers, insight indicator identity,
 * a per-monitor-type apdex map, and callbacks. Update and the UpdateInsight overloads overwrite
 * this state in bulk, and the aggregation helpers read it. AggregateUniqueTestRuns and
 * AggregateHops choose an Aggregate overload based on the runtime measurement type. Cloning is
 * shallow: delegates, the apdex map and the JsonPath are shared by reference between copies.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    using MivoRia.Common.Data;
    using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
    using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Helper data used while aggregating report measurements.
    /// </summary>
    public class ReportAggregationHelperData : ICloneable
    {
        /// <summary>
        /// Returns null when it cannot decide, just as IsBounce does when no delegate is set.
        /// </summary>
        public delegate bool? BounceCheckDelegate(object data);

        #region Properties and Members
        /// <summary>
        /// Used as the key into the apdex map by GetMonitorSyntheticExperienceScoreApdex; it is set
        /// only by Update and UpdateMonitorType.
        /// </summary>
        AvailableMonitorType _recordMonitorType;

        bool _isInsightIndicatorCounter;

        /// <summary>
        /// Exposed as read-only; only Update can change it.
        /// </summary>
        bool _isSLAPurged;

        public Func<ulong, string> ActionStringFromHash { get; set; }

        public BounceCheckDelegate BounceCheckDelegateObject { get => _delBounceCheck; set { _delBounceCheck = value; } }

        BounceCheckDelegate _delBounceCheck = null;

        ushort _transactionStepIndex;

        /// <summary>
        /// Captured once at construction, so every aggregation that uses this object sees the same
        /// instant. A copy keeps the source's instant instead of taking a new one.
        /// </summary>
        DateTime _utcNow = DateTime.UtcNow;

        /// <summary>
        /// The caller's dictionary is stored by reference, never copied, so later changes to it are
        /// visible here.
        /// </summary>
        Dictionary<AvailableMonitorType, ApdexData> _monitorTypeToSyntheticExperienceScoreApdex;

        public double GlimpseSamplingMultiplier { get => _glimpseSamplingMultiplier; set => _glimpseSamplingMultiplier = value; }

        double _glimpseSamplingMultiplier = 1d;

        /// <summary>
        /// The setter clamps to at least 1: a value of 0 or -3 becomes 1.
        /// </summary>
        public int CountRuns { get => _countRuns; private set => _countRuns = Math.Max(1, value); }
        int _countRuns = 1;


        public int DocumentCompleteTimeMSec { get => _documentCompleteTimeMSec; set => _documentCompleteTimeMSec = value; }
        int _documentCompleteTimeMSec = 0;

        /// <summary>
        /// Consulted by AggregateHops to supply the unique key for ratio measurements.
        /// </summary>
        public Func<string> FuncGetUniqueString { get; set; }

        public int InsightIndicatorId { get => _insightIndicatorId; set => _insightIndicatorId = value;}

        int _insightIndicatorId = 0;


        public string InsightIndicatorKey 
        { 
            get => _insightIndicatorKey; 
            set { _insightIndicatorKey = value;
                // Each set rebuilds the JsonPath from the new key. The UpdateInsight overloads
                // assign the field directly and skip this step.
                _jsonPath = JsonPath.Create(_insightIndicatorKey);
            }
        }

        string _insightIndicatorKey;

        public bool IsInsightIndicatorCounter { get =>_isInsightIndicatorCounter; set => _isInsightIndicatorCounter = value;}

        public bool IsSLAPurged => _isSLAPurged;

        public bool PreferLastHop { get; set; }

        public JsonPath JsonPathObject => _jsonPath;
        
        JsonPath _jsonPath = null;

        public ushort TransactionStepIndex { get => _transactionStepIndex; set => _transactionStepIndex = value; }

        public DateTime UtcNow => _utcNow;

        /// <summary>
        /// Is the insight based on the apdex? 
        /// IsApdexBasedField
        /// </summary>
        public bool IsApdexBasedField { get; set; }

        #endregion

        #region Constructors
        public ReportAggregationHelperData()
        { }

        /// <summary>
        /// The byte index widens to ushort. Update then applies its defaults: one run, no apdex
        /// map, Unknown monitor type, and PreferLastHop false.
        /// </summary>
        public ReportAggregationHelperData(byte transactionStepIndex, 
            int? documentCompleteTimeMSec, 
            bool isSLAPurged)
        {
            Update(
                transactionStepIndex, 
                documentCompleteTimeMSec, 
                isSLAPurged, 
                1);
        }

        /// <summary>
        /// Copies references, so the bounce delegate, unique-string callback, apdex map and
        /// JsonPath are shared with the source.
        /// </summary>
        public ReportAggregationHelperData(ReportAggregationHelperData copyFrom)
        {
            _delBounceCheck = copyFrom._delBounceCheck;
            _documentCompleteTimeMSec = copyFrom._documentCompleteTimeMSec;
            FuncGetUniqueString = copyFrom.FuncGetUniqueString;
            _glimpseSamplingMultiplier = copyFrom._glimpseSamplingMultiplier;
            _insightIndicatorId = copyFrom._insightIndicatorId;
            _insightIndicatorKey = copyFrom._insightIndicatorKey;
            _isInsightIndicatorCounter = copyFrom._isInsightIndicatorCounter;
            _isSLAPurged = copyFrom._isSLAPurged;
            _jsonPath = copyFrom._jsonPath;
            _monitorTypeToSyntheticExperienceScoreApdex = copyFrom._monitorTypeToSyntheticExperienceScoreApdex;
            PreferLastHop = copyFrom.PreferLastHop;
            _transactionStepIndex = copyFrom._transactionStepIndex;
            _utcNow = copyFrom._utcNow;
            IsApdexBasedField = copyFrom.IsApdexBasedField;
        }
        #endregion

        #region ICloneable Membership
        /// <summary>
        /// Clones the existing content 
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new ReportAggregationHelperData(this);
        }

        #endregion

        #region Methods

        public bool? IsBounce(object data)
        {
            bool? result = null;

            // Without a delegate the answer is null, meaning "unknown" rather than "not a bounce".
            if (_delBounceCheck != null)
                result = _delBounceCheck(data);

            return result;
        }

        /// <summary>
        /// Updates the content of the measurements
        /// </summary>
        /// <param name="transactionStepIndex"></param>
        /// <param name="documentCompleteTimeMSec"></param>
        /// <param name="isSLAPurged"></param>
        /// <param name="glimpseSamplingMultiplier"></param>
        /// <param name="countRuns"></param>
        /// <param name="syntheticExperienceScoreApdex"></param>
        /// <param name="monitorType"></param>
        /// <param name="preferLastHop"></param>
        public void Update(ushort transactionStepIndex, 
            int? documentCompleteTimeMSec, 
            bool isSLAPurged, 
            double glimpseSamplingMultiplier = 1, 
            int countRuns = 1, 
            Dictionary<AvailableMonitorType, ApdexData> syntheticExperienceScoreApdex = null,
            AvailableMonitorType monitorType = AvailableMonitorType.Unknown,
            bool preferLastHop = false)
        {
            // Every field listed here is overwritten, and omitted arguments reset their fields to
            // the defaults; for example, leaving out the map clears any map set earlier. The
            // document-complete time is the one field that survives, when null is passed.
            _transactionStepIndex = transactionStepIndex;
            if (documentCompleteTimeMSec.HasValue)
                _documentCompleteTimeMSec = documentCompleteTimeMSec.Value;

            _isSLAPurged = isSLAPurged;
            _glimpseSamplingMultiplier = glimpseSamplingMultiplier;
            CountRuns = countRuns;
            _monitorTypeToSyntheticExperienceScoreApdex = syntheticExperienceScoreApdex;
            _recordMonitorType = monitorType;
            PreferLastHop = preferLastHop;
        }

        /// <summary>
        /// Updates the insight indicator information in the helper data.
        /// </summary>
        /// <param name="insightIndicatorId"></param>
        /// <param name="isInsightIndicatorCounter"></param>
        /// <param name="insightIndicatorKey"></param>
        public void UpdateInsight(int insightIndicatorId, 
            bool isInsightIndicatorCounter,
            string insightIndicatorKey = null,
            JsonPath jsonPath = null)
        {
                // The key is assigned without going through the property, so the JsonPath is
                // exactly what the caller passes (null by default) and is not derived from the
                // key.
                _insightIndicatorId = insightIndicatorId;
                _isInsightIndicatorCounter = isInsightIndicatorCounter;
                _insightIndicatorKey = insightIndicatorKey;
                _jsonPath = jsonPath;
        }

        public void UpdateInsight(FeederDataViewMetric dataViewMetric)
        {
            // A missing AssociatedId becomes 0. The counter flag is left as it was.
            _insightIndicatorId = dataViewMetric.AssociatedId.GetValueOrDefault();
            _insightIndicatorKey = dataViewMetric.AssociatedKey;
            _jsonPath = dataViewMetric.JsonPathObject;
        }

        /// <summary>
        /// Updates the synthetic experience score apdex map by monitor type.
        /// </summary>
        /// <param name="syntheticExperienceScoreApdex"></param>
        public void UpdateSyntheticExperienceScoreApdex(Dictionary<AvailableMonitorType, ApdexData> syntheticExperienceScoreApdex)
        {
            _monitorTypeToSyntheticExperienceScoreApdex = syntheticExperienceScoreApdex;
        }

        /// <summary>
        /// Updates the monitor type information in the helper data.
        /// </summary>
        /// <param name="monitorType"></param>
        public void UpdateMonitorType(AvailableMonitorType monitorType)
        {
            _recordMonitorType = monitorType;
        }

        /// <summary>
        /// Aggregations specialized for unique test runs type aggregations.
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="aggregateObject"></param>
        /// <returns></returns>
        public bool AggregateUniqueTestRuns(IMeasurement measurement, object aggregateObject)
        {
            var result = false;

            if (aggregateObject != null)
            {
                // The type tests run in order and the first match wins. Any other measurement
                // type, or a null aggregateObject, returns false and aggregates nothing.
                if (measurement is UniqueConsecutiveObjectMeasurement ucom)
                {
                    result = true;
                    ucom.Aggregate(aggregateObject);
                }
                else if (measurement is UniqueStringMeasurement usm)
                {
                    result = true;
                    usm.Aggregate(aggregateObject.ToString());
                }
                else if (measurement is Measurement m)
                {
                    result = true;
                    // A plain Measurement counts one for each object, whatever the object's value.
                    m.Aggregate(1);
                }
            }

            return result;
        }

        /// <summary>
        /// Aggregations specialized for hop count type aggregations.
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="numHops"></param>
        public void AggregateHops(IMeasurement measurement, int numHops = 1)
        {
            // The unique-string overload is used only when the callback is set. Otherwise even a
            // ratio measurement takes the plain path, adding numHops (for example 3) directly.
            if (measurement is UniqueStringDenominatorRatioMeasurement usdrm && FuncGetUniqueString != null)
                usdrm.Aggregate(FuncGetUniqueString(), numHops);
            else
                measurement.Aggregate(numHops);
        }

        public ApdexData GetMonitorSyntheticExperienceScoreApdex()
        {
            ApdexData result = null;
            // Returns null when the map is null or has no entry for the current monitor type.
            _monitorTypeToSyntheticExperienceScoreApdex?.TryGetValue(_recordMonitorType, out result);
            return result;
        }
        #endregion
    }
}
