/*
 * Scheduler status codes, grouped by area in blocks of ten, so dividing a code by ten names its
 * block: TokenExpired 53 / 10 = 5, the token block. None at zero means no status, and Unknown at
 * 255 lies past every block.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableSchedulerStatusCode
    {
        None = 0,
        Unauthorized = 1,
        ServerInactive = 2,
        ActionInvalid = 3,

        RequestScheduledTestNotFound = 10,

        ResponseMissingId = 20,
        ResponseRedundant = 21,
        ResponseScheduledTestNotFound = 22,
        ResponseInstantTestNotFound = 23,
        ResponsePlaybackMissingId = 24,
        ResponsePlaybackInvalidData = 25,
        ResponsePlaybackMissingCache = 26,
        ResponsePlaybackNotCached = 27,
        ResponseFeoMissingCache = 28,

        /// <summary>
        /// This block fills all ten slots from 30 to 39, so another instant-test code would fall
        /// into the feeder block at 40.
        /// </summary>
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

        /// <summary>
        /// Blocks 80 and 90 hold no codes; license codes begin at 100.
        /// </summary>
        LicenseAccepted = 100,
        LicenseRejected = 101,
        LicenseNotReady = 102,
        LicenseMissingInputData = 103,
        LicenseMissingLicenseKey = 104,
        LicenseMissingMachineName = 105,
        LicenseMissingMACAddress = 106,

        TestQueueJobUnavailable = 110,

        /// <summary>
        /// The 120 block holds no codes; file codes begin at 130.
        /// </summary>
        FileIdInvalid = 130,
        FileIdNotFound = 131,
        FileChecksumInvalid = 132,
        FileChecksumNotMatch = 133,

        /// <summary>
        /// Unknown sits at 255, well above the highest block at 130.
        /// </summary>
        Unknown = 255
    }
}
