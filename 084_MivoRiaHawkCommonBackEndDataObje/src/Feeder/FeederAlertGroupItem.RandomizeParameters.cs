/*
 * Declares one static randomization parameter for each randomizable value of FeederAlertGroupItem
 * and builds them all in the type's static constructor. Each parameter pairs its key constant with
 * either a pair of bounds or an explicit list of candidate values. The static constructor runs
 * once, before the type is first used, so every field is set before any member reads it. Some
 * bounds come from enum maxima or SyntheticUtility rather than literals, so changing those
 * definitions moves the bounds. The constructor also fills a small separator character set.
 */
using System;
using System.Linq;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using protobuf = ProtoBuf;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Extensions;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator, IEquatable<FeederAlertGroupItem>, IFeederSyntheticNodeTestDictionaryReaderWriter, IFeederSyntheticNodeTestByteDictionaryReaderWriter, IIsActive, IJsonReaderWriter, IJsonReader, IJsonWriter, IKey, IMonitorHeader, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorContent, IMonitorContentPivoted, IMonitorFooter, IName, IRandomize
    {
        #region RANDOMIZATION

        /// <summary>
        /// Each field is readonly and assigned only in the static constructor below; all are
        /// private except RandomizeAlertTypeId, which other types in the same assembly can also
        /// read.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion;
        private static readonly RandomizeParameter RandomizeAlertGroupId;
        private static readonly RandomizeParameter RandomizeAlertGroupItemBitFlags;
        private static readonly RandomizeParameter RandomizeAlertInstructions;
        private static readonly RandomizeParameter RandomizeAlertSubtypeIdByteLength;
        private static readonly RandomizeParameter RandomizeAlertSubtypeIdContentMatch;
        private static readonly RandomizeParameter RandomizeAlertSubtypeIdContentZone;
        private static readonly RandomizeParameter RandomizeAlertSubtypeIdCustomTestData;
        private static readonly RandomizeParameter RandomizeAlertSubtypeIdDivisionWide;
        private static readonly RandomizeParameter RandomizeAlertSubtypeIdDns;
        private static readonly RandomizeParameter RandomizeAlertSubtypeIdHostFailure;
        private static readonly RandomizeParameter RandomizeAlertSubtypeIdHttpHeaderMatch;
        private static readonly RandomizeParameter RandomizeAlertSubtypeIdPing;
        private static readonly RandomizeParameter RandomizeAlertSubtypeIdRequests;
        private static readonly RandomizeParameter RandomizeAlertSubtypeIdSlo;
        private static readonly RandomizeParameter RandomizeAlertSubtypeIdTagFailure;
        private static readonly RandomizeParameter RandomizeAlertSubtypeIdWifi;
        private static readonly RandomizeParameter RandomizeAlertSubtypeIdTracing;
        private static readonly RandomizeParameter RandomizeAlertSubtypeIdResponseTime;
        /// <summary>
        /// Internal rather than private, so other types in this assembly can read the alert type
        /// parameter directly.
        /// </summary>
        internal static readonly RandomizeParameter RandomizeAlertTypeId;
        private static readonly RandomizeParameter RandomizeAlertTriggerTypeId;
        private static readonly RandomizeParameter RandomizeAlertTriggerTypeIdTagFailure;
        private static readonly RandomizeParameter RandomizeAlertTriggerLevelId;
        private static readonly RandomizeParameter RandomizeAssociatedObjectId;
        private static readonly RandomizeParameter RandomizeCountEndpoints;
        private static readonly RandomizeParameter RandomizeCountFilters;
        private static readonly RandomizeParameter RandomizeDataTypeId;
        private static readonly RandomizeParameter RandomizeDataTypeModifier;
        private static readonly RandomizeParameter RandomizeDerivativeTypeId;
        private static readonly RandomizeParameter RandomizeDimensionTypeId;
        private static readonly RandomizeParameter RandomizeDisplayTestTypeBitFlags;
        private static readonly RandomizeParameter RandomizeDnsRecordTypeId;
        private static readonly RandomizeParameter RandomizeDnsTtl;
        private static readonly RandomizeParameter RandomizeDnsNameFilter;
        private static readonly RandomizeParameter RandomizeEndpointIds;
        private static readonly RandomizeParameter RandomizeEndpointNotificationTypeId;
        private static readonly RandomizeParameter RandomizeFilterTypeValue;
        private static readonly RandomizeParameter RandomizeHasAlertInstructions;
        private static readonly RandomizeParameter RandomizeHasDimensionTypeId;
        private static readonly RandomizeParameter RandomizeHasDisplayTestTypeBitFlags;
        private static readonly RandomizeParameter RandomizeHasNameValue;
        private static readonly RandomizeParameter RandomizeHasReportType;
        private static readonly RandomizeParameter RandomizeHasThresholdUniqueUsers;
        private static readonly RandomizeParameter RandomizeHistoricalReportTimeIntervalCount;
        private static readonly RandomizeParameter RandomizeHistoricalWarningReportTimeIntervalCount;
        private static readonly RandomizeParameter RandomizeId;
        private static readonly RandomizeParameter RandomizeInsightIndicatorKey;
        private static readonly RandomizeParameter RandomizeInsightTracepointId;
        private static readonly RandomizeParameter RandomizeInsightTracepointKey;
        private static readonly RandomizeParameter RandomizeIntervalTypeId;
        private static readonly RandomizeParameter RandomizeIsActive;
        private static readonly RandomizeParameter RandomizeMetricTypeId;
        private static readonly RandomizeParameter RandomizeMonitorTypeBitFlags;
        private static readonly RandomizeParameter RandomizeNameValue;
        private static readonly RandomizeParameter RandomizeNodeThresholdTypeId;
        private static readonly RandomizeParameter RandomizeNotificationGroupIds;
        private static readonly RandomizeParameter RandomizeNotificationTypeId;
        private static readonly RandomizeParameter RandomizeReminderFreqMinutesWarning;
        private static readonly RandomizeParameter RandomizeReminderFreqMinutesCritical;
        private static readonly RandomizeParameter RandomizeReportTypeId;
        private static readonly RandomizeParameter RandomizeScheduleId;
        private static readonly RandomizeParameter RandomizeStepType;
        private static readonly RandomizeParameter RandomizeSyntheticErrorTypeBitFlags;
        private static readonly RandomizeParameter RandomizeThreshold;
        private static readonly RandomizeParameter RandomizeThresholdCritical;
        private static readonly RandomizeParameter RandomizeThresholdSeverity;
        private static readonly RandomizeParameter RandomizeThresholdNodeToNodeCorrelation;
        private static readonly RandomizeParameter RandomizeThresholdPercentage;
        private static readonly RandomizeParameter RandomizeThresholdReportTimeIntervalCount;
        private static readonly RandomizeParameter RandomizeThresholdWarningReportTimeIntervalCount;
        private static readonly RandomizeParameter RandomizeThresholdUniqueUsers;
        /// <summary>
        /// Typed as BooleanRandomizeParameter rather than RandomizeParameter, so code reading this
        /// field gets the derived type's members without a cast.
        /// </summary>
        private static readonly BooleanRandomizeParameter RandomizeThresholdUsesOrOperator;
        private static readonly RandomizeParameter RandomizeTriggerConsecutiveRuns;
        private static readonly RandomizeParameter RandomizeTriggerOperatorTypeId;
        private static readonly RandomizeParameter RandomizeTriggerOperatorTypeIdAvailability;
        private static readonly RandomizeParameter RandomizeTriggerOperatorTypeIdGlimpse;
        private static readonly RandomizeParameter RandomizeTriggerRangeStart;
        private static readonly RandomizeParameter RandomizeTriggerRangeStartAvailability;
        private static readonly RandomizeParameter RandomizeTriggerRangeEnd;
        private static readonly RandomizeParameter RandomizeTriggerRangeEndAvailability;
        private static readonly RandomizeParameter RandomizeTriggerRegexMatch;

        /// <summary>
        /// The analytics metric type and the flag for whether it is present are declared as a pair,
        /// like the other Has and value pairs above.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAnalyticsMetricTypeId;
        private static readonly RandomizeParameter RandomizeHasAnalyticsMetricTypeId;
        #endregion

        /// <summary>
        /// Assigned once in the static constructor. The readonly modifier fixes only the array
        /// reference; the elements can still be changed.
        /// </summary>
        private static readonly char[] SeparatorChars;

        /// <summary>
        /// C# allows only one static constructor per type across all partial parts, so any further
        /// static setup for FeederAlertGroupItem must be added here. An exception thrown here
        /// surfaces as TypeInitializationException on the first use of the type.
        /// </summary>
        static FeederAlertGroupItem()
        {
            #region randomization
            // The candidate array has a single element, 31, so this parameter has only that one
            // version value to offer.
            RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { 31L });

            RandomizeAlertGroupId = new RandomizeParameter(RandomizeAlertGroupIdKey, 1L, 10L);

            // The upper bound is twice the largest AvailableAlertGroupItemFlags value minus one.
            // For example, a largest flag of 8 gives 2 * 8 - 1 = 15, which is every combination of
            // the bits 1, 2, 4 and 8. Max throws InvalidOperationException if the enum has no
            // values, and that would fail the static constructor.
            RandomizeAlertGroupItemBitFlags = new RandomizeParameter(RandomizeAlertGroupItemBitFlagsKey, 0L, (long)(2 * (int)Enum.GetValues(typeof(AvailableAlertGroupItemFlags)).Cast<AvailableAlertGroupItemFlags>().Max() - 1));

            // An English-string parameter set to natural-sentence case, with bounds 64 and 128. It
            // is stored in a RandomizeParameter field.
            RandomizeAlertInstructions = new EnglishStringRandomizeParameter(RandomizeAlertInstructionsKey, RandomizeStringCase.NaturalEnglishSentence, 64, 128);

            // Each alert subtype parameter has its own bounds pair, for example 10 and 12 for
            // content match or 250 and 257 for division-wide.
            RandomizeAlertSubtypeIdByteLength = new RandomizeParameter(RandomizeAlertSubtypeIdByteLengthKey, 1L, 2L);
            RandomizeAlertSubtypeIdContentMatch = new RandomizeParameter(RandomizeAlertSubtypeIdContentMatchKey, 10L, 12L);
            RandomizeAlertSubtypeIdContentZone = new RandomizeParameter(RandomizeAlertSubtypeIdContentZoneKey, 130L, 134L);
            RandomizeAlertSubtypeIdCustomTestData = new RandomizeParameter(RandomizeAlertSubtypeIdCustomTestDataKey, 90L, 91L);
            RandomizeAlertSubtypeIdDivisionWide = new RandomizeParameter(RandomizeAlertSubtypeIdDivisionWideKey, 250L, 257L);
            RandomizeAlertSubtypeIdDns = new RandomizeParameter(RandomizeAlertSubtypeIdDnsKey, 160L, 163L);
            RandomizeAlertSubtypeIdHostFailure = new RandomizeParameter(RandomizeAlertSubtypeIdHostFailureKey, 20L, 23L);
            RandomizeAlertSubtypeIdHttpHeaderMatch = new RandomizeParameter(RandomizeAlertSubtypeIdHttpHeaderMatchKey, 30L, 35L);
            RandomizeAlertSubtypeIdPing = new RandomizeParameter(RandomizeAlertSubtypeIdPingKey, 100L, 102L);
            RandomizeAlertSubtypeIdRequests = new RandomizeParameter(RandomizeAlertSubtypeIdRequestsKey, 110L, 121L);
            RandomizeAlertSubtypeIdSlo = new RandomizeParameter(RandomizeAlertSubtypeIdSloKey, 258L, 259L);
            RandomizeAlertSubtypeIdTagFailure = new RandomizeParameter(RandomizeAlertSubtypeIdResponseTimeKey, 50L, 62L);
            RandomizeAlertSubtypeIdWifi = new RandomizeParameter(RandomizeAlertSubtypeIdTagFailureKey, 40L, 45L);
            RandomizeAlertSubtypeIdTracing = new RandomizeParameter(RandomizeAlertSubtypeIdTracingKey, 240L, 243L);
            RandomizeAlertSubtypeIdResponseTime = new RandomizeParameter(RandomizeAlertSubtypeIdWifiKey, 200L, 201L);
            // The alert type bounds are 2 and 31.
            RandomizeAlertTypeId = new RandomizeParameter(RandomizeAlertTypeIdKey, 2L, 31L);

            RandomizeAlertTriggerTypeId = new RandomizeParameter(RandomizeAlertTriggerTypeIdKey, 1L, 2L);
            RandomizeAlertTriggerTypeIdTagFailure = new RandomizeParameter(RandomizeAlertTriggerTypeIdTagFailureKey, 1L, 3L);
            RandomizeAlertTriggerLevelId = new RandomizeParameter(RandomizeAlertTriggerLevelIdKey, 0L, 2L);

            RandomizeAssociatedObjectId = new RandomizeParameter(RandomizeAssociatedObjectIdKey, 1L, 100L);
            RandomizeCountEndpoints = new RandomizeParameter(RandomizeCountEndpointsKey, 0, 10);
            RandomizeCountFilters = new RandomizeParameter(RandomizeCountFiltersKey, 0L, 2L);

            // An explicit list of eight distinct data type ids in non-sorted order: 1, 2, 6, 15,
            // 8, 7, 16 and 18.
            RandomizeDataTypeId = new RandomizeParameter(RandomizeDataTypeIdKey, 1L, 2L, 6L, 15L, 8L, 7L, 16L, 18L);
            RandomizeDataTypeModifier = new RandomizeParameter(RandomizeDataTypeModifierKey, 1L, 100L);
            // Four of the five candidates are 0 and one is 5. Repeating a value in a list like
            // this gives it more entries than the other values.
            RandomizeDerivativeTypeId = new RandomizeParameter(RandomizeDerivativeTypeIdKey, 0L, 0L, 0L, 0L, 5L);
            // Seven distinct dimension type ids, listed with 88 first.
            RandomizeDimensionTypeId = new RandomizeParameter(RandomizeDimensionTypeIdKey, 88L, 7L, 8L, 9L, 13L, 15L, 20L);
            // The bound here is the largest AvailableDisplayLevelTestTypes value, as a long, times
            // two plus one. For example, a maximum of 8 gives 8 * 2 + 1 = 17. The alert group
            // flags bound above uses minus one instead.
            RandomizeDisplayTestTypeBitFlags = new RandomizeParameter(RandomizeDisplayTestTypeBitFlagsKey, 0L, (Enum.GetValues(typeof(AvailableDisplayLevelTestTypes)).Cast<AvailableDisplayLevelTestTypes>().Select(x => (long)x).Max() * 2) + 1);
            // Three of the six entries are 0; the others are 1, 5 and 2.
            RandomizeDnsRecordTypeId = new RandomizeParameter(RandomizeDnsRecordTypeIdKey, 0L, 0L, 0L, 1L, 5L, 2L);
            // Six entries are 0 and six are nonzero. Read as seconds, as DNS TTLs are, the nonzero
            // values are five, ten and fifteen minutes, one hour, one day and one week.
            RandomizeDnsTtl = new RandomizeParameter(RandomizeDnsTtlKey, 0L, 0L, 0L, 0L, 0L, 0L, 300L, 600L, 900L, 3600L, 86400L, 604800L);
            RandomizeDnsNameFilter = new RandomizeParameter(RandomizeDnsNameFilterKey, @"^(?:[\w]*\.)?\w*\.com$", @"^(?:[\w]*\.)?\w*\.org$", string.Empty);

            // The endpoint id bounds are 0 and 21.
            RandomizeEndpointIds = new RandomizeParameter(RandomizeEndpointIdsKey, 0L, 21L);
            RandomizeEndpointNotificationTypeId = new RandomizeParameter(RandomizeEndpointNotificationTypeIdKey, 0L, 2L);

            // An English-string parameter with the bounds 2 and 8. Unlike the alert instructions
            // parameter, no case style is passed.
            RandomizeFilterTypeValue = new EnglishStringRandomizeParameter(RandomizeFilterTypeValueKey, 2, 8);
            // Three of the four entries are 0 and one is 1.
            RandomizeHasAlertInstructions = new RandomizeParameter(RandomizeHasAlertInstructionsKey, 0L, 0L, 0L, 1L);
            RandomizeHasDimensionTypeId = new RandomizeParameter(RandomizeHasDimensionTypeIdKey, 0L, 0L, 1L);
            // Built with only a key; the Has parameters at the next lines pass a second argument
            // of 20.
            RandomizeHasDisplayTestTypeBitFlags = new BooleanRandomizeParameter(RandomizeHasDisplayTestTypeBitFlagsKey);
            RandomizeHasNameValue = new BooleanRandomizeParameter(RandomizeHasNameValueKey, 20);
            RandomizeHasReportType = new RandomizeParameter(RandomizeHasReportTypeKey, 0L, 0L, 0L, 1L);
            RandomizeHasThresholdUniqueUsers = new BooleanRandomizeParameter(RandomizeHasThresholdUniqueUsersKey, 20);
            RandomizeHistoricalReportTimeIntervalCount = new RandomizeParameter(RandomizeHistoricalReportTimeIntervalCountKey, 0L, 0L, 0L, 1L, 2L, 3L);
            RandomizeHistoricalWarningReportTimeIntervalCount = new RandomizeParameter(RandomizeHistoricalWarningReportTimeIntervalCountKey, 0L, 0L, 0L, 1L, 2L, 3L);
            RandomizeId = new RandomizeParameter(RandomizeIdKey, 1L, 10L);
            RandomizeInsightIndicatorKey = new EnglishStringRandomizeParameter(RandomizeInsightIndicatorKeyKey, 1, 4);
            // Five entries are 0, followed by each value from 1 to 10 once, fifteen entries in
            // all.
            RandomizeInsightTracepointId = new RandomizeParameter(RandomizeInsightTracepointIdKey, 0L, 0L, 0L, 0L, 0L, 1L, 2L, 3L, 4L, 5L, 6L, 7L, 8L, 9L, 10L);
            RandomizeInsightTracepointKey = new EnglishStringRandomizeParameter(RandomizeInsightTracepointKeyKey, 1, 4);
            RandomizeIntervalTypeId = new RandomizeParameter(RandomizeIntervalTypeIdKey, 1L, 11L);
            // Four of the five entries are 1 and one is 0.
            RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1L, 1L, 1L, 1L, 0L);
            RandomizeMetricTypeId = new RandomizeParameter(RandomizeMetricTypeIdKey, 0L, 0L, 0L, 3L, 4L, 130L);
            // Each candidate has exactly one bit set, so this list never offers a combined monitor
            // type mask.
            RandomizeMonitorTypeBitFlags = new RandomizeParameter(RandomizeMonitorTypeBitFlagsKey, 1L, 2L, 4L, 8L);
            RandomizeNameValue = new EnglishStringRandomizeParameter(RandomizeNameValueKey, 4, 8);
            RandomizeNodeThresholdTypeId = new RandomizeParameter(RandomizeNodeThresholdTypeIdKey, 0L, 2L);
            // The candidates are strings of comma-separated group ids, from a single id up to all
            // three. The comma is also one of the characters in SeparatorChars.
            RandomizeNotificationGroupIds = new RandomizeParameter(RandomizeNotificationGroupIdsKey, "1", "2", "3", "1,2", "1,3", "2,3", "1,2,3");
            RandomizeNotificationTypeId = new RandomizeParameter(RandomizeNotificationTypeIdKey, 0L, 2L);
            // The warning and critical reminder lists are identical: three zeros, then 15, 30 and
            // 60.
            RandomizeReminderFreqMinutesWarning = new RandomizeParameter(RandomizeReminderFreqMinutesWarningKey, 0, 0, 0, 15, 30, 60);
            RandomizeReminderFreqMinutesCritical = new RandomizeParameter(RandomizeReminderFreqMinutesCriticalKey, 0, 0, 0, 15, 30, 60);
            // The upper bound comes from SyntheticUtility.MaxReportType, so raising that value
            // widens this parameter without any change here.
            RandomizeReportTypeId = new RandomizeParameter(RandomizeReportTypeIdKey, 1L, (long)SyntheticUtility.MaxReportType);
            // Nine of the twelve entries are 0; the rest are 1, 2 and 3.
            RandomizeScheduleId = new RandomizeParameter(RandomizeScheduleIdKey, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 1L, 2L, 3L);
            RandomizeStepType = new RandomizeParameter(RandomizeStepTypeKey, 0L, 3L);
            // Ten entries are 0, and the other six are the single-bit values 1 through 32. No
            // entry combines two error flags.
            RandomizeSyntheticErrorTypeBitFlags = new RandomizeParameter(RandomizeSyntheticErrorTypeBitFlagsKey, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 1L, 2L, 4L, 8L, 16L, 32L);
            RandomizeThreshold = new RandomizeParameter(RandomizeThresholdKey, 1, 3);
            // Five zeros followed by 1 to 5.
            RandomizeThresholdCritical = new RandomizeParameter(RandomizeThresholdCriticalKey, 0, 0, 0, 0, 0, 1, 2, 3, 4, 5);
            RandomizeThresholdSeverity = new RandomizeParameter(RandomizeThresholdSeverityKey, 1, 100);
            RandomizeThresholdNodeToNodeCorrelation = new RandomizeParameter(RandomizeThresholdNodeToNodeCorrelationKey, 0, 1, 2, 3);
            RandomizeThresholdPercentage = new RandomizeParameter(RandomizeThresholdPercentageKey, 0, 0, 0, 5, 10, 20);
            // The threshold and warning interval count lists match the historical ones above:
            // three zeros, then 1, 2 and 3.
            RandomizeThresholdReportTimeIntervalCount = new RandomizeParameter(RandomizeThresholdReportTimeIntervalCountKey, 0, 0, 0, 1, 2, 3);
            RandomizeThresholdWarningReportTimeIntervalCount = new RandomizeParameter(RandomizeThresholdWarningReportTimeIntervalCountKey, 0, 0, 0, 1, 2, 3);
            RandomizeThresholdUniqueUsers = new RandomizeParameter(RandomizeThresholdUniqueUsersKey, 1L, 100L);
            RandomizeThresholdUsesOrOperator = new BooleanRandomizeParameter(RandomizeThresholdUsesOrOperatorKey);
            RandomizeTriggerConsecutiveRuns = new RandomizeParameter(RandomizeTriggerConsecutiveRunsKey, 0, 0, 0, 1, 2, 3);
            // The trigger operator parameters come in three variants with different bounds: 2 and
            // 3 for the base one, 4 and 5 for availability, and 2 and 5 for the one named Glimpse.
            RandomizeTriggerOperatorTypeId = new RandomizeParameter(RandomizeTriggerOperatorTypeIdKey, 2L, 3L);
            RandomizeTriggerOperatorTypeIdAvailability = new RandomizeParameter(RandomizeTriggerOperatorTypeIdAvailabilityKey, 4L, 5L);
            RandomizeTriggerOperatorTypeIdGlimpse = new RandomizeParameter(RandomizeTriggerOperatorTypeIdGlimpseKey, 2L, 5L);
            // Start and end are separate parameters with overlapping bounds, 1 to 1000 and 0 to
            // 2000. These definitions alone do not make end greater than start. The availability
            // pair here has bounds of 50 to 100 for start and 0 to 50 for end.
            RandomizeTriggerRangeStart = new RandomizeParameter(RandomizeTriggerRangeStartKey, 1L, 1000L);
            RandomizeTriggerRangeStartAvailability = new RandomizeParameter(RandomizeTriggerRangeStartAvailabilityKey, 50L, 100L);
            RandomizeTriggerRangeEnd = new RandomizeParameter(RandomizeTriggerRangeEndKey, 0L, 2000L);
            RandomizeTriggerRangeEndAvailability = new RandomizeParameter(RandomizeTriggerRangeEndAvailabilityKey, 0L, 50L);
            // Two of the four candidates are null; the other two are HTML fragments.
            RandomizeTriggerRegexMatch = new RandomizeParameter(RandomizeTriggerRegexMatchKey, null, null, "<img src", "<body");

            // The upper bound 32767 is the largest value a 16-bit signed integer can hold.
            RandomizeAnalyticsMetricTypeId = new RandomizeParameter(RandomizeAnalyticsMetricTypeIdKey, 1, 32767);
            // Passes JsonSizeV27 as the second argument, where the Has parameters above pass the
            // literal 20.
            RandomizeHasAnalyticsMetricTypeId = new BooleanRandomizeParameter(RandomizeHasAnalyticsMetricTypeIdKey, JsonSizeV27);

            #endregion randomization

            // The separators are space, comma and semicolon.
            SeparatorChars = new char[] { ' ', ',', ';' };
        }
    }
}
