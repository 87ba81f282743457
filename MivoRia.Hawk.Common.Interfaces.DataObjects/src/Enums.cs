/*
 * Defines the numeric codes shared across the program: languages, account levels, FTP and IMAP
 * flags and errors, GeoIP options, Glimpse site, report, breakdown and dimension settings, HTTP,
 * insight, monitor, internet service, incident, license and reporting values. There are no methods
 * or shared state; the types relate only through their numbers. Several enums use one name with
 * different numbers, so casting a value from one enum to another by its integer changes its
 * meaning. Types marked [Flags] are bit sets combined with |, while the others hold one value at a
 * time.
 */
#region

using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
// ReSharper disable InconsistentNaming

#endregion

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    #region 'Common'

    /// <summary>
    /// English is 0, so a default-initialized field of this type reads as English.
    /// </summary>
    public enum AvailableLanguage: int
    {
        /// <summary>
        /// English
        /// </summary>
        English = 0,

        /// <summary>
        /// Japanese
        /// </summary>
        Japanese = 1,

        /// <summary>
        /// German
        /// </summary>
        German = 2,
    }

    /// <summary>
    /// Values are explicit and not contiguous. No member has 0, so default(AvailableLevelType) is
    /// an unnamed value for which Enum.IsDefined returns false. Division carries 18, the same
    /// number as AvailableHeaderConfigurationLevelType.Division.
    /// </summary>
    public enum AvailableLevelType: int
    {
        System = 5,

        Reseller = 16,

        Client = 17,

        Division = 18
    }

    #endregion

    #region 'Ftp'

    /// <summary>
    /// Implicit numbering is followed by hand-set values, so several names share one number:
    /// Anonymous and PasvActive are 1, UsePassive, Passive and PasvPassive are 2, DownloadFile and
    /// BinaryTransferMode are 4, IsFtpUploadTypeFileBased and ListCommand are 8, UploadGenerated
    /// and DownloadCommand are 16, and UploadTest and UploadCommand are 32. A switch cannot list
    /// two names with the same value as separate case labels, and ToString on a shared value may
    /// print either name.
    /// </summary>
    public enum AvailableFtpTestFlag: int
    {
        None = 0,
        /// <summary>
        /// Numbering continues implicitly from None: Anonymous 1, UsePassive 2, GetFileSize 3,
        /// DownloadFile 4, UploadFile 5, DeleteFile 6. Inserting a member here would shift all of
        /// these.
        /// </summary>
        Anonymous,
        UsePassive,
        GetFileSize,
        DownloadFile,
        UploadFile,
        DeleteFile,
        // members the BackEndDataObjects code (022/084) uses
        IsFtpUploadTypeFileBased = 8,
        UploadGenerated = 16,
        UploadTest = 32,
        // names used by the Hawk synthetic library (009)
        Passive = UsePassive,
        // names used by the Hawk synthetic library (009)
        PasvActive = 0x01, PasvPassive = 0x02, BinaryTransferMode = 0x04, ListCommand = 0x08, DownloadCommand = 0x10,
        UploadCommand = 0x20
    }

    /// <summary>
    /// Stored as a byte, so every value must lie between 0 and 255, with Unknown at the top. The
    /// sectioned members start each group at a fixed number (upload 10, file size 20, download 30,
    /// delete 40, other 51 and 58). The later explicit members fill the unused numbers between the
    /// groups and then run from 77 to 104, without colliding with any sectioned value.
    /// </summary>
    public enum AvailableFtpErrorCode: byte
    {
        None = 0,

        #region Input validation issues

        /// <summary>
        /// Implicit numbering gives InvalidUrl 1 and NoFilenameSpecified 2. The connection group
        /// continues from UnresolvedHost 3 to ServiceNotAvailable 7.
        /// </summary>
        InvalidUrl,
        NoFilenameSpecified,

        #endregion

        #region Connection/Login issues

        UnresolvedHost,
        ConnectionFailure,
        NotLoggedIn,
        ServiceTemporarilyNotAvailable,
        ServiceNotAvailable,

        #endregion

        #region Upload File issues

        /// <summary>
        /// UploadFilePathNotFound and UploadFilenameNotAllowed take 11 and 12 implicitly. The
        /// restart at UploadFileUnavailableOrBusy = 14 leaves 13 free, and
        /// AppendNoSuchFileOrDirectory takes 13 further down.
        /// </summary>
        UploadFileConnectionClosed = 10,
        UploadFilePathNotFound,
        UploadFilenameNotAllowed,
        UploadFileUnavailableOrBusy = 14,
        UploadFileInsufficientDiskSpace,
        UploadFileOther,

        #endregion

        #region Get File Size issues

        GetFileSizeConnectionClosed = 20,
        GetFileSizePathNotFound,
        GetFileSizeFileUnavailable,
        GetFileSizeOther,

        #endregion

        #region Download File issues

        /// <summary>
        /// This group runs from 30 to 35, so the later explicit DnsLookupFailed starts at 36.
        /// </summary>
        DownloadFileConnectionClosed = 30,
        DownloadFilePathNotFound,
        DownloadFileUnavailable,
        DownloadFileUnavailableOrBusy,
        DownloadFileTooMuchData,
        DownloadFileOther,

        #endregion

        #region Delete File issues

        DeleteFileConnectionClosed = 40,
        DeleteFileUnavailable,
        DeleteFileUnavailableOrBusy,
        DeleteFileOther,

        #endregion

        #region 'Other' issues

        /// <summary>
        /// This group takes 51–54, and OtherAddressFailure and TestTimeout take 58–59.
        /// OtherContentCompareRegexFailure = 53 and OtherAddressFailure = 58 are the same numbers
        /// AvailableIMapErrorCode gives those names.
        /// </summary>
        OtherContentCompareFileFailure = 51,
        OtherContentComparePreviousFailure,
        OtherContentCompareRegexFailure,
        OtherContentSizeTestUrlFailure,

        OtherAddressFailure = 58,
        TestTimeout,

        #endregion

        /// <summary>
        /// A member added after this line without an initializer would get 256. That does not fit
        /// the byte base type and fails to compile, so every following member has an explicit
        /// number or names another member.
        /// </summary>
        Unknown = 255,
        // members the BackEndDataObjects code (022/084) uses
        AppendAccessDenied = 8,
        AppendFailed = 9,
        AppendNoSuchFileOrDirectory = 13,
        ContentDoesNotMatch = 17,
        ContentMatchFailure = 18,
        ContentMatchNotFound = 19,
        ContentMinimumFailure = 24,
        CouldNotCreateConnectionStreams = 25,
        DeleteFileAccessDenied = 26,
        DeleteFileFailed = 27,
        DeleteFileNoSuchFileOrDirectory = 28,
        DeleteFileUnknown = 29,
        DnsLookupFailed = 36,
        ErrorConnection = 37,
        FtpLoginAccessDenied = 38,
        FtpLoginNoSuchUsr = 39,
        FtpLoginPasswordInvalid = 44,
        FtpLoginUnknown = 45,
        ObjectContentSystemError = 46,
        PageContentBufferTooLarge = 47,
        PageContentBufferTooSmall = 48,
        PageContentDoesNotMatch = 49,
        PageContentStreamCorrupt = 50,
        PageContentStreamRead = 55,
        SecurityHandshakeFailed = 56,
        SizeAccessDenied = 57,
        SizeFailed = 60,
        SizeNoSuchFileOrDirectory = 61,
        SizeUnknown = 62,
        StorAccessDenied = 63,
        StorFailed = 64,
        StorNoSuchFileOrDirectory = 65,
        TcpConnectionMode = 66,
        TcpConnectionRefused = 67,
        TcpTimeOut = 68,
        TcpUnknown = 69,
        TransferAccessDenied = 70,
        TransferFailed = 71,
        TransferNoSuchFileOrDirectory = 72,
        TransferPassiveTryinInterrupted = 73,
        TransferPipeFailed = 74,
        TransferUnknown = 75,
        UserInitiated = 76,
        // names used by the Hawk synthetic library (009)
        ConnectionFailed = ConnectionFailure, DeleteFileBusy = DeleteFileUnavailableOrBusy,
        /// <summary>
        /// Each alias takes the number of the member it names: DeleteFileGenericFailure is
        /// DeleteFileOther (43) and Success is None (0). A value read back from a byte may print
        /// under either name, and both names match the same case label.
        /// </summary>
        DeleteFileGenericFailure = DeleteFileOther, DeleteFileInvalidFile = DeleteFileUnavailable,
        DownloadFileBusy = DownloadFileUnavailableOrBusy, DownloadFileExceededMaxBytes = DownloadFileTooMuchData,
        DownloadFileGenericFailure = DownloadFileOther, DownloadFileInvalidFile = DownloadFileUnavailable,
        GetFileSizeGenericFailure = GetFileSizeOther, GetFileSizeInvalidFile = GetFileSizeFileUnavailable,
        PathMissing = NoFilenameSpecified, ScriptRuntimeError = 77,
        SftpPathNotFoundDownloadFile = DownloadFilePathNotFound, SftpPathNotFoundGetFileSize = GetFileSizePathNotFound,
        SftpPathNotFoundUploadFile = UploadFilePathNotFound, Success = None, UnhandledException = Unknown,
        UnknownError = Unknown, UploadFileGenericFailure = UploadFileOther,
        UploadFileIllegalFileName = UploadFilenameNotAllowed, UploadFileInvalidFile = UploadFileUnavailableOrBusy,
        UploadFileTooLarge = UploadFileInsufficientDiskSpace,
        /// <summary>
        /// These continue after ScriptRuntimeError = 77 up to UploadTimeOut = 104. They are
        /// distinct from similarly named earlier members: DownloadFileNotFound is 87, not
        /// DownloadFilePathNotFound (31), and UploadFileUnavailable is 102, not
        /// UploadFileUnavailableOrBusy (14).
        /// </summary>
        AuthenticationFailure = 78,
        ConnectionTimeOut = 79,
        DNSResolutionFailure = 80,
        DeleteConnectionFailure = 81,
        DeleteFailure = 82,
        DeleteFileNotAllowed = 83,
        DeleteFileNotFound = 84,
        DownloadConnectionFailure = 85,
        DownloadFailure = 86,
        DownloadFileNotFound = 87,
        DownloadSizeTooBig = 88,
        DownloadTimeOut = 89,
        FileSizeConnectionFailure = 90,
        FileSizeFailure = 91,
        FileSizeFileNotFound = 92,
        FileSizeFileUnavailable = 93,
        FileSizeTimeOut = 94,
        InvalidArguments = 95,
        /// <summary>
        /// NoError is 96, which is not None or its alias Success (both 0), so a test against None
        /// does not match NoError.
        /// </summary>
        NoError = 96,
        NotClassified = 97,
        UploadAccessDeniedOrFileUnavailable = 98,
        UploadConnectionFailure = 99,
        UploadFailure = 100,
        UploadFileNotFound = 101,
        UploadFileUnavailable = 102,
        UploadStorageQuota = 103,
        UploadTimeOut = 104
    }
    #endregion

    #region 'GeoIp'

    /// <summary>
    /// Default is 0 and None is 8, so an unset value reads as Default rather than None. Default
    /// through AgentMaxMind are numbered implicitly 0–5, and the explicit members continue from 6
    /// to 13.
    /// </summary>
    public enum AvailableGeoIpLookupOptions: int
    {
        Default = 0,
        AgentGeoIp,
        AgentGeoIpMaxMind,
        GeoIpAlwaysNoFallBack,
        GeoIpAlwaysMaxMind,
        AgentMaxMind,
        // members the BackEndDataObjects code (022/084) uses
        All = 6,
        CITY_COUNTRY_STATE_ASN = 7,
        None = 8,
        PrimaryGeoSecondaryNetwork = 9,
        PrimaryNetworkSecondaryGeo = 10,
        PrimarySecondaryGeo = 11,
        SecondaryGeoPrimaryNetwork = 12,
        SecondaryPrimaryGeo = 13
    }

    #endregion

    #region 'Glimpse'

    /// <summary>
    /// Each named member owns one bit, from AsnStorage at bit 0 to HasHardLimitBeenReached at bit
    /// 13. Packages are combined with | and tested with &amp;; for example AsnStorage | CityStorage
    /// | IspStorage is 1 + 2 + 4 = 7. Each Display name is looked up as a static property of
    /// LocalizedStrings and need not match the member: OrganizationStorage uses "Company".
    /// AjaxStorage, SiteSpecificPageViewAllocation, HasHardLimit and HasHardLimitBeenReached carry
    /// no Display attribute.
    /// </summary>
    [Flags]
    public enum AvailableGlimpseSitePackageBitFlags : int
    {
        None = 0,

        [Display(Name = "Asn", ResourceType = typeof(LocalizedStrings))]
        AsnStorage = 1,
        [Display(Name = "City", ResourceType = typeof(LocalizedStrings))]
        CityStorage = 1 << 1,
        [Display(Name = "ISP", ResourceType = typeof(LocalizedStrings))]
        IspStorage = 1 << 2,
        [Display(Name = "PageUrl", ResourceType = typeof(LocalizedStrings))]
        PageUrlStorage = 1 << 3,
        [Display(Name = "Tracepoint", ResourceType = typeof(LocalizedStrings))]
        TracepointStorage = 1 << 4,
        [Display(Name = "Domain", ResourceType = typeof(LocalizedStrings))]
        DomainStorage = 1 << 5,
        [Display(Name = "Company", ResourceType = typeof(LocalizedStrings))]
        OrganizationStorage = 1 << 6,

        [Display(Name = "OutageAnalyzer", ResourceType = typeof(LocalizedStrings))]
        OutageAnalyzer = 1 << 7,

        [Display(Name = "Provider", ResourceType = typeof(LocalizedStrings))]
        ProviderStorage = 1 << 8,

        AjaxStorage = 1 << 9,

        SiteSpecificPageViewAllocation = 1 << 10,

        /// <summary>
        /// This is bit 11 here, but SessionReplayEnabled in AvailableGlimpseSiteBitFlags is bit 15,
        /// so the two cannot be exchanged by number.
        /// </summary>
        [Display(Name = "SessionReplay", ResourceType = typeof(LocalizedStrings))]
        SessionReplayEnabled = 1 << 11,

        HasHardLimit = 1 << 12,

        HasHardLimitBeenReached = 1 << 13,
    }

    /// <summary>
    /// Numbering starts at Content = 1 and runs implicitly to Engagement = 6. No member has 0, so
    /// an unset field is an unnamed value.
    /// </summary>
    public enum AvailableGlimpseDataViewCategory: int
    {
        Content = 1,
        Network,
        Client,
        Tracepoint,
        Histogram,
        Engagement,
    }

    /// <summary>
    /// The Nprobe errors take 1–5 here. In AvailableGlimpseLogServerFailureStatus the matching
    /// desktop app entries sit at 36–38, so converting between the two needs an explicit mapping.
    /// </summary>
    public enum AvailableGlimpseEndpointDesktopAppErrorCode: int
    {
        None = 0,
        NprobeInputOutputError,
        NprobeStorageError,
        NprobeRequiredDataNotFoundError,
        NprobeAuthenticationError,
        NprobeParsingError
    }

    /// <summary>
    /// Groups start at fixed numbers: input checks 1–7, site and division checks 10–13, usage
    /// limits 20–21, service-side problems 100–106, and Unknown 255. A member added at the end of a
    /// group leaves the other groups' numbers unchanged until it reaches the next group's start.
    /// </summary>
    public enum AvailableGlimpseEndpointInstantTestError: int
    {
        None = 0,
        #region input validation issues
        NoData = 1,
        NoUniqueId,
        NoSiteId,
        NoUrl,
        NoValidMonitorTypes,
        NoTargetedDevices,
        NoTargetedDevicesValid,
        #endregion
        #region site/division validation issues
        InvalidSiteInactive = 10,
        InvalidSiteNonSonar,
        InvalidSiteNonInstantTest,
        InvalidDivisionInactive,
        #endregion
        #region tracking/limits issues
        InstantTestAlreadyInUse = 20,
        TooManyInstantTestsPerSite,
        #endregion

        #region Service-end Issues

        /// <summary>
        /// Implicit numbering runs from NotInitializedProperly 100 to InvalidResponseData 106, with
        /// ConnectionFailure at 104.
        /// </summary>
        NotInitializedProperly = 100,
        InactiveMachine,
        InvalidRequesterMachine,
        DataTooBig,

        ConnectionFailure,
        ResponseFailure,
        InvalidResponseData,

        #endregion

        Unknown = 255,
    }

    /// <summary>
    /// Byte-sized; Start through Finish take 1–6 implicitly. A member inserted after Finish without
    /// a value would also get 7 and silently become an alias of NoGlimpseEvent.
    /// </summary>
    public enum AvailableGlimpseEventDurationStatus: byte
    {

        None = 0,
        /// <summary>Start of new Event.</summary>
        Start,
        /// <summary>Continuation of existing Event.  This value should be used when transmitting a packet of events that includes Start statuses captured very recently.</summary>
        Continue,
        /// <summary>Part of existing Event marked as paused.</summary>
        Pause,
        /// <summary>Continuation of existing Event, explicity marked.</summary>
        Resume,
        /// <summary>Cancellation of existing Event.</summary>
        Cancel,
        /// <summary>Completion of existing Event.</summary>
        Finish,
        // members the BackEndDataObjects code (022/084) uses
        NoGlimpseEvent = 7
    }

    public enum AvailableGlimpseHistogramType: int
    {
        DocumentCompleteTime = 0,

        ContentLoadTime = 1,

        DomLoadTime = 2,

        VisuallyCompleteTime = 3,
    }

    public enum AvailableGlimpseReportSubtype: int
    {
        None = 0,

        Histogram = 1,

        Engagement = 2,

        Raw = 3,

        DataView = 4,
    }

    /// <summary>
    /// Shared names have different numbers here than in the breakdown and dimension enums. Country
    /// is 3 here but 6 in both of the others. Site is 0 here, 1 in AvailableGlimpseBreakdown and 79
    /// in AvailableGlimpseDimension.
    /// </summary>
    public enum AvailableGlimpseReportType: int
    {
        Site = 0,

        Pages = 1,

        Continent = 2,

        Country = 3,

        Region = 4,

        City = 5,

        ASN = 6,

        ISP = 7,

        Company = 8,

        Browser = 9,

        OS = 10,

        Resolution = 11,

        Devices = 12,

        Tracepoint = 13,

        Domain = 14,

        Request = 15,

        Screen = 16,

        Provider = 17,

        Zones = 18,

        Ajax = 19,

        PageDomain = 20,
    }

    public enum AvailableGlimpseListFilter: int
    {
        None = 0,

        PageGroup = 1,

        Variation = 2,

        Location = 3,
    }

    public enum AvailableGlimpseLocation: int
    {
        None = 0,

        Continent = 1,

        Country = 2,

        Region = 3,

        City = 4,
    }

    /// <summary>
    /// This matches AvailableGlimpseDimension name for number from PageGroup = 2 to Domain = 22,
    /// and from GlimpseEvent = 74 to StatusCode = 78, but not elsewhere. Screen is 23 here and 25
    /// there, and 23 is MinuteOfHour in the dimension enum. Casting a Screen breakdown to the
    /// dimension type by its integer therefore yields MinuteOfHour, so conversions must go by name
    /// or an explicit map.
    /// </summary>
    public enum AvailableGlimpseBreakdown: int
    {
        None = 0,

        Site = 1,

        PageGroup = 2,

        Variation = 3,

        Page = 4,

        Continent = 5,

        Country = 6,

        Region = 7,

        City = 8,

        Bandwidth = 9,

        ISP = 10,

        Company = 11,

        ASN = 12,

        Browser = 13,

        BrowserAndVersion = 14,

        OS = 15,

        OSAndVersion = 16,

        MobileBrand = 17,

        MobileDevice = 18,

        ScreenResolution = 19,

        TracepointValue = 20,

        MobileDeviceVersion = 21,

        Domain = 22,

        Screen = 23,

        Request = 24,

        ComparativeTime = 25,

        Provider = 26,

        ProviderProduct = 27,

        ProviderType = 28,

        Zones = 29,

        Ajax = 30,
        /// <summary>
        /// HasRecords and RecordsKey take 31 and 32 here. AvailableGlimpseDimension puts HasRecords
        /// at 33 and has no RecordsKey.
        /// </summary>
        HasRecords = 31,
        RecordsKey = 32,
        /// <summary>
        /// ErrorSource comes before ErrorMessage here (33, 34), while the dimension enum reverses
        /// them (ErrorMessage 34, ErrorSource 35).
        /// </summary>
        ErrorSource = 33,
        ErrorMessage = 34,

        ViewUrl = 35,

        /// <summary>
        /// Numbers 36–73 have no member. The event entries resume at 74 with the same values the
        /// dimension enum uses.
        /// </summary>
        GlimpseEvent = 74,
        GlimpseEventTimestamp = 75,
        GlimpseEventMessage = 76,

        NetworkErrors = 77,

        StatusCode = 78,

        /// <summary>
        /// PageDomain is 79 here, the value AvailableGlimpseDimension gives to Site; the
        /// dimension's PageDomain is 80.
        /// </summary>
        PageDomain = 79,
    }

    /// <summary>
    /// Time = 0 and Range = 1 exist only in this enum. MinuteOfHour and FiveMinutesOfHour at 23 and
    /// 24 shift Screen through HasRecords two above their breakdown numbers, for example Screen 25
    /// against 23 and Ajax 32 against 30.
    /// </summary>
    public enum AvailableGlimpseDimension: int
    {
        Time = 0,

        Range = 1,

        PageGroup = 2,

        Variation = 3,

        Page = 4,

        Continent = 5,

        Country = 6,

        Region = 7,

        City = 8,

        Bandwidth = 9,

        ISP = 10,

        Company = 11,

        ASN = 12,

        Browser = 13,

        BrowserAndVersion = 14,

        OS = 15,

        OSAndVersion = 16,

        MobileBrand = 17,

        MobileDevice = 18,

        ScreenResolution = 19,

        TracepointValue = 20,

        MobileDeviceVersion = 21,

        Domain = 22,

        MinuteOfHour = 23,

        FiveMinutesOfHour = 24,

        Screen = 25,

        Request = 26,

        ComparativeTime = 27,

        Provider = 28,

        ProviderProduct = 29,

        ProviderType = 30,

        Zones = 31,

        Ajax = 32,

        HasRecords = 33,

        ErrorMessage = 34,
        ErrorSource = 35,

        ViewUrl = 36,

        GlimpseEvent = 74,
        GlimpseEventTimestamp = 75,
        GlimpseEventMessage = 76,

        NetworkErrors = 77,

        StatusCode = 78,

        Site = 79,

        PageDomain = 80,
    }

    /// <summary>
    /// Browser through MobileBrand take 1–4 implicitly. Device, Mobile and OperatingSystem are
    /// separate values 5–7, so OS (2) and OperatingSystem (7) do not compare equal.
    /// </summary>
    public enum AvailableGlimpseUserAgentDetailCategory: int
    {
        None = 0,
        Browser,
        OS,
        MobileDevice,
        MobileBrand,
        // members the BackEndDataObjects code (022/084) uses
        Device = 5,
        Mobile = 6,
        OperatingSystem = 7
    }

    public enum AvailableGlimpseViewType: int
    {
        RowItems = 0,

        Chart,
    }

    /// <summary>
    /// No member has 0, so an empty combination prints as "0", and Web | Mobile is 3. Web and
    /// Mobile have the same numbers (1 and 2) as in AvailableGlimpseSiteType, but other site types
    /// have no bit here.
    /// </summary>
    [Flags]
    public enum AvailableGlimpseSiteTypeBitFlags: int
    {
        Web = 1 << 0,
        Mobile = 1 << 1,
    }

    /// <summary>
    /// Each option is one bit, from bit 0 to DropNelHttpErrors at bit 21 (2097152), well within
    /// int. Several options are combined with |, so ExcludeSyntheticTests | ExcludeBots is 2 + 4 =
    /// 6.
    /// </summary>
    [Flags]
    public enum AvailableGlimpseSiteBitFlags: int
    {
        None = 0,

        DoCaseInsensitivePageUrlStorage = 1 << 0,

        ExcludeSyntheticTests = 1 << 1,

        ExcludeBots = 1 << 2,

        MaskClientIPAddress = 1 << 3,

        PauseAlerts = 1 << 4,

        ExplicitZones = 1 << 5,

        RelativeZones = 1 << 6,

        RelativeProducts = 1 << 7,

        PreventTruncatedUrls = 1 << 8,

        UseHostInPageGroupMatching = 1 << 9,

        KeepUrlParameters = 1 << 10,

        IsADefaultSonarAppDuplicate = 1 << 11,

        CaptureAllNELErrors = 1 << 12,

        DisablePageGroupUrlFragment = 1 << 13,

        InheritDivisionRumSampleRate = 1 << 14,

        SessionReplayEnabled = 1 << 15,

        ShareData = 1 << 16,

        BenchmarkAllApps = 1 << 17,

        BenchmarkSpecificCountries = 1 << 18,

        BenchmarkCustomWeights = 1 << 19,

        TcpTraceRouteFallbackToIcmp = 1 << 20,

        DropNelHttpErrors = 1 << 21,
    }

    /// <summary>
    /// Web starts at 1 and the rest count up implicitly to PrivateBenchmark = 15, and the explicit
    /// members 16–20 continue without overlap. Flex is shown under the "Generic" resource key. APM,
    /// Desktop, FlexEvent and the members from EndpointInstantTest onward carry no Display
    /// attribute.
    /// </summary>
    public enum AvailableGlimpseSiteType: int
    {
        [Display(Name = "Web", ResourceType = typeof(LocalizedStrings))]
        Web = 1,
        [Display(Name = "Mobile", ResourceType = typeof(LocalizedStrings))]
        Mobile,
        APM,
        [Display(Name = "WebOmni", ResourceType = typeof(LocalizedStrings))]
        WebOmni,
        [Display(Name = "MobileOmni", ResourceType = typeof(LocalizedStrings))]
        MobileOmni,
        Desktop,
        [Display(Name = "Generic", ResourceType = typeof(LocalizedStrings))]
        Flex,
        FlexEvent,

        /// <summary>
        /// Implicit numbering gives EndpointInstantTest 9, EndpointScheduledTest 10 and
        /// EndpointDesktopApp 11. InstantTest = 18 further down is a different value.
        /// </summary>
        EndpointInstantTest,
        EndpointScheduledTest,
        EndpointDesktopApp,

        MobileSdk,

        Benchmark,
        BenchmarkTest,

        PrivateBenchmark,
        // members the BackEndDataObjects code (022/084) uses
        EndUser = 16,
        EventWebforms = 17,
        InstantTest = 18,
        RealUserWeb = 19,
        SiteSonar = 20
    }

    [Flags]
    public enum AvailableGlimpseSonarGroupBitFlags: int
    {
        None = 0,
        AutoActivationDisabled = 1 << 0,
    }

    [Flags]
    public enum AvailableGlimpseSonarDeviceBitFlags: int
    {
        None = 0,

        NProbeInstalled = 1 << 0,
    }

    /// <summary>
    /// Every member up to NetworkErrorLoggingAgeExceedsMaximum is numbered implicitly from 1 to 47,
    /// with Unknown pinned at 255. Inserting a member anywhere in the list renumbers every member
    /// after it; a new entry before ServerShutdown would move it from 40 to 41.
    /// </summary>
    public enum AvailableGlimpseLogServerFailureStatus: int
    {
        None = 0,
        InactiveMachine,
        NotInitialized,
        NotEnabledForRealUserLogging,
        NoData,
        DataTooBig,
        InvalidSite,
        SiteTypeMismatch,
        InvalidSecret,
        NoRecord,
        InvalidDivision,
        InvalidLicense,
        InvalidSonarUserId,
        InactiveSonarDevice,
        ExcludedBySyntheticTest,
        ExcludedByBot,
        WebNoReferrer,
        FlexInvalidTimestampOverride,
        SampleRateMismatch,
        WebInvalidHost,
        TooMuchData,
        ExcludedByFilter,
        FlexExpectedJsonDictionary,
        FlexExpectedBodyData,
        FlexXmlDataInvalid,
        FlexXmlDataEmpty,
        FlexDsvDataInvalid,
        FlexNoRegexPattern,
        FlexNoRegexExtractedData,
        WebErrorInvalidStatusCode,
        WebErrorInvalidErrorType,
        WebInvalidTimestampOverride,
        EndpointInvalidScheduledTest,
        InvalidPostData,
        DeserializationError,
        EndpointDesktopAppNoData,
        /// <summary>
        /// These desktop app entries are 36–38, while AvailableGlimpseEndpointDesktopAppErrorCode
        /// numbers the same problems 1–3.
        /// </summary>
        EndpointDesktopAppNprobeInputOutput,
        EndpointDesktopAppNprobeStorage,
        EndpointDesktopAppNprobeRequiredDataNotFound,
        InvalidCpidHeader,
        ServerShutdown,
        InvalidSiteType,
        InvalidSessionId,
        InvalidUserId,
        SessionReplayNotEnabled,
        SessionReplayObjectStorageUploadFailure,
        NetworkErrorLoggingInvalidReportType,
        NetworkErrorLoggingAgeExceedsMaximum,

        Unknown = 255,
    }

    public enum AvailableGlimpsePricingModel: int
    {
        Daily,
        Monthly,
        Yearly,
    }

    /// <summary>
    /// Bad is 0, so an unset score reads as Bad.
    /// </summary>
    public enum AvailableGlimpseUserNetworkScore: int
    {
        Bad,
        Unstable,
        Good,
    }

    public enum AvailableGlimpseSiteBlacklistType: int
    {
        None = 0,
        UserAgent,
        IPAddress,
    }

    /// <summary>
    /// Byte-sized, numbered implicitly from None = 0 to DnsResolver = 7, with Undefined 8 and
    /// Unknown 9 pinned after it. None, Undefined and Unknown are three separate values.
    /// </summary>
    public enum AvailableGlimpseSonarNetworkDeviceType: byte
    {
        /// <summary>
        /// Unspecified or some other type of custom network device
        /// </summary>
        None,

        /// <summary>
        /// LAN Gateway
        /// </summary>
        Gateway,
        /// <summary>
        /// Network Proxy.  Includes HTTP, SOCKS, Web Filter, Transparent Web Filter, and Content Filter
        /// </summary>
        Proxy,
        /// <summary>
        /// A Virtual Private Network
        /// </summary>
        VPN,
        /// <summary>
        /// Wi-Fi Access Point
        /// </summary>
        WifiRouter,
        /// <summary>
        /// Internet Service Provider
        /// </summary>
        ISP,
        /// <summary>
        /// A hardware device used to protect networks, as ooposed to software firewall applications
        /// </summary>
        Firewall,
        /// <summary>
        /// A DNS Resolver, typically used with services providing DNS resolution such as Cisco Umbrella, Google DNS, etc
        /// </summary>
        DnsResolver,
        // members the BackEndDataObjects code (022/084) uses
        Undefined = 8,
        Unknown = 9
    }

    #endregion

    #region 'Glimpse & Desktop'

    /// <summary>
    /// NotAvailable = 3 follows Zoom = 2 and stays distinct from None = 0.
    /// </summary>
    public enum AvailableGlimpseEndpointDesktopApp: int
    {
        None = 0,
        MicrosoftTeams = 1,
        Zoom,
        // members the BackEndDataObjects code (022/084) uses
        NotAvailable = 3
    }

    #endregion

    #region 'Header Configuration'

    /// <summary>
    /// Values are explicit and not declared in numeric order. Sorted by value they run Division 18,
    /// Product 28, TestFolder 30, Test 32, PushApiEndpoint 100. Division matches
    /// AvailableLevelType.Division at 18.
    /// </summary>
    public enum AvailableHeaderConfigurationLevelType: int
    {
        Test = 32,
        TestFolder = 30,
        Product = 28,
        Division = 18,
        PushApiEndpoint = 100,
    }

    #endregion

    #region 'Histogram'

    public enum AvailableHistogramUnit: int
    {
        Count = 0,
        Percentage = 1,
    }

    #endregion

    #region 'Historical'

    /// <summary>
    /// Hour1 is 0, so it is the default comparison length.
    /// </summary>
    public enum AvailableHistoricalCompareDuration: int
    {
        Hour1 = 0,
        Day1 = 1,
    }

    /// <summary>
    /// The lookbacks are indexes, not hour counts: Hour1Ago is 1, Hours24Ago is 5 and Days7Ago is
    /// 7.
    /// </summary>
    public enum AvailableHistoricalCompareTimeframe: int
    {
        None = 0,
        Hour1Ago,
        Hours3Ago,
        Hours6Ago,
        Hours12Ago,
        Hours24Ago,
        Hours48Ago,
        Days7Ago,
    }

    /// <summary>
    /// Each value equals its length in minutes, so an int cast can be passed straight to
    /// TimeSpan.FromMinutes. For example, Day1 = 24 × 60 = 1440 and Week1 = 7 × 1440 = 10080.
    /// </summary>
    public enum AvailableHistoricalTimeThreshold: int
    {
        Minutes5 = 5,
        Minutes10 = 10,
        Minutes15 = 15,
        Minutes30 = 30,
        Hour1 = 60,
        Hour2 = 120,
        Hour6 = 360,
        Day1 = 1440,
        Week1 = 10080,
    }

    #endregion

    #region 'Hours'

    /// <summary>
    /// The member for hour h is 1 &lt;&lt; h, so any subset of the 24 hours fits in one int. Nine |
    /// Ten is 512 + 1024 = 1536, and all hours together are 2^24 − 1 = 16777215. No member has 0,
    /// so an empty set prints as "0"; Zero means hour 0 and has value 1.
    /// </summary>
    [Flags]
    public enum AvailableHoursOfDays: int
    {
        Zero = 1 << 0,
        One = 1 << 1,
        Two = 1 << 2,
        Three = 1 << 3,
        Four = 1 << 4,
        Five = 1 << 5,
        Six = 1 << 6,
        Seven = 1 << 7,
        Eight = 1 << 8,
        Nine = 1 << 9,
        Ten = 1 << 10,
        Eleven = 1 << 11,
        Twelve = 1 << 12,
        Thirteen = 1 << 13,
        Fourteen = 1 << 14,
        Fifteen = 1 << 15,
        Sixteen = 1 << 16,
        Seventeen = 1 << 17,
        Eighteen = 1 << 18,
        Nineteen = 1 << 19,
        Twenty = 1 << 20,
        TwentyOne = 1 << 21,
        TwentyTwo = 1 << 22,
        TwentyThree = 1 << 23,
    }

    #endregion

    #region 'HTTP/Object Tests'

    /// <summary>
    /// Holds one setting at a time. There is no [Flags] attribute, and 3 is EnforceHttp3, not a
    /// combination of 1 and 2.
    /// </summary>
    public enum AvailableHttpTestSettings : int
    {
        None = 0,

        EnforceHttp1 = 1,

        EnableHttp2 = 2,

        EnforceHttp3 = 3,

        EnableHttp3 = 4,
    }

    /// <summary>
    /// None = 0 stands apart, and the four versions run 1–4 in ascending order, so a comparison
    /// such as &gt;= Http2Dot0 selects HTTP/2 and HTTP/3.
    /// </summary>
    public enum AvailableHttpVersion : int
    {
        None = 0,

        Http1Dot0 = 1,

        Http1Dot1 = 2,

        Http2Dot0 = 3,

        Http3Dot0 = 4,
    }
    #endregion

    #region 'IMap'

    /// <summary>
    /// Byte-sized. None through SendFailure are numbered implicitly 0–10, NotFoundError and
    /// ConnectionResetByRemoteHost are pinned at 11 and 12, two members reuse the FTP numbers 53
    /// and 58, and Unknown is 255. The later explicit members fill 13–23 and 59–72.
    /// </summary>
    public enum AvailableIMapErrorCode: byte
    {
        None = 0,

        #region Network issues

        /// <summary>
        /// DnsFailure is 1, and CouldNotResolveHostName, DnsResolutionFailed and
        /// DnsResolutionFailure are all aliases of it. HostNameNotResolved = 19 is a separate
        /// value.
        /// </summary>
        DnsFailure,

        ConnectionFailure,

        #endregion

        #region Server issues

        AuthenticationFailure,

        CommandFailure,

        #endregion

        #region Other issues

        Timeout,

        #endregion

        #region Tests that cannot be done over Port 25 because it's blocked

        PublishFailure,

        SubscribeFailure,

        FetchFailure,

        SearchFailure,

        SendFailure,

        /// <summary>
        /// The aliases MailBoxNotFound and NoMessages also resolve to 11, whereas MailBoxNotExists
        /// = 21 is distinct.
        /// </summary>
        NotFoundError = 11,

        ConnectionResetByRemoteHost = 12,

        OtherContentCompareRegexFailure = 53,

        OtherAddressFailure = 58,

        #endregion

        /// <summary>
        /// Members after this line need explicit values, because an implicit successor of 255 would
        /// not fit in a byte.
        /// </summary>
        Unknown = 255,
        // members the BackEndDataObjects code (022/084) uses
        Authentication = 59,
        Command = 60,
        CommandAlertCondition = 61,
        Connection = 62,
        Dns = 63,
        ExceedsMaxSize = 64,
        Login = 65,
        Logout = 66,
        NoContent = 67,
        NoError = 68,
        PageContentAlertCondition = 69,
        Redirects = 70,
        Select = 71,
        TLS = 72,
        // names used by the Hawk synthetic library (009)
        AuthenticationFailed = AuthenticationFailure, ConnectedPlainTextLoginFailed = Timeout,
        ConnectedReceiveFailed = FetchFailure, ConnectionFailed = ConnectionFailure,
        CouldNotResolveHostName = DnsFailure, DnsResolutionFailed = DnsFailure, DnsResolutionFailure = DnsFailure,
        FailedToConnectSocket = ConnectionFailure, FetchFailed = FetchFailure, HostNameTooLong = 13,
        IncorrectProtocolCommand = SearchFailure, LostConnectionAfterListCommand = SendFailure,
        MailBoxNotFound = NotFoundError, NoMessages = NotFoundError, OperationNotSupported = 14,
        OperationTimeoutFailure = Timeout, OtherUnhandledFailure = Unknown, ProtocolLevelError = 15,
        SearchFailed = SearchFailure, SendEmailFailed = SendFailure, UnknownFailure = Unknown,
        /// <summary>
        /// Numbers 16–23 continue after ProtocolLevelError = 15 and stay below
        /// OtherContentCompareRegexFailure at 53.
        /// </summary>
        ConnectionReset = 16,
        ConnectionTimeout = 17,
        FetchOperationFailed = 18,
        HostNameNotResolved = 19,
        InvalidHostName = 20,
        MailBoxNotExists = 21,
        SearchOperationFailed = 22,
        SendEmailOperationFailed = 23
    }

    #endregion

    #region 'Insight'

    /// <summary>
    /// Marked for protobuf-net, which encodes an enum as its integer value. Renumbering a member
    /// changes what existing serialized data decodes to.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public enum AvailableInsightModuleDataType: int
    {
        [ProtoBuf.ProtoEnum]
        None = 0,

        [ProtoBuf.ProtoEnum]
        ServerProcessingTime = 1,

        [ProtoBuf.ProtoEnum]
        ProcessCpuUsage = 2,

        [ProtoBuf.ProtoEnum]
        ProcessMemoryUsage = 3,

        [ProtoBuf.ProtoEnum]
        MachineCpuUsage = 4,

        [ProtoBuf.ProtoEnum]
        MachineMemoryUsage = 5,

        [ProtoBuf.ProtoEnum]
        DriveUsage = 6,

        [ProtoBuf.ProtoEnum]
        ProcessName = 7,
        [ProtoBuf.ProtoEnum]
        ProcessVersion = 8,
        [ProtoBuf.ProtoEnum]
        ProcessUpTime = 9,
        [ProtoBuf.ProtoEnum]
        ProcessUserName = 10,
        [ProtoBuf.ProtoEnum]
        ProcessIsBuildTypeRelease = 11,
        [ProtoBuf.ProtoEnum]
        MachineName = 12,
        [ProtoBuf.ProtoEnum]
        MachineOSName = 13,
        [ProtoBuf.ProtoEnum]
        MachineProcessorCount = 14,
        [ProtoBuf.ProtoEnum]
        MachineUpTime = 15,

        [ProtoBuf.ProtoEnum]
        Custom = 16,
        // members the BackEndDataObjects code (022/084) uses
        DiskUsage = 17,
        HttpInsightCustom = 18,
        HttpInsightMachineName = 19,
        HttpInsightMachineOSName = 20,
        HttpInsightMachineProcessorCount = 21,
        HttpInsightMachineUpTimeSec = 22,
        HttpInsightProcessIsBuildTypeRelease = 23,
        HttpInsightProcessName = 24,
        HttpInsightProcessUpTimeSec = 25,
        HttpInsightProcessUserName = 26,
        HttpInsightProcessVersion = 27,
        WebBuilderElement = 28,
        WebBuilderVariable = 29,
        // plain HTTP elements (header or content of the response) carry no insight module type
        HTTP = None
    }

    #endregion

    #region 'InstantMonitor'

    /// <summary>
    /// Values are explicit, with gaps at 8, 21 and 36. A cast from one of those numbers gives an
    /// unnamed value for which Enum.IsDefined returns false.
    /// </summary>
    public enum AvailableInstantMonitorType: int
    {
        Object = 0,

        Emulated = 1,

        IEBrowser = 2,

        PingIcmp = 3,

        TraceRouteIcmp = 4,

        DnsTrace = 5,

        Tcp = 6,

        Ftp = 7,

        DnsDirect = 9,

        DnsExperience = 10,

        ChromeBrowser = 11,

        Playback = 12,

        MobilePlayback = 13,

        Smtp = 14,

        PingTcp = 15,

        PingUdp = 16,

        TraceRouteUdp = 17,

        Api = 18,

        Streaming = 19,

        Mobile = 20,
        Ssh = 22,
        TraceRouteTcp = 23,

        WebSocket = 24,

        Ntp = 25,

        Imap = 26,

        Mqtt = 27,

        TcpUdp = 28,

        Ssl = 29,
        Wifi = 30,
        ShellScript = 31,
        TraceRouteSack = 32,

        Bandwidth = 33,

        Bgp = 34,

        TracerouteQUIC = 35,

        WebPageTest = 37
    }

    #endregion

    #region 'Integration'

    public enum AvailableIntegrationType: int
    {
        None = 0,

        AppDynamics,

        SignalFx,

        Instana,
    }

    #endregion

    #region 'Internet Service'

    /// <summary>
    /// Byte-sized and numbered implicitly 0–6. StackMapCustomService is 6 here but 14 in
    /// AvailableInternetServiceType.
    /// </summary>
    public enum AvailableInternetServiceCategory: byte
    {
        None = 0,

        InternetNetworkProvider,

        WebApps,

        InfrastructureProvider,

        WebService,

        BusinessServices,

        StackMapCustomService,
    }

    /// <summary>
    /// Numbered implicitly 0–10 in declaration order, so each entry's position is its value: Ip 1,
    /// Asn 2, UrlRegex 10.
    /// </summary>
    public enum AvailableInternetServiceIdentityType: byte
    {
        None = 0,
        Ip,
        Asn,
        DenormalizedHosts,
        DenormalizedHostsRegex,
        IsDownServiceName,
        UrlStartsWith,
        UrlEndsWith,
        UrlContains,
        UrlEquals,
        UrlRegex,
    }

    public enum AvailableInternetServiceLookupReferenceType: byte
    {
        None = 0,

        InternetServiceDetails,

        AssociatedInternetServiceOverride,
    }

    /// <summary>
    /// Exclude = 4 directly follows Subtract = 3, so the list stays contiguous.
    /// </summary>
    public enum AvailableInternetServiceOverrideType: byte
    {
        None = 0,
        Replace,
        Add,
        Subtract,
        // members the BackEndDataObjects code (022/084) uses
        Exclude = 4
    }

    public enum AvailableInternetServiceRegion: byte
    {
        None = 0,
        NorthAmerica,
        LatinAmerica,
        EuropeMiddleEastAfrica,
        AsiaPacific,
    }

    /// <summary>
    /// Byte-sized and contiguous from None = 0 to PrimaryInternetService = 21; for example, AIaas
    /// is 15 and Monitoring is 20.
    /// </summary>
    public enum AvailableInternetServiceType: byte
    {
        None = 0,

        IaasAndPaas,

        CDN,

        DNS,

        ISP,

        Saas,

        UCaas,

        SECaas,

        MarketingTechnologies,

        SocialMedia,

        Demo,

        Media,

        Ecommerce,

        Travel,

        StackMapCustomService,

        AIaas,

        StackMapPrimaryDomain,

        APIAndDeveloper,

        News,

        Finance,

        Monitoring,
        // members the BackEndDataObjects code (022/084) uses
        PrimaryInternetService = 21
    }

    #endregion

    #region 'Invalid Test Report'

    public enum AvailableInvalidTestReportDataFlags: int
    {
        None = 0,

        CleanupHardFailuresOnly = 1,
    }

    /// <summary>
    /// CleanupHardFailuresOnly has the same number (1) as in AvailableInvalidTestReportDataFlags,
    /// so a value cast between the two keeps its name.
    /// </summary>
    public enum AvailableInvalidTestReportDataFlagsBitwise: int
    {
        None = 0,

        CleanupHardFailuresOnly = 1 << 0,
    }

    public enum AvailableInvalidTestReportDataReason: int
    {
        Internal = 0,
        ClientRequest = 1,
    }

    #endregion

    #region 'IP'
    /// <summary>
    /// Values follow the two ECN bits of the IP header: 00 not ECN-capable, 01 ECT(1), 10 ECT(0),
    /// 11 congestion experienced. The low two bits of the traffic-class byte therefore cast
    /// directly to this type, which is why Ect1 comes before Ect0.
    /// </summary>
    public enum AvailableIpEcn: int
    {
        NotEcn,
        Ect1,
        Ect0,
        Ce,
    }

    #endregion

    #region 'IsDown'
    /// <summary>
    /// Ignore = 4 sits above Critical = 3, so a numeric test such as status &gt;= Major also
    /// matches Ignore.
    /// </summary>
    public enum AvailableIsDownIncidentStatus: int
    {
        None = 0,
        Minor,
        Major,
        Critical,
        // members the BackEndDataObjects code (022/084) uses
        Ignore = 4
    }

    public enum AvailableIsDownIncidentType: int
    {
        None = 0,
        Incident,
        Outage,
        // members the BackEndDataObjects code (022/084) uses
        Ignore = 3
    }

    #endregion

    #region 'License Contract'
    /// <summary>
    /// Starts at 1; 0 is not a named contract type.
    /// </summary>
    public enum AvailableLicenseContractType: int
    {
        Glimpse = 1,
        Enterprise = 2,
        InternetWeather = 3,
        Tracing = 4,
    }

    public enum AvailableLicenseContractSubType: int
    {
        None = 0,

        InternetSonarSelective = 1,
    }

    #endregion

    #region 'Light Reporting'

    /// <summary>
    /// Explicit and contiguous from Test = 0 to GlimpseProductRawSampled = 22.
    /// </summary>
    public enum AvailableLightCustomReportLevel: int
    {
        Test = 0,
        HostCollection = 1,
        ContentZone = 2,

        GlimpseSite = 3,
        GlimpseSiteRaw = 4,

        Request = 5,

        RecentErrors = 6,

        BenchmarkIndex = 7,

        GlimpseMobileRequest = 8,
        GlimpseMobileRequestRaw = 9,

        GlimpseMobileScreen = 10,
        GlimpseMobileScreenRaw = 11,

        GlimpseRawSampled = 12,
        GlimpseMobileRequestRawSampled = 13,
        GlimpseMobileScreenRawSampled = 14,

        GlimpseDataView = 15,

        GlimpseFlex = 16,
        GlimpseFlexRaw = 17,
        GlimpseFlexRawSampled = 18,

        GlimpseErrors = 19,
        GlimpseErrorsSampled = 20,

        GlimpseProductRaw = 21,
        GlimpseProductRawSampled = 22,
    }

    /// <summary>
    /// None and the interval names take 0–11 implicitly, and the explicit members 12–22 follow.
    /// Minutes5 (9) and Interval5Minutes (16) are different values, as are Day (2) and Daily (12),
    /// so code handling one does not match the other.
    /// </summary>
    public enum AvailableLightCustomReportLookbackIntervalType: int
    {
        None = 0,
        Hour,
        Day,
        Week,
        Month,
        Quarter,
        CurrentWeek,
        CurrentMonth,
        CurrentQuarter,
        Minutes5,
        Minutes10,
        Minutes30,
        // members the BackEndDataObjects code (022/084) uses
        Daily = 12,
        Hourly = 13,
        Interval10Minutes = 14,
        Interval30Minutes = 15,
        Interval5Minutes = 16,
        Monthly = 17,
        MonthlyWeekday = 18,
        Quarterly = 19,
        QuarterlyWeekday = 20,
        Weekday = 21,
        Weekly = 22
    }

    #endregion
}
