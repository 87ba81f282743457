/*
 * Holds the settings of one synthetic test as a plain mutable object and shows them through two
 * views: a read-only one and a read-write one. Each value lives in a single public auto-property,
 * and both interface views forward to it. A write through the mutable view, or directly on the
 * class, is therefore visible at once through the read-only view and the class itself. Collections
 * are stored as IDictionary or IList and given to the read-only view by casting that same instance
 * to IReadOnlyDictionary or IReadOnlyList, with no copy. Nothing here validates, defaults or
 * converts a value, so the code that fills the object decides what every setting holds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models;

/// <summary>
/// Internal, so only its own assembly can name or construct it. Code in that assembly can also use
/// the public properties directly, and those touch the same storage as both interface views.
/// </summary>
internal class SyntheticNodeTest : ISyntheticNodeTest, ISyntheticNodeTestMutable
{
    /// <summary>
    /// Assigns nothing. Value-typed properties start at their defaults: zero, false,
    /// DateTime.MinValue, TimeSpan.Zero and enum value 0. Every reference-typed property starts
    /// null, including the ones declared non-nullable such as the dictionaries,
    /// BandwidthThrottleSettings and MiniHarLogObject.
    /// </summary>
    public SyntheticNodeTest() { }

    #region Properties
    /// <summary>
    /// Stored exactly as assigned, with no time zone or DateTime.Kind adjustment. Comparing it with
    /// ExpectedRuntime or ReportWindowTime only gives a sound answer when all three were set with
    /// the same Kind.
    /// </summary>
    public DateTime
        ActualRuntime { get; set; }

    /// <summary>
    /// Independent of ActualRuntime: neither is computed from the other here. A TimeSpan can also
    /// be negative as well as positive.
    /// </summary>
    public TimeSpan
        ActualRuntimeSpanOffset { get; set; }

    public string?
        AdditionalConfigurationData { get; set; }

    public string?
        ApiPostUrlRealTime { get; set; }

    public AvailableApiPostFormatType
        ApiPostUrlRealTimeFormatType { get; set; }

    /// <summary>
    /// A byte holds 0 to 255. Converting a larger int needs an explicit cast, which wraps in an
    /// unchecked context; for example (byte)300 becomes 44, because 300 - 256 = 44.
    /// </summary>
    public byte
        ApiPostUrlRealTimeNumOfAttemptsBeforeAlert { get; set; }

    /// <summary>
    /// Nullable, so null is a state of its own, separate from every enum member, including the one
    /// with value 0.
    /// </summary>
    public AvailableApiTransactionScriptType?
        ApiTransactionScriptType { get; set; }

    public AvailableAuthenticationMethodType
        AuthenticationMethodTypeId { get; set; }

    /// <summary>
    /// Raw bytes kept as given; this class neither encrypts nor decrypts them. The getter returns
    /// the stored array itself, so writing into the returned array changes the stored value.
    /// </summary>
    public byte[]?
        AuthenticationPassword { get; set; }

    public byte[]?
        AuthenticationPasswordKey { get; set; }

    public byte[]?
        AuthenticationUserNameEncrypted { get; set; }

    /// <summary>
    /// Declared non-nullable but never initialised here, so it reads as null until a caller assigns
    /// it.
    /// </summary>
    public IFeederBandwidthThrottleSettings
        BandwidthThrottleSettings { get; set; }

    /// <summary>
    /// A short, so the largest value it can carry is 32767.
    /// </summary>
    public short
        CaptureSnapshotFilmStripFreq { get; set; }

    /// <summary>
    /// Like the other byte-array settings, it is handed out by reference, so the read-only view
    /// does not stop a caller from changing the bytes inside.
    /// </summary>
    public byte[]?
        CertificateData { get; set; }

    public byte[]?
        CertificateThumbprint { get; set; }

    /// <summary>
    /// A short caps this at 32767 milliseconds, about 32.8 seconds. Nothing here rejects zero or
    /// negative values.
    /// </summary>
    public short
        ContinuousFrequencyMSec { get; set; }

    public string?
        CustomizedFormatData { get; set; }

    public AvailableApiPostFormatType
        CustomizedFormatType { get; set; }

    /// <summary>
    /// The read-only view casts this same instance to IReadOnlyDictionary, so the assigned object
    /// must implement both interfaces, as Dictionary&lt;TKey,TValue&gt; does. Null passes through
    /// the cast as null, but an IDictionary that lacks the read-only interface makes that getter
    /// throw InvalidCastException.
    /// </summary>
    public IDictionary<string, IFeederAuthentication>
        DictionaryAuthentication { get; set; }

    public IDictionary<string, IFeederAuthentication>
        DictionaryAuthenticationTokens { get; set; }

    /// <summary>
    /// Key matching follows the comparer of whatever dictionary is assigned. A
    /// Dictionary&lt;string,int&gt; built without one compares ordinally, so "Abc" and "abc" are
    /// separate keys.
    /// </summary>
    public IDictionary<string, int>
        DictionaryDivisionInsightIndicators { get; set; }

    public IDictionary<string, int>
        DictionaryDivisionInsightTracepoints { get; set; }

    /// <summary>
    /// Keyed by int, unlike the neighbouring string-keyed dictionaries, so lookups need the numeric
    /// key rather than a name.
    /// </summary>
    public IDictionary<int, IFileReferenceData>
        DictionaryFileData { get; set; }

    public IDictionary<string, IFeederFileReference>
        DictionaryFileReferences { get; set; }

    /// <summary>
    /// The three division settings are independent and have different widths: int, long and an
    /// enum. No code here keeps them consistent with one another.
    /// </summary>
    public int
        DivisionId { get; set; }

    public long
        DivisionParentId { get; set; }

    public AvailableObjectType
        DivisionParentType { get; set; }

    /// <summary>
    /// Null and 0 are distinct here, so code reading it has to treat a missing value separately
    /// from a count of zero.
    /// </summary>
    public byte? DnsQueryAttempts { get; set; }

    /// <summary>
    /// Nullable short: null means unset, and any set value lies between -32768 and 32767.
    /// </summary>
    public short?
        DnsQueryTimeout { get; set; }

    public AvailableDnsQueryType
        DnsQueryTypeId { get; set; }

    /// <summary>
    /// Nothing here limits the value. A byte spans 0 to 255, while the DSCP field of an IP header
    /// is six bits wide, 0 to 63, so any range check is left to the code that fills or applies it.
    /// </summary>
    public byte
        DscpValue { get; set; }

    /// <summary>
    /// Signed and nullable, so it can hold null, negative numbers and values up to 127. The ECN
    /// field of an IP header is two bits, 0 to 3, and nothing here narrows it to that range.
    /// </summary>
    public sbyte? EcnValue { get; set; }

    public string?
        EmulatedPlusUserAgentString { get; set; }

    public AvailableUserAgentType
        EmulatedPlusUserAgentType { get; set; }

    /// <summary>
    /// Has no link to ActualRuntime; no difference or offset between the two is computed here.
    /// </summary>
    public DateTime
        ExpectedRuntime { get; set; }

    public AvailableFtpTestFlag
        FtpTestBitFlags { get; set; }

    /// <summary>
    /// An int, so the largest size it can express is 2,147,483,647; a negative value is not
    /// rejected.
    /// </summary>
    public int
        FtpTestUploadFileSize { get; set; }

    /// <summary>
    /// A byte, so 0 to 255.
    /// </summary>
    public byte
        GroupNumber { get; set; }

    /// <summary>
    /// Height and Width are separate shorts, each limited to 32767; no aspect ratio or minimum is
    /// enforced.
    /// </summary>
    public short
        Height { get; set; }

    public AvailableTestHttpMethod
        HttpMethodTypeId { get; set; }

    public AvailableHttpTestSettings
        HttpSettingsId { get; set; }

    /// <summary>
    /// A 64-bit id, independent of TestId and TestIdDeprecated.
    /// </summary>
    public long
        InstantaneousId { get; set; }

    public bool IsMivoRia { get; set; }

    /// <summary>
    /// Only stores the flag. Nothing here checks that SelfZonePattern actually parses as a regular
    /// expression when the flag is true.
    /// </summary>
    public bool IsSelfZonePatternInRegexFormat { get; set; }

    public bool IsUsingCloudStorageOverride { get; set; }

    /// <summary>
    /// Signed byte, so -128 to 127; negative counts are accepted as stored.
    /// </summary>
    public sbyte LastHopProbeCount { get; set; }

    /// <summary>
    /// Nullable list. The read-only view casts this same instance to IReadOnlyList, which
    /// List&lt;T&gt; and arrays implement, and a null list comes back as null.
    /// </summary>
    public IList<IFeederAlertGroupItem>?
        ListAlertGroupItems { get; set; }

    public IList<IFeederAlertGroupItem>?
        ListApiRealTimeSummaryAlertGroupItems { get; set; }

    /// <summary>
    /// Kept apart from ListRequestHeaders; the two header lists are never merged or compared here.
    /// </summary>
    public IList<IFeederAssociatedRequestHeaderFlyweight>?
        ListApiRealTimeSummaryRequestHeaders { get; set; }

    public IList<IFeederCustomTestDataElementFlyweight>?
        ListCustomTestDataElements { get; set; }

    public IList<IFeederLabel>?
        ListLabels { get; set; }

    /// <summary>
    /// The element type is shared with no other list here, and the list may be null or empty, so
    /// readers need to handle both.
    /// </summary>
    public IList<INodeToNodeInfo>?
        ListNodeToNodeInfo { get; set; }

    public IList<IFeederProxyConfig>?
        ListProxyConfig { get; set; }

    public IList<IFeederAssociatedRequestHeaderFlyweight>?
        ListRequestHeaders { get; set; }

    /// <summary>
    /// An int, so the largest limit it can express is 2,147,483,647 bytes, just under 2 GiB.
    /// </summary>
    public int
        MaxDownloadBytes { get; set; }

    /// <summary>
    /// A short, so at most 32767; zero and negative values are stored unchanged.
    /// </summary>
    public short
        MaxStepRuntimeSecOverride { get; set; }

    /// <summary>
    /// Declared non-nullable, yet null until assigned, because the constructor sets nothing.
    /// </summary>
    public IMiniHarLog
        MiniHarLogObject { get; set; }

    public AvailableMonitorTypeFlags
        MonitorTypeBitFlags { get; set; }

    public string?
        MonitorVersion { get; set; }

    /// <summary>
    /// Stored independently of MonitorVersion and MonitorVersionType; setting one does not update
    /// the others.
    /// </summary>
    public int? MonitorVersionId { get; set; }

    public AvailableApplicationVersionType?
        MonitorVersionType { get; set; }

    public short
        PingAttempts { get; set; }

    public short
        PingBufferSize { get; set; }

    public string?
        PingOverride { get; set; }

    /// <summary>
    /// Signed byte; nothing here stops zero or negative values.
    /// </summary>
    public sbyte
        PingsPerHop { get; set; }

    /// <summary>
    /// A byte, so 0 to 255.
    /// </summary>
    public byte
        PlaybackTime { get; set; }

    /// <summary>
    /// Returned by reference like the other byte-array settings, so a reader can change the bytes
    /// inside.
    /// </summary>
    public byte[]?
        PublicKeyThumbprint { get; set; }

    public string?
        PublishMessage { get; set; }

    public string?
        PublishTopic { get; set; }

    /// <summary>
    /// Stored as given, with no rounding to any window boundary.
    /// </summary>
    public DateTime
        ReportWindowTime { get; set; }

    public string?
        RequestPostData { get; set; }

    public AvailableTextFormatType
        RequestPostDataFormatType { get; set; }

    /// <summary>
    /// An int count, used as stored; no lower bound is checked.
    /// </summary>
    public int
        RunMinutesFrequency { get; set; }

    /// <summary>
    /// Stored as plain text; no Regex is built or checked here. An invalid pattern is accepted and
    /// only fails wherever it is later compiled.
    /// </summary>
    public string?
        SelfZonePattern { get; set; }

    /// <summary>
    /// An enum value kept next to the pattern; it is not applied to anything in this class.
    /// </summary>
    public AvailableRegexFlag
        SelfZoneRegexFlag { get; set; }

    public string?
        SubscribeTopic { get; set; }

    public short SyntheticLocationId { get; set; }

    public AvailableTestFlag
        TestBitFlags { get; set; }

    /// <summary>
    /// TestId and TestIdDeprecated are separate longs. Assigning one leaves the other as it was.
    /// </summary>
    public long
        TestId { get; set; }

    public long TestIdDeprecated { get; set; }

    public string?
        TestName { get; set; }

    public AvailableTestType
        TestTypeId { get; set; }

    /// <summary>
    /// TestVersion and Version are separate bytes with no link between them.
    /// </summary>
    public byte TestVersion { get; set; }

    public sbyte ThresholdForContinuousFailingHops { get; set; }

    /// <summary>
    /// Any string, including null or one that is not a valid URI, is accepted as is.
    /// </summary>
    public string?
        Url { get; set; }

    public byte Version { get; set; }

    public short
        WaitForNoRequestOverride { get; set; }

    public short
        Width { get; set; }
    #endregion Properties

    #region Implementation of ISyntheticNodeTest and ISyntheticNodeTestMutable
    /// <summary>
    /// Every read-only member below is a getter-only explicit implementation that returns the
    /// matching auto-property. Every mutable member gets and sets that same property. Adding a
    /// setting that both interfaces declare means adding the auto-property plus one member for each
    /// interface, in this same shape.
    /// </summary>
    DateTime ISyntheticNodeTest.ActualRuntime =>
        ActualRuntime;

    /// <summary>
    /// Explicit implementations can only be reached through a reference typed as the interface. On
    /// a SyntheticNodeTest variable, ActualRuntime resolves to the public property instead, which
    /// shares the same storage.
    /// </summary>
    DateTime ISyntheticNodeTestMutable.ActualRuntime {
        get =>
            ActualRuntime;
        set =>
            ActualRuntime = value;
    }

    /// <summary>
    /// Returns the stored offset directly; TimeSpan is a value type, so the caller gets its own
    /// copy.
    /// </summary>
    TimeSpan ISyntheticNodeTest.ActualRuntimeSpanOffset =>
        ActualRuntimeSpanOffset;

    TimeSpan ISyntheticNodeTestMutable.ActualRuntimeSpanOffset {
        get =>
            ActualRuntimeSpanOffset;
        set =>
            ActualRuntimeSpanOffset = value;
    }

    string? ISyntheticNodeTest.AdditionalConfigurationData =>
        AdditionalConfigurationData;

    string? ISyntheticNodeTestMutable.AdditionalConfigurationData {
        get =>
            AdditionalConfigurationData;
        set =>
            AdditionalConfigurationData = value;
    }

    string? ISyntheticNodeTest.ApiPostUrlRealTime =>
        ApiPostUrlRealTime;

    string? ISyntheticNodeTestMutable.ApiPostUrlRealTime {
        get =>
            ApiPostUrlRealTime;
        set =>
            ApiPostUrlRealTime = value;
    }

    AvailableApiPostFormatType ISyntheticNodeTest.ApiPostUrlRealTimeFormatType =>
        ApiPostUrlRealTimeFormatType;

    AvailableApiPostFormatType ISyntheticNodeTestMutable.ApiPostUrlRealTimeFormatType {
        get =>
            ApiPostUrlRealTimeFormatType;
        set =>
            ApiPostUrlRealTimeFormatType = value;
    }

    /// <summary>
    /// The read-only view returns the same byte, so the 0 to 255 range applies to readers as well.
    /// </summary>
    byte ISyntheticNodeTest.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert =>
        ApiPostUrlRealTimeNumOfAttemptsBeforeAlert;

    byte ISyntheticNodeTestMutable.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert {
        get =>
            ApiPostUrlRealTimeNumOfAttemptsBeforeAlert;
        set =>
            ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = value;
    }

    AvailableApiTransactionScriptType? ISyntheticNodeTest.ApiTransactionScriptType =>
        ApiTransactionScriptType;

    AvailableApiTransactionScriptType? ISyntheticNodeTestMutable.ApiTransactionScriptType {
        get =>
            ApiTransactionScriptType;
        set =>
            ApiTransactionScriptType = value;
    }

    AvailableAuthenticationMethodType ISyntheticNodeTest.AuthenticationMethodTypeId =>
        AuthenticationMethodTypeId;

    AvailableAuthenticationMethodType ISyntheticNodeTestMutable.AuthenticationMethodTypeId {
        get =>
            AuthenticationMethodTypeId;
        set =>
            AuthenticationMethodTypeId = value;
    }

    /// <summary>
    /// Returns the stored array itself, so a holder of the read-only interface can still overwrite
    /// the password bytes.
    /// </summary>
    byte[]? ISyntheticNodeTest.AuthenticationPassword =>
        AuthenticationPassword;

    byte[]? ISyntheticNodeTestMutable.AuthenticationPassword {
        get =>
            AuthenticationPassword;
        set =>
            AuthenticationPassword = value;
    }

    byte[]? ISyntheticNodeTest.AuthenticationPasswordKey =>
        AuthenticationPasswordKey;

    byte[]? ISyntheticNodeTestMutable.AuthenticationPasswordKey {
        get =>
            AuthenticationPasswordKey;
        set =>
            AuthenticationPasswordKey = value;
    }

    byte[]? ISyntheticNodeTest.AuthenticationUserNameEncrypted =>
        AuthenticationUserNameEncrypted;

    byte[]? ISyntheticNodeTestMutable.AuthenticationUserNameEncrypted {
        get =>
            AuthenticationUserNameEncrypted;
        set =>
            AuthenticationUserNameEncrypted = value;
    }

    /// <summary>
    /// Can return null despite the non-nullable type if the mutable view or the class never
    /// assigned a value.
    /// </summary>
    IFeederBandwidthThrottleSettings ISyntheticNodeTest.BandwidthThrottleSettings =>
        BandwidthThrottleSettings;

    IFeederBandwidthThrottleSettings ISyntheticNodeTestMutable.BandwidthThrottleSettings {
        get =>
            BandwidthThrottleSettings;
        set =>
            BandwidthThrottleSettings = value;
    }

    short ISyntheticNodeTest.CaptureSnapshotFilmStripFreq =>
        CaptureSnapshotFilmStripFreq;

    short ISyntheticNodeTestMutable.CaptureSnapshotFilmStripFreq {
        get =>
            CaptureSnapshotFilmStripFreq;
        set =>
            CaptureSnapshotFilmStripFreq = value;
    }

    byte[]? ISyntheticNodeTest.CertificateData =>
        CertificateData;

    byte[]? ISyntheticNodeTestMutable.CertificateData {
        get =>
            CertificateData;
        set =>
            CertificateData = value;
    }

    byte[]? ISyntheticNodeTest.CertificateThumbprint =>
        CertificateThumbprint;

    byte[]? ISyntheticNodeTestMutable.CertificateThumbprint {
        get =>
            CertificateThumbprint;
        set =>
            CertificateThumbprint = value;
    }

    short ISyntheticNodeTest.ContinuousFrequencyMSec =>
        ContinuousFrequencyMSec;

    short ISyntheticNodeTestMutable.ContinuousFrequencyMSec {
        get =>
            ContinuousFrequencyMSec;
        set =>
            ContinuousFrequencyMSec = value;
    }

    string? ISyntheticNodeTest.CustomizedFormatData =>
        CustomizedFormatData;

    string? ISyntheticNodeTestMutable.CustomizedFormatData {
        get =>
            CustomizedFormatData;
        set =>
            CustomizedFormatData = value;
    }

    AvailableApiPostFormatType ISyntheticNodeTest.CustomizedFormatType =>
        CustomizedFormatType;

    AvailableApiPostFormatType ISyntheticNodeTestMutable.CustomizedFormatType {
        get =>
            CustomizedFormatType;
        set =>
            CustomizedFormatType = value;
    }

    /// <summary>
    /// The cast runs on every read, so a dictionary swapped in through the mutable setter shows up
    /// on the next access. If that dictionary lacks IReadOnlyDictionary, the exception surfaces
    /// here rather than when it was assigned.
    /// </summary>
    IReadOnlyDictionary<string, IFeederAuthentication> ISyntheticNodeTest.DictionaryAuthentication =>
        (IReadOnlyDictionary<string, IFeederAuthentication>) DictionaryAuthentication;

    /// <summary>
    /// Replaces the stored reference; it does not copy entries. A dictionary obtained earlier
    /// through either view still refers to the old instance.
    /// </summary>
    IDictionary<string, IFeederAuthentication> ISyntheticNodeTestMutable.DictionaryAuthentication {
        get =>
            DictionaryAuthentication;
        set =>
            DictionaryAuthentication = value;
    }

    /// <summary>
    /// Same cast rule as DictionaryAuthentication: the stored object must also implement
    /// IReadOnlyDictionary&lt;string, IFeederAuthentication&gt;.
    /// </summary>
    IReadOnlyDictionary<string, IFeederAuthentication> ISyntheticNodeTest.DictionaryAuthenticationTokens =>
        (IReadOnlyDictionary<string, IFeederAuthentication>) DictionaryAuthenticationTokens;

    IDictionary<string, IFeederAuthentication> ISyntheticNodeTestMutable.DictionaryAuthenticationTokens {
        get =>
            DictionaryAuthenticationTokens;
        set =>
            DictionaryAuthenticationTokens = value;
    }

    /// <summary>
    /// Gives out the live dictionary, so entries added later through the mutable view appear in
    /// this read-only view too.
    /// </summary>
    IReadOnlyDictionary<string, int> ISyntheticNodeTest.DictionaryDivisionInsightIndicators =>
        (IReadOnlyDictionary<string, int>) DictionaryDivisionInsightIndicators;

    IDictionary<string, int> ISyntheticNodeTestMutable.DictionaryDivisionInsightIndicators {
        get =>
            DictionaryDivisionInsightIndicators;
        set =>
            DictionaryDivisionInsightIndicators = value;
    }

    IReadOnlyDictionary<string, int> ISyntheticNodeTest.DictionaryDivisionInsightTracepoints =>
        (IReadOnlyDictionary<string, int>) DictionaryDivisionInsightTracepoints;

    IDictionary<string, int> ISyntheticNodeTestMutable.DictionaryDivisionInsightTracepoints {
        get =>
            DictionaryDivisionInsightTracepoints;
        set =>
            DictionaryDivisionInsightTracepoints = value;
    }

    /// <summary>
    /// The cast target keeps int keys, matching the stored type, so a Dictionary&lt;int,
    /// IFileReferenceData&gt; passes.
    /// </summary>
    IReadOnlyDictionary<int, IFileReferenceData> ISyntheticNodeTest.DictionaryFileData =>
        (IReadOnlyDictionary<int, IFileReferenceData>) DictionaryFileData;

    IDictionary<int, IFileReferenceData> ISyntheticNodeTestMutable.DictionaryFileData {
        get =>
            DictionaryFileData;
        set =>
            DictionaryFileData = value;
    }

    /// <summary>
    /// The cast does not copy anything, so enumerating this while another holder changes the
    /// mutable dictionary can throw InvalidOperationException, as Dictionary enumerators do.
    /// </summary>
    IReadOnlyDictionary<string, IFeederFileReference> ISyntheticNodeTest.DictionaryFileReferences =>
        (IReadOnlyDictionary<string, IFeederFileReference>) DictionaryFileReferences;

    IDictionary<string, IFeederFileReference> ISyntheticNodeTestMutable.DictionaryFileReferences {
        get =>
            DictionaryFileReferences;
        set =>
            DictionaryFileReferences = value;
    }

    int ISyntheticNodeTest.DivisionId =>
        DivisionId;

    int ISyntheticNodeTestMutable.DivisionId {
        get =>
            DivisionId;
        set =>
            DivisionId = value;
    }

    long ISyntheticNodeTest.DivisionParentId =>
        DivisionParentId;

    long ISyntheticNodeTestMutable.DivisionParentId {
        get =>
            DivisionParentId;
        set =>
            DivisionParentId = value;
    }

    AvailableObjectType ISyntheticNodeTest.DivisionParentType =>
        DivisionParentType;

    AvailableObjectType ISyntheticNodeTestMutable.DivisionParentType {
        get =>
            DivisionParentType;
        set =>
            DivisionParentType = value;
    }

    /// <summary>
    /// Nullable byte; null passes through unchanged rather than turning into 0.
    /// </summary>
    byte? ISyntheticNodeTest.DnsQueryAttempts =>
        DnsQueryAttempts;

    byte? ISyntheticNodeTestMutable.DnsQueryAttempts {
        get =>
            DnsQueryAttempts;
        set =>
            DnsQueryAttempts = value;
    }

    short? ISyntheticNodeTest.DnsQueryTimeout =>
        DnsQueryTimeout;

    short? ISyntheticNodeTestMutable.DnsQueryTimeout {
        get =>
            DnsQueryTimeout;
        set =>
            DnsQueryTimeout = value;
    }

    AvailableDnsQueryType ISyntheticNodeTest.DnsQueryTypeId =>
        DnsQueryTypeId;

    AvailableDnsQueryType ISyntheticNodeTestMutable.DnsQueryTypeId {
        get =>
            DnsQueryTypeId;
        set =>
            DnsQueryTypeId = value;
    }

    byte ISyntheticNodeTest.DscpValue =>
        DscpValue;

    byte ISyntheticNodeTestMutable.DscpValue {
        get =>
            DscpValue;
        set =>
            DscpValue = value;
    }

    /// <summary>
    /// Nullable signed byte given back as stored, negative values included.
    /// </summary>
    sbyte? ISyntheticNodeTest.EcnValue =>
        EcnValue;

    sbyte? ISyntheticNodeTestMutable.EcnValue {
        get =>
            EcnValue;
        set =>
            EcnValue = value;
    }

    string? ISyntheticNodeTest.EmulatedPlusUserAgentString =>
        EmulatedPlusUserAgentString;

    string? ISyntheticNodeTestMutable.EmulatedPlusUserAgentString {
        get =>
            EmulatedPlusUserAgentString;
        set =>
            EmulatedPlusUserAgentString = value;
    }

    AvailableUserAgentType ISyntheticNodeTest.EmulatedPlusUserAgentType =>
        EmulatedPlusUserAgentType;

    AvailableUserAgentType ISyntheticNodeTestMutable.EmulatedPlusUserAgentType {
        get =>
            EmulatedPlusUserAgentType;
        set =>
            EmulatedPlusUserAgentType = value;
    }

    DateTime ISyntheticNodeTest.ExpectedRuntime =>
        ExpectedRuntime;

    DateTime ISyntheticNodeTestMutable.ExpectedRuntime {
        get =>
            ExpectedRuntime;
        set =>
            ExpectedRuntime = value;
    }

    AvailableFtpTestFlag ISyntheticNodeTest.FtpTestBitFlags =>
        FtpTestBitFlags;

    AvailableFtpTestFlag ISyntheticNodeTestMutable.FtpTestBitFlags {
        get =>
            FtpTestBitFlags;
        set =>
            FtpTestBitFlags = value;
    }

    int ISyntheticNodeTest.FtpTestUploadFileSize =>
        FtpTestUploadFileSize;

    int ISyntheticNodeTestMutable.FtpTestUploadFileSize {
        get =>
            FtpTestUploadFileSize;
        set =>
            FtpTestUploadFileSize = value;
    }

    byte ISyntheticNodeTest.GroupNumber =>
        GroupNumber;

    byte ISyntheticNodeTestMutable.GroupNumber {
        get =>
            GroupNumber;
        set =>
            GroupNumber = value;
    }

    short ISyntheticNodeTest.Height =>
        Height;

    short ISyntheticNodeTestMutable.Height {
        get =>
            Height;
        set =>
            Height = value;
    }

    AvailableTestHttpMethod ISyntheticNodeTest.HttpMethodTypeId =>
        HttpMethodTypeId;

    AvailableTestHttpMethod ISyntheticNodeTestMutable.HttpMethodTypeId {
        get =>
            HttpMethodTypeId;
        set =>
            HttpMethodTypeId = value;
    }

    AvailableHttpTestSettings ISyntheticNodeTest.HttpSettingsId =>
        HttpSettingsId;

    AvailableHttpTestSettings ISyntheticNodeTestMutable.HttpSettingsId {
        get =>
            HttpSettingsId;
        set =>
            HttpSettingsId = value;
    }

    long ISyntheticNodeTest.InstantaneousId =>
        InstantaneousId;

    long ISyntheticNodeTestMutable.InstantaneousId {
        get =>
            InstantaneousId;
        set =>
            InstantaneousId = value;
    }

    bool ISyntheticNodeTest.IsMivoRia =>
        IsMivoRia;

    bool ISyntheticNodeTestMutable.IsMivoRia {
        get =>
            IsMivoRia;
        set =>
            IsMivoRia = value;
    }

    bool ISyntheticNodeTest.IsSelfZonePatternInRegexFormat =>
        IsSelfZonePatternInRegexFormat;

    bool ISyntheticNodeTestMutable.IsSelfZonePatternInRegexFormat {
        get =>
            IsSelfZonePatternInRegexFormat;
        set =>
            IsSelfZonePatternInRegexFormat = value;
    }

    bool ISyntheticNodeTest.IsUsingCloudStorageOverride =>
        IsUsingCloudStorageOverride;

    bool ISyntheticNodeTestMutable.IsUsingCloudStorageOverride {
        get =>
            IsUsingCloudStorageOverride;
        set =>
            IsUsingCloudStorageOverride = value;
    }

    sbyte ISyntheticNodeTest.LastHopProbeCount =>
        LastHopProbeCount;

    sbyte ISyntheticNodeTestMutable.LastHopProbeCount {
        get =>
            LastHopProbeCount;
        set =>
            LastHopProbeCount = value;
    }

    /// <summary>
    /// A null list gives null through this cast without any exception. A non-null list must
    /// implement IReadOnlyList, or this getter throws InvalidCastException.
    /// </summary>
    IReadOnlyList<IFeederAlertGroupItem>? ISyntheticNodeTest.ListAlertGroupItems =>
        (IReadOnlyList<IFeederAlertGroupItem>?) ListAlertGroupItems;

    /// <summary>
    /// Assigning a list shares it: later changes made through the caller's own reference show up
    /// through both views.
    /// </summary>
    IList<IFeederAlertGroupItem>? ISyntheticNodeTestMutable.ListAlertGroupItems {
        get =>
            ListAlertGroupItems;
        set =>
            ListAlertGroupItems = value;
    }

    IReadOnlyList<IFeederAlertGroupItem>? ISyntheticNodeTest.ListApiRealTimeSummaryAlertGroupItems =>
        (IReadOnlyList<IFeederAlertGroupItem>?) ListApiRealTimeSummaryAlertGroupItems;

    IList<IFeederAlertGroupItem>? ISyntheticNodeTestMutable.ListApiRealTimeSummaryAlertGroupItems {
        get =>
            ListApiRealTimeSummaryAlertGroupItems;
        set =>
            ListApiRealTimeSummaryAlertGroupItems = value;
    }

    /// <summary>
    /// This view and ListRequestHeaders cast two separate stored lists, so they can differ in
    /// content and in whether they are null.
    /// </summary>
    IReadOnlyList<IFeederAssociatedRequestHeaderFlyweight>? ISyntheticNodeTest.ListApiRealTimeSummaryRequestHeaders =>
        (IReadOnlyList<IFeederAssociatedRequestHeaderFlyweight>?) ListApiRealTimeSummaryRequestHeaders;

    IList<IFeederAssociatedRequestHeaderFlyweight>? ISyntheticNodeTestMutable.ListApiRealTimeSummaryRequestHeaders {
        get =>
            ListApiRealTimeSummaryRequestHeaders;
        set =>
            ListApiRealTimeSummaryRequestHeaders = value;
    }

    IReadOnlyList<IFeederCustomTestDataElementFlyweight>? ISyntheticNodeTest.ListCustomTestDataElements =>
        (IReadOnlyList<IFeederCustomTestDataElementFlyweight>?) ListCustomTestDataElements;

    IList<IFeederCustomTestDataElementFlyweight>? ISyntheticNodeTestMutable.ListCustomTestDataElements {
        get =>
            ListCustomTestDataElements;
        set =>
            ListCustomTestDataElements = value;
    }

    IReadOnlyList<IFeederLabel>? ISyntheticNodeTest.ListLabels =>
        (IReadOnlyList<IFeederLabel>?) ListLabels;

    IList<IFeederLabel>? ISyntheticNodeTestMutable.ListLabels {
        get =>
            ListLabels;
        set =>
            ListLabels = value;
    }

    /// <summary>
    /// Same read-only cast as the other lists, applied to the node-to-node entries.
    /// </summary>
    IReadOnlyList<INodeToNodeInfo>? ISyntheticNodeTest.ListNodeToNodeInfo =>
        (IReadOnlyList<INodeToNodeInfo>?) ListNodeToNodeInfo;

    IList<INodeToNodeInfo>? ISyntheticNodeTestMutable.ListNodeToNodeInfo {
        get =>
            ListNodeToNodeInfo;
        set =>
            ListNodeToNodeInfo = value;
    }

    IReadOnlyList<IFeederProxyConfig>? ISyntheticNodeTest.ListProxyConfig =>
        (IReadOnlyList<IFeederProxyConfig>?) ListProxyConfig;

    IList<IFeederProxyConfig>? ISyntheticNodeTestMutable.ListProxyConfig {
        get =>
            ListProxyConfig;
        set =>
            ListProxyConfig = value;
    }

    IReadOnlyList<IFeederAssociatedRequestHeaderFlyweight>? ISyntheticNodeTest.ListRequestHeaders =>
        (IReadOnlyList<IFeederAssociatedRequestHeaderFlyweight>?) ListRequestHeaders;

    IList<IFeederAssociatedRequestHeaderFlyweight>? ISyntheticNodeTestMutable.ListRequestHeaders {
        get =>
            ListRequestHeaders;
        set =>
            ListRequestHeaders = value;
    }

    int ISyntheticNodeTest.MaxDownloadBytes =>
        MaxDownloadBytes;

    int ISyntheticNodeTestMutable.MaxDownloadBytes {
        get =>
            MaxDownloadBytes;
        set =>
            MaxDownloadBytes = value;
    }

    short ISyntheticNodeTest.MaxStepRuntimeSecOverride =>
        MaxStepRuntimeSecOverride;

    short ISyntheticNodeTestMutable.MaxStepRuntimeSecOverride {
        get =>
            MaxStepRuntimeSecOverride;
        set =>
            MaxStepRuntimeSecOverride = value;
    }

    /// <summary>
    /// Gives out the stored object itself, so the read-only view does not stop changes to its
    /// members.
    /// </summary>
    IMiniHarLog ISyntheticNodeTest.MiniHarLogObject =>
        MiniHarLogObject;

    IMiniHarLog ISyntheticNodeTestMutable.MiniHarLogObject {
        get =>
            MiniHarLogObject;
        set =>
            MiniHarLogObject = value;
    }

    AvailableMonitorTypeFlags ISyntheticNodeTest.MonitorTypeBitFlags =>
        MonitorTypeBitFlags;

    AvailableMonitorTypeFlags ISyntheticNodeTestMutable.MonitorTypeBitFlags {
        get =>
            MonitorTypeBitFlags;
        set =>
            MonitorTypeBitFlags = value;
    }

    string? ISyntheticNodeTest.MonitorVersion =>
        MonitorVersion;

    string? ISyntheticNodeTestMutable.MonitorVersion {
        get =>
            MonitorVersion;
        set =>
            MonitorVersion = value;
    }

    /// <summary>
    /// Null passes through, so readers can tell an unset id apart from 0.
    /// </summary>
    int? ISyntheticNodeTest.MonitorVersionId =>
        MonitorVersionId;

    int? ISyntheticNodeTestMutable.MonitorVersionId {
        get =>
            MonitorVersionId;
        set =>
            MonitorVersionId = value;
    }

    AvailableApplicationVersionType? ISyntheticNodeTest.MonitorVersionType =>
        MonitorVersionType;

    AvailableApplicationVersionType? ISyntheticNodeTestMutable.MonitorVersionType {
        get =>
            MonitorVersionType;
        set =>
            MonitorVersionType = value;
    }

    short ISyntheticNodeTest.PingAttempts =>
        PingAttempts;

    short ISyntheticNodeTestMutable.PingAttempts {
        get =>
            PingAttempts;
        set =>
            PingAttempts = value;
    }

    short ISyntheticNodeTest.PingBufferSize =>
        PingBufferSize;

    short ISyntheticNodeTestMutable.PingBufferSize {
        get =>
            PingBufferSize;
        set =>
            PingBufferSize = value;
    }

    string? ISyntheticNodeTest.PingOverride =>
        PingOverride;

    string? ISyntheticNodeTestMutable.PingOverride {
        get =>
            PingOverride;
        set =>
            PingOverride = value;
    }

    sbyte ISyntheticNodeTest.PingsPerHop =>
        PingsPerHop;

    sbyte ISyntheticNodeTestMutable.PingsPerHop {
        get =>
            PingsPerHop;
        set =>
            PingsPerHop = value;
    }

    byte ISyntheticNodeTest.PlaybackTime =>
        PlaybackTime;

    byte ISyntheticNodeTestMutable.PlaybackTime {
        get =>
            PlaybackTime;
        set =>
            PlaybackTime = value;
    }

    byte[]? ISyntheticNodeTest.PublicKeyThumbprint =>
        PublicKeyThumbprint;

    byte[]? ISyntheticNodeTestMutable.PublicKeyThumbprint {
        get =>
            PublicKeyThumbprint;
        set =>
            PublicKeyThumbprint = value;
    }

    string? ISyntheticNodeTest.PublishMessage =>
        PublishMessage;

    string? ISyntheticNodeTestMutable.PublishMessage {
        get =>
            PublishMessage;
        set =>
            PublishMessage = value;
    }

    string? ISyntheticNodeTest.PublishTopic =>
        PublishTopic;

    string? ISyntheticNodeTestMutable.PublishTopic {
        get =>
            PublishTopic;
        set =>
            PublishTopic = value;
    }

    DateTime ISyntheticNodeTest.ReportWindowTime =>
        ReportWindowTime;

    DateTime ISyntheticNodeTestMutable.ReportWindowTime {
        get =>
            ReportWindowTime;
        set =>
            ReportWindowTime = value;
    }

    string? ISyntheticNodeTest.RequestPostData =>
        RequestPostData;

    string? ISyntheticNodeTestMutable.RequestPostData {
        get =>
            RequestPostData;
        set =>
            RequestPostData = value;
    }

    AvailableTextFormatType ISyntheticNodeTest.RequestPostDataFormatType =>
        RequestPostDataFormatType;

    AvailableTextFormatType ISyntheticNodeTestMutable.RequestPostDataFormatType {
        get =>
            RequestPostDataFormatType;
        set =>
            RequestPostDataFormatType = value;
    }

    int ISyntheticNodeTest.RunMinutesFrequency =>
        RunMinutesFrequency;

    int ISyntheticNodeTestMutable.RunMinutesFrequency {
        get =>
            RunMinutesFrequency;
        set =>
            RunMinutesFrequency = value;
    }

    /// <summary>
    /// Returns the raw pattern; whether it is regex text is only recorded by
    /// IsSelfZonePatternInRegexFormat.
    /// </summary>
    string? ISyntheticNodeTest.SelfZonePattern =>
        SelfZonePattern;

    string? ISyntheticNodeTestMutable.SelfZonePattern {
        get =>
            SelfZonePattern;
        set =>
            SelfZonePattern = value;
    }

    AvailableRegexFlag ISyntheticNodeTest.SelfZoneRegexFlag =>
        SelfZoneRegexFlag;

    AvailableRegexFlag ISyntheticNodeTestMutable.SelfZoneRegexFlag {
        get =>
            SelfZoneRegexFlag;
        set =>
            SelfZoneRegexFlag = value;
    }

    string? ISyntheticNodeTest.SubscribeTopic =>
        SubscribeTopic;

    string? ISyntheticNodeTestMutable.SubscribeTopic {
        get =>
            SubscribeTopic;
        set =>
            SubscribeTopic = value;
    }

    short ISyntheticNodeTest.SyntheticLocationId =>
        SyntheticLocationId;

    short ISyntheticNodeTestMutable.SyntheticLocationId {
        get =>
            SyntheticLocationId;
        set =>
            SyntheticLocationId = value;
    }

    /// <summary>
    /// Returns the whole stored enum value; no single flag is tested or extracted here.
    /// </summary>
    AvailableTestFlag ISyntheticNodeTest.TestBitFlags =>
        TestBitFlags;

    AvailableTestFlag ISyntheticNodeTestMutable.TestBitFlags {
        get =>
            TestBitFlags;
        set =>
            TestBitFlags = value;
    }

    /// <summary>
    /// Reads only TestId; TestIdDeprecated is exposed by its own member below.
    /// </summary>
    long ISyntheticNodeTest.TestId =>
        TestId;

    long ISyntheticNodeTestMutable.TestId {
        get =>
            TestId;
        set =>
            TestId = value;
    }

    long ISyntheticNodeTest.TestIdDeprecated =>
        TestIdDeprecated;

    long ISyntheticNodeTestMutable.TestIdDeprecated {
        get =>
            TestIdDeprecated;
        set =>
            TestIdDeprecated = value;
    }

    string? ISyntheticNodeTest.TestName =>
        TestName;

    string? ISyntheticNodeTestMutable.TestName {
        get =>
            TestName;
        set =>
            TestName = value;
    }

    AvailableTestType ISyntheticNodeTest.TestTypeId =>
        TestTypeId;

    AvailableTestType ISyntheticNodeTestMutable.TestTypeId {
        get =>
            TestTypeId;
        set =>
            TestTypeId = value;
    }

    byte ISyntheticNodeTest.TestVersion =>
        TestVersion;

    byte ISyntheticNodeTestMutable.TestVersion {
        get =>
            TestVersion;
        set =>
            TestVersion = value;
    }

    sbyte ISyntheticNodeTest.ThresholdForContinuousFailingHops =>
        ThresholdForContinuousFailingHops;

    sbyte ISyntheticNodeTestMutable.ThresholdForContinuousFailingHops {
        get =>
            ThresholdForContinuousFailingHops;
        set =>
            ThresholdForContinuousFailingHops = value;
    }

    string? ISyntheticNodeTest.Url =>
        Url;

    string? ISyntheticNodeTestMutable.Url {
        get =>
            Url;
        set =>
            Url = value;
    }

    /// <summary>
    /// Version is independent of TestVersion, so a reader needs the member that matches the number
    /// it expects.
    /// </summary>
    byte ISyntheticNodeTest.Version =>
        Version;

    byte ISyntheticNodeTestMutable.Version {
        get =>
            Version;
        set =>
            Version = value;
    }

    short ISyntheticNodeTest.WaitForNoRequestOverride =>
        WaitForNoRequestOverride;

    short ISyntheticNodeTestMutable.WaitForNoRequestOverride {
        get =>
            WaitForNoRequestOverride;
        set =>
            WaitForNoRequestOverride = value;
    }

    /// <summary>
    /// The last pair follows the same pattern: both views read the one Width property, and only the
    /// mutable view can write it.
    /// </summary>
    short ISyntheticNodeTest.Width =>
        Width;

    short ISyntheticNodeTestMutable.Width {
        get =>
            Width;
        set =>
            Width = value;
    }
    #endregion Implementation of ISyntheticNodeTest and ISyntheticNodeTestMutable
}
