using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
  /// <summary>
  /// Indicates what type of output the text is being formatted for.
  /// </summary>
  public enum AvailableTextFormatType
  {
    /// <summary>
    /// Treats content as plain text. This is the default when unspecified.
    /// </summary>
    Text = 0,

    /// <summary>
    /// Treats content as a series of 2-digit hex values.
    /// </summary>
    Hex = 1,
    
    /// <summary>
    /// Treats content as as base64 encoded binary data.
    /// </summary>
    Base64 = 2,
        // members the BackEndDataObjects code (022/084) uses
        Default = 3,
        Disabled = 4,
        UNKNOWN = 5,
        UTF8 = 6,
        Undefined = 7,
        Unknown = 8,
        // names used by the Hawk synthetic library (009)
        NotApplicable = Text, Hexadecimal = Hex
    }

  /// <summary>
  /// Indicates what pattern will be used when matching values.
  /// </summary>
  public enum AvailableTextMatchType
  {
    /// <summary>
    /// Indicates that the content must contain the target string.
    /// </summary>
    Contains = 0,

    /// <summary>
    /// Indicates Indicates that the content must start with the target string.
    /// </summary>
    StartsWith = 1,

    /// <summary>
    /// Indicates that the content must exactly match the target string.
    /// </summary>
    ExactMatch = 2,

    /// <summary>
    /// Indicates that target is a regular expression string.
    /// </summary>
    Regex = 3,
  }

  /// <summary>
  /// Groups tiles by one of these keys. None leaves the tiles ungrouped.
  /// </summary>
  public enum AvailableTileWidgetGroupBy
  {
    None = 0,
    Product = 1,
    Folder = 2,
    TestType = 3,
    MonitorType = 4,
  }

  /// <summary>
  /// Names the field a tile search matches against. Any is zero, so it is the default when no field
  /// is chosen.
  /// </summary>
  public enum AvailableTileWidgetSearch
  {
    Any = 0,
    Product = 1,
    Folder = 2,
    Index = 3,
    TestName = 4,
    TestId = 5,
    Url = 6,
  }

  /// <summary>
  /// Sorts tiles, or with the Only values filters them to a single status colour. Color is zero and
  /// so is the default order.
  /// </summary>
  public enum AvailableTileWidgetSort
  {
    Color = 0,
    Name = 1,
    TestTime = 2,
    PercentChange = 3,
    PercentDowntime = 4,
    OnlyRed = 5,
    OnlyYellow = 6,
    OnlyGreen = 7,
    OnlyGray = 8,
  }

  /// <summary>
  /// Each value is the threshold in minutes, so a stored value converts straight to a TimeSpan. For
  /// example, Hour6 = 360 is 6 × 60 minutes. Default is zero and carries no minute count of its
  /// own.
  /// </summary>
  public enum AvailableTimeThreshold
  {
    Default = 0,
    Minutes5 = 5,
    Minutes10 = 10,
    Minutes15 = 15,
    Minutes30 = 30,
    Hour1 = 60,
    Hour2 = 120,
    Hour6 = 360,
    Hour12 = 720,
  }

  /// <summary>
  /// The values are stored ordinals, not offsets. Eastern time is zero, so an unset field reads as
  /// Eastern rather than UTC. Append new zones at the end, because reordering would remap saved
  /// settings.
  /// </summary>
  public enum AvailableTimeZone
  {
    EasternTime = 0,
    CentralTime = 1,
    MountainTime = 2,
    PacificTime = 3,
    UTC = 4,
    CentralEuropeTime = 5,
    IsraelTime = 6,
    TokyoTime = 7,
    EastEuropeTime = 8,
    SingaporeTime = 9,
    EastAustraliaTime = 10,
    SEAsiaTime = 11,
    HawaiianTime = 12,
    AlaskanTime = 13,
    MexicoPacificTime = 14,
    USMountainTime = 15,
    MexicoMountainTime = 16,
    BrazilCentralTime = 17,
    ESouthAmericaTime = 18,
    GMTStandardTime = 19,
    TurkeyTime = 20,
    ChinaTime = 21,
    TaipeiTime = 22,
    KoreaTime = 23,
    NewZealandTime = 24,
    RussiaTime = 25,
    CentralAsiaTime = 26,
    PakistanTime = 27,
    IndiaTime = 28,
    GulfTime = 29,
  }

  /// <summary>
  /// Byte-backed, so every code must stay within 0 to 255. The codes fall in separate ranges: 1 to
  /// 13, 58, 101 to 107, and 131. Place a new code in its range and never reuse a gap value,
  /// because stored results keep the number.
  /// </summary>
  public enum AvailableTraceRouteErrorCode : byte
  {
    None = byte.MinValue,

    //
    // EXISTING
    //
    Timeout = 1,
    /// <summary>
    /// The codes from 2 to 13 must keep their numbers, since results already stored hold them.
    /// </summary>
    TooManyHops = 2,
    /// <summary>
    /// Failure to resolve the target host name.
    /// </summary>
    ResolveFailure = 3,
    TooManyHopFailures = 4,
    /// <summary>
    /// A general failure that none of the other codes covers.
    /// </summary>
    Unknown = 5,
    /// <summary>
    /// No host was supplied to trace.
    /// </summary>
    MissingHost = 6,
    /// <summary>
    /// The socket layer failed to start.
    /// </summary>
    WinsockFailure = 7,
    /// <summary>
    /// A raw socket could not be opened.
    /// </summary>
    RawSocketFailure = 8,
    /// <summary>
    /// Setting an option on the socket failed.
    /// </summary>
    SocketOptionFailure = 9,
    /// <summary>
    /// The local host could not be determined.
    /// </summary>
    LocalHostFailure = 10,
    ResolveLocalHostFailure = 11,
    /// <summary>
    /// The destination reported that it could not be reached.
    /// </summary>
    DestinationUnreachable = 12,
    /// <summary>
    /// The route was judged to loop.
    /// </summary>
    LoopFailure = 13,

    //
    // NEW
    //
    OtherAddressFailure = 58,

    /// <summary>
    /// This range, starting at 101, holds failures to set up or run the trace.
    /// </summary>
    TraceModeNotSpecified = 101,
    /// <summary>
    /// Binding the socket failed.
    /// </summary>
    SocketBindFailure = 102,
    /// <summary>
    /// An ioctl call on the socket failed.
    /// </summary>
    SocketIoctlFailure = 103,
    /// <summary>
    /// Input the trace needs was absent.
    /// </summary>
    MissingInput = 104,
    /// <summary>
    /// The connection could not be established.
    /// </summary>
    ConnectionFailure = 105,
    /// <summary>
    /// A probe packet could not be sent.
    /// </summary>
    PacketSendFailure = 106,
    /// <summary>
    /// A reply packet could not be received.
    /// </summary>
    PacketReceiveFailure = 107,

    /// <summary>
    /// Sits apart at 131, outside the 101 to 107 range.
    /// </summary>
    FallbackForbidden = 131,
        // members the BackEndDataObjects code (022/084) uses
        Other = 132,
        PingTimeout = 133,
        PingUnPingableHost = 134,
        // names used by the Hawk synthetic library (009)
        All_Attempts_Timed_Out = Timeout, BadHost = ResolveFailure, CannotBeParsed = 135,
        CannotConnectToRemote = ConnectionFailure, CouldNotGetToLocation = DestinationUnreachable, Error = Other,
        Failed_To_Reach_Destination = DestinationUnreachable, FallbackIsForbidden = FallbackForbidden,
        HostNameTooLong = MissingHost, Host_Unreachable = DestinationUnreachable, InvalidHost = ResolveFailure,
        Loop = LoopFailure, Network_Unreachable = DestinationUnreachable,
        Next_Hop_Identified_Multiple_Times = LoopFailure, NoError = None, ScriptRuntimeError = 136, Success = None,
        TooManyFailures = TooManyHopFailures, TracerouteTimeOut = Timeout,
        TracerouteTooManyFailures = TooManyHopFailures, TracerouteTooManyHops = TooManyHops, UnknownError = Unknown,
    ConnectionFailed = 137,
    DomainNotFound = 138,
    FallbackRequiredButDisabled = 139,
    INVALID_INPUT = 140,
    INVALID_URL = 141,
    MAX_FAILED_HOPS = 142,
    MAX_HOP = 143,
    OtherError = 144,
    ProtocolNotSupported = 145,
    ProxyInvalidUrl = 146,
    SACK_TRACEROUTE_NOT_LOADED = 147,
    TIMEOUT = 148,
    TimeOut = 149,
    TooManyHopTimedOut = 150,
    TooManyHopsUsed = 151,
    UNKNOWN_DNS_ERROR = 152,
    UNKNOWN_ERROR = 153
    }

  /// <summary>
  /// Byte-backed. Unknown is zero, so a hop with no classification reads as Unknown.
  /// </summary>
  public enum AvailableTraceRouteHopNetworkType : byte
  {
    /// <summary>
    /// No network can be determined.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// A local network detected based on IP address.
    /// </summary>
    Private = 1,

    /// <summary>
    /// The network matches the destination address.
    /// </summary>
    Destination = 2,

    /// <summary>
    /// A known public network.
    /// </summary>
    Other = 3,
        // members the BackEndDataObjects code (022/084) uses
        Public = 4,
        Undefined = 5
    }

  /// <summary>
  /// Defines the flags available for selection.
  /// </summary>
  [System.Flags]
  public enum AvailableTraceRoutePathFlags
  {
    /// <summary>
    /// Zero means no path filter. Because it is zero, HasFlag(None) is always true, so test for
    /// None with equality instead.
    /// </summary>
    None = 0,
    /// <summary>
    /// Each criterion takes its own bit so that several can be ORed together. Opposing pairs such
    /// as SlowestPath | FastestPath can be set together, and the enum itself does not reject them.
    /// </summary>
    SlowestPath = 1 << 0,
    FastestPath = 1 << 1,
    MostPacketLoss = 1 << 2,
    LeastPacketLoss = 1 << 3,
    AnyPacketLoss = 1 << 4,
    NoPacketLoss = 1 << 5,
    MostUsedPath = 1 << 6,
    LeastUsedPath = 1 << 7,
    MostHops = 1 << 8,
    LeastHops = 1 << 9,
    MostCities = 1 << 10,
    LeastCities = 1 << 11,
    MostCountries = 1 << 12,
    LeastCountries = 1 << 13,
    /// <summary>
    /// Bit 14 gives 16384. All flags together make 32767, which still fits an int, so 16 more bits
    /// remain free.
    /// </summary>
    DeadPath = 1 << 14,
        // members the BackEndDataObjects code (022/084) uses
        CityMax = 32768,
        CityMin = 65536,
        CountryMax = 131072,
        CountryMin = 262144,
        Destination = 524288,
        Error = 1048576,
        HopMax = 2097152,
        HopMin = 4194304,
        LatencyMax = 8388608,
        LatencyMin = 16777216,
        NoError = 33554432,
        PacketLossMax = 67108864,
        PacketLossMin = 134217728,
        TestRunMax = 268435456,
        TestRunMin = 536870912
    }

  /// <summary>
  /// Defines tracing sample pricing models.
  /// </summary>
  public enum AvailableTracingPricingModel
  {
    /// <summary>
    /// Samples have a monthly cost.
    /// </summary>
    Monthly = 0,

    /// <summary>
    /// Samples have a yearly cost.
    /// </summary>
    Yearly = 1
  }

  /// <summary>
  /// Verbs are stored by their number, so append new verbs at the end. The list is alphabetical
  /// only in part: PreLoadScript sits at 93, between Open and OpenWhile. Inserting a verb in
  /// alphabetical order would shift every later value.
  /// </summary>
  public enum AvailableTransactionVerb
  {
    AddScript = 0,
    AddSelection = 1,
    AltKeyDown = 2,
    AltKeyUp = 3,
    Assert = 4,
    AssertData = 5,
    AssertBodyText = 6,
    AssertChecked = 7,
    AssertElementNotPresent = 8,
    AssertElementPresent = 9,
    AssertHtmlSource = 10,
    AssertHttpResponseCode = 11,
    AssertHttpResponseHeader = 12,
    AssertLocation = 13,
    AssertNotBodyText = 14,
    AssertNotChecked = 15,
    AssertNotHtmlSource = 16,
    AssertNotHttpResponseCode = 17,
    AssertNotHttpResponseHeader = 18,
    AssertNotLocation = 19,
    AssertNotSelectedId = 20,
    AssertNotSelectedIndex = 21,
    AssertNotSelectedLabel = 22,
    AssertNotSelectedValue = 23,
    AssertNotText = 24,
    AssertNotTitle = 25,
    AssertNotValue = 26,
    AssertNotVisible = 27,
    AssertSelectedId = 28,
    AssertSelectedIndex = 29,
    AssertSelectedLabel = 30,
    AssertSelectedValue = 31,
    AssertText = 32,
    AssertTextNotPresent = 33,
    AssertTextPresent = 34,
    AssertTitle = 35,
    AssertValue = 36,
    AssertVisible = 37,
    Check = 38,
    Click = 39,
    ClickAndWait = 40,
    ClickAt = 41,
    ClickAtAndWait = 42,
    ClickMouse = 43,
    ClickMouseAndWait = 44,
    ClickMouseAt = 45,
    ClickMouseAtAndWait = 46,
    Comment = 47,
    ControlKeyDown = 48,
    ControlKeyUp = 49,
    DoubleClick = 50,
    DoubleClickAndWait = 51,
    DoubleClickAt = 52,
    DoubleClickAtAndWait = 53,
    DragAndDrop = 54,
    DragAndDropToObject = 55,
    DynamicStepOnNewPage = 56,
    FireEvent = 57,
    FireEventAndWait = 58,
    Focus = 59,
    IgnoreDocComplete = 60,
    IgnoreErrors = 61,
    KeyDown = 62,
    KeyDownAndWait = 63,
    KeyPress = 64,
    KeyPressAndWait = 65,
    KeyUp = 66,
    KeyUpAndWait = 67,
    MouseDown = 68,
    MouseDownAndWait = 69,
    MouseDownAt = 70,
    MouseDownAtAndWait = 71,
    MouseDownRight = 72,
    MouseDownRightAndWait = 73,
    MouseDownRightAt = 74,
    MouseDownRightAtAndWait = 75,
    MouseMove = 76,
    MouseMoveAndWait = 77,
    MouseMoveAt = 78,
    MouseMoveAtAndWait = 79,
    MouseOut = 80,
    MouseOutAndWait = 81,
    MouseOver = 82,
    MouseOverAndWait = 83,
    MouseUp = 84,
    MouseUpAndWait = 85,
    MouseUpAt = 86,
    MouseUpAtAndWait = 87,
    MouseUpRight = 88,
    MouseUpRightAndWait = 89,
    MouseUpRightAt = 90,
    MouseUpRightAtAndWait = 91,
    Open = 92,
    /// <summary>
    /// This is out of alphabetical order, but it must keep 93, because renumbering it would shift
    /// every verb after it.
    /// </summary>
    PreLoadScript = 93,
    OpenWhile = 94,
    Pause = 95,
    RemoveAllSelections = 96,
    RemoveSelection = 97,
    RunScript = 98,
    RunScriptAndWait = 99,
    Select = 100,
    SelectAndWait = 101,
    SendPing = 102,
    SendData = 103,
    SendDataAndWait = 104,
    SetHeader = 105,
    SetHeaderAll = 106,
    SetIndicator = 107,
    SetInnerHtml = 108,
    SetInnerText = 109,
    SetNavigatePostData = 110,
    SetResponseCode = 111,
    SetSpeed = 112,
    SetStepName = 113,
    SetTracepoint = 114,
    ShiftKeyDown = 115,
    ShiftKeyUp = 116,
    StartNewStep = 117,
    StoreGlobalVariable = 118,
    StoreScriptVariable = 119,
    StoreVariable = 120,
    StopTest = 121,
    Submit = 122,
    Type = 123,
    TypeAndWait = 124,
    TypeKeys = 125,
    TypeKeysAndWait = 126,
    Uncheck = 127,
    UploadFile = 128,
    Verify = 129,
    VerifyBodyText = 130,
    VerifyChecked = 131,
    VerifyElementNotPresent = 132,
    VerifyElementPresent = 133,
    VerifyHtmlSource = 134,
    VerifyHttpResponseCode = 135,
    VerifyHttpResponseHeader = 136,
    VerifyLocation = 137,
    VerifyNotBodyText = 138,
    VerifyNotChecked = 139,
    VerifyNotHtmlSource = 140,
    VerifyNotHttpResponseCode = 141,
    VerifyNotHttpResponseHeader = 142,
    VerifyNotLocation = 143,
    VerifyNotSelectedId = 144,
    VerifyNotSelectedIndex = 145,
    VerifyNotSelectedLabel = 146,
    VerifyNotSelectedValue = 147,
    VerifyNotText = 148,
    VerifyNotTitle = 149,
    VerifyNotValue = 150,
    VerifyNotVisible = 151,
    VerifySelectedId = 152,
    VerifySelectedIndex = 153,
    VerifySelectedLabel = 154,
    VerifySelectedValue = 155,
    VerifyText = 156,
    VerifyTextNotPresent = 157,
    VerifyTextPresent = 158,
    VerifyTitle = 159,
    VerifyValue = 160,
    VerifyVisible = 161,
    WaitForBodyText = 162,
    WaitForChecked = 163,
    WaitForElementNotPresent = 164,
    WaitForElementPresent = 165,
    WaitForHtmlSource = 166,
    WaitForLocation = 167,
    WaitForNoRequest = 168,
    WaitForNotBodyText = 169,
    WaitForNotChecked = 170,
    WaitForNotHtmlSource = 171,
    WaitForNotLocation = 172,
    WaitForNotSelectedId = 173,
    WaitForNotSelectedIndex = 174,
    WaitForNotSelectedLabel = 175,
    WaitForNotSelectedValue = 176,
    WaitForNotText = 177,
    WaitForNotTitle = 178,
    WaitForNotValue = 179,
    WaitForNotVisible = 180,
    WaitForSelectedId = 181,
    WaitForSelectedIndex = 182,
    WaitForSelectedLabel = 183,
    WaitForSelectedValue = 184,
    WaitForText = 185,
    WaitForTextNotPresent = 186,
    WaitForTextPresent = 187,
    WaitForTitle = 188,
    WaitForUrl = 189,
    WaitForValue = 190,
    WaitForVisible = 191
  }
  /// <summary>
  /// Values are ordinals of detected ECN states. They are not bit flags and cannot be combined.
  /// </summary>
  public enum AvailableTransportEcn
  {
    NotSupported = 0,
    Supported = 1,
    AccEcnSupported = 2,
    AccEcnCongestionDetected = 3,
    AccEcnBleachingDetected = 4,
    CongestionDetected = 5,
    QuicVersionNotSupported = 6,
    BleachedPath = 7,
    AccEcnBleachedPath = 8,
    // names used by the Hawk synthetic library (009)
    AccBleachedPath = AccEcnBleachedPath, AccBleachingDetected = AccEcnBleachingDetected,
    AccCongestionDetected = AccEcnCongestionDetected, AccECN = AccEcnSupported, PassedTheEcnTest = Supported,
    ACC_ECN_SUPPORTED = 9,
    ASSUMED_ACC_ECN_PATH_BLEACHING = 10,
    ASSUMED_CONGESTION = 11,
    ASSUMED_PATH_BLEACHING = 12,
    AccEcnBleaching = 13,
    END_TO_END_CONGESTION = 14,
    PATH_BLEACHING = 15,
    QUIC_VERSION_NOT_SUPPORTED = 16,
    SUPPORTED = 17,
    UNSUPPORTED = 18
  }
  /// <summary>
  /// Defines the flags available for selection.
  /// </summary>
  [System.Flags]
  public enum AvailableUserAccessFlags
  {
    /// <summary>
    /// These bits record per-user access and notification states. WelcomeEmailSent is bit 3, which
    /// is 8.
    /// </summary>
    None = 0,
    ReleaseNotes = 1 << 0,
    NodeUpdates = 1 << 1,
    KnowledgeDevelopment = 1 << 2,
    WelcomeEmailSent = 1 << 3
  }


  /// <summary>
  /// Stored ordinals added in sequence, not grouped by vendor. For example, IPhone15 = 26 comes
  /// before GalaxyS22. Add new devices at the end only.
  /// </summary>
  public enum AvailableUserAgentType
  {
    None = 0,
    IE = 1,
    Chrome = 2,
    Android = 3,
    IPhone = 4,
    IPad2 = 5,
    KindleFire = 6,
    GalaxyTab = 7,
    IPhone5 = 8,
    IPadMini = 9,
    GalaxyNote = 10,
    Nexus7 = 11,
    Nexus4 = 12,
    NokiaLumia920 = 13,
    IPhone6 = 14,
    BlackBerryZ30 = 15,
    GalaxyS4 = 16,
    HTCOneX = 17,
    LGOptimusG = 18,
    DroidRazrHD = 19,
    Nexus6 = 20,
    IPhone6s = 21,
    GalaxyS6 = 22,
    IPhone7 = 23,
    GooglePixel = 24,
    GalaxyS8 = 25,
    IPhone15 = 26,
    GalaxyS22 = 27,
    GalaxyS22Plus = 28,
    GalaxyS22Ultra = 29,
    GalaxyS21 = 30,
    GalaxyS21Plus = 31,
    GalaxyS21Ultra = 32,
    GalaxyS20 = 33,
    GalaxyS20Plus = 34,
    GalaxyS20Ultra = 35,
    GalaxyS9 = 36,
    GalaxyS9Plus = 37,
    GooglePixel6 = 38,
    GooglePixel6Pro = 39,
    GooglePixel5 = 40,
    GooglePixel4 = 41,
    GooglePixel4XL = 42,
    GooglePixel7 = 43,
    GooglePixel7Pro = 44,
    GalaxyS23 = 45,
    GalaxyS23Ultra = 46,
    IPhone12 = 47,
    IPhone12Pro = 48,
    IPhone13 = 49,
    IPhone13Pro = 50,
    IPhone16Pro = 51,
    IPhone16Plus = 52,
    SamsungGalaxyS25Ultra = 53,
    MotoGStylus = 54,
    HTCDesire20Plus = 55,
    MotoGPower = 56,
    GooglePixel4a = 57,
    SamsungGalaxyTabA7Lite = 58,
    GooglePixelTablet = 59,
    GooglePixel5a = 60,
    IPad8Gen = 61,
        // members the BackEndDataObjects code (022/084) uses
        AndroidPhone = 62,
        DesktopChrome = 63,
        DesktopIE = 64,
        GalaxyNotePhone = 65,
        GalaxyS6Phone = 66,
        GalaxyTablet = 67,
        IPad2Tablet = 68,
        IPadMiniTablet = 69,
        IPhone5Phone = 70,
        IPhone6Phone = 71,
        IPhone6sPhone = 72,
        IPhone7Phone = 73,
        IPhonePhone = 74,
        KindleFireTablet = 75,
        LumiaPhone = 76,
        Nexus4Phone = 77,
        Nexus7Tablet = 78,
        NonSpecific = 79,
        NotInSessionOrInvalid = 80,
        UNKNOWN = 81,
        none = None
    }

  /// <summary>
  /// Picks where settings come from. Parent is zero and so is the default.
  /// </summary>
  public enum AvailableUtilizeSettingType
  {
    Parent = 0,
    Specific = 1,
    ParentAndSpecific = 2,
    NoSettings = 3,
        // members the BackEndDataObjects code (022/084) uses
        Historical = 4,
        Inherit = 5,
        Local = 6,
        None = 7,
        Single = 8
    }

  /// <summary>
  /// Defines the chart library to be used to render the given settings.
  /// </summary>
  public enum AvailableVisualizationChartingLibrary : byte
  {
    /// <summary>
    /// Each Display name is looked up as a key in LocalizedStrings, so any member added here needs
    /// a matching resource entry.
    /// </summary>
    [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
    None = 0,

    [Display(Name = "D3V35", ResourceType = typeof(LocalizedStrings))]
    D3V35 = 1,

    [Display(Name = "DygraphsV11", ResourceType = typeof(LocalizedStrings))]
    DygraphsV11 = 2,

    [Display(Name = "PlotlyV15", ResourceType = typeof(LocalizedStrings))]
    PlotlyV15 = 3,

    [Display(Name = "Rickshaw", ResourceType = typeof(LocalizedStrings))]
    Rickshaw = 4,

    [Display(Name = "NVD3V18", ResourceType = typeof(LocalizedStrings))]
    NVD3V18 = 5,

    [Display(Name = "D3V40", ResourceType = typeof(LocalizedStrings))]
    D3V40 = 6,
  }

  /// <summary>
  /// Numbering starts at 1, so zero is not a valid member and is the value of an unset field. Each
  /// member here sits at the bit position one below its value in
  /// AvailableVisualizationSettingsFlag. For example, HasDimension = 3 and its flag is 1 &lt;&lt;
  /// 2.
  /// </summary>
  public enum AvailableVisualizationSetting
  {
    HasBreakDown1 = 1,
    HasBreakDown2,
    HasDimension,
    HasDefaultMetrics,
    HideSummary,
    IncludeIndex,
    IsRealUser,
    HasFirstNonDateKey,
    HasSecondNonDateKey
  }

  /// <summary>
  /// The flag form of AvailableVisualizationSetting. There is no None member, so an empty set is
  /// (AvailableVisualizationSettingsFlag)0.
  /// </summary>
  [System.Flags]
  public enum AvailableVisualizationSettingsFlag
  {
    HasBreakDown1 = 1 << 0,
    HasBreakDown2 = 1 << 1,
    HasDimension = 1 << 2,
    HasDefaultMetrics = 1 << 3,
    HideSummary = 1 << 4,
    IncludeIndex = 1 << 5,
    IsRealUser = 1 << 6,
    HasFirstNonDateKey = 1 << 7,
    HasSecondNonDateKey = 1 << 8
  }

  /// <summary>
  /// Backed by a short, holding milliseconds in steps of 500. The largest, 5000, fits well within
  /// short.MaxValue.
  /// </summary>
  public enum AvailableWaitForNoActivity : short
  {
    Zero = 0,
    FiveHundred = 500,
    OneThousand = 1000,
    FifteenHundred = 1500,
    TwoThousand = 2000,
    TwentyFiveHundred = 2500,
    ThreeThousand = 3000,
    ThirtyFiveHundred = 3500,
    FourThousand = 4000,
    FortyFiveHundred = 4500,
    FiveThousand = 5000
  }

  /// <summary>
  /// Defines the types of requests used for RunWaterfall data.
  /// These values are not persisted and are used only to define a column output in JSON or CSV.
  /// </summary>
  public enum AvailableWaterfallDataRequestType
  {
    /// <summary>
    /// No specific initiator (0, which the binary form writes for none): the default of the
    /// BackEndDataObjects RUM waterfall records.
    /// </summary>
    SparseAndGlimpse = 0,

    /// <summary>
    /// An XMLHTTPRequest.
    /// </summary>
    XMLHttpRequest = 1,

    /// <summary>
    /// An SVG is being loaded.
    /// </summary>
    SVG = 2,

    /// <summary>
    /// An object is being loaded.
    /// </summary>
    Image = 3,

    /// <summary>
    /// A JavaScript file is being loaded.
    /// </summary>
    Script = 4
  }

  /// <summary>
  /// Column ids for the waterfall grid, stored by number. None is zero and means no field.
  /// </summary>
  public enum AvailableWaterfallDisplayFields
  {
    None = 0,
    Host = 1,
    IPAddress = 2,
    ResponseCode = 3,
    ContentType = 4,
    Connection = 5,
    HeaderSize = 6,
    FileSize = 7,
    RequestCookieCount = 8,
    RequestCookieSize = 9,
    ResponseCookieCount = 10,
    ResponseCookieSize = 11,
    Throughput = 12,
    Blocked = 13,
    Dns = 14,
    Connect = 15,
    Send = 16,
    Wait = 17,
    Load = 18,
    TimeToFirstByte = 19,
    Response = 20,
    Start = 21,
    End = 22,
    TimeLine = 23,
    Ssl = 24,
    ConnectionId = 25,
    Referer = 26,
    Zones = 27,
    Protocol = 28,
    ContentEncoding = 29,
    HTTPMethod = 30
  }

  /// <summary>
  /// No explicit values, so Hour is 0 and Day is 1. Reordering would change stored values.
  /// </summary>
  public enum AvailableWaterfallLookbackInterval
  {
    Hour,
    Day
  }

  public enum AvailableWaterfallRequestType
  {
    /// <summary>
    /// No special designation.
    /// </summary>
    None = 0,

    /// <summary>
    /// The request failed on its last attempt.
    /// </summary>
    Failed = 1,

    /// <summary>
    /// The request was canceled, either by the user or by the browser itself.
    /// </summary>
    Cancelled = 2,

    /// <summary>
    /// The request landed without being compressed, when it should have been compressed.
    /// </summary>
    Uncompressed = 3,

    /// <summary>
    /// The request was made over HTTP/1.0.
    /// </summary>
    Http1Dot0 = 4,

    /// <summary>
    /// The request was made over HTTP/1.1.
    /// </summary>
    Http1Dot1 = 5,
    
    /// <summary>
    /// The request was made over HTTP/2.0.
    /// </summary>
    Http2Dot0 = 9,

    /// <summary>
    /// The request was made over SSL.
    /// </summary>
    Secure = 6,

    /// <summary>
    /// This page enforces our content security policy by rewriting http:// request to https://
    /// </summary>
    Unsecure = 7,

    /// <summary>
    /// The request terminated with a connection close message. This indicates a problem on the server.
    /// </summary>
    Closed = 8
  }
  /// <summary>
  /// Template options that can be combined. Both set gives 3.
  /// </summary>
  [System.Flags]
  public enum AvailableWaterfallTemplateFlags
  {
    None = 0,
    ExpandGrid = 1 << 0,
    SplitTimeline = 1 << 1
  }

  /// <summary>
  /// Byte-backed. The values 9 and 10 and the ranges 15 to 52, 55 to 57 and 59 to 254 are
  /// unassigned. OtherAddressFailure matches the 58 used in AvailableTraceRouteErrorCode.
  /// </summary>
  public enum AvailableWebSocketErrorCode : byte
  {
    None = 0,
    DnsFailure = 1,
    ConnectionFailure = 2,
    SslFailure = 3,
    Timeout = 4,
    TimeoutTransaction = 5,
    TooMuchReceivedData = 6,
    TooManyItems = 7,
    TooManyRedirections = 8,
    TransactionNoSteps = 11,
    TransactionInvalidUrl = 12,
    TransactionTooManySteps = 13,
    TransactionVerbFailure = 14,
    OtherContentCompareRegexFailure = 53,
    OtherContentSizeTestUrlFailure = 54,
    OtherAddressFailure = 58,

    /// <summary>
    /// The problem is unknown.
    /// </summary>
    Unknown = byte.MaxValue,
        // members the BackEndDataObjects code (022/084) uses
        CloseTimeout = 59,
        ConnectFailure = 60,
        HandshakeFailure = 61,
        IoFailure = 62,
        NoError = 63,
        NoMoreDataItems = 64,
        NoPermission = 65,
        PageContentMismatch = 66,
        ReceiveTimeout = 67,
        SendFailure = 68,
        SslHandshakeFailure = 69,
        TransactionFailure = 70,
        TransferFailure = 71,
        UnknownState = 72,
        // names used by the Hawk synthetic library (009)
        WebSocketAssertionFailed = TransactionVerbFailure, WebSocketConnectResetOrRefused = ConnectionFailure,
        WebSocketDnsFailure = DnsFailure, WebSocketError = Unknown, WebSocketInvalidRedirect = TooManyRedirections,
        WebSocketInvalidUrl = TransactionInvalidUrl, WebSocketReplyNotMatched = 73, WebSocketReplyNotReceived = 74,
        WebSocketTlsError = SslFailure, WebSocketTransactionTimedOut = TimeoutTransaction,
        WebSocketUnknownError = Unknown
    }

  /// <summary>
  /// One bit per week of the month, so several weeks can be chosen. Every week gives 31. There is
  /// no zero member.
  /// </summary>
  [System.Flags]
  public enum AvailableWeekOfMonths
  {
    First = 1 << 0,
    Second = 1 << 1,
    Third = 1 << 2,
    Fourth = 1 << 3,
    Fifth = 1 << 4
  }

  /// <summary>
  /// Numbering starts at 1 and each member after takes the next number, so SLA is 14. Zero is not a
  /// widget type. Add new types only at the end.
  /// </summary>
  public enum AvailableWidgetType
  {
    RecentAlerts = 1,
    RecentErrors,
    SlowTestRuns,
    TestPerformance,
    SavedChart,
    TestAvailabilityAndPerformance,
    WebpageEmbed,
    GlimpseSavedChart,
    InstantTest,
    Visualization,
    Tile,
    OutageAnalyzer,
    CustomTile,
    /// <summary>
    /// Service Level Agreement (SLA)
    /// </summary>
    SLA
  }

  /// <summary>
  /// Byte-backed. Unknown is 255 so that it stays clear of any codes added later.
  /// </summary>
  public enum AvailableWifiErrorCode : byte
  {
    /// <summary>
    /// There was no error.
    /// </summary>
    None = 0,

    /// <summary>
    /// There was an internal failure.
    /// </summary>
    UnknownInternalFailure = 1,

    /// <summary>
    /// Unknown error returned by the host platform.
    /// </summary>
    UnknownHostPlatformError = 2,

    /// <summary>
    /// There is no wifi adaptor present on the system.
    /// </summary>
    AdaptorNotPresent = 3,

    /// <summary>
    /// There is no open connection.
    /// </summary>
    NotConnected = 4,

    /// <summary>
    /// The requested metric was not found.
    /// </summary>
    MetricNotFound = 5,

    /// <summary>
    /// The problem is unknown.
    /// </summary>
    Unknown = byte.MaxValue,
        // members the BackEndDataObjects code (022/084) uses
        ConnectionFailed = 6,
        ContentMismatch = 7,
        SystemLimitFailed = 8,
        // names used by the Hawk synthetic library (009)
        FailedToReadWifiAdaptorData = UnknownInternalFailure, UnknownAgentHostPlatform = UnknownHostPlatformError,
        WifiAdaptationNotPresent = 9, WifiAdaptorNotPresent = AdaptorNotPresent, WifiConnected = 10, WifiEnabled = 11,
        WifiMetricNotFound = MetricNotFound, WifiNotConnected = 12,
    Client = 13,
    NoAdapter = 14,
    NoNetwork = 15,
    Stale = 16
    }

  /// <summary>
  /// Defines all valid network modes used for metrics such as link speeds and other performance measures.
  /// </summary>
  public enum AvailableWifiModeType
  {
    /// <summary>
    /// The network mode is unknown.
    /// </summary>
    None = 0,

    /// <summary>
    /// Computer-to-computer with no intermediary device.
    /// </summary>
    AdHoc = 1,

    /// <summary>
    /// A wireless adaptor connected to another computer through a central point of access.
    /// </summary>
    Infrastructure = 2,

    /// <summary>
    /// This is the main device that all other devices connect to. The server device with this
    /// setting will control the permissions for all other devices in a wireless network.It can
    /// coordinate access to the network devices and optimize shares or packets between two clients.
    /// The master device will have permissions equal to Read Write.
    /// </summary>
    Managed = 3,

    /// <summary>
    /// The system allows wireless computing over a LAN, yet also causes information processing to be
    /// stored mostly on the primary network device such as a central server.
    /// </summary>
    Master = 4,

    /// <summary>
    /// This device takes the signal from the access point and rebroadcasts it.
    /// </summary>
    Repeater = 5,

    /// <summary>
    /// The secondary device can have a setting of a client, station, repeater, bridge repeater or
    /// secondary master. In this network the client refers to a WDS only station. Throughout networks
    /// the client setting is predominately used if a station does not have a DHCP server built in. The
    /// secondary master is used for two master access points; the secondary master setting also has the
    /// ability to act as a DHCP server and is also able to provide bridge functions to the network.
    /// </summary>
    Secondary = 6,

    /// <summary>
    /// One way communication, such as a pager.
    /// </summary>
    Monitor = 7,

    /// <summary>
    /// Automatically determined based on adaptor state.
    /// </summary>
    Auto = 8,
  }

  /// <summary>
  /// Stored ordinals, not strength rankings. A higher value does not mean a stronger protocol.
  /// </summary>
  public enum AvailableWifiSecurityType
  {
    /// <summary>
    /// The network mode is unknown.
    /// </summary>
    None = 0,

    /// <summary>
    /// The used wpa protocol is wpa 2.0. This type of wireless security has reportedly be cracked.
    /// Although it is used the most out of other types of wireless securities.
    /// </summary>
    Wpa2 = 1,

    /// <summary>
    /// Wep is a form of security highly comprised. Although wep is a great form of security it is not that
    /// reliable. Wep can be cracked with software called airsnort our aircrack. Although they are often
    /// cracked they are still used a lot due to hardware that does not support new forms of wireless security.
    /// </summary>
    Wep = 2,

    /// <summary>
    /// Not sure what wps stands for now, but what it does is configures security for devices that synchronize
    /// with the access point. This form of wireless security is mostly suited for printers and other devices.
    /// Although wps is a simple form of security, it is an insecure wireless network security since it uses a
    /// wireless password that can be cracked by a cracking software.
    /// </summary>
    Wps = 3,

    /// <summary>
    /// Use of passphrases, consisting of 20 hexadecimal symbols, or up to 63 useable access symbols. This is a lot
    /// more secure than wep key which only accepts up to 13 characters.
    /// </summary>
    Wpa = 4,

    /// <summary>
    /// This standard makes use of the Temporal Key Integrity Protocol or (TKIP) It is better method of transmitting
    /// packets over networks. It uses the session information between two computers in order to find out whether
    /// the original computer still has the security key that was given to it. A cracker would have to make the process
    /// iterative in order to hack into this type of security.
    /// </summary>
    WpaWpa2 = 5,
  }

  /// <summary>
  /// No None member, so an unset field reads as G3.
  /// </summary>
  public enum AvailableWirelessNetworkType
  {
    G3 = 0,
    G4 = 1,
    LTE = 2
  }

  /// <summary>
  /// The numbers are not sequential. Each value must match the exact code the agent reports, so
  /// never renumber one.
  /// </summary>
  public enum AvailableWptAgentTestRunErrorCode
  {
    /// <summary>
    /// Successful completion of the test run.
    /// </summary>
    Success = 0,

    /// <summary>
    /// Unknown error in Agent code.
    /// </summary>
    AgentError = 500,

    /// <summary>
    /// Internal error in WPT code.
    /// </summary>
    InternalError = 550,

    /// <summary>
    /// Toolbar timed out while trying to connect or navigate to URL.
    /// </summary>
    ErrorNavigation = 12999,

    /// <summary>
    /// Error in script execution.
    /// </summary>
    ErrorScript = 88888,

    /// <summary>
    /// Timeout due to cookie dialog.
    /// </summary>
    ErrorTimeoutWaitingForDomElement = 99996,

    /// <summary>
    /// Timeout, possibly due to script collision.
    /// </summary>
    ErrorTimeout1 = 99997,

    /// <summary>
    /// Generic toolbar error, similar to Content Negative in Dashboard.
    /// </summary>
    ErrorTimeout2 = 99998,

    /// <summary>
    /// No explicit error in toolbar, maps to Content Negative in Dashboard this is also used to define a content-error success way to do this in SAAS.
    /// </summary>
    SuccessWithContentErrors = 99999
  }

  /// <summary>
  /// Int-backed. Unknown is zero and so is the default.
  /// </summary>
  public enum AvailableWptDevicePlatformType : int
  {
    Unknown = 0,
    Desktop = 1,
    Mobile = 2,
    Tablet = 3,
  };

  public enum AvailableWptRecordType
  {
    /// <summary>
    /// This is also the default record type value.
    /// </summary>
    None = 0,

    /// <summary>
    /// WPT usage for web tests.
    /// </summary>
    WebRun = 1,

    /// <summary>
    /// WPT usage for script tests.
    /// </summary>
    TransactionRun = 2,

    /// <summary>
    /// WPT usage for Lighthouse tests.
    /// </summary>
    LighthouseRun = 3,

    /// <summary>
    /// WPT usage for Timeline tests.
    /// </summary>
    JsonObjectWaterfallData = 4,
        // members the BackEndDataObjects code (022/084) uses
        Default = 5,
        JsonObjectWaterfallRecord = 6,
        Lighthouse = 7,
        NotSet = 8,
        Step = 9,
        WebPageTestLighthouse = 10,
        WebPageTestStepRun = 11,
        WebPageTestTestRun = 12
    }

  /// <summary>
  /// The view a WPT record came from. None is zero and so is the default.
  /// </summary>
  public enum AvailableWptRunType
  {
    /// <summary>
    /// This is also the default record type value.
    /// </summary>
    None = 0,
    /// <summary>
    /// The first load of the page.
    /// </summary>
    FirstView = 1,
    /// <summary>
    /// A reload of the page after the first view.
    /// </summary>
    RepeatView = 2,
    /// <summary>
    /// A Lighthouse run.
    /// </summary>
    Lighthouse = 3,
        // members the BackEndDataObjects code (022/084) uses
        RepeatedRun = 4
    }

  /// <summary>
  /// Status codes for the WPT queue and upload exchange, numbered in sequence up to 42. Unknown is
  /// parked at 255 so there is room to grow.
  /// </summary>
  public enum AvailableWptStatusCode
  {
    /// <summary>
    /// Zero, which means no status has been set.
    /// </summary>
    None = 0,
    NoTestData = 1,
    InvalidPriority = 2,
    NoNodeProvided = 3,
    InvalidNodeProvided = 4,
    ServerInactive = 5,
    NodeNotWpt = 6,
    WrongPopulation = 7,
    InvalidHeader = 8,
    NoTestKeyProvided = 9,
    NoPriorityProvided = 10,
    NoUpdateCodeProvided = 11,
    InvalidUpdateCode = 12,
    NoMachineNameProvided = 13,
    QueueIsEmpty = 14,
    TestAlreadyInQueue = 15,
    InconsistentState = 16,
    ImproperlyFormattedParameters = 17,
    JsonParsingError = 18,
    PayloadIsTooBig = 19,
    InvalidTestKeyProvided = 20,
    TestDoesNotExist = 21,
    TestAlreadyUploaded = 22,
    InternalError = 23,
    TestNotInQueue = 24,
    TestResultsMissingSaasTestId = 25,
    TestResultsMissingSaasDeviceTypeId = 26,
    TestResultsMissingTimestamp = 27,
    TestResultsSaasTestInvalidOrInactive = 28,
    TestResultsSaasTestProductInvalid = 29,
    TestResultsSaasTestDivisionInvalid = 30,
    TestResultsErrorParsingContent = 31,
    TestResultsOtherError = 32,

    /// <summary>
    /// Not used. WPT interprets any non-success response code as NotReady so probably no value in using this.
    /// </summary>
    MachineNotReady = 33,

    /// <summary>
    /// Codes 34 to 38 cover instant tests.
    /// </summary>
    TestResultsMissingInstantTestId = 34,
    TestResultsMissingInstantDivisionId = 35,
    TestResultsInstantTestDivisionInvalid = 36,
    QueueInstantTestMissingValidDivisionId = 37,
    QueueInstantTestMissingInstantTestId = 38,

    /// <summary>
    /// Indicates that the MD5 calculated against the received content does not match the provided CRC.
    /// </summary>
    DownloadAssetInvalidChecksum = 39,

    /// <summary>
    /// Indicates that the downloaded asset could not be written to the cache folder.
    /// </summary>
    DownloadAssetCannotStoreLocally = 40,

    /// <summary>
    /// Indicates that the operation was not expected, was bogus, or was otherwise unrecognized.
    /// </summary>
    DownloadAssetUnrecognized = 41,

    /// <summary>
    /// Indicates that the agent is trying to shutdown while in the middle of downloading assets. WPT will interpret this as MachineNotReady.
    /// </summary>
    ServerShutdown = 42,

    /// <summary>
    /// Kept apart from the sequential codes so that new codes can be added below it.
    /// </summary>
    Unknown = 255,
        // members the BackEndDataObjects code (022/084) uses
        ErrorExists = 256,
        ErrorInstantWptResultInstantDivisionInvalid = 257,
        ErrorInstantWptResultNoInstantDivisionId = 258,
        ErrorInstantWptResultNoInstantTestId = 259,
        ErrorRequest = 260,
        ErrorTestKeyMissing = 261,
        ErrorWptEnqueueKeyFound = 262,
        ErrorWptEnqueueNoMachineName = 263,
        ErrorWptEnqueueNoPriority = 264,
        ErrorWptEnqueueUpdateTypeInvalid = 265,
        ErrorWptInternalError = 266,
        ErrorWptMachineNotReady = 267,
        ErrorWptNodeIdMissing = 268,
        ErrorWptNodeInactive = 269,
        ErrorWptNodeIndetifiableInHeader = 270,
        ErrorWptNodeNonWptType = 271,
        ErrorWptNodeNotFound = 272,
        ErrorWptNodeOtherPopulation = 273,
        ErrorWptNodePriorityInvalid = 274,
        ErrorWptParametersInvalidFormat = 275,
        ErrorWptPostData = 276,
        ErrorWptPostTooLarge = 277,
        ErrorWptQueueEmpty = 278,
        ErrorWptQueueInconsistent = 279,
        ErrorWptResultAlreadyReceived = 280,
        ErrorWptResultNoRecordTime = 281,
        ErrorWptResultNoSaasDeviceTypeId = 282,
        ErrorWptResultNoSaasTestId = 283,
        ErrorWptResultParsing = 284,
        ErrorWptResultProcessingOther = 285,
        ErrorWptResultSaasDivisionInvalid = 286,
        ErrorWptResultSaasProductInvalid = 287,
        ErrorWptResultSaasTestIdInvalid = 288,
        ErrorWptResultTestKeyInvalid = 289,
        ErrorWptResultTestNotInQueue = 290,
        ErrorWptUnknownTest = 291,
        ErrorWptUpdateNoStatusCode = 292,
        ErrorWptUpdateTestResultsUnSerializable = 293,
        NotUnderstood = 294,
        UnableToReadPostData = 295,
        UnknownError = 296
    }
  /// <summary>
  /// Option bits sent with a WPT test. Lighthouse is bit 0.
  /// </summary>
  [System.Flags]
  public enum AvailableWptTestOptionBitFlags
  {
    /// <summary>
    /// No options.
    /// </summary>
    None = 0,
    LightHouse = 1 << 0
  }

  /// <summary>
  /// The final state of a test as reported back. Completed is zero.
  /// </summary>
  public enum AvailableWptTestUpdateCode
  {
    Completed = 0,
    Cancelled = 1,
    Error = 2,
        // members the BackEndDataObjects code (022/084) uses
        Failure = 3,
        OK = 4,
        Success = 5
    }
}
