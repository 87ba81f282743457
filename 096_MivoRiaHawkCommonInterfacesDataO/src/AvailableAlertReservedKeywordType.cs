/*
 * Lists the reserved keyword kinds used by alerts, as a plain enum with no explicit values. Each
 * member's number is its position in declaration order. The list starts at 0 with
 * AcrossNodesTrailingValue and ends at 144 with ZoneName, 145 members in all. Any stored or
 * transmitted number depends on that order, so inserting, removing or sorting members renumbers
 * every member after the change.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableAlertReservedKeywordType
    {
        /// <summary>
        /// Value 0, so this is also what an uninitialized field of this type holds.
        /// </summary>
        AcrossNodesTrailingValue,

        AcrossNodesValue,

        AlertCreateDateLocal,

        AlertCreateDateLocalTimezone,

        AlertCreateDateLocalEpoch,

        AlertCreateDateUtc,

        AlertCreateDateUtcEpoch,

        AlertEmailUrlPath,

        AlertDetectedTestRuns,

        AlertExpectedTestRuns,

        AlertRemainingTestRuns,

        AlertGroupId,

        AlertGroupItemId,

        AlertGroupItemFilterType,

        AlertGroupItemFilterTypeId,

        AlertGroupItemFilterTypeValue,

        AlertGroupItemStepType,

        AlertGroupItemStepTypeId,

        AlertGroupItemStepTypeValue,

        AlertGroupName,

        AlertInitialTriggerDateLocal,

        AlertInitialTriggerDateLocalEpoch,

        AlertInitialTriggerDateUtc,

        AlertInitialTriggerDateUtcEpoch,

        AlertInstructions,

        AlertProcessingTimestampUtc,

        AlertProcessingTimestampUtcEpoch,

        AlertScatterplotImageUrl,

        AlertSubtype,

        AlertSubtypeId,

        AlertSubtypeText,

        /// <summary>
        /// AlertStepDetails is 31 and follows AlertSubtypeText (30) out of alphabetical order;
        /// sorting the list would change both numbers and every one between them.
        /// </summary>
        AlertStepDetails,

        AlertThreshold,

        AlertThresholdDetails,

        AlertThresholdLabel,

        AlertThresholdPercentage,

        AlertThresholdUniqueUsers,

        AlertThresholdUsesOrOperator,

        AlertTriggerConsecutiveRuns,

        AlertTriggerDetails,

        AlertTriggerLevel,

        AlertTriggerPercentage,

        AlertTriggerTotal,

        AlertTriggerType,

        AlertTriggerTypeId,

        AlertTriggerUniqueUsers,

        AlertType,

        AlertTypeId,

        AlertTypeName,

        AlertTypeText,

        AnalysisDetails,

        AssociatedObjectId,

        ClientId,

        ClientName,

        ConsecutiveDetails,

        ConsecutiveValue,

        ContentZoneName,

        CustomTestDataSource,

        CustomTestDataType,

        CustomTestDataName,

        DataType,

        DataTypeId,

        DataTypeModifier,

        DiagnosticDetails,

        DimensionTypeId,

        DisplayTestType,

        DisplayTestTypeId,

        DivisionId,

        DivisionName,

        EndpointFailureOnAlertPushApiDetails,

        ExtractSplit,

        GlobalVariable,

        HistoricalReportTimeIntervalCount,

        HostIP,

        /// <summary>
        /// Worked example: If is 74 places after the first member, so
        /// (int)AvailableAlertReservedKeywordType.If is 74 and Switch further down is 117.
        /// </summary>
        If,

        InitialNotificationLevel,

        InitialNotificationLevelId,

        InitialNotificationLevelText,

        InsightDataName,

        InsightDataSource,

        InsightDataSourceId,

        InsightDataType,

        InsightDataTypeId,

        InsightIndicatorKey,

        InsightTracepointId,

        InsightTracepointKey,

        LinkDetails,

        MetricTypeId,

        MonitorType,

        MonitorTypeId,

        MostRecentActualRunTime,

        MostRecentActualRunTimeEpoch,

        MostRecentActualRunTimeDetails,

        NodePageFailureErrorCode,

        NodeThresholdType,

        NodeTransactionStepIndex,

        NodeWaterfallChartUrl,

        NotificationLevel,

        NotificationLevelId,

        NotificationLevelText,

        ObjectType,

        ObjectTypeId,

        PerformanceChartUrl,

        PlaybackSource,

        PortalHost,

        ProductId,

        ProductName,

        ReportDate,

        ReportDateUtc,

        ReportDateEpoch,

        ReportDateUtcEpoch,

        ReportDateLocal,

        ReportDateLocalTimezone,

        ReportDateLocalEpoch,

        ReportTimeInterval,

        ReportTimeIntervalId,

        ScatterplotChartUrl,

        Switch,

        SyntheticLocationDetails,

        SyntheticLocationDetailsSms,

        TestFolderId,

        TestId,

        TestLink,

        TestName,

        TestDescription,

        TestLabels,

        TestPath,

        TestType,

        TestTypeId,

        TestUrl,

        TestVersion,

        ThresholdReportTimeIntervalCount,

        Time,

        TimeDay,

        TimeEpoch,

        TimeFormat,

        TimeTrim,

        TransactionStepIndex,

        TriggerOperatorType,

        TriggerOperatorTypeId,

        TriggerRangeEnd,

        /// <summary>
        /// TriggerRegexMatch (141) sits between TriggerRangeEnd (140) and TriggerRangeStart (142);
        /// moving it next to its alphabetical neighbours would renumber TriggerRangeStart.
        /// </summary>
        TriggerRegexMatch,

        TriggerRangeStart,

        WaterfallChartUrl,

        /// <summary>
        /// ZoneName is 144, the highest value; with the trailing comma a new member can be appended
        /// here as 145 without touching existing numbers.
        /// </summary>
        ZoneName,
    }
}
