/*
 * Exposes the stored settings of an alert group item as properties over private backing fields.
 * Some setters rewrite their input: DataTypeId replaces unknown data types, DerivativeTypeId
 * stores three derivative types as 0, ListEndpointIds stores an empty list as null, and the
 * DnsNameFilter and FilterTypeValue setters refresh state derived from the new text. Read-only
 * properties derive values from those fields, such as alert window minutes, effective reminder
 * frequencies and the effective DNS record bit flags, and several build small HTML key/value
 * tables with HtmlWriter for display. Most yes/no options share one flag store through GetFlags
 * and SetFlags. Changing the historical interval count or the report priority clears
 * _hasAutoAdjusted.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator, IEquatable<FeederAlertGroupItem>, IIsActive, IFeederSyntheticNodeTestDictionaryReaderWriter, IFeederSyntheticNodeTestByteDictionaryReaderWriter, IKey, IMonitorHeaderContentFooterPivoted, IName
    {
        //################################################################################################################################
        #region ...Members...
        //################################################################################################################################

        //********************************************************************************************************************************
        #region ...dataset...
        //********************************************************************************************************************************

        [CPMember(9), IgnoreDataMember]
        public DateTime ChangeDate
        {
            get { return this._changeDate; }
            set { this._changeDate = value; }
        }

        /// <summary>
        /// The number of filters in the filter list
        /// </summary>
        public byte CountFilters
        {
            // A null list counts as 0, and the cast to byte keeps only the low byte of the list
            // count.
            get { return (byte)(_listFilters != null ? _listFilters.Count : 0); }
        }

        /// <summary>
        /// Counts the notification group ids.
        /// </summary>
        ///
        /// <value>
        /// The count notification group ids.
        /// </value>
        public byte CountNotificationGroupIds
        {
            get { return (byte)(_listNotificationGroupIds != null ? _listNotificationGroupIds.Count : 0); }
        }

        /// <summary>
        /// Counts the endpoint ids.
        /// </summary>
        ///
        /// <value>
        /// The count endpoint ids.
        /// </value>
        public byte CountEndpointIds
        {
            get { return (byte)(_listEndpointIds != null ? _listEndpointIds.Count : 0); }
        }

        /// <summary>
        /// Gets the current window minutes for alerts.
        /// </summary>
        ///
        /// <value>
        /// The current window minutes for alerts.
        /// </value>
        public int CurrentWindowMinutesForAlerts
        {
            get
            {
                // Multiplies the threshold interval count by MinAlertIntervalsToCheck: a count of
                // 3 with the normal 5 gives 15, or 3 with one-minute intervals on. A count of 0
                // gives 0, which falls back to DefaultCurrentWindowMinutes.
                int i = this._thresholdReportTimeIntervalCount * MinAlertIntervalsToCheck;
                if (i == 0)
                    i = DefaultCurrentWindowMinutes;
                return i;
            }
        }

        /// <summary>
        /// Builds a display string from the effective DataType rather than the raw stored id.
        /// </summary>
        public string DataTypeDetails
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(this.DataType);
                // The modifier is appended only when it is positive, with three decimals: a
                // modifier of 2.5 adds " (modifier=2.500)" after the data type name.
                if (0 < this._dataTypeModifier) sb.Append(string.Format(" (modifier={0:f3})", this._dataTypeModifier));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets the type of the data.
        /// </summary>
        ///
        /// <value>
        /// The type of the data.
        /// </value>
        public AvailablePartitionTestReportMetricDataType DataType
        {
            get
            {
                // Starts from the stored id cast to the enum, with no check that the byte names a
                // defined member.
                AvailablePartitionTestReportMetricDataType dataType = (AvailablePartitionTestReportMetricDataType)_dataTypeId;
                AvailableAlertType alertType = (AvailableAlertType)_alertTypeId;
                // Fingerprint deviation and fingerprint count alerts always report
                // RealTimeUserMonitor, whatever data type is stored. Every other alert type
                // returns the stored id unchanged.
                switch (alertType)
                {
                    case AvailableAlertType.FingerprintDeviation:
                    case AvailableAlertType.FingerprintCount:
                        dataType = AvailablePartitionTestReportMetricDataType.RealTimeUserMonitor;
                        break;
                }

                return dataType;
            }
        }

        /// <summary>
        /// Gets the type id for serialization.
        /// </summary>
        ///
        /// <value>
        /// The type id for serialization.
        /// </value>
        [CPMember((byte)10)]
        public byte DataTypeIdForSerialization
        {
            // Reads and writes _dataTypeId directly, without the whitelist in the DataTypeId
            // setter, so the stored byte round-trips unchanged through this CPMember.
            get
            {
                return _dataTypeId;
            }
            set
            {
                _dataTypeId = value;
            }
        }

        /// <summary>
        /// Gets or sets the type id.
        /// </summary>
        ///
        /// <value>
        /// The type id.
        /// </value>
        [DataMember]
        public byte DataTypeId
        {
            get { return this._dataTypeId; }
            set
            {
                // Only the data types listed below are kept. Any other value, including a byte
                // outside the enum, is stored as RealTimeUserMonitor.
                switch ((AvailablePartitionTestReportMetricDataType)value)
                {
                    case AvailablePartitionTestReportMetricDataType.RealTimeUserMonitor:
                    case AvailablePartitionTestReportMetricDataType.Exceptions:
                    case AvailablePartitionTestReportMetricDataType.ExceptionLogicalErrors:
                    case AvailablePartitionTestReportMetricDataType.ExceptionCommonErrorsAndReturns:
                    case AvailablePartitionTestReportMetricDataType.ExceptionUnknownCodeElse:
                    case AvailablePartitionTestReportMetricDataType.ExceptionHTTPSErrors:
                    case AvailablePartitionTestReportMetricDataType.ExceptionResourceRewriteRelated:
                    case AvailablePartitionTestReportMetricDataType.ExceptionAuthenticationRelated:
                    case AvailablePartitionTestReportMetricDataType.ExceptionProviderRelated:
                    case AvailablePartitionTestReportMetricDataType.ExceptionConfigurationRelated:
                    case AvailablePartitionTestReportMetricDataType.ExceptionTlsHandshakeRelated:
                    case AvailablePartitionTestReportMetricDataType.ExceptionDnsRecordCodeRelated:
                    case AvailablePartitionTestReportMetricDataType.RealTimeUserMonitorConversions:
                    case AvailablePartitionTestReportMetricDataType.RealTimeUserMonitorConversionsMrum:
                    case AvailablePartitionTestReportMetricDataType.RealTimeUserMonitorConversionsSession:
                    case AvailablePartitionTestReportMetricDataType.ExceptionTLSCertificateRelated:
                    case AvailablePartitionTestReportMetricDataType.ExceptionNetworkRelated:
                    case AvailablePartitionTestReportMetricDataType.ExceptionProxyRelated:
                        this._dataTypeId = value;
                        break;
                    default:
                        this._dataTypeId = (Byte)AvailablePartitionTestReportMetricDataType.RealTimeUserMonitor;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets the data type modifier.
        /// </summary>
        ///
        /// <value>
        /// The data type modifier.
        /// </value>
        [CPMember((byte)11), DataMember]
        public float DataTypeModifier
        {
            get
            {
                return this._dataTypeModifier;
            }
            set
            {
                this._dataTypeModifier = value;
            }
        }

        /// <summary>
        /// Gets the type modifier byte.
        /// </summary>
        ///
        /// <value>
        /// The type modifier byte.
        /// </value>
        public Byte DataTypeModifierByte
        {
            // Math.Round with zero digits rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
            // Results above 255 are capped, so 300.7 gives 255.
            get { return (Byte)Math.Min(255, Math.Round(this._dataTypeModifier, 0)); }
        }

        [DataMember]
        public byte DerivativeTypeId
        {
            get
            {
                return this._derivativeTypeId;
            }
            set
            {
                // Raw and the two derivative set types are stored as 0, so DerivativeTypeId reads
                // 0 for any of them. Every other value is stored as given.
                switch ((AvailablePartitionTestReportMetricDerivativeType)value)
                {
                    case AvailablePartitionTestReportMetricDerivativeType.Raw:
                    case AvailablePartitionTestReportMetricDerivativeType.DerivativeAlertResultSet:
                    case AvailablePartitionTestReportMetricDerivativeType.DerivativeHistoricalSet:
                        this._derivativeTypeId = 0;
                        break;
                    default:
                        this._derivativeTypeId = value;
                        break;
                }
            }
        }

        [DataMember]
        public UInt16 DimensionTypeId
        {
            get { return this._dimensionTypeId; }
            set { this._dimensionTypeId = value; }
        }

        [IgnoreDataMember]
        public Int64 DisplayTestTypeBitFlags { get; set; }

        public String DnsDetails
        {
            get
            {
                // Returns null when no DNS setting is present, so callers can skip an empty table.
                // The check uses the derived DnsRecordTypeBitFlags, so a record type id or the ASN
                // default counts as a setting.
                if (this.DnsRecordTypeBitFlags == 0 && !(this._dnsRecordTypeId.HasValue) && !(this._dnsTtl.HasValue) && string.IsNullOrEmpty(this._dnsNameFilter)) return null;
                HtmlWriter hw = new HtmlWriter();
                hw.Table();
                if (!string.IsNullOrEmpty(this._dnsNameFilter))
                {
                    hw.TableKeyValueRecord("Name-Filter", this._dnsNameFilter);
                    // _dnsRegexMatch is rebuilt by the DnsNameFilter setter. The optimized form is
                    // listed only when its text differs from the filter as entered.
                    if (this._dnsRegexMatch != null)
                    {
                        string s = this._dnsRegexMatch.ToString();
                        if (!s.Equals(this._dnsNameFilter)) hw.TableKeyValueRecord("Name-Filter-Optimized", s);
                    }
                }
                // Uses the derived flags, so a single DnsRecordTypeId or the ASN default appears
                // here as record types. The id itself is never listed separately.
                long bitFlags = this.DnsRecordTypeBitFlags;
                // Only a positive flag value is listed, so a value with the top bit set is
                // skipped.
                if (0 < bitFlags) hw.TableKeyValueRecord("Record-Types", EnumerationUtility.GetBitFlagsString<AvailableDnsTraceTypeBitFlags>(bitFlags));
                if (this._dnsTtl.HasValue) hw.TableKeyValueRecord("TTL", this._dnsTtl);
                hw.TableEnd();
                return hw.ToString();
            }
        }

        [CPMember(14, TypeOverride = typeof(AvailableDnsTraceType?))]
        [DataMember]
        public int? DnsRecordTypeId
        {
            get { return this._dnsRecordTypeId; }
            set { this._dnsRecordTypeId = value; }
        }

        /// <summary>
        /// Exposes the stored field, not the derived value from DnsRecordTypeBitFlags.
        /// Serialization therefore keeps 0 when the effective flags come from the record type id or
        /// the ASN option.
        /// </summary>
        [CPMember(43), DataMember]
        public Int64 DnsRecordTypeBitFlagsForSerialization
        {
            get
            {
                return this._dnsRecordTypeBitFlags;
            }
            set
            {
                this._dnsRecordTypeBitFlags = value;
            }
        }

        [IgnoreDataMember]
        public Int64 DnsRecordTypeBitFlags
        {
            get
            {
                // Explicit bit flags take precedence. Only when they are 0 is a value derived from
                // the single record type id or the ASN option.
                Int64 returnRecordFilter = this._dnsRecordTypeBitFlags;
                if (returnRecordFilter == 0)
                {
                    if (this._dnsRecordTypeId.HasValue)
                    {
                        // A positive record type id n maps to bit n-1: id 1 gives 1, id 5 gives
                        // 16. An id of 0 or below leaves the result 0 and does not fall through to
                        // the ASN default.
                        if (0 < this._dnsRecordTypeId.Value) returnRecordFilter = 1L << (this._dnsRecordTypeId.Value - 1);
                    }
                    else if (this.DoMatchByAsn) returnRecordFilter = MatchByAsnDnsRecordTypeBitFlags;
                }

                return returnRecordFilter;

            }
            set
            {
                this._dnsRecordTypeBitFlags = value;
            }

        }

        [CPMember(15), DataMember]
        public Int64? DnsTtl
        {
            get { return this._dnsTtl; }
            set { this._dnsTtl = value; }
        }

        [CPMember(13, Max = 255), DataMember]
        public string DnsNameFilter
        {
            get
            {
                return this._dnsNameFilter;
            }
            set
            {
                // A null filter is stored as an empty string, limited to 255 characters. The
                // optimized regex is then rebuilt from the stored value, so assigning through this
                // setter keeps the two in step.
                ConfigParameter.SetMember(ref this._dnsNameFilter, value ?? string.Empty, 255, RandomizeDnsNameFilterKey);
                this._dnsRegexMatch = StringUtility.OptimizeRegularExpression(this._dnsNameFilter ?? string.Empty);
            }
        }

        [IgnoreDataMember]
        public bool DoAllInstancesTriggered
        {
            get { return GetFlags(AvailableAlertGroupItemFlags.DoAllInstancesTriggered); }
            set { SetFlags(AvailableAlertGroupItemFlags.DoAllInstancesTriggered, value); }
        }

        [IgnoreDataMember]
        public bool DoCheckEachTransactionStep
        {
            // Always reads false, and the setter discards the value, so this option cannot be
            // turned on.
            get
            {
                return false;
            }
            set
            {
            }
        }

        [IgnoreDataMember]
        public bool DoCheckForConsecutivity
        {
            get { return GetFlags(AvailableAlertGroupItemFlags.DoCheckForConsecutivity); }
            set { SetFlags(AvailableAlertGroupItemFlags.DoCheckForConsecutivity, value); }
        }

        [IgnoreDataMember]
        public bool DoMatchAllRecords
        {
            get { return GetFlags(AvailableAlertGroupItemFlags.DoMatchAllRecords); }
            set { SetFlags(AvailableAlertGroupItemFlags.DoMatchAllRecords, value); }
        }

        /// <summary>
        /// If set, matching on DNS records is done by ASN.
        /// </summary>
        [IgnoreDataMember]
        public bool DoMatchByAsn
        {
            get { return GetFlags(AvailableAlertGroupItemFlags.DoMatchByAsn); }
            set { SetFlags(AvailableAlertGroupItemFlags.DoMatchByAsn, value); }
        }

        [IgnoreDataMember]
        public bool DoOmitScatterplotImage
        {
            get { return GetFlags(AvailableAlertGroupItemFlags.DoOmitScatterplotImage); }
            set { SetFlags(AvailableAlertGroupItemFlags.DoOmitScatterplotImage, value); }
        }

        [IgnoreDataMember]
        public bool DoTreatAsPageFailure
        {
            get { return GetFlags(AvailableAlertGroupItemFlags.DoTreatAsPageFailure); }
            set { SetFlags(AvailableAlertGroupItemFlags.DoTreatAsPageFailure, value); }
        }

        [IgnoreDataMember]
        public bool DoTreatAsMovingWindow
        {
            get { return GetFlags(AvailableAlertGroupItemFlags.DoTreatAsMovingWindow); }
            set { SetFlags(AvailableAlertGroupItemFlags.DoTreatAsMovingWindow, value); }
        }

        public bool DoTreatAsMovingWindowOrTriggerByUniqueNodes
        {
            // True when any of the moving-window, unique-nodes or consecutivity options is set,
            // even though the name lists only two of them.
            get { return this.DoTreatAsMovingWindow || this.DoTriggerByUniqueNodes || this.DoCheckForConsecutivity; }
        }

        public bool DoTreatAsMovingWindowOrTriggerByUniqueNodesOrAvailabilityAlert
        {
            // Adds availability alerts to the three options above.
            get { return this.DoTreatAsMovingWindowOrTriggerByUniqueNodes || this.IsAvailabilityAlert; }
        }

        [IgnoreDataMember]
        public bool DoTriggerByUniqueNodes
        {
            get { return GetFlags(AvailableAlertGroupItemFlags.DoTriggerByUniqueNodes); }
            set { SetFlags(AvailableAlertGroupItemFlags.DoTriggerByUniqueNodes, value); }
        }

        public bool DoTriggerByUniqueNodesOrCheckForConsecutivity
        {
            get { return this.DoTriggerByUniqueNodes || this.DoCheckForConsecutivity; }
        }

        [IgnoreDataMember]
        public bool DoUseOneMinuteIntervals
        {
            get { return GetFlags(AvailableAlertGroupItemFlags.DoUseOneMinuteIntervals); }
            set { SetFlags(AvailableAlertGroupItemFlags.DoUseOneMinuteIntervals, value); }
        }

        public string FilterTypeDetails
        {
            get
            {
                // Returns null when no filter type is set. Otherwise both type and value are
                // listed, even when the value is empty.
                if (this._filterType == AvailableAlertGroupItemFilterType.None) return null;
                HtmlWriter hw = new HtmlWriter();
                hw.Table()
                  .TableKeyValueRecord("Type", this._filterType)
                  .TableKeyValueRecord("Value", this._filterTypeValue)
                  .TableEnd();

                return hw.ToString();
            }
        }

        [CPMember(17), DataMember]
        public AvailableAlertGroupItemFilterType FilterType
        {
            get { return this._filterType; }
            set { this._filterType = value; }
        }

        [CPMember(18, Max = 255), DataMember]
        public string FilterTypeValue
        {
            get
            {
                return this._filterTypeValue;
            }
            set
            {
                // PrepareFilterTypeValue runs after every assignment, so whatever it derives from
                // the value follows the newly stored text.
                ConfigParameter.SetMember(ref this._filterTypeValue, value, 255, RandomizeFilterTypeValueKey);
                this.PrepareFilterTypeValue();
            }
        }

        public bool HasDimensionType
        {
            get
            {
                // A dimension type counts only when it lies in the range 1 to
                // SyntheticUtility.MaxReportDimensionType. A value of 0 means none.
                return 0 < _dimensionTypeId && _dimensionTypeId <= (ushort)SyntheticUtility.MaxReportDimensionType;
            }
        }

        public bool HasRegexMatch
        {
            get
            {
                return this._regexMatch != null;
            }
        }

        /// <summary>
        /// Has filter type match including anything.
        /// </summary>
        public bool HasFilterTypeMatch
        {
            get { return this.HasFilterTypeMatchExcludingAny || this._filterType == AvailableAlertGroupItemFilterType.Any; }
        }

        /// <summary>
        /// Has filter type match excluding anything.
        /// </summary>
        public bool HasFilterTypeMatchExcludingAny
        {
            // A filter type other than None needs a non-empty value, except Either, which matches
            // without one.
            get { return this._filterType != AvailableAlertGroupItemFilterType.None && (!string.IsNullOrEmpty(this._filterTypeValue) || this._filterType == AvailableAlertGroupItemFilterType.Either); }
        }

        public bool HasTriggerRange
        {
            // Compares the nullable range ends. Both null, or both equal, means no range; only one
            // end set counts as a range.
            get { return !this._triggerRangeEnd.Equals(this._triggerRangeStart); }
        }

        /// <summary>
        /// Gets the historical window minutes for alerts.
        /// </summary>
        ///
        /// <value>
        /// The historical window minutes for alerts.
        /// </value>
        public int HistoricalWindowMinutesForAlerts
        {
            get
            {
                // Non-historical triggers always give 0. A historical count of 12 gives 60 with
                // five-minute intervals, or 12 with one-minute intervals.
                if (!this.IsTriggerTypeHistorical) return 0;
                return this._historicalReportTimeIntervalCount * MinAlertIntervalsToCheck;
            }
        }

        [CPMember(19), DataMember]
        public Int16 HistoricalReportTimeIntervalCount
        {
            get { return this._historicalReportTimeIntervalCount; }
            set
            {
                // Only a real change clears _hasAutoAdjusted, so assigning the current value again
                // keeps the auto-adjusted state.
                if (!value.Equals(this._historicalReportTimeIntervalCount))
                {
                    this._hasAutoAdjusted = false;
                    this._historicalReportTimeIntervalCount = value;
                }
            }
        }

        [CPMember(49), DataMember]
        public Int16 HistoricalWarningReportTimeIntervalCount { get; set; }

        [CPMember(20, Min = 1, IsRequired = true), DataMember]
        public Int32 Id
        {
            get { return this._id; }
            set { this._id = value; }
        }

        public bool IgnoreSystemErrors
        {
            // Tests the bit directly in _alertGroupItemBitFlags and has no setter, unlike the
            // Do... options that go through GetFlags.
            get { return (this._alertGroupItemBitFlags & ((Int32)AvailableAlertGroupItemFlags.IgnoreSystemErrors)) != 0; }
        }

        public string InsightDetails
        {
            get
            {
                bool hasAlertDefinitionKey = !string.IsNullOrEmpty(this._insightIndicatorKey);
                bool hasTracepointKey = !string.IsNullOrEmpty(this._insightTracepointKey);
                // Returns null when no indicator key, tracepoint key or tracepoint id is present.
                if (!hasAlertDefinitionKey && !hasTracepointKey && !this._insightTracepointId.HasValue) return null;
                HtmlWriter hw = new HtmlWriter();
                hw.Table();
                if (hasAlertDefinitionKey) hw.TableKeyValueRecord("Indicator-Key", this._insightIndicatorKey);
                // A tracepoint id takes precedence, and the tracepoint key is listed only when no
                // id is set.
                if (this._insightTracepointId.HasValue) hw.TableKeyValueRecord("Tracepoint-ID", this._insightTracepointId);
                else
                {
                    if (hasTracepointKey) hw.TableKeyValueRecord("Tracepoint-Key", this._insightTracepointKey);
                }
                hw.TableEnd();

                return hw.ToString();
            }
        }

        public string InsightIndicatorKey
        {
            get
            {
                return this._insightIndicatorKey;
            }
            set
            {
                // Stored through ConfigParameter.SetMember with a 255-character limit, like the
                // other string settings.
                ConfigParameter.SetMember(ref this._insightIndicatorKey, value, 255, RandomizeInsightIndicatorKeyKey);
            }
        }

        public Int32? InsightTracepointId
        {
            get { return this._insightTracepointId; }
            set { this._insightTracepointId = value; }
        }

        public string InsightTracepointKey
        {
            get
            {
                return this._insightTracepointKey;
            }
            set
            {
                ConfigParameter.SetMember(ref this._insightTracepointKey, value, 255, RandomizeInsightTracepointKeyKey);
            }
        }

        [CPMember(50), DataMember]
        public byte? IntervalTypeId { get; set; }

        public bool IsAvailabilityAlert
        {
            // Compares the raw alert type id, so no cast of the enum is needed at call sites.
            get { return _alertTypeId == (int)AvailableAlertType.Availability; }
        }

        /// <summary>
        /// Gets a value indicating whether the derivative type is any trend shift.
        /// </summary>
        ///
        /// <value>
        /// true if this object derivative type trend shift, false if not.
        /// </value>
        public Boolean IsDerivativeTypeTrendShiftAny
        {
            get { return this.IsDerivativeTypeTrendShift || this.IsDerivativeTypeTrendShiftMedian; }
        }

        /// <summary>
        /// Gets a value indicating whether the derivative type is a trend shift.
        /// </summary>
        ///
        /// <value>
        /// true if this object derivative type trend shift, false if not.
        /// </value>
        public Boolean IsDerivativeTypeTrendShift
        {
            // A trend-shift derivative never counts for availability alerts, even when it is
            // stored.
            get { return this._derivativeTypeId == (byte)AvailablePartitionTestReportMetricDerivativeType.TrendShift && this._alertTypeId != (int)AvailableAlertType.Availability; }
        }

        /// <summary>
        /// Gets a value indicating whether the derivative type is a median trend shift.
        /// </summary>
        public Boolean IsDerivativeTypeTrendShiftMedian
        {
            get { return this._derivativeTypeId == (byte)AvailablePartitionTestReportMetricDerivativeType.TrendShiftMedian && this._alertTypeId != (int)AvailableAlertType.Availability; }
        }

        [DataMember]
        public bool IsNeededForAlertTestReportFileStorage
        {
            get
            {
                // Derived from the trigger and node-threshold types. The setter ignores its value,
                // so deserializing this member cannot change it.
                return this.IsTriggerTypeHistorical || this.IsNodeThresholdAverageAcrossNodes;
            }
            set { }
        }

        public Boolean IsNodeThresholdAverageAcrossNodes
        {
            // Compares the raw node threshold byte against each threshold kind. At most one of the
            // three checks is true at a time.
            get { return this._nodeThresholdTypeId == (byte)AvailableNodeThresholdType.AverageAcrossNodes; }
        }

        public Boolean IsNodeThresholdNodeAgainstNodeAverage
        {
            get { return this._nodeThresholdTypeId == (byte)AvailableNodeThresholdType.NodeAgainstNodeAverage; }
        }

        public Boolean IsNodeThresholdNodeAgainstTotalAverage
        {
            get { return this._nodeThresholdTypeId == (byte)AvailableNodeThresholdType.NodeAgainstTotalAverage; }
        }

        public bool IsOperatorTypeEquals
        {
            get { return this._triggerOperatorTypeId == (byte)AvailableTriggerOperatorType.EqualTo; }
        }

        public bool IsOperatorTypeNotEquals
        {
            get { return this._triggerOperatorTypeId == (byte)AvailableTriggerOperatorType.NotEqualTo; }
        }

        public bool IsTriggerLevelCritical
        {
            get { return this._alertTriggerLevelId == (byte)AvailableAlertTriggerLevel.Critical; }
        }

        public Boolean IsTriggerTypeDefault
        {
            get { return this._alertTriggerTypeId == (byte)AvailableAlertTriggerType.Default; }
        }

        public Boolean IsTriggerTypeHistorical
        {
            get { return this._alertTriggerTypeId == (byte)AvailableAlertTriggerType.Historical; }
        }

        public bool IsWarningPromotableToCritical
        {
            // Range-based promotion needs the warning level and a trigger range end. A start alone
            // is not enough.
            get { return this._alertTriggerLevelId == (byte)AvailableAlertTriggerLevel.Warning && this._triggerRangeEnd.HasValue; }
        }

        /// <summary>
        /// Is warning promotable to critical by checking critical threshold, not critical ranges.
        /// </summary>
        public bool IsWarningPromotableToCriticalViaThresholds
        {
            // The critical threshold must be greater than both 1 and _threshold. With threshold 0
            // and critical 1 this is false; with threshold 3 and critical 5 it is true.
            get { return this._alertTriggerLevelId == (byte)AvailableAlertTriggerLevel.Warning && this.ThresholdCritical > Math.Max(1, this._threshold); }
        }

        public IList<FeederAlertGroupItemFilter> ListFilters
        {
            // Returns the backing list itself, which may be null; CountFilters treats null as 0.
            get { return this._listFilters; }
        }

        [CPMember(23)]
        public List<Int32> ListNotificationGroupIds
        {
            get { return this._listNotificationGroupIds; }
            set { this._listNotificationGroupIds = value; }
        }

        [DataMember]
        public List<Int64> ListEndpointIds
        {
            // When nothing is stored, the getter returns a new empty list, so items added to it
            // are not kept; assign a list through the setter instead. An empty or null list is
            // stored as null.
            get { return this._listEndpointIds ?? new List<Int64>(); }
            set { this._listEndpointIds = value == null || value.Count == 0 ? null : value; }
        }

        [CPMember(24, TypeOverride = typeof(AvailablePartitionTestReportMetricType))]
        public Int16? MetricTypeId
        {
            get { return this._metricTypeId; }
            set { this._metricTypeId = value; }
        }

        public int MinAlertIntervalsToCheck
        {
            get
            {
                // Gives 5 normally and 1 when one-minute intervals are set. Both window-minute
                // properties multiply by this value.
                if (!this.DoUseOneMinuteIntervals) return 5;
                else return 1;
            }
        }

        [CPMember(25, TypeOverride = typeof(AvailableMonitorTypeFlags))]
        [IgnoreDataMember]
        public Int64 MonitorTypeBitFlags
        {
            get
            {
                return this._monitorTypeBitFlags;
            }
            set
            {
                this._monitorTypeBitFlags = value;
            }
        }

        [DataMember]
        public string NameValue
        {
            get { return this._nameValue; }
            set
            {
                ConfigParameter.SetMember(ref this._nameValue, value, 255, RandomizeNameValueKey);
            }
        }

        [CPMember(26, TypeOverride = typeof(AvailableNodeThresholdType)), DataMember]
        public byte NodeThresholdTypeId
        {
            get { return this._nodeThresholdTypeId; }
            set { this._nodeThresholdTypeId = value; }
        }

        [CPMember(27, TypeOverride = typeof(AvailableNotificationType)), DataMember]
        public byte NotificationTypeId
        {
            get
            {
                return this._notificationTypeId;
            }
            set
            {
                this._notificationTypeId = value;
            }
        }

        [CPMember(16, TypeOverride = typeof(AvailableNotificationType)), DataMember]
        public byte EndpointNotificationTypeId
        {
            get { return this._endpointNotificationTypeId; }
            set { this._endpointNotificationTypeId = value; }
        }

        public string ReminderFreqDetails
        {
            get
            {
                // Checks the raw fields. Negative values pass this check, but rows are written
                // only for positive minutes, so two negative fields give an empty table.
                if (this._reminderFreqMinutesCritical == 0 && this._reminderFreqMinutesWarning == 0) return null;
                HtmlWriter hw = new HtmlWriter();
                hw.Table();
                if (0 < this._reminderFreqMinutesWarning) hw.TableKeyValueRecord("Warning", this._reminderFreqMinutesWarning);
                if (0 < this._reminderFreqMinutesCritical) hw.TableKeyValueRecord("Critical", this._reminderFreqMinutesCritical);
                hw.TableEnd();

                return hw.ToString();
            }
        }

        public Int16 ReminderFreqMinutesInformation
        {
            // Information-level alerts always use the value of MinutesPerDayAsShort.
            get { return MinutesPerDayAsShort; }
        }

        [CPMember(29), IgnoreDataMember]
        public Int16 ReminderFreqMinutesWarning
        {
            get
            {
                // A positive stored value is returned as is, 0 means no reminder, and any negative
                // value stands for MinutesPerDayAsShort.
                if (0 >= this._reminderFreqMinutesWarning)
                {
                    if (0 <= this._reminderFreqMinutesWarning) return 0;
                    return MinutesPerDayAsShort;
                }
                return this._reminderFreqMinutesWarning;
            }
            set
            {
                this._reminderFreqMinutesWarning = value;
            }
        }

        [CPMember(28), IgnoreDataMember]
        public Int16 ReminderFreqMinutesCritical
        {
            get
            {
                // Same rule as the warning frequency: a positive value is returned, 0 stays 0, and
                // a negative value gives MinutesPerDayAsShort.
                if (0 >= this._reminderFreqMinutesCritical)
                {
                    if (0 <= this._reminderFreqMinutesCritical) return 0;
                    return MinutesPerDayAsShort;
                }
                return this._reminderFreqMinutesCritical;
            }
            set
            {
                this._reminderFreqMinutesCritical = value;
            }
        }

        public Int16 ReminderFreqMinutesCriticalElseWarning
        {
            get
            {
                // The critical frequency is used first, and the warning frequency only when the
                // critical one resolves to 0.
                Int16 minutes = this.ReminderFreqMinutesCritical;
                if (0 == minutes) minutes = this.ReminderFreqMinutesWarning;
                return minutes;
            }
        }

        public Int16 ReminderFreqMinutes
        {
            get
            {
                // Levels other than warning and critical keep MinutesPerDayAsShort, matching
                // ReminderFreqMinutesInformation. Warning and critical use the resolved
                // frequencies above.
                Int16 minutes = MinutesPerDayAsShort;
                switch ((AvailableAlertTriggerLevel)this._alertTriggerLevelId)
                {
                    case AvailableAlertTriggerLevel.Warning:
                        minutes = this.ReminderFreqMinutesWarning;
                        break;
                    case AvailableAlertTriggerLevel.Critical:
                        minutes = this.ReminderFreqMinutesCritical;
                        break;
                    default:
                        break;
                }

                return minutes;
            }
        }

        [CPMember(30, TypeOverride = typeof(AvailableReportPriority)), IgnoreDataMember]
        public byte ReportPriorityId
        {
            get { return this._reportPriorityId; }
            set
            {
                // As with HistoricalReportTimeIntervalCount, only a real change clears
                // _hasAutoAdjusted.
                if (!value.Equals(this._reportPriorityId))
                {
                    this._hasAutoAdjusted = false;
                    this._reportPriorityId = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the report type identifier.
        /// </summary>
        ///
        /// <value>
        /// The report type identifier.
        /// </value>
        [CPMember(31, TypeOverride = typeof(AvailablePartitionTestReportType?))]
        public byte? ReportTypeId
        {
            get { return this._reportTypeId; }
            set { this._reportTypeId = value; }
        }

        public int? ScheduleId
        {
            get { return this._scheduleId; }
            set { this._scheduleId = value; }
        }

        #endregion    // ...dataset...
        #endregion    // ...Members...
    }
}
