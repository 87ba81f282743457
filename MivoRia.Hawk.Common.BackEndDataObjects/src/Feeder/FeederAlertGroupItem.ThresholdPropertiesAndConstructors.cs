/*
 * Holds the threshold, trigger and status settings of a feeder alert group item, together with its
 * constructors and randomization helpers. An item is filled either from an AlertGroupItem record,
 * where nullable columns collapse to defaults and AutoAdjust runs last, or from another
 * FeederAlertGroupItem, whose fields are copied one by one and whose lists are rebuilt. Most
 * properties read and write private backing fields. ThresholdDetails, TriggerDetails and
 * TriggerRegexMatchDetails turn those fields into HTML fragments for display. JsonSize picks a
 * size from the item's Version, and the static helpers supply version-filtered randomize
 * parameters and a random subtype for each alert type.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Web;
    using MivoRia.Common.Core;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.DataObjectsEF;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator, IEquatable<FeederAlertGroupItem>, IIsActive, IJsonReaderWriter, IFeederSyntheticNodeTestDictionaryReaderWriter, IFeederSyntheticNodeTestByteDictionaryReaderWriter, IKey, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorHeader, IMonitorContentPivoted, IMonitorContent, IMonitorFooter, IName, IRandomize
    {
        #region v10 Members

        #region Required Parameters

        /// <summary>
        /// Nullable, so a stored null stays distinct from a value of 0. The TypeOverride on
        /// CPMember lets whatever reads the attribute treat the int as a nullable
        /// AvailableSyntheticErrorTypeFlags value, and DataMember keeps it in data-contract
        /// serialization.
        /// </summary>
        [CPMember(33, TypeOverride = typeof(AvailableSyntheticErrorTypeFlags?))]
        [DataMember]
        public int? SyntheticErrorTypeBitFlags
        {
            get { return _syntheticErrorTypeBitFlags; }
            set { _syntheticErrorTypeBitFlags = value; }
        }
        /// <summary>
        /// The count part of the threshold. Like the other threshold members, it is marked
        /// IgnoreDataMember and so left out of data-contract serialization, while the trigger
        /// members below carry DataMember. ThresholdDetails treats only values above zero as set,
        /// so zero and negative values read as "no count threshold".
        /// </summary>
        [CPMember(34)]
        [IgnoreDataMember]
        public long Threshold
        {
            get { return _threshold; }
            set { _threshold = value; }
        }
        /// <summary>
        /// An auto-property with no backing field, unlike Threshold. Both constructors assign it
        /// through the property, and ThresholdDetails shows it only when it is above zero.
        /// </summary>
        [CPMember(44)]
        [IgnoreDataMember]
        public long ThresholdCritical { get; set; }

        /// <summary>
        /// Builds an HTML fragment. First comes the base condition, made from the count, the
        /// percentage or both. Then each optional extra condition is appended on its own
        /// "&lt;br/&gt;AND" line. Numbers with n0 use the current culture's grouping, and
        /// percentages always show three decimals.
        /// </summary>
        public string ThresholdDetails
        {
            get
            {
                var builder = new StringBuilder();

                if (0L < _threshold)
                {
                    // Both parts set: the count and the percentage are joined by the word picked
                    // from ThresholdUsesOrOperator. Example: _threshold 1500, _thresholdPercentage
                    // 2.5 and the OR operator give "1,500  OR  2.500%", because the format string
                    // adds a space on each side of " OR ".
                    if (0F < _thresholdPercentage)
                    {
                        builder.Append(string.Format("{0:n0} {1} {2:f3}%", _threshold, _thresholdUsesOrOperator ? " OR " : " AND ", _thresholdPercentage));
                    }
                    else
                    {
                        builder.Append(string.Format("{0:n0}", _threshold));
                    }
                }
                else if (0F < _thresholdPercentage)
                {
                    builder.Append(string.Format("{0:f3}%", _thresholdPercentage));
                }
                else
                {
                    // Neither part is above zero, so the base condition prints as "0". Negative
                    // values also land here.
                    builder.Append("0");
                }

                // The extra lines are added in a fixed order: critical, outage score, unique
                // users, then node-to-node correlation. With ThresholdCritical 3, a fragment "500"
                // becomes "500<br/>AND 3 critical".
                if (0L < ThresholdCritical)
                {
                    builder.Append(string.Format("<br/>AND {0:n0} critical", ThresholdCritical));
                }

                // The outage-score line applies only to DivisionWideV1 items. ThresholdSeverity
                // defaults to 1, so such items show ">= 1" unless the severity was set to 0.
                if (0 < ThresholdSeverity && _alertTypeId == (byte)AvailableAlertType.DivisionWideV1)
                {
                    builder.Append(string.Format("<br/>AND outageScore >= {0:n0}", ThresholdSeverity));
                }

                // Both null and 0 suppress the unique-users line.
                if (_thresholdUniqueUsers.HasValue && 0L < _thresholdUniqueUsers.Value)
                {
                    builder.Append(string.Format("<br/>AND {0:n0} unique-users", _thresholdUniqueUsers));
                }

                if (0 < ThresholdNodeToNodeCorrelation)
                {
                    // No format specifier is used here, so the correlation prints as a plain
                    // integer without grouping, unlike the other counts.
                    builder.Append(string.Format("<br/>AND {0} node-to-node-correlation", ThresholdNodeToNodeCorrelation));
                }
                return builder.ToString();
            }
        }
        [IgnoreDataMember]
        public int ThresholdNodeToNodeCorrelation { get; set; }
        [CPMember(35)]
        [IgnoreDataMember]
        public float ThresholdPercentage
        {
            get { return _thresholdPercentage; }
            set { _thresholdPercentage = value; }
        }
        [IgnoreDataMember]
        public long? ThresholdUniqueUsers
        {
            get { return _thresholdUniqueUsers; }
            set { _thresholdUniqueUsers = value; }
        }
        [CPMember(36)]
        [IgnoreDataMember]
        public short ThresholdReportTimeIntervalCount
        {
            get { return _thresholdReportTimeIntervalCount; }
            // Clears _hasAutoAdjusted only when the count actually changes. Assigning the current
            // value again leaves the flag as it was. The constructors write the backing field
            // directly, so they do not touch the flag through this path.
            set
            {
                if (value != _thresholdReportTimeIntervalCount)
                {
                    _hasAutoAdjusted = false;
                    _thresholdReportTimeIntervalCount = value;
                }
            }
        }
        /// <summary>
        /// The warning counterpart is a plain auto-property, so changing it does not clear
        /// _hasAutoAdjusted.
        /// </summary>
        [CPMember(48)]
        public short ThresholdWarningReportTimeIntervalCount { get; set; }
        [CPMember(37)]
        [IgnoreDataMember]
        public bool ThresholdUsesOrOperator
        {
            get { return _thresholdUsesOrOperator; }
            set { _thresholdUsesOrOperator = value; }
        }

        /// <summary>
        /// Another name for IsNodeThresholdAverageAcrossNodes. It stores nothing of its own.
        /// </summary>
        public bool TreatAsAcrossNodesAlert { get { return IsNodeThresholdAverageAcrossNodes; } }

        [CPMember(38)]
        [DataMember]
        public int? TriggerConsecutiveRuns
        {
            get { return _triggerConsecutiveRuns; }
            set { _triggerConsecutiveRuns = value; }
        }
        [CPMember(39, TypeOverride = typeof(AvailableOperatorType))]
        [DataMember]
        public byte TriggerOperatorTypeId
        {
            get { return _triggerOperatorTypeId; }
            set { _triggerOperatorTypeId = value; }
        }

        /// <summary>
        /// Renders the trigger as an HTML key/value table. The operator row is always present. Then
        /// comes either the regex rows or the range rows, and then the consecutive-runs row if it
        /// has a value. TableEnd must run before ToString so that the table is closed.
        /// </summary>
        public string TriggerDetails
        {
            get
            {
                var builder = new HtmlWriter();

                // The operator byte is cast to AvailableOperatorType, so the enum member name is
                // shown. An undefined byte shows as its number.
                builder.Table()
                    .TableKeyValueRecord("Operator", (AvailableOperatorType)_triggerOperatorTypeId);

                // A regex pattern and a numeric range exclude each other here. When a non-empty
                // pattern exists, the range rows are not written even if range values are set.
                if (!string.IsNullOrEmpty(_triggerRegexMatch))
                {
                    builder.TableKeyValueRecord("Regex-Match", HttpUtility.HtmlEncode(_triggerRegexMatch));
                    if (_regexMatch != null)
                    {
                        var regexOptimizedString = _regexMatch.ToString();
                        // The compiled pattern text is shown only when it differs from what was
                        // entered. Like the entered pattern, it is HTML-encoded here.
                        if (!regexOptimizedString.Equals(_triggerRegexMatch))
                        {
                            builder.TableKeyValueRecord("Regex-Match-Optimized", HttpUtility.HtmlEncode(regexOptimizedString));
                        }
                    }
                }
                else
                {
                    // Each bound gets its own row only when it has a value, so an open-ended range
                    // shows just one row. These are numbers and are written without HTML encoding.
                    if (_triggerRangeStart.HasValue)
                    {
                        builder.TableKeyValueRecord("Range-Start", _triggerRangeStart);
                    }

                    if (_triggerRangeEnd.HasValue)
                    {
                        builder.TableKeyValueRecord("Range-End", _triggerRangeEnd);
                    }
                }

                if (_triggerConsecutiveRuns.HasValue)
                {
                    builder.TableKeyValueRecord("Consecutive-Runs", _triggerConsecutiveRuns);
                }

                builder.TableEnd();
                return builder.ToString();
            }
        }

        [CPMember(40)]
        [DataMember]
        public float? TriggerRangeEnd
        {
            get { return _triggerRangeEnd; }
            set { _triggerRangeEnd = value; }
        }
        /// <summary>
        /// The setter does not store the value itself but hands it to UpdateTriggerRegexMatch with
        /// true. Both constructors assign through this property rather than the field, so that
        /// update logic also runs when an item is built or copied. The CPMember Max limits the
        /// pattern to 2048.
        /// </summary>
        [CPMember(42, Max = 2048)]
        [DataMember]
        public string TriggerRegexMatch
        {
            get { return _triggerRegexMatch; }
            set
            {
                UpdateTriggerRegexMatch(value, true);
            }
        }

        /// <summary>
        /// A one-cell variant of the regex row in TriggerDetails. It gives the encoded pattern,
        /// plus a second "optimized:" line when the compiled form differs from the entered one.
        /// </summary>
        public string TriggerRegexMatchDetails
        {
            get
            {
                // A missing pattern gives null rather than an empty string, so callers can tell
                // "no pattern" apart from an empty one.
                if (_triggerRegexMatch == null)
                {
                    return null;
                }
                StringBuilder regexBuilder = new StringBuilder();
                regexBuilder.Append(System.Web.HttpUtility.HtmlEncode(_triggerRegexMatch));
                if (_regexMatch != null)
                {
                    var regexOptimizedString = _regexMatch.ToString();
                    if (!regexOptimizedString.Equals(_triggerRegexMatch))
                    {
                        // The optimized form is HTML-encoded, as is the entered pattern appended
                        // above.
                        regexBuilder.Append("<br/>optimized: " + System.Web.HttpUtility.HtmlEncode(regexOptimizedString));
                    }
                }
                return regexBuilder.ToString();
            }
        }

        [CPMember(41)]
        [DataMember]
        public float? TriggerRangeStart
        {
            get { return _triggerRangeStart; }
            set { _triggerRangeStart = value; }
        }
        [CPMember(47)]
        [DataMember]
        public short? AnalyticsMetricTypeId { get; set; }

        /// <summary>
        /// The exact inverse of HasFilterTypeMatch.
        /// </summary>
        public bool UseTransactionValue { get { return !HasFilterTypeMatch; } }

        #endregion Required Parameters

        #region Internal Parameters

        #region Temporary Debug Parameters

        /// <summary>
        /// Internal, so only code in this assembly can read or set the instructions id. The
        /// AlertGroupItem constructor uses it to choose between stored instructions and custom
        /// text.
        /// </summary>
        internal int? AlertInstructionsId
        {
            get { return _alertInstructionsId; }
            set { _alertInstructionsId = value; }
        }
        /// <summary>
        /// Anyone can read this flag, but only code inside the assembly can change it.
        /// </summary>
        public bool IsPermittedForRealTimeAlerts
        {
            get { return _isPermittedForRealTimeAlerts; }
            internal set { _isPermittedForRealTimeAlerts = value; }
        }
        public byte? SyntheticNodeTestVersion
        {
            get { return _syntheticNodeTestVersion; }
            set { _syntheticNodeTestVersion = value; }
        }
        /// <summary>
        /// Read-only here. The backing field is not set by either constructor shown, so it keeps
        /// its initial value unless it is assigned elsewhere.
        /// </summary>
        public byte? TransactionStepIndex { get { return _transactionStepIndex; } }
        #endregion Temporary Debug Parameters

        #endregion Internal Parameters

        #endregion v10 Members

        /// <summary>
        /// PerRun is only the starting value for new items. The AlertGroupItem constructor
        /// overwrites it with GetValueOrDefault(), so a null column yields 0 rather than PerRun.
        /// </summary>
        private byte _alertTriggerTypeId = (byte)AvailableAlertTriggerType.PerRun;

        /// <summary>
        /// A per-instance lock object created by the field initializer. The copy constructor does
        /// not share it, so a copy and its source lock on separate objects.
        /// </summary>
        private object _lockTracingAlertRequest = new object();

        #region Additional Properties
        /// <summary>
        /// Starts at 1 through both the initializer and the CPMember DefaultValue. The
        /// AlertGroupItem constructor also maps a null column to 1, so only an explicit value
        /// changes it.
        /// </summary>
        [CPMember(45, DefaultValue = (byte)1)]
        [IgnoreDataMember]
        public byte ThresholdSeverity { get; set; } = 1;

        /// <summary>
        /// Matches the highest branch in JsonSize and the version passed in GetVersionParameters.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return 31; }
        }

        public override int DictionaryCapacity
        {
            get { return 83; }
        }

        public FeederSchedule Schedule { get; set; }

        public FeederTimeZone TimeZone { get; set; }

        [CPMember(21)]
        [IgnoreDataMember]
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        /// <summary>
        /// Only active items count as division-wide. Clearing IsActive makes this and every check
        /// built on it return false, whatever the type.
        /// </summary>
        public bool IsAlertDivisionWide { get { return _isActive && (_alertTypeId == (byte)AvailableAlertType.DivisionWide || _alertTypeId == (byte)AvailableAlertType.DivisionWideAggregatedV8); } }
        /// <summary>
        /// Adds a check of the subtype against the literal 253 on top of IsAlertDivisionWide.
        /// </summary>
        public bool IsAlertDivisionWideBgpPeerStatus { get { return IsAlertDivisionWide && _alertSubtypeId == 253; } }
        public bool IsAlertDivisionWideComplex { get { return IsAlertDivisionWide && _alertSubtypeId == (ushort)AvailableAlertSubtype.DivisionWideComplex; } }
        public bool IsAlertTracing { get { return _isActive && _alertTypeId == (byte)AvailableAlertType.Tracing; } }


        /// <summary>
        /// Walks down from the newest version and takes the first branch the item's Version meets.
        /// Version 23 fails "&gt;= 24" and meets "&gt;= 22", so it gets JsonSizeV22. Version 11
        /// fails "&gt; 11" and meets "&gt; 9", so it gets JsonSizeV10. Version 9 gets the literal
        /// 30. Versions 28 and 29 share 51, and 4 and 5 share 26. Anything at or below 1 falls
        /// through to JsonSizeV1.
        /// </summary>
        public virtual int JsonSize
        {
            get
            {
                var version = Version;
                var jsonSize = version >= 31 ?
                            JsonSizeV31 :
                               version >= 30 ?
                            JsonSizeV30 :
                               version >= 29 ? 51 :
                               version >= 28 ? 51 :
                               version >= 27 ?
                            JsonSizeV27 :
                               version >= 26 ?
                            JsonSizeV26 :
                               version >= 25 ?
                            JsonSizeV25 :
                               version >= 24 ?
                            JsonSizeV24 :
                               version >= 22 ?
                            JsonSizeV22 :
                               version >= 20 ?
                            JsonSizeV20 :
                               version >= 19 ?
                            JsonSizeV19 :
                               version >= 16 ?
                            JsonSizeV16 :
                               version >= 15 ?
                            JsonSizeV15 :
                               version > 11 ?
                            JsonSizeV12 :
                               version > 9 ?
                            JsonSizeV10 :
                               version > 8 ? 30 :
                               version > 7 ?
                               JsonSizeV8 :
                               version > 6 ?
                              JsonSizeV7 :
                               version > 5 ?
                              JsonSizeV6 :
                               version > 4 ? 26 :
                               version > 3 ? 26 :
                               version > 2 ? JsonSizeV3 :
                               version > 1 ? JsonSizeV2 :
                               JsonSizeV1;


                return jsonSize;
            }
        }

        /// <summary>
        /// Returns the integer id boxed as an object.
        /// </summary>
        public object Key { get { return _id; } }

        /// <summary>
        /// Delegates to ToString, so Name changes whenever ToString's output does.
        /// </summary>
        public string Name { get { return ToString(); } }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every member at its initializer value, for example ThresholdSeverity 1 and the
        /// trigger type PerRun.
        /// </summary>
        public FeederAlertGroupItem()
        {

        }

        /// <summary>
        /// Sets only the id. All other members keep their initializer values.
        /// </summary>
        public FeederAlertGroupItem(int id)
        {
            _id = id;
        }

        public FeederAlertGroupItem(AlertGroupItem data)
        {
            // Only status 0 counts as active. Any other status gives an inactive item, and all the
            // IsAlert* checks then return false.
            _isActive = data.StatusTypeId == 0;
            _id = data.Id;
            _alertGroupId = data.AlertGroupId;
            _alertTypeId = data.AlertTypeId;
            // Nullable columns that end in GetValueOrDefault() become 0 or false when null.
            // Members such as _thresholdUniqueUsers and _triggerRangeStart are copied as they are,
            // so they stay null.
            _alertSubtypeId = data.AlertSubtypeId.GetValueOrDefault();
            _alertTriggerTypeId = data.AlertTriggerTypeId.GetValueOrDefault();
            _nodeThresholdTypeId = data.NodeThresholdTypeId;
            _alertTriggerLevelId = data.AlertTriggerLevelId.GetValueOrDefault();
            _monitorTypeBitFlags = data.MonitorTypeBitFlags;
            DisplayTestTypeBitFlags = data.DisplayTestTypeBitFlags.GetValueOrDefault();
            _associatedObjectId = data.AssociatedObjectId.GetValueOrDefault();
            _alertGroupItemBitFlags = data.AlertGroupItemBitFlags.GetValueOrDefault();
            _notificationTypeId = data.NotificationTypeId;
            _endpointNotificationTypeId = data.EndpointNotificationTypeId;
            _threshold = data.Threshold.GetValueOrDefault();
            ThresholdCritical = data.ThresholdCritical.GetValueOrDefault();
            _thresholdPercentage = data.ThresholdPercentage.GetValueOrDefault();
            // Keeps the default severity of 1 for a null column instead of collapsing it to 0.
            ThresholdSeverity = data.ThresholdSeverity.HasValue ? data.ThresholdSeverity.Value : (byte)1;
            _thresholdUsesOrOperator = data.ThresholdUsesOrOperator.GetValueOrDefault();
            _thresholdUniqueUsers = data.ThresholdUniqueUsers;
            ThresholdNodeToNodeCorrelation = data.ThresholdNodeToNodeCorrelation.GetValueOrDefault();
            // Always set to 0 here, whatever the record holds.
            _reportPriorityId = 0;

            // Written to the field rather than through ThresholdReportTimeIntervalCount, so
            // _hasAutoAdjusted is not cleared by this assignment.
            _thresholdReportTimeIntervalCount = data.ThresholdReportTimeIntervalCount.GetValueOrDefault();
            ThresholdWarningReportTimeIntervalCount = data.ThresholdWarningReportTimeIntervalCount.GetValueOrDefault();
            _historicalReportTimeIntervalCount = data.HistoricalReportTimeIntervalCount.GetValueOrDefault();
            HistoricalWarningReportTimeIntervalCount = data.HistoricaWarninglReportTimeIntervalCount.GetValueOrDefault();
            _triggerOperatorTypeId = data.TriggerOperatorTypeId;
            _triggerRangeStart = data.TriggerRangeStart;
            _triggerRangeEnd = data.TriggerRangeEnd;
            // Assigned through the property, so UpdateTriggerRegexMatch runs on the record's
            // pattern.
            TriggerRegexMatch = data.TriggerRegexMatch;
            _reminderFreqMinutesWarning = data.ReminderFreqMinutes.GetValueOrDefault();
            _reminderFreqMinutesCritical = data.ReminderFreqMinutesCritical.GetValueOrDefault();
            _changeDate = data.ChangeDate;
            // A null step type becomes enum value 0.
            _filterType = (AvailableAlertGroupItemFilterType)data.AlertGroupItemStepTypeId.GetValueOrDefault();
            FilterTypeValue = data.AlertGroupItemStepTypeValue;
            // A null data type defaults to 1 instead of 0.
            _dataTypeId = data.DataTypeId.GetValueOrDefault((byte)1);
            _dataTypeModifier = data.DataTypeModifier.GetValueOrDefault();
            _derivativeTypeId = data.DerivativeTypeId.GetValueOrDefault();
            _dimensionTypeId = data.DimensionTypeId.GetValueOrDefault();
            InsightIndicatorKey = data.InsightIndicatorKey;
            _insightTracepointId = data.InsightTracepointId;
            InsightTracepointKey = data.InsightTracepointKey;
            NameValue = data.Name;
            _syntheticErrorTypeBitFlags = data.SyntheticErrorTypeBitFlags;
            _triggerConsecutiveRuns = data.TriggerConsecutiveRuns;
            _dnsRecordTypeId = data.DnsRecordTypeId;
            _dnsRecordTypeBitFlags = data.DnsRecordTypeBitFlags.GetValueOrDefault();
            _dnsTtl = data.DnsTtl;
            DnsNameFilter = data.DnsNameFilter;
            // Widens the value to short? while keeping null as null.
            _metricTypeId = data.MetricTypeId.HasValue ? (short?)data.MetricTypeId.Value : null;
            _scheduleId = data.ScheduleId;
            _reportTypeId = data.ReportTypeId;
            IntervalTypeId = data.IntervalTypeId;
            _alertInstructionsId = data.AlertInstructionsId;
            // Custom instruction text is loaded only when no instructions id exists, so a record
            // that has both uses only the id.
            if (!_alertInstructionsId.HasValue)
            {
                AlertInstructionsInfo = data.AlertInstructionsCustom;
            }
            AnalyticsMetricTypeId = data.AnalyticsMetricTypeId;

            // Runs last, after every threshold, interval count and trigger field has been loaded
            // from the record.
            AutoAdjust();
        }

        /// <summary>
        /// Builds a copy field by field after the base copy. Scalar fields are copied as they are,
        /// including the "Original" interval and priority values, and AutoAdjust is not called. The
        /// three lists are rebuilt as new list instances, so adding to or removing from a copy's
        /// list does not change the source.
        /// </summary>
        public FeederAlertGroupItem(FeederAlertGroupItem data) : base(data)
        {
            _id = data.Id;
            _isActive = data._isActive;
            _alertGroupId = data._alertGroupId;
            _alertTypeId = data._alertTypeId;
            _alertSubtypeId = data._alertSubtypeId;
            _alertTriggerTypeId = data._alertTriggerTypeId;
            _nodeThresholdTypeId = data._nodeThresholdTypeId;
            _alertTriggerLevelId = data._alertTriggerLevelId;
            _monitorTypeBitFlags = data._monitorTypeBitFlags;
            DisplayTestTypeBitFlags = data.DisplayTestTypeBitFlags;
            _associatedObjectId = data._associatedObjectId;
            _alertGroupItemBitFlags = data._alertGroupItemBitFlags;
            _notificationTypeId = data._notificationTypeId;
            _endpointNotificationTypeId = data._endpointNotificationTypeId;
            _threshold = data._threshold;
            ThresholdCritical = data.ThresholdCritical;
            _thresholdPercentage = data._thresholdPercentage;
            _thresholdUsesOrOperator = data._thresholdUsesOrOperator;
            _thresholdUniqueUsers = data._thresholdUniqueUsers;
            ThresholdSeverity = data.ThresholdSeverity;
            ThresholdNodeToNodeCorrelation = data.ThresholdNodeToNodeCorrelation;
            _reportPriorityId = data._reportPriorityId;
            // The Original values are copied alongside the current ones, so the copy keeps the
            // same record of what the values were before any adjustment.
            _reportPriorityIdOriginal = data._reportPriorityIdOriginal;
            _thresholdReportTimeIntervalCount = data._thresholdReportTimeIntervalCount;
            _thresholdReportTimeIntervalCountOriginal = data._thresholdReportTimeIntervalCountOriginal;
            ThresholdWarningReportTimeIntervalCount = data.ThresholdWarningReportTimeIntervalCount;
            _historicalReportTimeIntervalCount = data._historicalReportTimeIntervalCount;
            _historicalReportTimeIntervalCountOriginal = data._historicalReportTimeIntervalCountOriginal;
            HistoricalWarningReportTimeIntervalCount = data.HistoricalWarningReportTimeIntervalCount;
            _triggerOperatorTypeId = data._triggerOperatorTypeId;
            _triggerRangeStart = data._triggerRangeStart;
            _triggerRangeEnd = data._triggerRangeEnd;
            // Assigned through the property, so UpdateTriggerRegexMatch runs for the copy too.
            TriggerRegexMatch = data._triggerRegexMatch;
            _reminderFreqMinutesWarning = data._reminderFreqMinutesWarning;
            _reminderFreqMinutesCritical = data._reminderFreqMinutesCritical;
            _filterType = data._filterType;
            FilterTypeValue = data.FilterTypeValue;
            _dataTypeId = data._dataTypeId;
            _dataTypeModifier = data._dataTypeModifier;
            _derivativeTypeId = data._derivativeTypeId;
            _dimensionTypeId = data._dimensionTypeId;
            _insightIndicatorKey = data._insightIndicatorKey;
            _insightTracepointId = data._insightTracepointId;
            _insightTracepointKey = data._insightTracepointKey;
            IntervalTypeId = data.IntervalTypeId;
            _changeDate = data._changeDate;
            _nameValue = data._nameValue;
            _syntheticErrorTypeBitFlags = data._syntheticErrorTypeBitFlags;
            _triggerConsecutiveRuns = data._triggerConsecutiveRuns;
            _dnsRecordTypeId = data._dnsRecordTypeId;
            _dnsRecordTypeBitFlags = data._dnsRecordTypeBitFlags;
            _dnsTtl = data._dnsTtl;
            DnsNameFilter = data._dnsNameFilter;
            _scheduleId = data._scheduleId;
            _reportTypeId = data._reportTypeId;
            _metricTypeId = data._metricTypeId;
            _alertInstructions = data._alertInstructions;
            AnalyticsMetricTypeId = data.AnalyticsMetricTypeId;
            Schedule = data.Schedule;
            TimeZone = data.TimeZone;

            // A list is created only when the source has entries. With a count of 0, the copy's
            // list field keeps its initial value and no empty list is allocated.
            if (0 < data.CountNotificationGroupIds)
            {
                // The count is cast to int only to size the new list. The foreach then copies
                // every id from the source list.
                _listNotificationGroupIds = new List<int>((int)data.CountNotificationGroupIds);
                foreach (var id in data._listNotificationGroupIds)
                {
                    _listNotificationGroupIds.Add(id);
                }
            }

            var countFilter = data.CountFilters;
            if (0 < countFilter)
            {
                _listFilters = new List<FeederAlertGroupItemFilter>(countFilter);
                for (var i = 0; i < countFilter; i++)
                {
                    // Each filter is rebuilt through the FeederAlertGroupItemFilter constructor
                    // instead of sharing the source's filter objects.
                    _listFilters.Add(new FeederAlertGroupItemFilter(data._listFilters[i], false, false));
                }
            }

            var countEndpoint = data.CountEndpointIds;
            if (0 < countEndpoint)
            {
                _listEndpointIds = new List<long>(countEndpoint);
                for (var i = 0; i < countEndpoint; i++)
                {
                    _listEndpointIds.Add(data._listEndpointIds[i]);
                }
            }
        }

        /// <summary>
        /// Passes 31, the same value as CurrentVersion, and RandomizeVersionKey to
        /// RandomizeUtility, which filters the given parameters for the requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility
                .GetVersionParameters(version, parameters, 31, RandomizeVersionKey);
        }

        /// <summary>
        /// Returns and AvailableAlertSubtype value for a given AvailableAlertType.
        /// If the AvailableAlertType is not configured in this method, then the subtype is returned as zero (None).
        /// </summary>
        public static AvailableAlertSubtype GetRandomizedAlertSubTypeByAlertType(AvailableAlertType alertType, IDictionary<string, RandomizeParameter> parameters)
        {
            // Starts at 0, the result for any alert type that no case handles.
            AvailableAlertSubtype AlertSubType = 0;
            switch (alertType)
            {
                // Each randomized case draws a byte under its own parameter key and casts it
                // straight to AvailableAlertSubtype.
                case AvailableAlertType.Availability:
                    AlertSubType = (AvailableAlertSubtype)RandomizeUtility.RandomByte(parameters, RandomizeAlertSubtypeIdByteLength);
                    break;
                case AvailableAlertType.ContentMatch:
                    AlertSubType = (AvailableAlertSubtype)RandomizeUtility.RandomByte(parameters, RandomizeAlertSubtypeIdContentMatch);
                    break;
                case AvailableAlertType.ContentZone:
                    AlertSubType = (AvailableAlertSubtype)RandomizeUtility.RandomByte(parameters, RandomizeAlertSubtypeIdContentZone);
                    break;
                case AvailableAlertType.DnsV6:
                    AlertSubType = (AvailableAlertSubtype)RandomizeUtility.RandomByte(parameters, RandomizeAlertSubtypeIdDns);
                    break;
                case AvailableAlertType.HostFailure:
                    AlertSubType = (AvailableAlertSubtype)RandomizeUtility.RandomByte(parameters, RandomizeAlertSubtypeIdHostFailure);
                    break;
                case AvailableAlertType.HttpHeaderMatch:
                    AlertSubType = (AvailableAlertSubtype)RandomizeUtility.RandomByte(parameters, RandomizeAlertSubtypeIdHttpHeaderMatch);
                    break;
                case AvailableAlertType.Ping:
                    AlertSubType = (AvailableAlertSubtype)RandomizeUtility.RandomByte(parameters, RandomizeAlertSubtypeIdPing);
                    break;
                case AvailableAlertType.Request:
                    AlertSubType = (AvailableAlertSubtype)RandomizeUtility.RandomByte(parameters, RandomizeAlertSubtypeIdRequests);
                    break;
                case AvailableAlertType.ResponseTime:
                    AlertSubType = (AvailableAlertSubtype)RandomizeUtility.RandomByte(parameters, RandomizeAlertSubtypeIdResponseTime);
                    break;
                case AvailableAlertType.TagFailure:
                    AlertSubType = (AvailableAlertSubtype)RandomizeUtility.RandomByte(parameters, RandomizeAlertSubtypeIdTagFailure);
                    break;
                case AvailableAlertType.CustomTestData:
                    AlertSubType = (AvailableAlertSubtype)RandomizeUtility.RandomByte(parameters, RandomizeAlertSubtypeIdCustomTestData);
                    break;
                case AvailableAlertType.Wifi:
                    AlertSubType = (AvailableAlertSubtype)RandomizeUtility.RandomByte(parameters, RandomizeAlertSubtypeIdWifi);
                    break;
                // DivisionWideV1 draws no random value. It always gets ErrorWarnings.
                case AvailableAlertType.DivisionWideV1:
                    AlertSubType = AvailableAlertSubtype.ErrorWarnings;
                    break;
                case AvailableAlertType.Tracing:
                    AlertSubType = (AvailableAlertSubtype)RandomizeUtility.RandomByte(parameters, RandomizeAlertSubtypeIdTracing);
                    break;
                case AvailableAlertType.DivisionWide:
                    AlertSubType = (AvailableAlertSubtype)RandomizeUtility.RandomByte(parameters, RandomizeAlertSubtypeIdDivisionWide);
                    break;
                case AvailableAlertType.DivisionWideAggregatedV8:
                    AlertSubType = (AvailableAlertSubtype)RandomizeUtility.RandomByte(parameters, RandomizeAlertSubtypeIdSlo);
                    break;
            }

            return AlertSubType;
        }

        #endregion
    }
}
