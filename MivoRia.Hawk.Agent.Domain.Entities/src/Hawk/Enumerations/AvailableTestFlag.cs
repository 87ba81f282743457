/*
 * Test option codes, numbered in sequence rather than as bits, so each member is one code and
 * members cannot be OR-combined; DebugOnError is 3, not a bit. The capture options come in
 * families with plain, on-error and on-error-page forms.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableTestFlag
    {
        None = 0,
        DnsExperienceCacheTopLevelDomain = 1,
        VerifyOnError = 2,
        DebugOnError = 3,
        EnableSpdy = 4,
        PauseAlerts = 5,
        CustomReports = 6,

        CollectCookies = 7,
        DebugOnErrorFirstChild = 8,

        CaptureHeaders = 9,
        CaptureHeadersOnError = 10,
        CaptureResponseContent = 11,
        CaptureResponseContentOnError = 12,
        CaptureSnapshotFilmStrip = 13,
        CaptureSnapshotFinal = 14,
        /// <summary>
        /// No member has the value 15; RunPageSpeed follows CaptureSnapshotFinal at 14.
        /// </summary>
        RunPageSpeed = 16,
        IgnoreSslErrors = 17,
        CaptureSnapshotFinalOnError = 18,
        DnsHostNameBind = 19,
        DnsViaTcp = 20,
        DnsNameServerId = 21,
        DnsNoRecursion = 22,
        HostCollection = 23,
        ContentZone = 24,
        StopOnDocumentComplete = 25,
        DnsTryNextNameServerUponFailure = 26,
        IgnoreResponseCodeFailures = 27,
        /// <summary>
        /// The on-error-page forms, 28 to 30, are numbered apart from their families:
        /// CaptureHeaders is 9, CaptureHeadersOnError 10 and CaptureHeadersOnErrorPage 28.
        /// </summary>
        CaptureHeadersOnErrorPage = 28,
        CaptureResponseContentOnErrorPage = 29,
        CaptureSnapshotFinalOnErrorPage = 30,
        DnsExperienceBiasTowardsBest = 31,
        DisableParisTraceRoute = 32,
        IgnoreRedirections = 33,
        EnableAdblock = 34,
        StoreCaptureDataInCloud = 35,
        SelfVersusThirdPartyZones = 36,
        AllowTestSizeOverride = 37,
        EnableWebSecurity = 38,
        StopOnDomContentLoaded = 39,
        InitiatedFromApi = 40,
        InstantTestCharged = 41,
        DisableCertificateRevocationCheck = 42,
        EnforceCertificatePinning = 43,
        EnforcePublicKeyPinning = 44,
    }
}
