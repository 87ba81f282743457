/*
 * Lists test options by number; the values run consecutively from 0 to 62 with 15 skipped, and
 * some names are aliases that share a number with an earlier member.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// There is no Flags attribute and the values are not single bits, so they cannot be combined
    /// with |. For example, DnsExperienceCacheTopLevelDomain (1) | VerifyOnError (2) gives 3, which
    /// reads as DebugOnError.
    /// </summary>
    public enum AvailableTestFlag : ulong
    {
        /// <summary>
        /// None is 0, the enum's default, so an unset option field reads as None.
        /// </summary>
        None                              = 0UL ,
        DnsExperienceCacheTopLevelDomain  = 1UL ,
        VerifyOnError                     = 2UL ,
        DebugOnError                      = 3UL ,
        EnableHttp2                       = 4UL ,
        /// <summary>
        /// EnableSpdy shares 4 with EnableHttp2; either name parses to the same value, and ToString
        /// on 4 may return either name.
        /// </summary>
        EnableSpdy                        = 4UL , // old name
        PauseAlerts                       = 5UL ,
        CustomReports                     = 6UL ,
        CollectCookies                    = 7UL ,
        DebugOnErrorFirstChild            = 8UL ,
        CaptureHeaders                    = 9UL ,
        CaptureHeadersOnError             = 10UL,
        CaptureResponseContent            = 11UL,
        CaptureResponseContentOnError     = 12UL,
        CaptureSnapshotFilmStrip          = 13UL,
        CaptureSnapshotFinal              = 14UL,

        /// <summary>
        /// No member has the value 15, so a cast of 15 yields an unnamed value that ToString prints
        /// as a plain number.
        /// </summary>
        RunPageSpeed                      = 16UL,
        IgnoreSslErrors                   = 17UL,

        CaptureSnapshotFinalOnError       = 18UL,
        DnsHostNameBind                   = 19UL,
        DnsViaTcp                         = 20UL, 
        DnsNameServerId                   = 21UL,
        DnsNoRecursion                    = 22UL,
        HostCollection                    = 23UL,
        ContentZone                       = 24UL,
        StopOnDocumentComplete            = 25UL,
        DnsTryNextNameServerUponFailure   = 26UL,
        IgnoreResponseCodeFailures        = 27UL,
        CaptureHeadersOnErrorPage         = 28UL,
        CaptureResponseContentOnErrorPage = 29UL,
        CaptureSnapshotFinalOnErrorPage   = 30UL,
        DnsExperienceBiasTowardsBest      = 31UL,
        DisableParisTraceRoute            = 32UL,
        IgnoreRedirections                = 33UL,
        EnableAdblock                     = 34UL,
        StoreCaptureDataInCloud           = 35UL,
        SelfVersusThirdPartyZones         = 36UL,
        AllowTestSizeOverride             = 37UL,
        EnableWebSecurity                 = 38UL,
        StopOnDomContentLoaded            = 39UL,

        InitiatedFromApi                  = 40UL,
        InstantTestCharged                = 41UL,

        DisableCertificateRevocationCheck = 42UL,
        EnforceCertificatePinning         = 43UL,
        EnforcePublicKeyPinning           = 44UL,
        IgnoreNodeProxySetting            = 45UL,
        UseImplicitFtpsSslNegotiation     = 46UL,

        UploadCapturesToDataCenterCaptureServer = 47UL,
        EnableDnssec                            = 48UL,
        CaptureCertificate                      = 49UL,
        DiscoverPathMtu                         = 50UL, 
        AllowTracing                            = 51UL,
        IsContinuous                            = 52UL,
        EnableEcn                               = 53UL,
        EnableDscp                              = 54UL,
        IsAccEcn                                = 55UL,
        // flags the TestEng workflow checks (heartbeat and continuous ping tests)
        TestIpRequired                          = 56UL,
        PingEnabled                             = 57UL,
        DnsExperience                           = 58UL,
        DeepTrace                               = 59UL,
        ShowRequests                            = 60UL,
        // flags 076's capabilities read that have no counterpart above
        useHttp11                               = 61UL,
        customFilmstrip                         = 62UL,
        // the workflow's names for flags above
        Verify                                  = VerifyOnError,
        DebugOnErrorChild                       = DebugOnErrorFirstChild,
        IgnoreCertificateRevocation             = DisableCertificateRevocationCheck,
        IgnoreServerCertificate                 = IgnoreSslErrors,
        /// <summary>
        /// Connection and Response both equal DebugOnError (3), so three names map to one value,
        /// and a stored 3 cannot tell them apart.
        /// </summary>
        Connection                              = DebugOnError,
        Response                                = DebugOnError
    }
}
