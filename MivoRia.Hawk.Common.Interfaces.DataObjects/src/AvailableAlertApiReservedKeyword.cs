namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// The members carry no explicit values, so each ordinal is its position in this alphabetical
    /// list. Inserting a member in alphabetical order shifts every later number. This list is not
    /// aligned with AvailableAlertReservedKeywordType. For example, ordinal 13 is
    /// AlertGroupItemFilterType here but AlertGroupItemBitFlags there, so convert between the two
    /// by name, not by casting the number.
    /// </summary>
    public enum AvailableAlertApiReservedKeyword
    {
        AcrossNodesTrailingValue, //<%=AcrossNodes.TrailingValue%>
        AcrossNodesValue, //<%=AcrossNodes.Value%>
        /// <summary>
        /// The text after the quote in the placeholder is a date format pattern applied to the
        /// value. With the pattern shown, 21 Jan 2015 at 17:01 renders as "2015 1 21 5:01 PM 1".
        /// </summary>
        AlertCreateDateLocal, //<%=AlertCreateDateLocal'yyyy M d h:mm tt M%>
        AlertCreateDateLocalEpoch, //<%=AlertCreateDateLocal.epoch%>
        AlertCreateDateLocalTimezone, //<%=AlertCreateDateLocal.timezone%>
        AlertCreateDateUtc, //<%=AlertCreateDateUtc'yyyy M d h:mm tt M%>
        AlertCreateDateUtcEpoch, //<%=AlertCreateDateUtc.epoch%>
        AlertDetectedTestRuns, //<%=AlertDetectedTestRuns%>
        AlertEmailUrlPath, //<%=AlertEmailUrlPath%>
        AlertExpectedTestRuns, //<%=AlertExpectedTestRuns%>
        AlertFilterDetails, //<%=AlertFilterDetails%>
        /// <summary>
        /// The member name and the placeholder text differ here: the template uses Filters, not
        /// AlertFilters.
        /// </summary>
        AlertFilters, //<%=Filters%>
        AlertGroupId, //<%=AlertGroupId%>
        AlertGroupItemFilterType, //<%=AlertGroupItemFilterType%>
        AlertGroupItemFilterTypeId, //<%=AlertGroupItemFilterTypeId%>
        AlertGroupItemFilterTypeValue, //<%=AlertGroupItemFilterTypeValue%>
        AlertGroupItemId, //<%=AlertGroupItemId%>
        AlertGroupItemName, //<%=AlertGroupItemName%>
        AlertGroupItemStepType, //<%=AlertGroupItemStepType%>
        AlertGroupItemStepTypeId, //<%=AlertGroupItemStepTypeId%>
        AlertGroupItemStepTypeValue, //<%=AlertGroupItemStepTypeValue%>
        AlertGroupName, //<%=AlertGroupName%>
        AlertInitialTriggerDateLocal, //<%=AlertInitialTriggerDateLocal'yyyy M d h:mm tt M%>
        AlertInitialTriggerDateLocalEpoch, //<%=AlertInitialTriggerDateLocal.epoch%>
        AlertInitialTriggerDateUtc, //<%=AlertInitialTriggerDateUtc'yyyy M d h:mm tt M%>
        AlertInitialTriggerDateUtcEpoch, //<%=AlertInitialTriggerDateUtc.epoch%>
        AlertInstructions, //<%=AlertInstructions%>
        AlertProcessingTimestampUtc, //<%=AlertProcessingTimestampUtc'yyyy M d h:mm tt M%>
        AlertProcessingTimestampUtcEpoch, //<%=AlertProcessingTimestampUtc.epoch%>
        AlertRemainingTestRuns, //<%=AlertRemainingTestRuns%>
        /// <summary>
        /// The placeholder path is ScatterplotImage.Url, not the member name.
        /// </summary>
        AlertScatterplotImageUrl, //<%=ScatterplotImage.Url%>
        AlertSettingsKey, //<%=AlertSettingsKey%>
        AlertStepDetails, //<%=AlertStepDetails%>
        AlertSubTypeId, //<%=AlertSubTypeId%>
        AlertSubTypeText, //<%=AlertSubTypeText%>
        AlertThreshold, //<%=AlertThreshold%>
        AlertThresholdDetails, //<%=AlertThresholdDetails%>
        AlertThresholdLabel, //<%=AlertThresholdLabel%>
        AlertThresholdPercentage, //<%=AlertThreshold.Percentage%>
        AlertThresholdUniqueUsers, //<%=AlertThreshold.UniqueUsers%>
        AlertThresholdUsesOrOperator, //<%=AlertThreshold.UsesOrOperator%>
        AlertTriggerConsecutiveRuns, //<%=AlertTriggerConsecutiveRuns%>
        AlertTriggerDetails, //<%=AlertTriggerDetails%>
        AlertTriggerLevel, //<%=AlertTriggerLevel%>
        /// <summary>
        /// Members with the AlertTrigger prefix write their placeholders under Trigger. For
        /// example, this member writes Trigger.Percentage.
        /// </summary>
        AlertTriggerPercentage, //<%=Trigger.Percentage%>
        AlertTriggerTotal, //<%=Trigger.Total%>
        AlertTriggerType, //<%=Trigger.Type%>
        AlertTriggerTypeId, //<%=Trigger.TypeId%>
        AlertTriggerUniqueUsers, //<%=Trigger.UniqueUsers%>
        AlertType, //<%=AlertType%>
        AlertTypeId, //<%=AlertTypeId%>
        AlertTypeName, //<%=AlertTypeName%>
        AlertTypeText, //<%=AlertTypeText%>
        AnalysisDetails, //<%=AnalysisDetails%>
        AssociatedObjectId, //<%=AssociatedObjectId%>
        ClientId, //<%=ClientId%>
        ClientName, //<%=ClientName%>
        ConsecutiveDetails, //<%=ConsecutiveDetails%>
        ConsecutiveValue, //<%=ConsecutiveValue%>
        ContentZoneName, //<%=ContentZoneName%>
        CustomTestDataName, //<%=CustomTestDataName%>
        CustomTestDataSource, //<%=CustomTestDataSource%>
        CustomTestDataType, //<%=CustomTestDataType%>
        DataType, //<%=DataType%>
        DataTypeId, //<%=DataTypeId%>
        DataTypeModifier, //<%=DataTypeModifier%>
        DiagnosticDetails, //<%=DiagnosticDetails%>
        DimensionTypeId, //<%=DimensionTypeId%>
        /// <summary>
        /// The member name uses a lowercase "text", but the placeholder uses DimensionTypeText. A
        /// case-sensitive match of the name against the placeholder will not pair them.
        /// </summary>
        DimensionTypetext, //<%=DimensionTypeText%>
        DisplayTestType, //<%=DisplayTestType%>
        DisplayTestTypeId, //<%=DisplayTestTypeId%>
        DivisionId, //<%=DivisionId%>
        DivisionName, //<%=DivisionName%>
        DnsGroups, //<%=DnsGroups%>
        DnsQueries, //<%=DnsQueries%>
        DnsQueryErrorMessage, //<%=DnsQueryErrorMessage%>
        DnsQueryPing, //<%=DnsQueryPing%>
        DnsQueryResponseTime, //<%=DnsQueryResponseTime%>
        DnsQueryReturnCode, //<%=DnsQueryReturnCode%>
        DnsQueryServerAddress, //<%=DnsQueryServerAddress%>
        DnsQueryServerHostName, //<%=DnsQueryServerHostName%>
        DnsQueryServerName, //<%=DnsQueryServerName%>
        DnsQueryServerPort, //<%=DnsQueryServerPort%>
        DnsQueryTraceroute, //<%=DnsQueryTraceroute%>
        DnsQueryTypeId, //<%=DnsQueryTypeId%>
        DnsResponseAddress, //<%=DnsResponseAddress%>
        DnsResponseClassId, //<%=DnsResponseClassId%>
        DnsResponseInfo, //<%=DnsResponseInfo%>
        DnsResponseInnerResolveErrorCode, //<%=DnsResponseInnerResolveErrorCode%>
        DnsResponseInnerResolveTime, //<%=DnsResponseInnerResolveTime%>
        DnsResponseName, //<%=DnsResponseName%>
        DnsResponses, //<%=DnsResponses%>
        DnsResponseTtl, //<%=DnsResponseTtl%>
        DnsResponseTypeId, //<%=DnsResponseTypeId%>
        EndpointFailureOnAlertPushApiDetails, //<%=EndpointFailureOnAlertPushApiDetails%>
        ExtractSplit, //<%=Extract.Split%>
        GlobalVariable, //<%=GlobalVariable%>
        /// <summary>
        /// The placeholder text is the same as ThresholdReportTimeIntervalCount below, so two
        /// members share one placeholder.
        /// </summary>
        HistoricalReportTimeintervalcount, //<%=ThresholdReportTimeIntervalCount%>
        HostIp, //<%=HostIp%>
        HostRequestAuthority, //<%=HostRequestAuthority%>
        HostRequestHost, //<%=HostRequestHost%>
        HostRequestPath, //<%=HostRequestPath%>
        HostRequestPathandQuery, //<%=HostRequestPathandQuery%>
        HostRequestQuery, //<%=HostRequestQuery%>
        /// <summary>
        /// This keyword takes arguments: an expression and a value inside the delimiters. It is not
        /// a plain value substitution.
        /// </summary>
        If, //<%=If(expression, value)%>
        /// <summary>
        /// These three members write AlertTriggerLevel placeholders, and the first has the same
        /// text as the AlertTriggerLevel member above.
        /// </summary>
        InitialNotificationlevel, //<%=AlertTriggerLevel%>
        InitialNotificationlevelId, //<%=AlertTriggerLevelId%>
        InitialNotificationlevelText, //<%=AlertTriggerLevelText%>
        InsightDataName, //<%=InsightDataName%>
        InsightDataSource, //<%=InsightDataSource%>
        InsightDataSourceId, //<%=InsightDataSourceId%>
        InsightDataType, //<%=InsightDataType%>
        InsightDataTypeId, //<%=InsightDataTypeId%>
        InsightIndicatorKey, //<%=InsightIndicatorKey%>
        InsightTracepointId, //<%=InsightTracepointId%>
        InsightTracepointKey, //<%=InsightTracepointKey%>
        /// <summary>
        /// Both this member and JsonPayLoad map to the same JsonPayload placeholder. Each keeps its
        /// own ordinal, so removing either one renumbers everything after it.
        /// </summary>
        JonPayload, //<%=JsonPayload%>
        JsonPayLoad, //<%=JsonPayload%>
        LinkDetails, //<%=LinkDetails%>
        MetricTypeId, //<%=MetricTypeId%>
        MetricTypeText, //<%=MetricTypeText%>
        MonitorType, //<%=MonitorType%>
        MonitorTypeId, //<%=MonitorTypeId%>
        /// <summary>
        /// The MostRecent prefix does not appear in the placeholder, which uses ActualRunTime.
        /// </summary>
        MostRecentActualRunTime, //<%=ActualRunTime%>
        MostRecentActualRunTimeDetails, //<%=ActualRunTime.Details%>
        MostRecentActualRunTimeEpoch, //<%=ActualRunTime.Epoch%>
        NodeActualRunTime, //<%=Node.ActualRunTime%>
        NodeBgpAsnPath, //<%=Node.BgpAsnPath%>
        NodeBgpCommunities, //<%=Node.BgpCommunities%>
        NodeBgpPrefix, //<%=Node.BgpPrefix%>
        NodeClientAddress, //<%=Node.ClientAddress%>
        NodeCounter, //<%=Node.Counter%>
        NodeCounterTriggered, //<%=Node.CounterTriggered%>
        NodeDetails, //<%=Node.Details%>
        NodedimensionKey, //<%=NodeDimensionKey%>
        NodeErrorKey, //<%=Node.ErrorKey%>
        NodeErrorvalue, //<%=Node.ErrorValue%>
        NodeHostsFailed, //<%=Node.HostsFailed%>
        NodeId, //<%=Node.Id%>
        NodeIsCritical, //<%=Node.IsCritical%>
        NodeMaxTriggered, //<%=Node.MaxTriggered%>
        NodeMean, //<%=Node.Mean%>
        NodeMeanTriggered, //<%=Node.MeanTriggered%>
        NodeMedianTriggered, //<%=Node.MedianTriggered%>
        NodeMinTriggered, //<%=Node.MinTriggered%>
        NodeName, //<%=Node.Name%>
        NodePageFailureErrorCode, //<%=Node.PageFailureErrorCode%>
        NodePageFailureErrorCodeDesc, //<%=Node.PageFailureErrorCodeDesc%>
        NodePageFailureExplanationTypeId, //<%=Node.PageFailureExplanationTypeId%>
        NodePageFailureHttpStatusCode, //<%=Node.PageFailureHttpStatusCode%>
        NodeReportInterval, //<%=Node.ReportInterval%>
        NodeServerAddress, //<%=Node.ServerAddress%>
        NodeSuspectObjectResponse, //<%=Node.SuspectObjectResponse%>
        NodeSuspectPageResponse, //<%=Node.SuspectPageResponse%>
        NodeSuspectUrl, //<%=Node.SuspectUrl%>
        NodeThresholdType, //<%=Node.ThresholdType%>
        NodeThresholdTypeId, //<%=Node.ThresholdTypeId%>
        NodeTrailingValue, //<%=Node.TrailingValue%>
        /// <summary>
        /// The placeholder spells "Transactionstep" with a lowercase "s", unlike the member name.
        /// </summary>
        NodeTransactionStepIndex, //<%=Node.TransactionstepIndex%>
        NodeTransactionStepName, //<%=Node.TransactionstepName%>
        NodeTriggervalue, //<%=Node.TriggerValue%>
        NodeWaterfallChartUrl, //<%=Node.WaterfallChart.Url%>
        NodeWorstHost, //<%=Node.WorstHost%>
        NodeWorstHostDetails, //<%=Node.WorstHost.Details%>
        NotificationLevel, //<%=NotificationLevel%>
        NotificationLevelId, //<%=NotificationLevelId%>
        NotificationLevelText, //<%=NotificationLevelText%>
        ObjectType, //<%=ObjectType%>
        ObjectTypeId, //<%=ObjectTypeId%>
        PerformanceChartUrl, //<%=PerformanceChart.Url%>
        PingAddress, //<%=PingAddress%>
        PingAsn, //<%=PingAsn%>
        PingBufferSize, //<%=PingBufferSize%>
        PingDuration, //<%=PingDuration%>
        PingFailureStatus, //<%=PingFailureStatus%>
        PingFromDebugPrimaryHost, //<%=PingFromDebugPrimaryHost%>
        PingHost, //<%=PingHost%>
        PingRoundTripTime, //<%=PingRoundTripTime%>
        PingRoundTripTimes, //<%=PingRoundTripTimes%>
        PlaybackSource, //<%=PlaybackSource%>
        PortalHost, //<%=PortalHost%>
        ProductId, //<%=ProductId%>
        ProductName, //<%=ProductName%>
        ReportDate, //<%=ReportDate'yyyy M d h:mm tt M%>
        ReportDateEpoch, //<%=ReportDate.Epoch%>
        ReportDateLocal, //<%=ReportDateLocal%>
        ReportDateLocalEpoch, //<%=ReportDateLocal%>
        ReportDateLocalTimezone, //<%=ReportDateLocal%>
        ReportDateUtc, //<%=ReportDateUtc%>
        ReportDateUtcEpoch, //<%=ReportDateUtc%>
        ReportTimeInterval, //<%=ReportTimeInterval%>
        ReportTimeIntervalId, //<%=ReportTimeIntervalId%>
        ScatterplotChartUrl, //<%=ScatterplotChart%>
        SmartboardUrl, //<%=SmartboardUrl%>
        /// <summary>
        /// This member is tied to the If keyword's placeholder form, so both belong to the same
        /// conditional template syntax.
        /// </summary>
        Switch, //<%=If/<%=Switch%>
        SyntheticLocationDetails, //<%=SyntheticLocation.Details%>
        SyntheticLocationDetailsSms, //<%=SyntheticLocation.Details.Sms%>
        TestDescription, //<%=TestDescription%>
        TestFolderId, //<%=TestFolderId%>
        TestId, //<%=TestId%>
        TestLabels, //<%=TestLabels%>
        TestLink, //<%=TestLink%>
        TestName, //<%=TestName%>
        TestPath, //<%=TestPath%>
        TestType, //<%=TestType%>
        TestTypeId, //<%=TestTypeId%>
        TestUrl, //<%=TestUrl%>
        TestVersion, //<%=TestVersion%>
        ThresholdReportTimeIntervalCount, //<%=ThresholdReportTimeIntervalCount%>
        Time, //<%=Time%>
        Timeday, //<%=Time.Day%>
        TimeEpoch, //<%=Time.Epoch%>
        Timeformat, //<%=Time'format%>
        TimeTrim, //<%=Time.Trim%>
        TracerouteAddress, //<%=TracerouteAddress
        TracerouteDuration, //<%=TracerouteDuration%>
        TracerouteErrorCode, //<%=TracerouteErrorCode%>
        TracerouteHops, //<%=TracerouteHops%>
        TracerouteHost, //<%=TracerouteHost
        TracerouteTimestamp, //<%=TracerouteTimestamp%>
        TransactionstepIndex, //<%=TransactionStepIndex%>
        TriggerOperatorType, //<%=TriggerOperatorType%>
        TriggerOperatorTypeId, //<%=TriggerOperatorTypeId%>
        TriggerRangeEnd, //<%=TriggerRangeEnd%>
        TriggerRangeStart, //<%=TriggerRangeStart%>
        /// <summary>
        /// The member name and the placeholder differ in spelling, so a lookup by name will not
        /// find the placeholder text.
        /// </summary>
        TriggerRegexNatch, //<%=TriggerRegexMatch%>
        WaterfallChartUrl, //<%=WaterfallChart%>
        XmlPayload, //<%=XmlPayload%>
        ZoneName, //<%=ZoneName%>
    }
}
