namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Placeholder keywords with sample output, numbered implicitly in declaration order. The set
    /// is not the same as AvailableAlertApiReservedKeyword: this enum has extra members such as
    /// AlertGroupItemBitFlags, AlertName, AlertUuid, DashboardUrl and the InternetSonar, Tracing
    /// and WebPageTest entries. Because of this, the same ordinal names different keywords in the
    /// two enums. Several names also differ only in letter case from the other enum, such as HostIP
    /// against HostIp, TimeDay against Timeday and AlertSubtypeId against AlertSubTypeId. Mapping
    /// between the enums by name therefore needs a case-insensitive comparison, and numeric casts
    /// do not line up. Inserting a member anywhere but the end renumbers every member after it.
    /// </summary>
    public enum AvailableAlertReservedKeywordType
    {
        /// <summary><%=AcrossNodes.TrailingValue%> - Deprecated</summary>
        AcrossNodesTrailingValue,

        /// <summary><%=AcrossNodes.Value%> - Deprecated</summary>
        AcrossNodesValue,

        /// <summary><%=AlertCreateDateLocal'yyyy M d h:mm tt M%> (Ex: 2015 1 21 5:01 PM 1)</summary>
        AlertCreateDateLocal,

        /// <summary><%=AlertCreateDateLocal.epoch%> (Ex: (Ex: 1421852459))</summary>
        AlertCreateDateLocalEpoch,

        /// <summary><%=AlertCreateDateLocal.timezone%> (Ex: US/Eastern)</summary>
        AlertCreateDateLocalTimezone,

        /// <summary><%=AlertCreateDateUtc'yyyy M d h:mm tt M%> (Ex: 2015 1 21 5:01 PM 1)</summary>
        AlertCreateDateUtc,

        /// <summary><%=AlertCreateDateUtc.epoch%> (Ex: 1421852459) </summary>
        AlertCreateDateUtcEpoch,

        /// <summary><%=AlertDetectedTestRuns%> (Ex: 7 or 0)</summary>
        AlertDetectedTestRuns,

        /// <summary><%=AlertEmailUrlPath%></summary>
        AlertEmailUrlPath,

        /// <summary><%=AlertExpectedTestRuns%> (Ex: 100)</summary>
        AlertExpectedTestRuns,

        /// <summary><%=AlertFilterDetails%> </summary>
        AlertFilterDetails,

        /// <summary><%=Filters%></summary>
        AlertFilters,

        /// <summary><%=AlertGroupId%></summary>
        AlertGroupId,

        /// <summary><%=AlertGroupItemBitFlags%></summary>
        AlertGroupItemBitFlags,

        /// <summary><%=AlertGroupItemFilterType%> (Ex: Address, Any, Destination, Name)</summary>
        AlertGroupItemFilterType,

        /// <summary><%=AlertGroupItemFilterTypeId%></summary>
        AlertGroupItemFilterTypeId,

        /// <summary><%=AlertGroupItemFilterTypeValue%></summary>
        AlertGroupItemFilterTypeValue,

        /// <summary><%=AlertGroupItemId%> (Ex: 59460)</summary>
        AlertGroupItemId,

        /// <summary><%=AlertGroupItemName%></summary>
        AlertGroupItemName,

        /// <summary><%=AlertGroupItemStepType%> (Ex: 1), deprecated, please use AlertGroupItemStepTypeValue</summary>
        AlertGroupItemStepType,

        /// <summary><%=AlertGroupItemStepTypeId%> (Ex: 1), deprecated, please use AlertGroupItemStepTypeValue></summary>
        AlertGroupItemStepTypeId,

        /// <summary><%=AlertGroupItemStepTypeValue%> (Ex: TotalTime, DNSTime, SSLTime, FirstByte)</summary>
        AlertGroupItemStepTypeValue,

        /// <summary><%=AlertGroupName%> (Ex: 15238)</summary>
        AlertGroupName,

        /// <summary><%=AlertInitialTriggerDateLocal'yyyy M d h:mm tt M%> (Ex: 2015 1 21 5:01 PM 1)</summary>
        AlertInitialTriggerDateLocal,

        /// <summary><%=AlertInitialTriggerDateLocal.epoch%> (Ex: (Ex: 1421852459))</summary>
        AlertInitialTriggerDateLocalEpoch,

        /// <summary><%=AlertInitialTriggerDateUtc'yyyy M d h:mm tt M%> (Ex: 2015 1 21 5:01 PM 1)</summary>
        AlertInitialTriggerDateUtc,

        /// <summary><%=AlertInitialTriggerDateUtc.epoch%> (Ex: 1421852459) </summary>
        AlertInitialTriggerDateUtcEpoch,

        /// <summary><%=AlertInstructions%></summary>
        AlertInstructions,

        /// <summary><%=AlertName%></summary>
        AlertName,

        /// <summary><%=AlertName%></summary>
        AlertNameVoiceCall,

        /// <summary><%=AlertProcessingTimestampUtc'yyyy M d h:mm tt M%> (Ex: 2015 1 21 5:01 PM 1)</summary>
        AlertProcessingTimestampUtc,

        /// <summary><%=AlertProcessingTimestampUtc.epoch%> (Ex: (Ex: 1421852459))</summary>
        AlertProcessingTimestampUtcEpoch,

        /// <summary>e.g, Waiting to test Product Object Name. <%=AlertProductAndObjectNameVoiceCall%></summary>
        AlertProductAndObjectNameVoiceCall,

        /// <summary><%=AlertRemainingTestRuns%> (Ex: 50)</summary>
        AlertRemainingTestRuns,

        /// <summary><%=ScatterplotImage.Url%></summary>
        AlertScatterplotImageUrl,

        /// <summary><%=AlertSettingsKey%> (Ex: NodeTransaction)</summary>
        AlertSettingsKey,

        /// <summary><%=AlertStepDetails%> (Ex: 1</summary>
        AlertStepDetails,

        /// <summary><%=AlertSubtypeId%> (Ex: 0)</summary>
        AlertSubtypeId,

        /// <summary><%=AlertSubtypeText%> (Ex: Global Errors</summary>
        AlertSubtypeText,

        /// <summary><%=AlertThreshold%> (Ex: 2015 1 21 5:01 PM 1)</summary>
        AlertThreshold,

        /// <summary><%=AlertThresholdCritical%></summary>
        AlertThresholdCritical,

        /// <summary><%=AlertThresholdDetails%> </summary>
        AlertThresholdDetails,

        /// <summary><%=AlertThresholdLabel%> </summary>
        AlertThresholdLabel,

        /// <summary><%=AlertThresholdNodeToNodeCorrelation%></summary>
        AlertThresholdNodeToNodeCorrelation,

        /// <summary><%=AlertThreshold.Percentage%> (Ex: 25 or 0)  deprecated, please use AlertThreshold</summary>
        AlertThresholdPercentage,

        /// <summary><%=AlertThreshold.UniqueUsers%> (Ex: 100 or 0)  deprecated, please use AlertThreshold</summary>
        AlertThresholdUniqueUsers,

        /// <summary><%=AlertThreshold.UsesOrOperator%> (Ex: True or False)</summary>
        AlertThresholdUsesOrOperator,

        /// <summary><%=AlertTriggerConsecutiveRuns%> (Ex: 3)</summary>
        AlertTriggerConsecutiveRuns,

        /// <summary><%=AlertTriggerDetails%></summary>
        AlertTriggerDetails,

        /// <summary><%=AlertTriggerLevel%> (Ex: Suspect)</summary>
        AlertTriggerLevel,

        /// <summary><%=Trigger.Percentage%> (Ex: 25 or 0)</summary>
        AlertTriggerPercentage,

        /// <summary><%=Trigger.Total%> (Ex: 100)</summary>
        AlertTriggerTotal,

        /// <summary><%=Trigger.Type%> (Ex: Percentage)</summary>
        AlertTriggerType,

        /// <summary><%=Trigger.TypeId%> (Ex: 1)</summary>
        AlertTriggerTypeId,

        /// <summary><%=Trigger.UniqueUsers%> (Ex: 100 or 0)</summary>
        AlertTriggerUniqueUsers,

        /// <summary><%=AlertType%>  Ex: Interactive Test</summary>
        AlertType,

        /// <summary><%=AlertTypeId%>  Ex: 1</summary>
        AlertTypeId,

        /// <summary><%=AlertTypeName%>  Ex: AlertMessage</summary>
        AlertTypeName,

        /// <summary><%=AlertTypeText%>  Ex: Interactive Test</summary>
        AlertTypeText,

        /// <summary><%=AlertUuid%>  Ex: eb283b89-a356-4e36-acc0-81174c657cc2</summary>
        AlertUuid,

        /// <summary><%=AnalysisDetails%></summary>
        AnalysisDetails,

        /// <summary><%=AssociatedObjectId%>  Ex: 45211</summary>
        AssociatedObjectId,

        /// <summary><%=ClientId%>  Ex: 123</summary>
        ClientId,

        /// <summary><%=ClientName%>  Ex: Alert Priority Set</summary>
        ClientName,

        /// <summary> <%=ConsecutiveDetails%></summary>
        ConsecutiveDetails,

        /// <summary> <%=ConsecutiveValue%></summary>
        ConsecutiveValue,

        /// <summary> <%=ContentZoneName%></summary>
        ContentZoneName,

        /// <summary> <%=CustomTestDataName%></summary>
        CustomTestDataName,

        /// <summary> <%=CustomTestDataSource%></summary>
        CustomTestDataSource,

        /// <summary> <%=CustomTestDataType%></summary>
        CustomTestDataType,

        /// <summary><%=DashboardUrl%></summary>
        DashboardUrl,

        /// <summary><%=DataType%> (Ex: DNSTime or SSLTime)</summary>
        DataType,

        /// <summary><%=DataTypeId%> (Ex: 2 or 3)</summary>
        DataTypeId,

        /// <summary><%=DataTypeModifier%> (Ex: 2)</summary>
        DataTypeModifier,

        /// <summary><%=DiagnosticDetails%></summary>
        DiagnosticDetails,

        /// <summary><%=DimensionTypeId%> (Ex: 1)</summary>
        DimensionTypeId,

        /// <summary><%=DimensionTypeText%> (Ex: Interactive)</summary>
        DimensionTypeText,

        /// <summary><%=DisplayTestType%> (Ex: TracerouteTime)</summary>
        DisplayTestType,

        /// <summary><%=DisplayTestTypeId%> (Ex: 2)</summary>
        DisplayTestTypeId,

        /// <summary><%=DivisionId%> (Ex: 275)</summary>
        DivisionId,

        /// <summary><%=DivisionName%> (Ex: <%=DIVISIONWIDE%>)</summary>
        DivisionName,

        /// <summary><%=DivisionWideDetails%></summary>
        DivisionWideDetails,

        /// <summary><%=DnsGroups%></summary>
        DnsGroups,

        /// <summary><%=DnsQueries%></summary>
        DnsQueries,

        /// <summary><%=DnsQueryErrorMessage%></summary>
        DnsQueryErrorMessage,

        /// <summary><%=DnsQueryPing%></summary>
        DnsQueryPing,

        /// <summary><%=DnsQueryResponseTime%></summary>
        DnsQueryResponseTime,

        /// <summary><%=DnsQueryReturnCode%></summary>
        DnsQueryReturnCode,

        /// <summary><%=DnsQueryServerAddress%></summary>
        DnsQueryServerAddress,

        /// <summary><%=DnsQueryServerHostName%></summary>
        DnsQueryServerHostName,

        /// <summary><%=DnsQueryServerName%></summary>
        DnsQueryServerName,

        /// <summary><%=DnsQueryServerPort%></summary>
        DnsQueryServerPort,

        /// <summary><%=DnsQueryTraceroute%></summary>
        DnsQueryTraceroute,

        /// <summary><%=DnsQueryTypeId%></summary>
        DnsQueryTypeId,

        /// <summary><%=DnsResponseAddress%></summary>
        DnsResponseAddress,

        /// <summary><%=DnsResponseClassId%></summary>
        DnsResponseClassId,

        /// <summary><%=DnsResponseInfo%></summary>
        DnsResponseInfo,

        /// <summary><%=DnsResponseInnerResolveErrorCode%></summary>
        DnsResponseInnerResolveErrorCode,

        /// <summary><%=DnsResponseInnerResolveTime%></summary>
        DnsResponseInnerResolveTime,

        /// <summary><%=DnsResponseName%></summary>
        DnsResponseName,

        /// <summary><%=DnsResponses%></summary>
        DnsResponses,

        /// <summary><%=DnsResponseTtl%></summary>
        DnsResponseTtl,

        /// <summary><%=DnsResponseTypeId%></summary>
        DnsResponseTypeId,

        /// <summary><%=EndpointFailureOnAlertPushApiDetails%></summary>
        EndpointFailureOnAlertPushApiDetails,

        /// <summary><%=Extract.Split%></summary>
        ExtractSplit,

        /// <summary><%=GlobalVariable%></summary>
        GlobalVariable,

        /// <summary><%=ThresholdReportTimeIntervalCount%></summary>
        HistoricalReportTimeIntervalCount,

        /// <summary><%=HostIp%></summary>
        HostIP,

        /// <summary><%=HostRequestAuthority%></summary>
        HostRequestAuthority,

        /// <summary><%=HostRequestHost%></summary>
        HostRequestHost,

        /// <summary><%=HostRequestPath%></summary>
        HostRequestPath,

        /// <summary><%=HostRequestPathandQuery%></summary>
        HostRequestPathandQuery,

        /// <summary><%=HostRequestQuery%></summary>
        HostRequestQuery,

        /// <summary><%=If(expression, value)%></summary>
        If,

        /// <summary><%=AlertTriggerLevel%></summary>
        InitialNotificationLevel,

        /// <summary><%=AlertTriggerLevelId%></summary>
        InitialNotificationLevelId,

        /// <summary><%=AlertTriggerLevelText%></summary>
        InitialNotificationLevelText,

        /// <summary><%=InsightDataName%></summary>
        InsightDataName,

        /// <summary><%=InsightDataSource%></summary>
        InsightDataSource,

        /// <summary><%=InsightDataSourceId%></summary>
        InsightDataSourceId,

        /// <summary><%=InsightDataType%></summary>
        InsightDataType,

        /// <summary><%=InsightDataTypeId%></summary>
        InsightDataTypeId,

        /// <summary><%=InsightIndicatorKey%></summary>
        InsightIndicatorKey,

        /// <summary><%=InsightTracepointId%></summary>
        InsightTracepointId,

        /// <summary><%=InsightTracepointKey%></summary>
        InsightTracepointKey,

        /// <summary><%=InternetSonarAffectedCities%></summary>
        InternetSonarAffectedCities,

        /// <summary><%=InternetSonarAffectedCitiesNames%></summary>
        InternetSonarAffectedCitiesNames,

        /// <summary><%=InternetSonarAffectedNodes%></summary>
        InternetSonarAffectedNodes,

        /// <summary><%=InternetSonarAffectedNodesNames%></summary>
        InternetSonarAffectedNodesNames,

        /// <summary><%=InternetSonarOutageScore%></summary>
        InternetSonarOutageScore,

        /// <summary><%=InternetSonarRegion%></summary>
        InternetSonarRegion,

        /// <summary><%=InternetSonarRegionName%></summary>
        InternetSonarRegionName,
        /// <summary><%=JsonPayload%></summary>

        JonPayload,

        /// <summary><%=JsonPayload%></summary>
        JsonPayLoad,

        /// <summary><%=LinkDetails%></summary>
        LinkDetails,

        /// <summary><%=MetricTypeId%></summary>
        MetricTypeId,

        /// <summary><%=MetricTypeText%></summary>
        MetricTypeText,

        /// <summary><%=MonitorType%></summary>
        MonitorType,

        /// <summary><%=MonitorTypeId%></summary>
        MonitorTypeId,

        /// <summary><%=ActualRunTime%></summary>
        MostRecentActualRunTime,

        /// <summary><%=ActualRunTime.Details%></summary>
        MostRecentActualRunTimeDetails,

        /// <summary><%=ActualRunTime.Epoch%></summary>
        MostRecentActualRunTimeEpoch,

        /// <summary><%=Node.ActualRunTime%></summary>
        NodeActualRunTime,

        /// <summary><%=Node.BgpAsnPath%></summary>
        NodeBgpAsnPath,

        /// <summary><%=Node.BgpCommunities%></summary>
        NodeBgpCommunities,

        /// <summary><%=Node.BgpPrefix%></summary>
        NodeBgpPrefix,

        /// <summary><%=Node.ClientAddress%></summary>
        NodeClientAddress,

        /// <summary><%=Node.Counter%></summary>
        NodeCounter,

        /// <summary><%=Node.CounterTriggered%></summary>
        NodeCounterTriggered,

        /// <summary><%=Node.Details%></summary>
        NodeDetails,

        /// <summary><%=NodeDimensionKey%></summary>
        NodedimensionKey,

        /// <summary><%=Node.ErrorKey%></summary>
        NodeErrorKey,

        /// <summary><%=Node.ErrorValue%></summary>
        NodeErrorvalue,

        /// <summary><%=Node.HostsFailed%></summary>
        NodeHostsFailed,

        /// <summary><%=Node.Id%></summary>
        NodeId,

        /// <summary><%=Node.IsCritical%></summary>
        NodeIsCritical,

        /// <summary><%=Node.MaxTriggered%></summary>
        NodeMaxTriggered,

        /// <summary><%=Node.Mean%></summary>
        NodeMean,

        /// <summary><%=Node.MeanTriggered%></summary>
        NodeMeanTriggered,

        /// <summary><%=Node.MedianTriggered%></summary>
        NodeMedianTriggered,

        /// <summary><%=Node.MinTriggered%></summary>
        NodeMinTriggered,

        /// <summary><%=Node.Name%></summary>
        NodeName,

        /// <summary><%=Node.PageFailureErrorCode%></summary>
        NodePageFailureErrorCode,

        /// <summary><%=Node.PageFailureErrorCodeDesc%></summary>
        NodePageFailureErrorCodeDesc,

        /// <summary><%=Node.PageFailureExplanationTypeId%></summary>
        NodePageFailureExplanationTypeId,

        /// <summary><%=Node.PageFailureHttpStatusCode%></summary>
        NodePageFailureHttpStatusCode,

        /// <summary><%=Node.ReportInterval%></summary>
        NodeReportInterval,

        /// <summary><%=Node.ServerAddress%></summary>
        NodeServerAddress,

        /// <summary><%=Node.SuspectObjectResponse%></summary>
        NodeSuspectObjectResponse,

        /// <summary><%=Node.SuspectPageResponse%></summary>
        NodeSuspectPageResponse,

        /// <summary><%=Node.SuspectUrl%></summary>
        NodeSuspectUrl,

        /// <summary><%=Node.ThresholdType%></summary>
        NodeThresholdType,

        /// <summary><%=Node.ThresholdTypeId%></summary>
        NodeThresholdTypeId,

        /// <summary><%=Node.TrailingValue%></summary>
        NodeTrailingValue,

        /// <summary><%=Node.TransactionstepIndex%></summary>
        NodeTransactionStepIndex,

        /// <summary><%=Node.TransactionstepName%></summary>
        NodeTransactionStepName,

        /// <summary><%=Node.TriggerValue%></summary>
        NodeTriggervalue,

        /// <summary><%=Node.WaterfallChart.Url%></summary>
        NodeWaterfallChartUrl,

        /// <summary><%=Node.WorstHost%></summary>
        NodeWorstHost,

        /// <summary><%=Node.WorstHost.Details%></summary>
        NodeWorstHostDetails,

        /// <summary><%=NotificationGroupId%></summary>
        NotificationGroupId,

        /// <summary><%=NotificationLevel%></summary>
        NotificationLevel,

        /// <summary><%=NotificationLevelId%></summary>
        NotificationLevelId,

        /// <summary><%=NotificationLevelText%></summary>
        NotificationLevelText,

        /// <summary><%=ObjectId%></summary>
        ObjectId,

        /// <summary><%=ObjectType%> (Ex: DNS Monitor)</summary>
        ObjectType,

        /// <summary><%=ObjectTypeId%> (Ex: 2)</summary>
        ObjectTypeId,

        /// <summary><%=ObjectTypeName%></summary>
        ObjectTypeName,

        /// <summary><%=PerformanceChart.Url%></summary>
        PerformanceChartUrl,

        /// <summary><%=PingAddress%></summary>
        PingAddress,

        /// <summary><%=PingAsn%></summary>
        PingAsn,

        /// <summary><%=PingBufferSize%></summary>
        PingBufferSize,

        /// <summary><%=PingDuration%></summary>
        PingDuration,

        /// <summary><%=PingFailureStatus%></summary>
        PingFailureStatus,

        /// <summary><%=PingFromDebugPrimaryHost%></summary>
        PingFromDebugPrimaryHost,

        /// <summary><%=PingHost%></summary>
        PingHost,

        /// <summary><%=PingRoundTripTime%></summary>
        PingRoundTripTime,

        /// <summary><%=PingRoundTripTimes%></summary>
        PingRoundTripTimes,

        /// <summary><%=PlaybackSource%></summary>
        PlaybackSource,

        /// <summary><%=PortalHost%></summary>
        PortalHost,

        /// <summary><%=ProductId%> (Ex: 10)</summary>
        ProductId,

        /// <summary><%=ProductName%> (Ex: <%=DNS Monitoring)</summary>
        ProductName,

        /// <summary><%=RelatedServiceOutageDetails%></summary>
        RelatedServiceOutageDetails,

        /// <summary><%=ReportDate'yyyy M d h:mm tt M%> (Ex: 2015 1 22 8:20 AM 3)</summary>
        ReportDate,

        /// <summary><%=ReportDate.Epoch%> (Ex: 1421932800) </summary>
        ReportDateEpoch,

        /// <summary><%=ReportDateLocal%> (Ex: 2017 8 14 2:24 PM 1) </summary>
        ReportDateLocal,

        /// <summary><%=ReportDateLocalEpoch%> (Ex: 1502734940) </summary>
        ReportDateLocalEpoch,

        /// <summary><%=ReportDateLocalTimezone%> (Ex: America/New_York) </summary>
        ReportDateLocalTimezone,

        /// <summary><%=ReportDateUtc%> (Ex: 2017 8 14 6:24 PM 1) </summary>
        ReportDateUtc,

        /// <summary><%=ReportDateUtcEpoch%> (Ex: 1502735040) </summary>
        ReportDateUtcEpoch,

        /// <summary><%=ReportTimeInterval%> (Ex: 3)</summary>
        ReportTimeInterval,

        /// <summary><%=ReportTimeIntervalId%> (Ex: 2)</summary>
        ReportTimeIntervalId,

        /// <summary><%=ScatterplotChart%></summary>
        ScatterplotChartUrl,

        /// <summary><%=SmartboardUrl%></summary>
        SmartboardUrl,

        /// <summary><%=If/<%=Switch%></summary>
        Switch,

        /// <summary><%=SyntheticLocation.Details%></summary>
        SyntheticLocationDetails,

        /// <summary><%=SyntheticLocation.Details.Sms%></summary>
        SyntheticLocationDetailsSms,

        /// <summary><%=TestDescription%></summary>
        TestDescription,

        /// <summary><%=TestFolderId%></summary>
        TestFolderId,

        /// <summary><%=TestId%></summary>
        TestId,

        /// <summary><%=TestLabels%></summary>
        TestLabels,

        /// <summary><%=TestLink%></summary>
        TestLink,

        /// <summary><%=TestName%></summary>
        TestName,

        /// <summary><%=TestPath%> (Ex: Agents/Less developed regions/Middle East/Afghanistan/Herat)</summary>
        TestPath,

        /// <summary><%=TestType%> (Ex: Interactive)</summary>
        TestType,

        /// <summary><%=TestTypeId%> (Ex: 2)</summary>
        TestTypeId,

        /// <summary><%=TestUrl%></summary>
        TestUrl,

        /// <summary><%=TestVersion%></summary>
        TestVersion,

        /// <summary><%=ThresholdReportTimeIntervalCount%></summary>
        ThresholdReportTimeIntervalCount,

        /// <summary><%=Time%> (Ex: 5:20 PM)</summary>
        Time,

        /// <summary><%=Time.Day%> (Ex: Sunday)</summary>
        TimeDay,

        /// <summary><%=Time.Epoch%> (Ex: Time)</summary>
        TimeEpoch,

        /// <summary><%=Time'format%> (Ex: 5:20 PM)</summary>
        TimeFormat,

        /// <summary><%=Time.Trim%> (Ex: 5:20 PM UTC)</summary>
        TimeTrim,

        /// <summary><%=TracerouteAddress</summary>
        TracerouteAddress,

        /// <summary><%=TracerouteDuration%></summary>
        TracerouteDuration,

        /// <summary><%=TracerouteErrorCode%></summary>
        TracerouteErrorCode,

        /// <summary><%=TracerouteHops%></summary>
        TracerouteHops,

        /// <summary><%=TracerouteHost</summary>
        TracerouteHost,

        /// <summary><%=TracerouteTimestamp%></summary>
        TracerouteTimestamp,

        /// <summary><%=TracingServiceName%></summary>
        TracingServiceName,

        /// <summary><%=TracingSystemId%></summary>
        TracingSystemId,

        /// <summary><%=TracingSystemName%></summary>
        TracingSystemName,

        /// <summary><%=TransactionStepIndex%></summary>
        TransactionStepIndex,

        /// <summary><%=TriggerOperatorType%></summary>
        TriggerOperatorType,

        /// <summary><%=TriggerOperatorTypeId%></summary>
        TriggerOperatorTypeId,

        /// <summary><%=TriggerRangeEnd%></summary>
        TriggerRangeEnd,

        /// <summary><%=TriggerRangeStart%></summary>
        TriggerRangeStart,

        /// <summary><%=TriggerRegexMatch%></summary>
        TriggerRegexMatch,

        /// <summary><%=WaterfallChart%></summary>
        WaterfallChartUrl,

        /// <summary><%=WebPageTestDeviceId%></summary>
        WebPageTestDeviceId,

        /// <summary><%=WebPageTestDeviceType%></summary>
        WebPageTestDeviceType,

        /// <summary><%=WebPageTestConnectionType%></summary>
        WebPageTestConnectionType,

        /// <summary><%=WebPageTestBrowserType%></summary>
        WebPageTestBrowserType,

        /// <summary><%=WebPageTestWaterfallId%></summary>
        WebPageTestWaterfallId,

        /// <summary><%=WebPageTestDetails%></summary>
        WebPageTestDetails,

        /// <summary><%=XmlPayload%></summary>
        XmlPayload,

        /// <summary><%=ZoneName%></summary>
        ZoneName,
    }
}
