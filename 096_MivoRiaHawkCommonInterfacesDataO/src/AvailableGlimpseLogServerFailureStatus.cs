/*
 * Failure statuses for log server submissions, each with an explicit number from 0 to 47 plus
 * Unknown at 255, so reordering the lines changes no stored value; 48 is the lowest unused code.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseLogServerFailureStatus
    {
        None = 0,
        InactiveMachine = 1,
        NotInitialized = 2,
        NotEnabledForRealUserLogging = 3,
        NoData = 4,
        DataTooBig = 5,
        InvalidSite = 6,
        SiteTypeMismatch = 7,
        InvalidSecret = 8,
        NoRecord = 9,
        InvalidDivision = 10,
        InvalidLicense = 11,
        InvalidSonarUserId = 12,
        InactiveSonarDevice = 13,
        ExcludedBySyntheticTest = 14,
        ExcludedByBot = 15,
        WebNoReferrer = 16,
        FlexInvalidTimestampOverride = 17,
        SampleRateMismatch = 18,
        WebInvalidHost = 19,
        TooMuchData = 20,
        ExcludedByFilter = 21,
        FlexExpectedJsonDictionary = 22,
        FlexExpectedBodyData = 23,
        FlexXmlDataInvalid = 24,
        FlexXmlDataEmpty = 25,
        FlexDsvDataInvalid = 26,
        FlexNoRegexPattern = 27,
        FlexNoRegexExtractedData = 28,
        WebErrorInvalidStatusCode = 29,
        WebErrorInvalidErrorType  = 30,
        WebInvalidTimestampOverride = 31,
        EndpointInvalidScheduledTest = 32,
        InvalidPostData = 33,
        DeserializationError = 34,
        /// <summary>
        /// The desktop-app run starts here; 36–38 equal codes 1–3 of
        /// AvailableGlimpseEndpointDesktopAppErrorCode plus 35.
        /// </summary>
        EndpointDesktopAppNoData                     = 35,
        EndpointDesktopAppNprobeInputOutput          = 36,
        EndpointDesktopAppNprobeStorage              = 37,
        EndpointDesktopAppNprobeRequiredDataNotFound = 38,
        InvalidCpidHeader = 39,
        ServerShutdown = 40,
        InvalidSiteType = 41,
        InvalidSessionId = 42,
        InvalidUserId = 43,
        SessionReplayNotEnabled = 44,
        SessionReplayObjectStorageUploadFailure = 45,
        NetworkErrorLoggingInvalidReportType = 46,
        NetworkErrorLoggingAgeExceedsMaximum = 47,
        /// <summary>
        /// Setting Unknown to 255 leaves 48–254 free between the last named code and this one.
        /// </summary>
        Unknown = 255,
    }
}
