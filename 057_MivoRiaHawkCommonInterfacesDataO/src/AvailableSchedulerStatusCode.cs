namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Codes are grouped by tens: 1 to 4 general, 10s request, 20s response, 30s instant test, 40s
    /// feeder, 50s token, 60s configuration, 70s synchronization, 80 node-to-node, 100s license,
    /// 110 queue, 130s file, 150 to 165 BGP.
    /// </summary>
    public enum AvailableSchedulerStatusCode
    {
        None = 0,
        Unauthorized = 1,
        ServerInactive = 2,
        ActionInvalid = 3,
        ServerShutdown = 4,
        RequestScheduledTestNotFound = 10,
        ResponseScheduledNoTestData = 11,
        ResponseCorruptScheduleServerResponseData = 12,
        RequestIsForBackupInstance = 13,
        ResponseMissingId = 20,
        ResponseRedundant = 21,
        ResponseScheduledTestNotFound = 22,
        ResponseInstantTestNotFound = 23,
        ResponsePlaybackMissingId = 24,
        ResponsePlaybackInvalidData = 25,
        ResponsePlaybackMissingCache = 26,
        ResponsePlaybackNotCached = 27,
        ResponseFeoMissingCache = 28,
        InstantTestFullQueue = 30,
        InstantTestMissingNodeAssignment = 31,
        InstantTestUnauthorized = 32,
        InstantTestInvalidDivision = 33,
        InstantTestMissingData = 34,
        InstantTestNoMatchingMonitorSet = 35,
        InstantTestIdAlreadyInUse = 36,
        InstantTestInvalidNodeAssignment = 37,
        InstantTestIdInvalid = 38,
        InstantTestNotAllowed = 39,
        FeederInvalidType = 40,
        FeederInvalidChangeDate = 41,
        FeederNoData = 42,
        TokenNotSet = 50,
        TokenInvalid = 51,
        TokenTooMany = 52,
        TokenExpired = 53,
        TokenNew = 54,
        TokenNewReplacement = 55,
        ConfigurationNotReady = 60,
        ConfigurationNodeInvalid = 61,
        ConfigurationNodeLackingMonitorSets = 62,
        ConfigurationNodeMachineLackingMonitorSets = 63,
        SynchronizationUnauthorized = 70,
        SynchronizationCrossPopulationMismatch = 71,
        SynchronizationMissingData = 72,
        SynchronizationMissingSiblings = 73,
        InstantNodeToNodeTestHasNoAllowedNodes = 80,
        /// <summary>
        /// LicenseAccepted is a success outcome inside the status codes, not an error.
        /// </summary>
        LicenseAccepted = 100,
        LicenseRejected = 101,
        LicenseNotReady = 102,
        LicenseMissingInputData = 103,
        LicenseMissingLicenseKey = 104,
        LicenseMissingMachineName = 105,
        LicenseMissingMACAddress = 106,
        TestQueueJobUnavailable = 110,
        FileIdInvalid = 130,
        FileIdNotFound = 131,
        FileChecksumInvalid = 132,
        FileChecksumNotMatch = 133,
        BgpNotReady = 150,
        BgpMissingInputData = 151,
        BgpMissingMachineName = 152,
        BgpPullTestsNoChange = 153,
        BgpPushMissingReportWindow = 154,
        BgpPushInvalidReportWindow = 155,
        BgpPushMissingValidPeers = 156,
        BgpPushFullStateOnlyMissingTests = 157,
        BgpPushNoUpdates = 158,
        BgpPushFullStateNotPermitted = 159,
        BgpPushPayloadTooBig = 160,
        BgpPushRISLiveNotPermitted = 161,
        BgpRaiVersionTooOld = 162,
        BgpInvalidInputData = 163,
        BgpPullMissingClientAsns = 164,
        BgpPullPeerBadMD5Password = 165,

        /// <summary>
        /// Unknown is 255; new codes must stay below it to keep this value unique.
        /// </summary>
        Unknown = 255
    }
}
