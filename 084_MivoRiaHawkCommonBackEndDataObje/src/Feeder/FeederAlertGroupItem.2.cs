/*
 * Exposes the properties of an alert group item over private fields kept elsewhere in the class.
 * Boolean options read and write single bits of one shared flags value through GetFlags and
 * SetFlags. Some setters check or normalize their input: unknown data or derivative ids are
 * replaced, and strings pass through ConfigParameter.SetMember with a 255 limit and a randomize
 * key. Several getters derive values, such as window lengths, DNS record bit flags and reminder
 * frequencies. The details getters render small HTML key/value tables with HtmlWriter, or return
 * null when nothing is configured. Changing the historical interval count or the report priority
 * clears _hasAutoAdjusted, so auto-adjustment is redone after either changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Collections;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.ServiceBindingJson;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator,
		IEquatable<FeederAlertGroupItem>, IKey, IMonitorContent, IMonitorContentPivoted, IMonitorFooter,
		IMonitorHeader, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IName, IIsActive,
		IFeederSyntheticNodeTestDictionaryReaderWriter, IFeederSyntheticNodeTestByteDictionaryReaderWriter, IRandomize, IJsonReaderWriter
	{
		#region Attributes 1

		/// <summary>
		/// Carried in CPMember slot 9 but kept out of the data contract by IgnoreDataMember.
		/// </summary>
		[CPMember (9)]
		[IgnoreDataMember]
		public DateTime ChangeDate { get => _changeDate; set => _changeDate = value; }
		/// <summary>
		/// A null list counts as zero, so callers need no null check before reading these counts.
		/// </summary>
		public byte CountFilters { get => (byte)(_listFilters?.Count ?? 0); }
		public byte CountNotificationGroupIds { get => (byte)(_listNotificationGroupIds?.Count ?? 0); }
		public byte CountEndpointIds { get => (byte)(_listEndpointIds?.Count ?? 0); }
		/// <summary>
		/// Window length is the threshold interval count times the minutes per interval from
		/// MinAlertIntervalsToCheck. For example, 6 intervals at 5 minutes give 30. A zero product
		/// falls back to DefaultCurrentWindowMinutes.
		/// </summary>
		public int CurrentWindowMinutesForAlerts
		{
			get
			{
				var minutes = _thresholdReportTimeIntervalCount * MinAlertIntervalsToCheck;
				if (0 == minutes)
					minutes = DefaultCurrentWindowMinutes;

				return minutes;
			}
		}
		/// <summary>
		/// Builds the text from DataType, so the derivative trend-shift alert types show None
		/// whatever id is stored. The modifier is appended only when it is positive, with three
		/// decimals, e.g. "Availability (modifier=1.500)".
		/// </summary>
		public string DataTypeDetails
		{
			get
			{
				var sb = new StringBuilder ();
				sb.Append (DataType);
				if (0.0F < _dataTypeModifier)
					sb.Append (" (modifier=" + _dataTypeModifier.ToString ("f3") + ")");

				return sb.ToString ();
			}
		}
		/// <summary>
		/// The stored id is cast as is, except that the two derivative trend-shift alert types
		/// report None regardless of _dataTypeId.
		/// </summary>
		public Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType DataType
		{
			get 
			{
				var dataType = (Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType)_dataTypeId;
				switch ((Interfaces.DataObjects.AvailableAlertType)_alertTypeId)
                {
					case Interfaces.DataObjects.AvailableAlertType.DerivativeTrendShiftHistoricalWindow:
					case Interfaces.DataObjects.AvailableAlertType.DerivativeTrendShiftTotalWindow:
                        dataType = Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType.None;
                        break;
                }

				return dataType;
			}
		}
		/// <summary>
		/// Writes _dataTypeId directly and skips the whitelist in DataTypeId, so the CPMember path
		/// keeps whatever byte it is given.
		/// </summary>
		[CPMember (10)]
		public byte DataTypeIdForSerialization { get => _dataTypeId; set => _dataTypeId = value; }
		[DataMember]
		public byte DataTypeId
		{
			get => _dataTypeId;
			// Only the listed data types are stored. Any other byte, e.g. one beyond the enum, is
			// replaced with AvailabilityAndPeformance rather than rejected.
			set
			{
				switch ((Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType)value)
				{
					case Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType.None:
					case Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType.AvailabilityAndPeformance:
					case Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType.Availability:
					case Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType.AvailabilityAllNodes:
					case Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType.TimingsAll:
					case Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType.TimingBlocked:
					case Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType.TimingConnect:
					case Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType.TimingDns:
					case Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType.TimingFirstbyte:
					case Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType.Insight:
					case Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType.Bytes:
					case Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType.DnsRecord:
						_dataTypeId = value;
						break;
					default:
						_dataTypeId = (byte)Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType.AvailabilityAndPeformance;
						break;
				}
			}
		}
		[CPMember (11)]
		[DataMember]
		public float DataTypeModifier { get => _dataTypeModifier; set => _dataTypeModifier = value; }
		/// <summary>
		/// Math.Round with zero digits rounds midpoints to even, so 2.5 gives 2 and 3.5 gives 4.
		/// Results above 255 are capped by Math.Min before the byte cast, e.g. 300 becomes 255.
		/// </summary>
		public byte DataTypeModifierByte => (byte)Math.Min (byte.MaxValue, Math.Round (_dataTypeModifier, 0));
		[DataMember]
		public byte DerivativeTypeId
		{
			get => _derivativeTypeId;
			// Only TrendShift and TrendShiftMedian are kept; every other value is stored as 0.
			set
			{
				switch ((Interfaces.DataObjects.AvailablePartitionTestReportMetricDerivativeType)value)
				{
					case Interfaces.DataObjects.AvailablePartitionTestReportMetricDerivativeType.TrendShift:
					case Interfaces.DataObjects.AvailablePartitionTestReportMetricDerivativeType.TrendShiftMedian:
						_derivativeTypeId = value;
						break;

					default:
						_derivativeTypeId = 0;
						break;
				}
			}
		}
		[DataMember]
		public ushort DimensionTypeId { get => _dimensionTypeId; set => _dimensionTypeId = value; }
		[IgnoreDataMember]
		public long DisplayTestTypeBitFlags { get; set; }

		#endregion

		#region Attributes 2

		public string DnsDetails
		{
			get
			{
				// Returns null when no DNS setting is present. The bit-flag test uses the derived
				// DnsRecordTypeBitFlags, so a record type id or ASN matching alone is enough to
				// produce a table.
				if (0L == DnsRecordTypeBitFlags && !_dnsRecordTypeId.HasValue && !_dnsTtl.HasValue && string.IsNullOrEmpty (_dnsNameFilter))
					return null;

				var hw = new HtmlWriter ();
				hw.Table ();

				if (!string.IsNullOrEmpty (_dnsNameFilter))
				{
					hw.TableKeyValueRecord ("Name-Filter", _dnsNameFilter);

					// The optimized regex row is added only when its text differs from the raw
					// filter, to avoid showing the same pattern twice.
					if (_dnsRegexMatch != null)
					{
						var value = _dnsRegexMatch.ToString ();
						if (!value.Equals (_dnsNameFilter))
							hw.TableKeyValueRecord ("Name-Filter-Optimized", value);
					}
				}

				// Read through the property, so the row reflects the fallback from the record type
				// id or the ASN flags as well as explicitly stored flags.
				var recordTypeBitFlags = DnsRecordTypeBitFlags;
				if (0L < recordTypeBitFlags)
					hw.TableKeyValueRecord ("Record-Types", recordTypeBitFlags.GetBitFlagsString<Interfaces.DataObjects.AvailableDnsTraceTypeBitFlags>(false));

				if (_dnsTtl.HasValue)
					hw.TableKeyValueRecord ("TTL", _dnsTtl);

				hw.TableEnd ();
				return hw.ToString ();
			}
		}
		[CPMember (14, TypeOverride = typeof(Interfaces.DataObjects.AvailableDnsTraceType?))]
		[DataMember]
		public int? DnsRecordTypeId { get => _dnsRecordTypeId; set => _dnsRecordTypeId = value; }
		/// <summary>
		/// Exposes the raw field, so serialization stores only explicitly set flags and never the
		/// fallback computed by DnsRecordTypeBitFlags.
		/// </summary>
		[CPMember (43)]
		[DataMember]
		public long DnsRecordTypeBitFlagsForSerialization { get => _dnsRecordTypeBitFlags; set => _dnsRecordTypeBitFlags = value; }
		[IgnoreDataMember]
		public long DnsRecordTypeBitFlags
		{
			get
			{
				// Stored flags win when non-zero. Otherwise a record type id N above zero maps to
				// bit N-1, e.g. id 3 gives 1L << 2 = 4. An id of zero or less leaves 0. With no id
				// and ASN matching on, MatchByAsnDnsRecordTypeBitFlags is used.
				var recordTypeBitFlags = _dnsRecordTypeBitFlags;
				if (0L == recordTypeBitFlags)
				{
					// note: in the past, *if* we decided to record all record types, we wud come up through here as 0.
					if (_dnsRecordTypeId.HasValue)
					{
						if (0 < _dnsRecordTypeId.Value)
							recordTypeBitFlags = 1L << (_dnsRecordTypeId.Value - 1);
					}
					else if (DoMatchByAsn)
					{
						// when grouped by ASN, the record bit flags may not be mutually exclusive.
						//  we cannot just use the record type id or we miss records where the match flag bits don't combine into an actual record type flag.
						recordTypeBitFlags = MatchByAsnDnsRecordTypeBitFlags;
					}
				}

				return recordTypeBitFlags;
			}
			set => _dnsRecordTypeBitFlags = value;
		}
		[CPMember (15)]
		[DataMember]
		public long? DnsTtl { get => _dnsTtl; set => _dnsTtl = value; }

		[CPMember (13, Max = 255)]
		[DataMember]
		public string DnsNameFilter
		{
			get => _dnsNameFilter;
			set
			{
				// Null is turned into an empty string before SetMember, so the stored filter is
				// not left null by a null assignment.
				ConfigParameter.SetMember (ref _dnsNameFilter, value ?? string.Empty, 255, RandomizeDnsNameFilterKey);
				// The regex is rebuilt on every set from the field as SetMember stored it, not
				// from the raw argument, keeping the two in step.
				_dnsRegexMatch = StringUtility.OptimizeRegularExpression (_dnsNameFilter ?? string.Empty);
			}
		}
		[IgnoreDataMember]
		public bool DoAllInstancesTriggered { get => GetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.AllInstancesTriggered); set => SetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.AllInstancesTriggered, value); }
		/// <summary>
		/// Fixed at false, and assignments are discarded.
		/// </summary>
		[IgnoreDataMember]
		public bool DoCheckEachTransactionStep { get => false; set { } }
		[IgnoreDataMember]
		public bool DoCheckForConsecutivity { get => GetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.CheckConsecutivity); set => SetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.CheckConsecutivity, value); }
		[IgnoreDataMember]
		// note: all-match (doesn't stop evaluation), vs. match-any (stops at the first match)
		public bool DoMatchAllRecords { get => GetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.MatchAllRecords); set => SetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.MatchAllRecords, value); }
		[IgnoreDataMember]
		public bool DoMatchByAsn { get => GetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.MatchByAsn); set => SetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.MatchByAsn, value); }
		[IgnoreDataMember]
		public bool DoOmitScatterplotImage { get => GetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.OmitScatterplotImage); set => SetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.OmitScatterplotImage, value); }
		[IgnoreDataMember]
		public bool DoTreatAsPageFailure { get => GetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.PageFailure); set => SetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.PageFailure, value); }
		[IgnoreDataMember]
		public bool DoTreatAsMovingWindow { get => GetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.MovingWindow); set => SetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.MovingWindow, value); }
		/// <summary>
		/// True if any of the moving-window, unique-nodes or consecutivity flags is set; the next
		/// property also adds availability alerts.
		/// </summary>
		public bool DoTreatAsMovingWindowOrTriggerByUniqueNodes => DoTreatAsMovingWindow || DoTriggerByUniqueNodes || DoCheckForConsecutivity;
		public bool DoTreatAsMovingWindowOrTriggerByUniqueNodesOrAvailabilityAlert => DoTreatAsMovingWindowOrTriggerByUniqueNodes || IsAvailabilityAlert;
		[IgnoreDataMember]
		public bool DoTriggerByUniqueNodes { get => GetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.TriggerByUniqueNodes); set => SetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.TriggerByUniqueNodes, value); }
		public bool DoTriggerByUniqueNodesOrCheckForConsecutivity => DoTriggerByUniqueNodes || DoCheckForConsecutivity;
		[IgnoreDataMember]
		public bool DoUseOneMinuteIntervals { get => GetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.OneMinuteIntervals); set => SetFlags (Interfaces.DataObjects.AvailableAlertGroupItemFlags.OneMinuteIntervals, value); }

		/// <summary>
		/// The All filter type means no filtering, so no table is produced for it.
		/// </summary>
		public string FilterTypeDetails
		{
			get
			{
				if (AvailableAlertGroupItemFilterType.All == _filterType)
					return null;

				var hw = new HtmlWriter ();
				hw.Table ()
					.TableKeyValueRecord ("Type", _filterType)
					.TableKeyValueRecord ("Value", _filterTypeValue)
					.TableEnd ();
				return hw.ToString ();
			}
		}
		[CPMember (17)]
		[DataMember]
		public Interfaces.DataObjects.AvailableAlertGroupItemFilterType FilterType { get => _filterType; set => _filterType = value; }
		[CPMember (18, Max = 255)]
		[DataMember]
		public string FilterTypeValue
		{
			get => _filterTypeValue;
			set
			{
				// PrepareFilterTypeValue runs after SetMember so it works on the stored value;
				// calling it before would prepare the previous one.
				ConfigParameter.SetMember (ref _filterTypeValue, value, 255, RandomizeFilterTypeValueKey);
				PrepareFilterTypeValue ();
			}
		}
		/// <summary>
		/// Valid dimension types lie from 1 up to SyntheticUtility.MaxReportDimensionType
		/// inclusive; 0 means none.
		/// </summary>
		public bool HasDimensionType => 0 < _dimensionTypeId && _dimensionTypeId <= (uint)SyntheticUtility.MaxReportDimensionType;
		public bool HasRegexMatch => null != _regexMatch;
		/// <summary>
		/// Multiple counts as a match even with an empty value. The excluding form needs a non-All
		/// type plus either a non-empty value or the Regex type.
		/// </summary>
		public bool HasFilterTypeMatch => HasFilterTypeMatchExcludingAny || AvailableAlertGroupItemFilterType.Multiple == _filterType;
		public bool HasFilterTypeMatchExcludingAny => AvailableAlertGroupItemFilterType.All != _filterType && (!string.IsNullOrEmpty (_filterTypeValue) || AvailableAlertGroupItemFilterType.Regex == _filterType);
		/// <summary>
		/// Uses Equals, so one side null and the other set also counts as a range, while both null
		/// does not.
		/// </summary>
		public bool HasTriggerRange => !_triggerRangeEnd.Equals (_triggerRangeStart);
		/// <summary>
		/// Zero unless the trigger type is historical. For example, 12 intervals at 5 minutes give
		/// 60.
		/// </summary>
		public int HistoricalWindowMinutesForAlerts => IsTriggerTypeHistorical ? _historicalReportTimeIntervalCount * MinAlertIntervalsToCheck : 0;

		[CPMember (19)]
		[DataMember]
		public short HistoricalReportTimeIntervalCount
		{
			get => _historicalReportTimeIntervalCount;
			set
			{
				// _hasAutoAdjusted is reset only on a real change, so setting the same count again
				// keeps the auto-adjusted state.
				if (value != _historicalReportTimeIntervalCount)
				{
					_hasAutoAdjusted = false;
					_historicalReportTimeIntervalCount = value;
				}
			}
		}

		[CPMember (49)]
		[DataMember]
		public short HistoricalWarningReportTimeIntervalCount { get; set; }

		[CPMember (20, Min = 1, IsRequired = true)]
		[DataMember]
		public int Id { get => _id; set => _id = value; }
		/// <summary>
		/// Reads the bit straight from _alertGroupItemBitFlags; there is no setter in this part.
		/// </summary>
		public bool IgnoreSystemErrors => 0 != (_alertGroupItemBitFlags & (uint)Interfaces.DataObjects.AvailableAlertGroupItemFlags.IgnoreSystemErrors);

		public string InsightDetails
		{
			get
			{
				bool hasIndicatorKey = !string.IsNullOrEmpty (_insightIndicatorKey);
				bool hasTracepointKey = !string.IsNullOrEmpty (_insightTracepointKey);
				if (hasIndicatorKey || hasTracepointKey || _insightTracepointId.HasValue)
				{
					var hw = new HtmlWriter ();
					hw.Table ();
					if (hasIndicatorKey)
						hw.TableKeyValueRecord ("Indicator-Key", _insightIndicatorKey);
					// A tracepoint id takes precedence, so the tracepoint key row appears only
					// when no id is set.
					if (_insightTracepointId.HasValue)
						hw.TableKeyValueRecord ("Tracepoint-ID", _insightTracepointId);
					else
					if (hasTracepointKey)
						hw.TableKeyValueRecord ("Tracepoint-Key", _insightTracepointKey);
					hw.TableEnd ();
					return hw.ToString ();
				}

				return null;
			}
		}
		public string InsightIndicatorKey
		{
			get => _insightIndicatorKey;
			set => ConfigParameter.SetMember (ref _insightIndicatorKey, value, 255, RandomizeInsightIndicatorKeyKey);
		}
		public int? InsightTracepointId { get => _insightTracepointId; set => _insightTracepointId = value; }
		public string InsightTracepointKey
		{
			get => _insightTracepointKey;
			set => ConfigParameter.SetMember (ref _insightTracepointKey, value, 255, RandomizeInsightTracepointKeyKey);
		}

		[CPMember(50)]
		[DataMember]
		public byte? IntervalTypeId { get; set; }

		public bool IsAvailabilityAlert => (byte)Interfaces.DataObjects.AvailableAlertType.Availability == _alertTypeId;
		public bool IsDerivativeTypeTrendShiftAny => IsDerivativeTypeTrendShift || IsDerivativeTypeTrendShiftMedian;
		/// <summary>
		/// Both trend-shift checks are false for availability alerts, even when the derivative id
		/// is set.
		/// </summary>
		public bool IsDerivativeTypeTrendShift => (byte)Interfaces.DataObjects.AvailablePartitionTestReportMetricDerivativeType.TrendShift == _derivativeTypeId && (byte)Interfaces.DataObjects.AvailableAlertType.Availability != _alertTypeId;

		public bool IsDerivativeTypeTrendShiftMedian => (byte)Interfaces.DataObjects.AvailablePartitionTestReportMetricDerivativeType.TrendShiftMedian == _derivativeTypeId && (byte)Interfaces.DataObjects.AvailableAlertType.Availability != _alertTypeId;

		[DataMember]
		public bool IsNeededForAlertTestReportFileStorage
		{
			// Computed from the trigger and node threshold types. The empty setter lets the data
			// contract carry the member without it changing any state.
			get => IsTriggerTypeHistorical || IsNodeThresholdAverageAcrossNodes;
			set { }
		}

		public bool IsNodeThresholdAverageAcrossNodes => (byte)Interfaces.DataObjects.AvailableNodeThresholdType.AverageAcrossNodes == _nodeThresholdTypeId;
		public bool IsNodeThresholdNodeAgainstNodeAverage => (byte)Interfaces.DataObjects.AvailableNodeThresholdType.NodeAgainstNodeAverage == _nodeThresholdTypeId;
		public bool IsNodeThresholdNodeAgainstTotalAverage => (byte)Interfaces.DataObjects.AvailableNodeThresholdType.NodeAgainstTotalAverage == _nodeThresholdTypeId;

		public bool IsOperatorTypeEquals => (byte)Interfaces.DataObjects.AvailableAlertTriggerOperatorType.Equals == _triggerOperatorTypeId;
		public bool IsOperatorTypeNotEquals => (byte)Interfaces.DataObjects.AvailableAlertTriggerOperatorType.NotEquals == _triggerOperatorTypeId;
		public bool IsTriggerLevelCritical => (byte)Interfaces.DataObjects.AvailableAlertTriggerLevel.Critical == _alertTriggerLevelId;
		public bool IsTriggerTypeDefault => (byte)Interfaces.DataObjects.AvailableAlertTriggerType.Default == _alertTriggerTypeId;
		public bool IsTriggerTypeHistorical => (byte)Interfaces.DataObjects.AvailableAlertTriggerType.Historical == _alertTriggerTypeId;
		/// <summary>
		/// Promotion needs a warning level and a range end. The threshold variant needs the
		/// critical threshold to exceed the larger of 1 and _threshold: with _threshold 0, a
		/// critical value of 1 does not qualify but 2 does.
		/// </summary>
		public bool IsWarningPromotableToCritical => (byte)Interfaces.DataObjects.AvailableAlertTriggerLevel.Warning == _alertTriggerLevelId && _triggerRangeEnd.HasValue;
		public bool IsWarningPromotableToCriticalViaThresholds => (byte)Interfaces.DataObjects.AvailableAlertTriggerLevel.Warning == _alertTriggerLevelId && ThresholdCritical > Math.Max (1L, _threshold);

		#endregion

		#region Attributes 3

		public IList<FeederAlertGroupItemFilter> ListFilters => _listFilters;
		[CPMember (23)]
		public List<int> ListNotificationGroupIds { get => _listNotificationGroupIds; set => _listNotificationGroupIds = value; }
		[DataMember]
		public List<long> ListEndpointIds { get => _listEndpointIds ?? new List<long>(); set => _listEndpointIds = value == null || value.Count == 0 ? null : value; }
		[CPMember (24, TypeOverride = typeof(Interfaces.DataObjects.AvailablePartitionTestReportMetricType))]
		public short? MetricTypeId { get => _metricTypeId; set => _metricTypeId = value; }
		/// <summary>
		/// Minutes per alert interval, used to turn interval counts into window minutes.
		/// </summary>
		public int MinAlertIntervalsToCheck => DoUseOneMinuteIntervals ? 1 : 5;

		[CPMember (25, TypeOverride = typeof(Interfaces.DataObjects.AvailableMonitorTypeFlags))]
		[IgnoreDataMember]
		public long MonitorTypeBitFlags { get => _monitorTypeBitFlags; set => _monitorTypeBitFlags = value; }
		[DataMember]
		public string NameValue { get => _nameValue; set => ConfigParameter.SetMember (ref _nameValue, value, 255, RandomizeNameValueKey); }
		[CPMember (26, TypeOverride = typeof(Interfaces.DataObjects.AvailableNodeThresholdType))]
		[DataMember]
		public byte NodeThresholdTypeId { get => _nodeThresholdTypeId; set => _nodeThresholdTypeId = value; }

		[CPMember (27, TypeOverride = typeof(Interfaces.DataObjects.AvailableNotificationType))]
		[DataMember]
		public byte NotificationTypeId { get => _notificationTypeId; set => _notificationTypeId = value; }

		[CPMember (16, TypeOverride = typeof(Interfaces.DataObjects.AvailableNotificationType))]
		[DataMember]
		public byte EndpointNotificationTypeId { get => _endpointNotificationTypeId; set => _endpointNotificationTypeId = value; }

		public string ReminderFreqDetails
		{
			get
			{
				// Checks the raw fields, so negative values get past this test. Rows are written
				// only for positive values, so a negative-only setup yields an empty table.
				if (0 == _reminderFreqMinutesCritical && 0 == _reminderFreqMinutesWarning)
					return null;

				var hw = new HtmlWriter ();
				hw.Table ();
				if (0 < _reminderFreqMinutesWarning)
					hw.TableKeyValueRecord ("Warning", _reminderFreqMinutesWarning);
				if (0 < _reminderFreqMinutesCritical)
					hw.TableKeyValueRecord ("Critical", _reminderFreqMinutesCritical);
				hw.TableEnd ();
				return hw.ToString ();
			}
		}
		public short ReminderFreqMinutesInformation => 1440;
		[CPMember (29)]
		[IgnoreDataMember]
		public short ReminderFreqMinutesWarning { get => 0 < _reminderFreqMinutesWarning ? _reminderFreqMinutesWarning : 0 > _reminderFreqMinutesWarning ? (short)1440 : (short)0; set => _reminderFreqMinutesWarning = value; }
		[CPMember (28)]
		[IgnoreDataMember]
		public short ReminderFreqMinutesCritical { get => 0 < _reminderFreqMinutesCritical ? _reminderFreqMinutesCritical : 0 > _reminderFreqMinutesCritical ? (short)1440 : (short)0; set => _reminderFreqMinutesCritical = value; }
		public short ReminderFreqMinutesCriticalElseWarning
		{
			get
			{
				// Falls back to the warning frequency only when the critical one reads as zero.
				var reminderFreqMinutes = ReminderFreqMinutesCritical;
				if (0 == reminderFreqMinutes)
					reminderFreqMinutes = ReminderFreqMinutesWarning;

				return reminderFreqMinutes;
			}
		}
		public short ReminderFreqMinutes
		{
			get
			{
				// Levels other than critical and warning keep the 1440-minute default. Critical or
				// warning can still return 0 when their frequency is unset.
				short reminderFreqMinutes = 1440;
				switch ((Interfaces.DataObjects.AvailableAlertTriggerLevel)_alertTriggerLevelId)
				{
					case Interfaces.DataObjects.AvailableAlertTriggerLevel.Critical:
						reminderFreqMinutes = ReminderFreqMinutesCritical;
						break;

					case Interfaces.DataObjects.AvailableAlertTriggerLevel.Warning:
						reminderFreqMinutes = ReminderFreqMinutesWarning;
						break;
				}

				return reminderFreqMinutes;
			}
		}

		[CPMember (30, TypeOverride = typeof(Interfaces.DataObjects.AvailableReportPriority))]
		[IgnoreDataMember]
		public byte ReportPriorityId
		{
			get => _reportPriorityId;
			set
			{
				// Like the historical interval count, a real change clears _hasAutoAdjusted so
				// auto-adjustment runs again for the new priority.
				if (value != _reportPriorityId)
				{
					_hasAutoAdjusted = false;
					_reportPriorityId = value;
				}
			}
		}

		[CPMember (31, TypeOverride = typeof(Interfaces.DataObjects.AvailablePartitionTestReportType?))]
		public byte? ReportTypeId { get => _reportTypeId; set => _reportTypeId = value; }
		public int? ScheduleId { get => _scheduleId; set => _scheduleId = value; }

		#endregion
	}
}
