#region Using Directives

using System;
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Foundation.Object;

#endregion Using Directives

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    /// <summary>
    /// Models the synthetic node test.
    /// </summary>
    class SyntheticNodeTest : ISyntheticNodeTest, ISyntheticNodeTestMutable
    {
        #region Constructors

        /// <summary>
        /// Constructor for the model.
        /// </summary>
        public SyntheticNodeTest()
        { }

        #endregion Constructors

        #region Accessor Properties

        /// <summary>
        /// Gets /sets the actual runtime.
        /// </summary>
        /// <value>The actual runtime.</value>
        public DateTime ActualRuntime
        { get; set; }

        /// <summary>
        /// Every explicit implementation in this class forwards to the single public auto-property.
        /// The read-only and writable interfaces are two views of one set of values, and a write
        /// through either one is visible through both.
        /// </summary>
        DateTime ISyntheticNodeTest.ActualRuntime
            => ActualRuntime;

        /// <summary>
        /// A DateTime default is DateTime.MinValue until it is set. No Kind is enforced, so
        /// comparing these times with ExpectedRuntime or ReportWindowTime relies on the setter
        /// using a consistent Kind.
        /// </summary>
        DateTime ISyntheticNodeTestMutable.ActualRuntime
        {
            get => ActualRuntime;
            set => ActualRuntime = value;
        }

        /// <summary>
        /// Gets /sets the actual runtime span offset.
        /// </summary>
        /// <value>The actual runtime span offset.</value>
        public TimeSpan ActualRuntimeSpanOffset
        { get; set; }

        /// <summary>
        /// A TimeSpan may be negative. No range is enforced here.
        /// </summary>
        TimeSpan ISyntheticNodeTest.ActualRuntimeSpanOffset
            => ActualRuntimeSpanOffset;

        TimeSpan ISyntheticNodeTestMutable.ActualRuntimeSpanOffset
        {
            get => ActualRuntimeSpanOffset;
            set => ActualRuntimeSpanOffset = value;
        }

        /// <summary>
        /// Gets /sets the additional configuration data.
        /// </summary>
        /// <value>
        /// The additional configuration data.
        /// </value>
        public string AdditionalConfigurationData
        { get; set; }

        string ISyntheticNodeTest.AdditionalConfigurationData
            => AdditionalConfigurationData;

        string ISyntheticNodeTestMutable.AdditionalConfigurationData
        {
            get => AdditionalConfigurationData;
            set => AdditionalConfigurationData = value;
        }

        /// <summary>
        /// Gets /sets the API post URL real time.
        /// </summary>
        /// <value>The API post URL real time.</value>
        public string ApiPostUrlRealTime
        { get; set; }

        string ISyntheticNodeTest.ApiPostUrlRealTime
            => ApiPostUrlRealTime;

        string ISyntheticNodeTestMutable.ApiPostUrlRealTime
        {
            get => ApiPostUrlRealTime;
            set => ApiPostUrlRealTime = value;
        }

        /// <summary>
        /// Gets /sets the type of the API post URL real time format.
        /// </summary>
        /// <value>The type of the API post URL real time format.</value>
        public AvailableApiPostFormatType ApiPostUrlRealTimeFormatType
        { get; set; }

        AvailableApiPostFormatType ISyntheticNodeTest.ApiPostUrlRealTimeFormatType
            => ApiPostUrlRealTimeFormatType;

        AvailableApiPostFormatType ISyntheticNodeTestMutable.ApiPostUrlRealTimeFormatType
        {
            get => ApiPostUrlRealTimeFormatType;
            set => ApiPostUrlRealTimeFormatType = value;
        }

        /// <summary>
        /// Gets /sets the API post URL real time num of attempts before alert.
        /// </summary>
        /// <value>The API post URL real time num of attempts before alert.</value>
        public byte ApiPostUrlRealTimeNumOfAttemptsBeforeAlert
        { get; set; }

        /// <summary>
        /// As a byte, this count ranges from 0 to 255. A wider value must be narrowed explicitly
        /// before it is assigned.
        /// </summary>
        byte ISyntheticNodeTest.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert
            => ApiPostUrlRealTimeNumOfAttemptsBeforeAlert;

        /// <summary>
        /// The setter does no validation, so 0 is stored as given.
        /// </summary>
        byte ISyntheticNodeTestMutable.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert
        {
            get => ApiPostUrlRealTimeNumOfAttemptsBeforeAlert;
            set => ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = value;
        }

        /// <summary>
        /// Gets /sets the type of the API transaction script.
        /// </summary>
        /// <value>The type of the API transaction script.</value>
        public AvailableApiTransactionScriptType ApiTransactionScriptType
        { get; set; }

        AvailableApiTransactionScriptType ISyntheticNodeTest.ApiTransactionScriptType
            => ApiTransactionScriptType;

        AvailableApiTransactionScriptType ISyntheticNodeTestMutable.ApiTransactionScriptType
        {
            get => ApiTransactionScriptType;
            set => ApiTransactionScriptType = value;
        }

        /// <summary>
        /// Gets /sets the type of the authentication method.
        /// </summary>
        /// <value>The type of the authentication method.</value>
        public AvailableAuthenticationMethodType AuthenticationMethodTypeId
        { get; set; }

        AvailableAuthenticationMethodType ISyntheticNodeTest.AuthenticationMethodTypeId
            => AuthenticationMethodTypeId;

        AvailableAuthenticationMethodType ISyntheticNodeTestMutable.AuthenticationMethodTypeId
        {
            get => AuthenticationMethodTypeId;
            set => AuthenticationMethodTypeId = value;
        }

        /// <summary>
        /// Gets /sets the authentication password.
        /// </summary>
        /// <value>The authentication password.</value>
        public byte[] AuthenticationPassword
        { get; set; }

        /// <summary>
        /// The read-only interface returns the stored array reference itself. A caller holding only
        /// ISyntheticNodeTest can still change the bytes in place, and that change is seen through
        /// every view.
        /// </summary>
        byte[] ISyntheticNodeTest.AuthenticationPassword
            => AuthenticationPassword;

        /// <summary>
        /// Assigning here replaces the reference. The array is not copied, so the caller keeps the
        /// ability to change its contents afterwards.
        /// </summary>
        byte[] ISyntheticNodeTestMutable.AuthenticationPassword
        {
            get => AuthenticationPassword;
            set => AuthenticationPassword = value;
        }

        /// <summary>
        /// Gets /sets the authentication password key.
        /// </summary>
        /// <value>The authentication password key.</value>
        public byte[] AuthenticationPasswordKey
        { get; set; }

        /// <summary>
        /// Returns the same array reference as the writable view. Element changes made by any
        /// holder are shared.
        /// </summary>
        byte[] ISyntheticNodeTest.AuthenticationPasswordKey
            => AuthenticationPasswordKey;

        byte[] ISyntheticNodeTestMutable.AuthenticationPasswordKey
        {
            get => AuthenticationPasswordKey;
            set => AuthenticationPasswordKey = value;
        }

        /// <summary>
        /// Gets /sets the authentication user name encrypted.
        /// </summary>
        /// <value>The authentication user name encrypted.</value>
        public byte[] AuthenticationUserNameEncrypted
        { get; set; }

        /// <summary>
        /// Returns the same array reference as the writable view. Element changes made by any
        /// holder are shared.
        /// </summary>
        byte[] ISyntheticNodeTest.AuthenticationUserNameEncrypted
            => AuthenticationUserNameEncrypted;

        byte[] ISyntheticNodeTestMutable.AuthenticationUserNameEncrypted
        {
            get => AuthenticationUserNameEncrypted;
            set => AuthenticationUserNameEncrypted = value;
        }

        /// <summary>
        /// Gets /sets the bandwidth throttle settings.
        /// </summary>
        /// <value>The bandwidth throttle settings.</value>
        public IFeederBandwidthThrottleSettings BandwidthThrottleSettings
        { get; set; }

        /// <summary>
        /// The settings object is shared by reference. The read-only view still exposes whatever
        /// members IFeederBandwidthThrottleSettings itself allows changing.
        /// </summary>
        IFeederBandwidthThrottleSettings ISyntheticNodeTest.BandwidthThrottleSettings
            => BandwidthThrottleSettings;

        IFeederBandwidthThrottleSettings ISyntheticNodeTestMutable.BandwidthThrottleSettings
        {
            get => BandwidthThrottleSettings;
            set => BandwidthThrottleSettings = value;
        }

        /// <summary>
        /// Gets /sets the capture snapshot film strip freq.
        /// </summary>
        /// <value>The capture snapshot film strip freq.</value>
        public short CaptureSnapshotFilmStripFreq
        { get; set; }

        /// <summary>
        /// As a short, this value ranges from -32768 to 32767, and no sign check is made.
        /// </summary>
        short ISyntheticNodeTest.CaptureSnapshotFilmStripFreq
            => CaptureSnapshotFilmStripFreq;

        short ISyntheticNodeTestMutable.CaptureSnapshotFilmStripFreq
        {
            get => CaptureSnapshotFilmStripFreq;
            set => CaptureSnapshotFilmStripFreq = value;
        }

        /// <summary>
        /// Gets /sets the data of the certificate.
        /// </summary>
        /// <value>The certificate data.</value>
        public byte[] CertificateData
        { get; set; }

        /// <summary>
        /// Returns the stored array reference. Its contents can be changed by any holder of either
        /// view.
        /// </summary>
        byte[] ISyntheticNodeTest.CertificateData
            => CertificateData;

        byte[] ISyntheticNodeTestMutable.CertificateData
        {
            get => CertificateData;
            set => CertificateData = value;
        }

        /// <summary>
        /// Gets /sets the thumbprint of the certificate.
        /// </summary>
        /// <value>The certificate thumbprint.</value>
        public byte[] CertificateThumbprint
        { get; set; }

        /// <summary>
        /// Returns the stored array reference. Its contents can be changed by any holder of either
        /// view.
        /// </summary>
        byte[] ISyntheticNodeTest.CertificateThumbprint
            => CertificateThumbprint;

        byte[] ISyntheticNodeTestMutable.CertificateThumbprint
        {
            get => CertificateThumbprint;
            set => CertificateThumbprint = value;
        }

        /// <summary>
        /// Gets /sets the customized format data.
        /// </summary>
        /// <value>The customized format data.</value>
        public string CustomizedFormatData
        { get; set; }

        string ISyntheticNodeTest.CustomizedFormatData
            => CustomizedFormatData;

        string ISyntheticNodeTestMutable.CustomizedFormatData
        {
            get => CustomizedFormatData;
            set => CustomizedFormatData = value;
        }

        /// <summary>
        /// Gets /sets the type of the customized format.
        /// </summary>
        /// <value>The type of the customized format.</value>
        public AvailableApiPostFormatType CustomizedFormatType
        { get; set; }

        AvailableApiPostFormatType ISyntheticNodeTest.CustomizedFormatType
            => CustomizedFormatType;

        AvailableApiPostFormatType ISyntheticNodeTestMutable.CustomizedFormatType
        {
            get => CustomizedFormatType;
            set => CustomizedFormatType = value;
        }

        /// <summary>
        /// Gets /sets a dictionary of authentication.
        /// </summary>
        /// <value>The dictionary of authentication.</value>
        public IDictionary<string, IFeederAuthentication> DictionaryAuthentication
        { get; set; }

        /// <summary>
        /// The read-only view casts the stored dictionary rather than wrapping or copying it. The
        /// cast succeeds only if the instance assigned through the writable view also implements
        /// IReadOnlyDictionary, as Dictionary&lt;TKey, TValue&gt; does. An IDictionary
        /// implementation without that interface makes this getter throw InvalidCastException on
        /// read, not when the value is assigned. A null dictionary passes through the cast and
        /// comes back as null.
        /// </summary>
        IReadOnlyDictionary<string, IFeederAuthentication> ISyntheticNodeTest.DictionaryAuthentication
            => (IReadOnlyDictionary<string, IFeederAuthentication>)DictionaryAuthentication;

        /// <summary>
        /// Reads and writes here go to the same backing property the read-only view casts. A
        /// dictionary assigned or changed here is seen at once by every holder of the read-only
        /// view, and no copy is taken at any point.
        /// </summary>
        IDictionary<string, IFeederAuthentication> ISyntheticNodeTestMutable.DictionaryAuthentication
        {
            get => DictionaryAuthentication;
            set => DictionaryAuthentication = value;
        }

        /// <summary>
        /// Gets /sets the division insight indicators.
        /// </summary>
        /// <value>The division insight indicators.</value>
        public IDictionary<string, int> DictionaryDivisionInsightIndicators
        { get; set; }

        /// <summary>
        /// Same cast rule as the authentication dictionary: the assigned instance must also
        /// implement IReadOnlyDictionary&lt;string, int&gt;, or reading through this view throws
        /// InvalidCastException. Null is returned as null.
        /// </summary>
        IReadOnlyDictionary<string, int> ISyntheticNodeTest.DictionaryDivisionInsightIndicators
            => (IReadOnlyDictionary<string, int>)DictionaryDivisionInsightIndicators;

        IDictionary<string, int> ISyntheticNodeTestMutable.DictionaryDivisionInsightIndicators
        {
            get => DictionaryDivisionInsightIndicators;
            set => DictionaryDivisionInsightIndicators = value;
        }

        /// <summary>
        /// Gets /sets the division insight tracepoints.
        /// </summary>
        /// <value>The division insight tracepoints.</value>
        public IDictionary<string, int> DictionaryDivisionInsightTracepoints
        { get; set; }

        /// <summary>
        /// Same cast rule: the assigned instance must also implement IReadOnlyDictionary&lt;string,
        /// int&gt;, or this getter throws InvalidCastException. Null comes back as null.
        /// </summary>
        IReadOnlyDictionary<string, int> ISyntheticNodeTest.DictionaryDivisionInsightTracepoints
            => (IReadOnlyDictionary<string, int>)DictionaryDivisionInsightTracepoints;

        IDictionary<string, int> ISyntheticNodeTestMutable.DictionaryDivisionInsightTracepoints
        {
            get => DictionaryDivisionInsightTracepoints;
            set => DictionaryDivisionInsightTracepoints = value;
        }

        /// <summary>
        /// Gets /sets the file data.
        /// </summary>
        /// <value>The file data.</value>
        public IDictionary<int, IFileReferenceData> DictionaryFileData
        { get; set; }

        /// <summary>
        /// Same cast rule, keyed by int: the stored instance must also implement
        /// IReadOnlyDictionary&lt;int, IFileReferenceData&gt;. A plain Dictionary&lt;int,
        /// IFileReferenceData&gt; meets this.
        /// </summary>
        IReadOnlyDictionary<int, IFileReferenceData> ISyntheticNodeTest.DictionaryFileData
            => (IReadOnlyDictionary<int, IFileReferenceData>)DictionaryFileData;

        IDictionary<int, IFileReferenceData> ISyntheticNodeTestMutable.DictionaryFileData
        {
            get => DictionaryFileData;
            set => DictionaryFileData = value;
        }

        /// <summary>
        /// Gets /sets the file references dictionary.
        /// </summary>
        /// <value>The file references dictionary.</value>
        public IDictionary<string, IFeederFileReference> DictionaryFileReferences
        { get; set; }

        /// <summary>
        /// Same cast rule: the stored instance must also implement IReadOnlyDictionary&lt;string,
        /// IFeederFileReference&gt;, or reading through this view throws InvalidCastException.
        /// </summary>
        IReadOnlyDictionary<string, IFeederFileReference> ISyntheticNodeTest.DictionaryFileReferences
            => (IReadOnlyDictionary<string, IFeederFileReference>)DictionaryFileReferences;

        IDictionary<string, IFeederFileReference> ISyntheticNodeTestMutable.DictionaryFileReferences
        {
            get => DictionaryFileReferences;
            set => DictionaryFileReferences = value;
        }

        /// <summary>
        /// Gets /sets the division identifier.
        /// </summary>
        /// <value>The division identifier.</value>
        public int DivisionId
        { get; set; }

        int ISyntheticNodeTest.DivisionId
            => DivisionId;

        int ISyntheticNodeTestMutable.DivisionId
        {
            get => DivisionId;
            set => DivisionId = value;
        }

        /// <summary>
        /// Gets /sets the division parent identifier.
        /// </summary>
        /// <value>The division parent identifier.</value>
        public long DivisionParentId
        { get; set; }

        long ISyntheticNodeTest.DivisionParentId
            => DivisionParentId;

        long ISyntheticNodeTestMutable.DivisionParentId
        {
            get => DivisionParentId;
            set => DivisionParentId = value;
        }

        /// <summary>
        /// Gets /sets the type of the division parent.
        /// </summary>
        /// <value>The type of the division parent.</value>
        public AvailableObjectType DivisionParentType
        { get; set; }

        AvailableObjectType ISyntheticNodeTest.DivisionParentType
            => DivisionParentType;

        AvailableObjectType ISyntheticNodeTestMutable.DivisionParentType
        {
            get => DivisionParentType;
            set => DivisionParentType = value;
        }

        /// <summary>
        /// Gets /sets the type of the DNS query.
        /// </summary>
        /// <value>The type of the DNS query.</value>
        public AvailableDnsQueryType DnsQueryTypeId
        { get; set; }

        AvailableDnsQueryType ISyntheticNodeTest.DnsQueryTypeId
            => DnsQueryTypeId;

        AvailableDnsQueryType ISyntheticNodeTestMutable.DnsQueryTypeId
        {
            get => DnsQueryTypeId;
            set => DnsQueryTypeId = value;
        }

        /// <summary>
        /// Gets /sets the emulated plus user agent string.
        /// </summary>
        /// <value>The emulated plus user agent string.</value>
        public string EmulatedPlusUserAgentString
        { get; set; }

        string ISyntheticNodeTest.EmulatedPlusUserAgentString
            => EmulatedPlusUserAgentString;

        string ISyntheticNodeTestMutable.EmulatedPlusUserAgentString
        {
            get => EmulatedPlusUserAgentString;
            set => EmulatedPlusUserAgentString = value;
        }

        /// <summary>
        /// Gets /sets the type of the emulated plus user agent.
        /// </summary>
        /// <value>The type of the emulated plus user agent.</value>
        public AvailableUserAgentType EmulatedPlusUserAgentType
        { get; set; }

        AvailableUserAgentType ISyntheticNodeTest.EmulatedPlusUserAgentType
            => EmulatedPlusUserAgentType;

        AvailableUserAgentType ISyntheticNodeTestMutable.EmulatedPlusUserAgentType
        {
            get => EmulatedPlusUserAgentType;
            set => EmulatedPlusUserAgentType = value;
        }

        /// <summary>
        /// Gets /sets the expected runtime.
        /// </summary>
        /// <value>The expected runtime.</value>
        public DateTime ExpectedRuntime
        { get; set; }

        DateTime ISyntheticNodeTest.ExpectedRuntime
            => ExpectedRuntime;

        DateTime ISyntheticNodeTestMutable.ExpectedRuntime
        {
            get => ExpectedRuntime;
            set => ExpectedRuntime = value;
        }

        /// <summary>
        /// Gets /sets the FTP test bit flags.
        /// </summary>
        /// <value>The FTP test bit flags.</value>
        public AvailableFtpTestFlag FtpTestBitFlags
        { get; set; }

        /// <summary>
        /// This is a flags enum, so combined values such as A | B are stored as one value. No check
        /// restricts it to defined members.
        /// </summary>
        AvailableFtpTestFlag ISyntheticNodeTest.FtpTestBitFlags
            => FtpTestBitFlags;

        AvailableFtpTestFlag ISyntheticNodeTestMutable.FtpTestBitFlags
        {
            get => FtpTestBitFlags;
            set => FtpTestBitFlags = value;
        }

        /// <summary>
        /// Gets /sets the size of the FTP test upload file.
        /// </summary>
        /// <value>The size of the FTP test upload file.</value>
        public int FtpTestUploadFileSize
        { get; set; }

        /// <summary>
        /// The size is an int, so the largest value is 2147483647 (just under 2 GiB). A negative
        /// value is stored without complaint.
        /// </summary>
        int ISyntheticNodeTest.FtpTestUploadFileSize
            => FtpTestUploadFileSize;

        int ISyntheticNodeTestMutable.FtpTestUploadFileSize
        {
            get => FtpTestUploadFileSize;
            set => FtpTestUploadFileSize = value;
        }

        /// <summary>
        /// Gets /sets the group number.
        /// </summary>
        /// <value>The group number.</value>
        public byte GroupNumber
        { get; set; }

        /// <summary>
        /// As a byte, the group number ranges from 0 to 255.
        /// </summary>
        byte ISyntheticNodeTest.GroupNumber
            => GroupNumber;

        byte ISyntheticNodeTestMutable.GroupNumber
        {
            get => GroupNumber;
            set => GroupNumber = value;
        }

        /// <summary>
        /// Gets /sets the height.
        /// </summary>
        /// <value>The height.</value>
        public short Height
        { get; set; }

        /// <summary>
        /// The dimension is a short with no lower bound, so 0 or a negative value is accepted.
        /// </summary>
        short ISyntheticNodeTest.Height
            => Height;

        short ISyntheticNodeTestMutable.Height
        {
            get => Height;
            set => Height = value;
        }

        /// <summary>
        /// Gets /sets the type of the HTTP method.
        /// </summary>
        /// <value>The type of the HTTP method.</value>
        public AvailableTestHttpMethod HttpMethodTypeId
        { get; set; }

        AvailableTestHttpMethod ISyntheticNodeTest.HttpMethodTypeId
            => HttpMethodTypeId;

        AvailableTestHttpMethod ISyntheticNodeTestMutable.HttpMethodTypeId
        {
            get => HttpMethodTypeId;
            set => HttpMethodTypeId = value;
        }

        /// <summary>
        /// Gets /sets the instantaneous identifier.
        /// </summary>
        /// <value>The instantaneous identifier.</value>
        public long InstantaneousId
        { get; set; }

        long ISyntheticNodeTest.InstantaneousId
            => InstantaneousId;

        long ISyntheticNodeTestMutable.InstantaneousId
        {
            get => InstantaneousId;
            set => InstantaneousId = value;
        }

        /// <summary>
        /// Gets /sets the IsMivoRia flag.
        /// </summary>
        /// <value>The IsMivoRia flag.</value>
        public bool IsMivoRia
        { get; set; }

        bool ISyntheticNodeTest.IsMivoRia
            => IsMivoRia;

        bool ISyntheticNodeTestMutable.IsMivoRia
        {
            get => IsMivoRia;
            set => IsMivoRia = value;
        }

        /// <summary>
        /// Gets /sets if is self zone pattern in regex format.
        /// </summary>
        /// <value>The is self zone pattern in regex format.</value>
        public bool IsSelfZonePatternInRegexFormat
        { get; set; }

        bool ISyntheticNodeTest.IsSelfZonePatternInRegexFormat
            => IsSelfZonePatternInRegexFormat;

        bool ISyntheticNodeTestMutable.IsSelfZonePatternInRegexFormat
        {
            get => IsSelfZonePatternInRegexFormat;
            set => IsSelfZonePatternInRegexFormat = value;
        }

        /// <summary>
        /// Gets /sets if is using cloud storage override.
        /// </summary>
        /// <value>The is using cloud storage override.</value>
        public bool IsUsingCloudStorageOverride
        { get; set; }

        bool ISyntheticNodeTest.IsUsingCloudStorageOverride
            => IsUsingCloudStorageOverride;

        bool ISyntheticNodeTestMutable.IsUsingCloudStorageOverride
        {
            get => IsUsingCloudStorageOverride;
            set => IsUsingCloudStorageOverride = value;
        }

        /// <summary>
        /// Gets /sets the alert group items list.
        /// </summary>
        /// <value>The alert group items list.</value>
        public IList<IFeederAlertGroupItem> ListAlertGroupItems
        { get; set; }

        /// <summary>
        /// The read-only list view is a cast of the same list instance, not a copy. The assigned
        /// IList must also implement IReadOnlyList, as List&lt;T&gt; and arrays do, or this getter
        /// throws InvalidCastException. Null is returned as null.
        /// </summary>
        IReadOnlyList<IFeederAlertGroupItem> ISyntheticNodeTest.ListAlertGroupItems
            => (IReadOnlyList<IFeederAlertGroupItem>)ListAlertGroupItems;

        /// <summary>
        /// Items added or removed through this writable view show up in the read-only view, because
        /// both return the one stored list.
        /// </summary>
        IList<IFeederAlertGroupItem> ISyntheticNodeTestMutable.ListAlertGroupItems
        {
            get => ListAlertGroupItems;
            set => ListAlertGroupItems = value;
        }

        /// <summary>
        /// Gets /sets the real time summary alert group items list.
        /// </summary>
        /// <value>The real time summary alert group items list.</value>
        public IList<IFeederAlertGroupItem> ListApiRealTimeSummaryAlertGroupItems
        { get; set; }

        /// <summary>
        /// Same cast rule as the alert group list: the stored IList must also implement
        /// IReadOnlyList&lt;IFeederAlertGroupItem&gt;.
        /// </summary>
        IReadOnlyList<IFeederAlertGroupItem> ISyntheticNodeTest.ListApiRealTimeSummaryAlertGroupItems
            => (IReadOnlyList<IFeederAlertGroupItem>)ListApiRealTimeSummaryAlertGroupItems;

        IList<IFeederAlertGroupItem> ISyntheticNodeTestMutable.ListApiRealTimeSummaryAlertGroupItems
        {
            get => ListApiRealTimeSummaryAlertGroupItems;
            set => ListApiRealTimeSummaryAlertGroupItems = value;
        }

        /// <summary>
        /// Gets /sets the real time summary request headers.
        /// </summary>
        /// <value>The real time summary request headers.</value>
        public IList<IFeederAssociatedRequestHeaderFlyweight> ListApiRealTimeSummaryRequestHeaders
        { get; set; }

        /// <summary>
        /// Same cast rule: the stored IList must also implement
        /// IReadOnlyList&lt;IFeederAssociatedRequestHeaderFlyweight&gt;. This list is separate from
        /// ListRequestHeaders even though the element type is the same.
        /// </summary>
        IReadOnlyList<IFeederAssociatedRequestHeaderFlyweight> ISyntheticNodeTest.ListApiRealTimeSummaryRequestHeaders
            => (IReadOnlyList<IFeederAssociatedRequestHeaderFlyweight>)ListApiRealTimeSummaryRequestHeaders;

        IList<IFeederAssociatedRequestHeaderFlyweight> ISyntheticNodeTestMutable.ListApiRealTimeSummaryRequestHeaders
        {
            get => ListApiRealTimeSummaryRequestHeaders;
            set => ListApiRealTimeSummaryRequestHeaders = value;
        }

        /// <summary>
        /// Gets /sets the custom test data elements list.
        /// </summary>
        /// <value>The custom test data elements list.</value>
        public IList<IFeederCustomTestDataElementFlyweight> ListCustomTestDataElements
        { get; set; }

        /// <summary>
        /// Same cast rule: the stored IList must also implement
        /// IReadOnlyList&lt;IFeederCustomTestDataElementFlyweight&gt;.
        /// </summary>
        IReadOnlyList<IFeederCustomTestDataElementFlyweight> ISyntheticNodeTest.ListCustomTestDataElements
            => (IReadOnlyList<IFeederCustomTestDataElementFlyweight>)ListCustomTestDataElements;

        IList<IFeederCustomTestDataElementFlyweight> ISyntheticNodeTestMutable.ListCustomTestDataElements
        {
            get => ListCustomTestDataElements;
            set => ListCustomTestDataElements = value;
        }

        /// <summary>
        /// Gets /sets the labels list.
        /// </summary>
        /// <value>The labels list.</value>
        public IList<IFeederLabel> ListLabels
        { get; set; }

        /// <summary>
        /// Same cast rule: the stored IList must also implement IReadOnlyList&lt;IFeederLabel&gt;.
        /// </summary>
        IReadOnlyList<IFeederLabel> ISyntheticNodeTest.ListLabels
            => (IReadOnlyList<IFeederLabel>)ListLabels;

        IList<IFeederLabel> ISyntheticNodeTestMutable.ListLabels
        {
            get => ListLabels;
            set => ListLabels = value;
        }

        /// <summary>
        /// Gets /sets the request headers list.
        /// </summary>
        /// <value>The request headers list.</value>
        public IList<IFeederAssociatedRequestHeaderFlyweight> ListRequestHeaders
        { get; set; }

        /// <summary>
        /// Same cast rule: the stored IList must also implement
        /// IReadOnlyList&lt;IFeederAssociatedRequestHeaderFlyweight&gt;. The list held in
        /// ListApiRealTimeSummaryRequestHeaders is a different property.
        /// </summary>
        IReadOnlyList<IFeederAssociatedRequestHeaderFlyweight> ISyntheticNodeTest.ListRequestHeaders
            => (IReadOnlyList<IFeederAssociatedRequestHeaderFlyweight>)ListRequestHeaders;

        IList<IFeederAssociatedRequestHeaderFlyweight> ISyntheticNodeTestMutable.ListRequestHeaders
        {
            get => ListRequestHeaders;
            set => ListRequestHeaders = value;
        }

        /// <summary>
        /// Gets /sets the maximum download bytes.
        /// </summary>
        /// <value>The maximum download bytes.</value>
        public int MaxDownloadBytes
        { get; set; }

        /// <summary>
        /// As an int, the limit tops out at 2147483647 bytes. Zero and negative values are stored
        /// unchecked.
        /// </summary>
        int ISyntheticNodeTest.MaxDownloadBytes
            => MaxDownloadBytes;

        int ISyntheticNodeTestMutable.MaxDownloadBytes
        {
            get => MaxDownloadBytes;
            set => MaxDownloadBytes = value;
        }

        /// <summary>
        /// Gets /sets the maximum step runtime seconds override.
        /// </summary>
        /// <value>The maximum step runtime seconds override.</value>
        public short MaxStepRuntimeSecOverride
        { get; set; }

        /// <summary>
        /// As a short, the override is at most 32767 seconds, which is about 9.1 hours.
        /// </summary>
        short ISyntheticNodeTest.MaxStepRuntimeSecOverride
            => MaxStepRuntimeSecOverride;

        short ISyntheticNodeTestMutable.MaxStepRuntimeSecOverride
        {
            get => MaxStepRuntimeSecOverride;
            set => MaxStepRuntimeSecOverride = value;
        }

        /// <summary>
        /// Gets /sets the mini HAR log object.
        /// </summary>
        /// <value>The mini HAR log object.</value>
        public IMiniHarLog MiniHarLogObject
        { get; set; }

        /// <summary>
        /// The HAR log object is shared by reference between both views. Nothing here copies it.
        /// </summary>
        IMiniHarLog ISyntheticNodeTest.MiniHarLogObject
            => MiniHarLogObject;

        IMiniHarLog ISyntheticNodeTestMutable.MiniHarLogObject
        {
            get => MiniHarLogObject;
            set => MiniHarLogObject = value;
        }

        /// <summary>
        /// Gets /sets the type of the monitor bit flags.
        /// </summary>
        /// <value>The type of the monitor bit flags.</value>
        public AvailableMonitorTypeFlags MonitorTypeBitFlags
        { get; set; }

        /// <summary>
        /// This is a flags enum, so several monitor types can be combined in one value.
        /// </summary>
        AvailableMonitorTypeFlags ISyntheticNodeTest.MonitorTypeBitFlags
            => MonitorTypeBitFlags;

        AvailableMonitorTypeFlags ISyntheticNodeTestMutable.MonitorTypeBitFlags
        {
            get => MonitorTypeBitFlags;
            set => MonitorTypeBitFlags = value;
        }

        /// <summary>
        /// Gets /sets the monitor version.
        /// </summary>
        /// <value>The monitor version.</value>
        public string MonitorVersion
        { get; set; }

        string ISyntheticNodeTest.MonitorVersion
            => MonitorVersion;

        string ISyntheticNodeTestMutable.MonitorVersion
        {
            get => MonitorVersion;
            set => MonitorVersion = value;
        }

        /// <summary>
        /// Gets /sets the identifier of the monitor version.
        /// </summary>
        /// <value>The monitor version identifier.</value>
        public int MonitorVersionId
        { get; set; }

        int ISyntheticNodeTest.MonitorVersionId
            => MonitorVersionId;

        int ISyntheticNodeTestMutable.MonitorVersionId
        {
            get => MonitorVersionId;
            set => MonitorVersionId = value;
        }

        /// <summary>
        /// Gets /sets the type of the monitor version.
        /// </summary>
        /// <value>The type of the monitor version.</value>
        public AvailableApplicationVersionType MonitorVersionType
        { get; set; }

        AvailableApplicationVersionType ISyntheticNodeTest.MonitorVersionType
            => MonitorVersionType;

        AvailableApplicationVersionType ISyntheticNodeTestMutable.MonitorVersionType
        {
            get => MonitorVersionType;
            set => MonitorVersionType = value;
        }

        /// <summary>
        /// Gets /sets the ping attempts.
        /// </summary>
        /// <value>The ping attempts.</value>
        public short PingAttempts
        { get; set; }

        /// <summary>
        /// The attempt count is a short, so it can be 0 or negative, and nothing here rejects that.
        /// </summary>
        short ISyntheticNodeTest.PingAttempts
            => PingAttempts;

        short ISyntheticNodeTestMutable.PingAttempts
        {
            get => PingAttempts;
            set => PingAttempts = value;
        }

        /// <summary>
        /// Gets /sets the size of the ping buffer.
        /// </summary>
        /// <value>The size of the ping buffer.</value>
        public short PingBufferSize
        { get; set; }

        /// <summary>
        /// The buffer size is a short, so it is at most 32767 bytes.
        /// </summary>
        short ISyntheticNodeTest.PingBufferSize
            => PingBufferSize;

        short ISyntheticNodeTestMutable.PingBufferSize
        {
            get => PingBufferSize;
            set => PingBufferSize = value;
        }

        /// <summary>
        /// Gets /sets the ping override.
        /// </summary>
        /// <value>The ping override.</value>
        public string PingOverride
        { get; set; }

        string ISyntheticNodeTest.PingOverride
            => PingOverride;

        string ISyntheticNodeTestMutable.PingOverride
        {
            get => PingOverride;
            set => PingOverride = value;
        }

        /// <summary>
        /// Gets /sets the public key thumbprint.
        /// </summary>
        /// <value>The public key thumbprint.</value>
        public byte[] PublicKeyThumbprint
        { get; set; }

        /// <summary>
        /// Returns the stored array reference. Its contents can be changed by any holder of either
        /// view.
        /// </summary>
        byte[] ISyntheticNodeTest.PublicKeyThumbprint
            => PublicKeyThumbprint;

        byte[] ISyntheticNodeTestMutable.PublicKeyThumbprint
        {
            get => PublicKeyThumbprint;
            set => PublicKeyThumbprint = value;
        }

        /// <summary>
        /// Gets /sets the publish message.
        /// </summary>
        /// <value>The publish message.</value>
        public string PublishMessage
        { get; set; }

        string ISyntheticNodeTest.PublishMessage
            => PublishMessage;

        string ISyntheticNodeTestMutable.PublishMessage
        {
            get => PublishMessage;
            set => PublishMessage = value;
        }

        /// <summary>
        /// Gets /sets the publish topic.
        /// </summary>
        /// <value>The publish topic.</value>
        public string PublishTopic
        { get; set; }

        string ISyntheticNodeTest.PublishTopic
            => PublishTopic;

        string ISyntheticNodeTestMutable.PublishTopic
        {
            get => PublishTopic;
            set => PublishTopic = value;
        }

        /// <summary>
        /// Gets /sets the report window time.
        /// </summary>
        /// <value>The report window time.</value>
        public DateTime ReportWindowTime
        { get; set; }

        DateTime ISyntheticNodeTest.ReportWindowTime
            => ReportWindowTime;

        DateTime ISyntheticNodeTestMutable.ReportWindowTime
        {
            get => ReportWindowTime;
            set => ReportWindowTime = value;
        }

        /// <summary>
        /// Gets /sets the request post data.
        /// </summary>
        /// <value>The request post data.</value>
        public string RequestPostData
        { get; set; }

        string ISyntheticNodeTest.RequestPostData
            => RequestPostData;

        string ISyntheticNodeTestMutable.RequestPostData
        {
            get => RequestPostData;
            set => RequestPostData = value;
        }

        /// <summary>
        /// Gets /sets the request post data format type.
        /// </summary>
        /// <value>The request post data format type.</value>
        public AvailableTextFormatType RequestPostDataFormatType
        { get; set; }

        AvailableTextFormatType ISyntheticNodeTest.RequestPostDataFormatType
            => RequestPostDataFormatType;

        AvailableTextFormatType ISyntheticNodeTestMutable.RequestPostDataFormatType
        {
            get => RequestPostDataFormatType;
            set => RequestPostDataFormatType = value;
        }

        /// <summary>
        /// Gets /sets the run minutes frequency.
        /// </summary>
        /// <value>The run minutes frequency.</value>
        public int RunMinutesFrequency
        { get; set; }

        /// <summary>
        /// The frequency is in minutes as an int. Zero and negative values are accepted here.
        /// </summary>
        int ISyntheticNodeTest.RunMinutesFrequency
            => RunMinutesFrequency;

        int ISyntheticNodeTestMutable.RunMinutesFrequency
        {
            get => RunMinutesFrequency;
            set => RunMinutesFrequency = value;
        }

        /// <summary>
        /// Gets /sets the self zone pattern.
        /// </summary>
        /// <value>The self zone pattern.</value>
        public string SelfZonePattern
        { get; set; }

        string ISyntheticNodeTest.SelfZonePattern
            => SelfZonePattern;

        string ISyntheticNodeTestMutable.SelfZonePattern
        {
            get => SelfZonePattern;
            set => SelfZonePattern = value;
        }

        /// <summary>
        /// Gets /sets the self zone regular expression flag.
        /// </summary>
        /// <value>The self zone regular expression flag.</value>
        public AvailableRegexFlag SelfZoneRegexFlag
        { get; set; }

        AvailableRegexFlag ISyntheticNodeTest.SelfZoneRegexFlag
            => SelfZoneRegexFlag;

        AvailableRegexFlag ISyntheticNodeTestMutable.SelfZoneRegexFlag
        {
            get => SelfZoneRegexFlag;
            set => SelfZoneRegexFlag = value;
        }

        /// <summary>
        /// Gets /sets the subscribe topic.
        /// </summary>
        /// <value>The subscribe topic.</value>
        public string SubscribeTopic
        { get; set; }

        string ISyntheticNodeTest.SubscribeTopic
            => SubscribeTopic;

        string ISyntheticNodeTestMutable.SubscribeTopic
        {
            get => SubscribeTopic;
            set => SubscribeTopic = value;
        }

        /// <summary>
        /// Gets /sets the synthetic location identifier.
        /// </summary>
        /// <value>The synthetic location identifier.</value>
        public short SyntheticLocationId
        { get; set; }

        short ISyntheticNodeTest.SyntheticLocationId
            => SyntheticLocationId;

        short ISyntheticNodeTestMutable.SyntheticLocationId
        {
            get => SyntheticLocationId;
            set => SyntheticLocationId = value;
        }

        /// <summary>
        /// Gets /sets the test bit flags.
        /// </summary>
        /// <value>The test bit flags.</value>
        public AvailableTestFlag TestBitFlags
        { get; set; }

        /// <summary>
        /// This is a flags enum, so several test options can be combined in one value.
        /// </summary>
        AvailableTestFlag ISyntheticNodeTest.TestBitFlags
            => TestBitFlags;

        AvailableTestFlag ISyntheticNodeTestMutable.TestBitFlags
        {
            get => TestBitFlags;
            set => TestBitFlags = value;
        }

        /// <summary>
        /// Gets /sets the test identifier.
        /// </summary>
        /// <value>The test identifier.</value>
        public long TestId
        { get; set; }

        long ISyntheticNodeTest.TestId
            => TestId;

        long ISyntheticNodeTestMutable.TestId
        {
            get => TestId;
            set => TestId = value;
        }

        /// <summary>
        /// Gets /sets the name of the test.
        /// </summary>
        /// <value>The name of the test.</value>
        public string TestName
        { get; set; }

        string ISyntheticNodeTest.TestName
            => TestName;

        string ISyntheticNodeTestMutable.TestName
        {
            get => TestName;
            set => TestName = value;
        }

        /// <summary>
        /// Gets /sets the type of the test.
        /// </summary>
        /// <value>The type of the test.</value>
        public AvailableTestType TestTypeId
        { get; set; }

        AvailableTestType ISyntheticNodeTest.TestTypeId
            => TestTypeId;

        AvailableTestType ISyntheticNodeTestMutable.TestTypeId
        {
            get => TestTypeId;
            set => TestTypeId = value;
        }

        /// <summary>
        /// Gets /sets the test version.
        /// </summary>
        /// <value>The test version.</value>
        public byte TestVersion
        { get; set; }

        /// <summary>
        /// As a byte, the version ranges from 0 to 255.
        /// </summary>
        byte ISyntheticNodeTest.TestVersion
            => TestVersion;

        byte ISyntheticNodeTestMutable.TestVersion
        {
            get => TestVersion;
            set => TestVersion = value;
        }

        /// <summary>
        /// Gets /sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string Url
        { get; set; }

        string ISyntheticNodeTest.Url
            => Url;

        string ISyntheticNodeTestMutable.Url
        {
            get => Url;
            set => Url = value;
        }

        /// <summary>
        /// Gets /sets the wait for no request override.
        /// </summary>
        /// <value>The wait for no request override.</value>
        public short WaitForNoRequestOverride
        { get; set; }

        /// <summary>
        /// The override is a short, with no range check.
        /// </summary>
        short ISyntheticNodeTest.WaitForNoRequestOverride
            => WaitForNoRequestOverride;

        short ISyntheticNodeTestMutable.WaitForNoRequestOverride
        {
            get => WaitForNoRequestOverride;
            set => WaitForNoRequestOverride = value;
        }

        /// <summary>
        /// Gets /sets the width.
        /// </summary>
        /// <value>The width.</value>
        public short Width
        { get; set; }

        /// <summary>
        /// The dimension is a short with no lower bound, so 0 or a negative value is accepted.
        /// </summary>
        short ISyntheticNodeTest.Width
            => Width;

        short ISyntheticNodeTestMutable.Width
        {
            get => Width;
            set => Width = value;
        }

        #endregion Accessor Properties
    }
}
