#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
  /// <summary>
  /// Selects the binary encoding. Default is zero, so an unset value defers to the service's own
  /// format.
  /// </summary>
  public enum BinarySerializationFormat
  {
    /// <summary>
    /// Indicates that the default serialization format being used by core services is desired.
    /// </summary>
    Default = 0,

    /// <summary>
    /// Indicates that the desire is to use Binary JSON format from MongoDb. This format 
    /// works well with other Mivoria RealUser tools, such as Glimpse.
    /// </summary>
    Bson = 1,

    /// <summary>
    /// Indicates that the desire is to use ProtoBuf format. This is not currently implemented, 
    /// but was one of many formats experimented with for the RUM service.
    /// </summary>
    ProtoBuf = 2,
        // members the BackEndDataObjects code (022/084) uses
        Binary = 3,
        Json = 4,
        MessagePack = 5
    }

  /// <summary>
  /// Numbering starts at 1, so zero is not a database.
  /// </summary>
  public enum ClickHouseDatabaseType
  {
    RumWeb = 1,
    RumMobile = 2,
    InternetPulse = 3,
    Sonar = 4,
    Tracing = 5,
    Synthetic = 6,
        // members the BackEndDataObjects code (022/084) uses
        RealUser = 7,
        RealUserNew = 8,
        RealUserSecondary = 9
    }

  /// <summary>
  /// Zero means the table has no sub-type. Each sub-type name starts with its parent's prefix,
  /// RumWeb or Synthetic.
  /// </summary>
  public enum ClickHouseTableSubType
  {
    None = 0,
    RumWebAjax = 1,
    RumWebError = 2,
    RumWebProduct = 3,
    RumWebZone = 4,
    SyntheticHttpHost = 5,
    SyntheticHttpStackMap = 6,
    SyntheticHttpZone = 7,
    SyntheticPingStackMap = 8
  }

  /// <summary>
  /// Stored by number. None is zero. Append new tables at the end.
  /// </summary>
  public enum ClickHouseTableType
  {
    None = 0,
    InternetPulseSingleObject = 1,
    RumMobileError = 2,
    RumMobileRequest = 3,
    RumMobileScreen = 4,
    RumWeb = 5,
    SonarSynthetic = 6,
    SyntheticBgp = 7,
    SyntheticBgpPeerStatus = 8,
    SyntheticHttp = 9,
    SyntheticPing = 10,
    SyntheticSignalDetectionData = 11
  }

  /// <summary>
  /// Not marked [Flags], yet the values are bits. Email takes bits 0 and 1, which is 3, so
  /// combining members with OR would make Email and any value with bit 0 or 1 overlap. Bit 3, which
  /// is 8, is unused.
  /// </summary>
  public enum ContactNotificationType
  {
    None = 0,
    /// <summary>
    /// 1 &lt;&lt; 0 | 1 &lt;&lt; 1 evaluates to 3. OR binds more loosely than the shifts, so it
    /// means (1 &lt;&lt; 0) | (1 &lt;&lt; 1).
    /// </summary>
    Email = 1 << 0 | 1 << 1,
    EmailSms = 1 << 2,
    Sms = 1 << 4,
    Apns = 1 << 5,
    Gcm = 1 << 6,
    VoiceCall = 1 << 7
  }

  /// <summary>
  /// Custom is zero, so an unset dashboard reads as Custom.
  /// </summary>
  public enum DashboardType
  {
    Custom = 0,
    Default = 1,
    SyntheticOverview = 2,
    EndpointMonitoringOverview = 3,
    BGPOverview = 4,
    InternetWeatherOverview = 5
  }

  /// <summary>
  /// The media kind of a conference flow. Unknown is zero and so is the default.
  /// </summary>
  public enum GlimpseEndpointNprobeFlowType
  {
    /// <summary>
    /// This is the unknown report type. Also the default base for this enumeration.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Web conference uses video streaming.
    /// </summary>
    Video = 1,

    /// <summary>
    /// Web conference uses audio conferencing.
    /// </summary>
    Audio = 2,

    /// <summary>
    /// Web conference uses screen sharing.
    /// </summary>
    ScreenShare = 3,

    /// <summary>
    /// Web conference uses controlling information.
    /// </summary>
    Control = 4
  }

  /// <summary>
  /// Record layout. Details is zero, so a record with no type set is read as the original layout.
  /// </summary>
  public enum GlimpseRecordType
  {
    /// <summary>
    /// This is the Glimpse 2.0 structures before any changes were made.
    /// </summary>
    Details = 0,

    /// <summary>
    /// This is the Glimpse 3.0 structure required for matching.
    /// </summary>
    Match = 1,

    /// <summary>
    /// Record layout for mobile records.
    /// </summary>
    Mobile = 2,

    /// <summary>
    /// Record layout for flex records.
    /// </summary>
    Flex = 3,
  }

  /// <summary>
  /// Indicates what interfaces an object comprises to allow for particular changes
  /// to be made to field values for example.
  /// </summary>
  public interface IChangeAndCreateDate : ICreateDate
  {
    /// <summary>
    /// The most recent date on which the object was changed. On initial creation, this date is
    /// the same as the CreateDate. Even if the create date and change date match, the best option
    /// is to read the Create Date record in the change logging database.
    /// </summary>
    DateTime ChangeDate { get; set; }

    /// <summary>
    /// The contact ID of the most recent person to make a modification to this object. IF the
    /// change was made by an automated system and not a human, this value will be NULL. Before
    /// consuming this property value, inspect the change log to determine how the change was
    /// made as well.
    /// </summary>
    Nullable<Int32> ChangeContactId { get; set; }
  }

  //
  // These rules interfaces are used within the web user interface, 
  //
  public interface IChangeLog
  {
    #region Properties

    /// <summary>
    /// The field formatter implementation version number. This number is incremented every time a change is made to the
    /// formatter, such as adding fields or changing serialization formats. This allows for formatting changes without causing
    /// problems with previously logged data.
    /// </summary>
    Int32 FormatVersion { get; set; }

    /// <summary>
    /// The division of the targeted object. 
    /// All of our logged objects should be associated to a particular division.
    /// The actual foreign keys are not specified in this interface, but they are expected to exist with change logs.
    /// </summary>
    Nullable<Int32> DivisionId { get; set; } // required in the database

    /// <summary>
    /// When the change happened. This should be set to the exact same value that any time fields are set to for the change.
    /// In other words, the changed date in the logging database should match the changed date in the actual
    /// database for latest changes.
    /// </summary>
    DateTime ChangeDate { get; set; }

    /// <summary>
    /// The contact that made the change.
    /// </summary>
    Nullable<Int32> ChangeContactId { get; set; } // might be NULL if the source is automated and not a human

    /// <summary>
    /// Indicates the source that the changes were made from. Will most typically
    /// indicate a web UI change, but this will also indicate whether a change was
    /// made by a major or minor version of the web services.
    /// </summary>
    int ChangeContactSourceId { get; set; } // i.e. which user interface or utility caused the change?

    /// <summary>
    /// The change type that was made.
    /// </summary>
    byte ChangeTypeId { get; set; }

    /// <summary>
    /// The native serialized.
    /// </summary>
    String ChangeData { get; set; }

    /// <summary>
    /// Gets the object ID.
    /// </summary>
    Int64 Id { get; set; } //BIGINT auto_increment primary key

    /// <summary>
    /// Gets the contact object.
    /// </summary>
    IContactObject ContactObject { get; set; }

    /// <summary>
    /// Gets the object ID.
    /// </summary>
    Int64 ObjectId { get; set; }

    /// <summary>
    /// Gets the object type ID.
    /// </summary>
    byte ObjectTypeId { get; set; }
    #endregion
  }

  /// <summary>
  /// A contact that can be associated with a logged change.
  /// </summary>
  public interface IContactObject
  {
    /// <summary>
    /// Name and email shown for the contact on a change log entry.
    /// </summary>
    String FirstName { get; set; }

    String LastName { get; set; }

    String Email { get; set; }
  }

  /// <summary>
  /// The object can be associated with an alert group.
  /// </summary>
  public interface ICanHaveAlertGroup
  {
    /// <summary>
    /// Null when the object is not in any alert group.
    /// </summary>
    Nullable<Int32> AlertGroupId { get; set; }
  }
  /// <summary>
  /// Indicates what interfaces an object comprises to allow for particular changes
  /// to be made to field values for example.
  /// </summary>
  public interface ICreateDate
  {
    /// <summary>
    /// The date that the contact object was created.
    /// </summary>
    DateTime CreateDate { get; set; }

    /// <summary>
    /// Records the contact ID that created this contact. For example, if one person creates
    /// a new object, you would want to track who called the method that created the object.
    /// Only one contact can be stored here.
    /// </summary>
    Nullable<Int32> CreateContactId { get; set; }
  }

  /// <summary>
  /// Id of the change log entry tied to this object.
  /// </summary>
  public interface IDataObject
  {
    /// <summary>
    /// A long, to match the Int64 Id of IChangeLog.
    /// </summary>
    long ChangeLogId { get; }
  }

  public interface IDataObjectWithId : IDataObject
  {
    #region Properties

    /// <summary>
    /// Gets the actual ID of the object. All objects have some sort of unique
    /// identifier within the database saved as the first field. This serves as
    /// the unique ID.
    /// </summary>
    Int64 ObjectId { get; }

    #endregion
  }

  /// <summary>
  /// Interface for instant tests.
  /// </summary>
  public interface IInstantTestDefinition
  {
    /// <summary>
    /// A short, so location ids run no higher than 32767.
    /// </summary>
    short SyntheticLocationId { get; }
  }

  /// <summary>
  /// Records metrics for one time interval of an instant test.
  /// </summary>
  public interface IMakeInstantaneousTestResponse<TestDefinition>
  {
    /// <summary>
    /// The exception is passed in together with the success count, so a caller can report a failure
    /// alongside a partial result.
    /// </summary>
    void HandleTimeIntervalMetrics(TestDefinition test, Exception exToUse, Int32 successes, DateTime utcNow);
  }

  /// <summary>
  /// A status type id held in one byte, with a range of 0 to 255.
  /// </summary>
  public interface IStatusType
  {
    /// <summary>
    /// A byte, with a range of 0 to 255.
    /// </summary>
    Byte StatusTypeId { get; set; }
  }

  /// <summary>
  /// Defines all available macro keywords that can be used within the macro engine.
  /// </summary>
  public enum MacroKeyword
  {
    /// <summary>
    /// Test run has the network ASN number.
    /// The ASN number will be an unsigned numerical value.
    /// The parameter requests the NAME value.
    /// </summary>
    AsnName,

    /// <summary>
    /// Test run has the network ASN number.
    /// The ASN value will be an unsigned numerical value.
    /// The parameter requests the number value.
    /// </summary>
    AsnValue,

    /// <summary>
    /// The input string is converted to a base64 encoded string.
    /// This is typically used when dealing with binary data.
    /// </summary>
    Base64,

    /// <summary>
    /// The output will insert the city ID of the test run.
    /// </summary>
    CityId,

    /// <summary>
    /// The output will insert the city name of the test run.
    /// </summary>
    CityName,

    /// <summary>
    /// The output will insert the continent name of the test run.
    /// </summary>
    ContinentName,

    /// <summary>
    /// The country name of the test run.
    /// </summary>
    CountryName,

    /// <summary>
    /// Decrypts the first parameter indicates the key ID of the key blob.
    /// </summary>
    Decrypt,

    /// <summary>
    /// Encrypts the input string into a new string that can be sent to a client.
    /// This is typically used when dealing with sensitive data such as passwords and account numbers.
    /// The macro is simple in that the parameter is encrypted, the keyword replaced as a whole term.
    /// For example, ((_ENC:369X_)) would output "aies8*(%$jgk@% without including the quotes.
    /// </summary>
    Encrypt,

    /// <summary>
    /// Extracts a value from an input string based on the values of a regular expression.
    /// Regular expression is compiled in case insensitive mode expecting one single result.
    /// The Regular expression should return one element only. If no match or multiple matches are found, the result will be skipped.
    /// </summary>
    Extract,

    /// <summary>
    /// Extracts a value from an input string based on the values of a regular expression.
    /// Regular expression is compiled in case insensitive mode expecting all sub expressions to be returned.
    /// The first sub expression becomes $1, the second becomes $2, and so on while within the macro;
    /// also, within the resulting string they become $0 to $30.
    /// This is similar to the variable extraction by RegEx catching group $1, $2, etc.
    /// </summary>
    ExtractChild,

    /// <summary>
    /// Extracts a value defined within a variable pool then finds a key within the input string
    /// producing an output value based on the context of the regular expression. The second parameter
    /// is a string that defines the name of the variable pool.
    /// </summary>
    ExtractVariable,

    /// <summary>
    /// Returns the content of a file based on the name given as input inside this macro.
    /// </summary>
    File,

    /// <summary>
    /// Gets a global variable and sets it to the given value.
    /// </summary>
    GlobalVariable,

    /// <summary>
    /// Creates a Base64 encoded hash based on the input two strings.
    /// The first string determines the hash algorithm to use. The available types are
    /// MD5, SHA1, SHA256, SHA384, SHA512, and RIPEMD160.
    /// </summary>
    Hash,

    /// <summary>
    /// The input string is converted to a serie of 2 characted hexadecimal numbers.
    /// This is typically used when dealing with binary data that needs to be split up into units of bytes.
    /// Designed mostly for "##### ####" hex dumps.
    /// </summary>
    Hex,

    /// <summary>
    /// The web site URL (URI) for the request being made including the scheme, host, port, and path.
    /// More informations are available at http://msdn.microsoft.com/en-us/library/system.uri.authority.aspx
    /// </summary>
    HostRequestAuthority,

    /// <summary>
    /// The web site hostname for the request being made not including the scheme, port, or path.
    /// More informations are available at http://msdn.microsoft.com/en-us/library/system.uri.authority.aspx
    /// </summary>
    HostRequestHost,

    /// <summary>
    /// The web site URL (URI) for the request being made including the scheme, host, and port only.
    /// More informations are available at http://msdn.microsoft.com/en-us/library/system.uri.authority.aspx
    /// </summary>
    HostRequestPath,

    /// <summary>
    /// The web site URL (URI) for the request being made including the scheme, host, port, path, and query.
    /// More informations are available at http://msdn.microsoft.com/en-us/library/system.uri.authority.aspx
    /// </summary>
    HostRequestPathAndQuery,

    /// <summary>
    /// The web site URL (URI) Query value for the request being made including the scheme, host, port, path, and query.
    /// More informations are available at http://msdn.microsoft.com/en-us/library/system.uri.authority.aspx
    /// </summary>
    HostRequestQuery,

    /// <summary>
    /// The web site URL (URI) for the request being made including the scheme only.
    /// More informations are available at http://msdn.microsoft.com/en-us/library/system.uri.authority.aspx
    /// </summary>
    HostRequestUrl,

    /// <summary>
    /// Test the first parameter and if it resolves to TRUE the second parameter is returned otherwise the third.
    /// This allows for conditional inserts of values based on input values.
    /// </summary>
    If,

    /// <summary>
    /// Determines the IP version of the string as the keyword V4, V6, or other (default).
    /// </summary>
    IpVersion,

    /// <summary>
    /// The test node's ISP provider ID.
    /// </summary>
    IspId,

    /// <summary>
    /// The test node's ISP provider name.
    /// </summary>
    IspName,

    /// <summary>
    /// Inserts the test node location ID. Overloaded function that produces the ID of the agent the test can from currently.
    /// </summary>
    LocationId,

    /// <summary>
    /// Inserts the public IP routable IP address of the test node.
    /// </summary>
    LocationIpAddress,

    /// <summary>
    /// Inserts the GeoLookup derived node latitude.
    /// </summary>
    LocationLatitude,

    /// <summary>
    /// Inserts the GeoLookup derived node latitude.
    /// </summary>
    LocationLongitude,

    /// <summary>
    /// Inserts the name of the test node as is available within the control panel and supported APIs.
    /// </summary>
    LocationName,

    /// <summary>
    /// The network type can have a value including wi-fi, lte, 4g, or 3g.
    /// </summary>
    NetworkType,

    /// <summary>
    /// Inserts a random generated password with the parameter indicating the length.
    /// This is generated through the Mivoria Random implementation and not the host system.
    /// The password is random meaning it use a list of default allowed characters, not a fully encoded space.
    /// </summary>
    Password,

    /// <summary>
    /// The random value of the first parameter.
    /// Has a parameter for the range.
    /// This is generated through the Mivoria Random implementation and not the host system.
    /// </summary>
    Random,

    /// <summary>
    /// The random value of the first parameter.
    /// Has a parameter for the range.
    /// This is generated through the Mivoria Random implementation and not the host system. This version places dash characters at the default positions.
    /// </summary>
    RandomGuid,

    /// <summary>
    /// Sets a value to a list of words that is used in each transaction step during a test run.
    /// No particular order is observed.
    /// Currently does not allow for more than 9 words.
    /// This is generated through the Mivoria Random implementation and not the host system.
    /// </summary>
    RandomList,

    /// <summary>
    /// Test run's state name.
    /// </summary>
    RegionName,

    /// <summary>
    /// Sets a value to a list of words that is used in each transaction step during a test run.
    /// No particular order is observed.
    /// Currently does not allow for more than 9 words.
    /// This is generated through the Mivoria Sequential List and not the host system.
    /// </summary>
    SequentialList,

    /// <summary>
    /// Sets a value to a list of words that is used in each transaction step.
    /// No particular order is observed across locations.
    /// Currently does not allow for more than 9 words.
    /// This is generated through the Mivoria Sequential List and not the host system.
    /// </summary>
    SequentialListByLocation,

    /// <summary>
    /// Sets a value to a list of words that is used in each transaction step.
    /// No particular order is observed across locations.
    /// Currently does not allow for more than 9 words.
    /// This is generated through the Mivoria Sequential List and not the host system.
    /// </summary>
    SequentialListByRun,

    /// <summary>
    /// Returns a value based on a match.
    /// </summary>
    Switch,

    /// <summary>
    /// Gets the row ID of the test (Test.TestId).
    /// </summary>
    TestId,

    /// <summary>
    /// Inserts data regarding the test time taken based on the format.
    /// This is generated through the native DataTime implemntation and not the host system.
    /// </summary>
    Time,

    /// <summary>
    /// Implicitly numbered right after Time. Macro keywords take their numbers from position, so
    /// any member inserted above this shifts every later value.
    /// </summary>
    TimeDay,

    /// <summary>
    /// Converts the input value into a DateTime value.
    /// </summary>
    TimeDiff,

    /// <summary>
    /// Gets the time based on the epoch.
    /// </summary>
    TimeEpoch,

    /// <summary>
    /// Changes the DateTime of the input string.
    /// </summary>
    TimeFormat,

    /// <summary>
    /// Gets the date based on the current time minus the given interval.
    /// </summary>
    TimeTrim,

    /// <summary>
    /// Creates a password for the given length and specified user.
    /// The length is provided as an overload to change the complexity of the password.
    /// All unecessary variables are required; use (()) if you want to use the default character
    /// set or set the character to NULL.
    /// This is generated through the Mivoria Random implementation and not the host system.
    /// </summary>
    Token,

    /// <summary>
    /// Decodes a string to a URL encoded string.
    /// </summary>
    UrlDecode,

    /// <summary>
    /// Encodes a string to a URL encoded string. 
    /// </summary>
    UrlEncode,

    /// <summary>
    /// Creates a username for the given length and specified user.
    /// The length is provided as an overload to change the complexity of the username.
    /// All unecessary variables are required; use (()) if you want to use the default character
    /// set or set the character to NULL.
    /// This is generated through the Mivoria Random implementation and not the host system.
    /// </summary>
    UserName,

    /// <summary>
    /// Returns a variables parameters set.
    /// </summary>
    Var,
        // members the BackEndDataObjects code (022/084) uses
        Asn = 53,
        AsnNumber = 54,
        City = 55,
        Continent = 56,
        Country = 57,
        DivisionGlobalVariable = 58,
        HelperUrlAuthority = 59,
        HelperUrlAuthorityPathAndQuery = 60,
        HelperUrlHostname = 61,
        HelperUrlPath = 62,
        HelperUrlPathAndQuery = 63,
        HelperUrlQuery = 64,
        Ip = 65,
        Isp = 66,
        RandomInt = 67,
        RandomString = 68,
        State = 69,
        SyntheticLocationId = 70,
        SyntheticLocationIpAddress = 71,
        SyntheticLocationLatitude = 72,
        SyntheticLocationLongitude = 73,
        SyntheticLocationName = 74,
        SyntheticLocationNetworkType = 75,
        TestReferenceRoundRobin = 76,
        TestReferenceRoundRobinDivisibleByInterval = 77,
        Timestamp = 78,
        Timestamp1 = 79,
        TimestampDate = 80,
        TimestampDateTime = 81,
        TimestampEpoch = 82,
        UserControlledPassword = 83,
        UserControlledUsername = 84
    }

  /// <summary>
  /// The time parts a Time macro can emit. The names are the tokens themselves, so renaming one
  /// changes the macro syntax.
  /// </summary>
  public enum MacroKeywordTimeFormat
  {
    /// <summary>
    /// The four year value as numerical output. 
    /// </summary>
    YYYY,

    /// <summary>
    /// The two year month value. 
    /// </summary>
    MM,

    /// <summary>
    /// The two day month value. 
    /// </summary>
    DD,

    /// <summary>
    /// The two hour day value. This value is in the 24 hour format. 
    /// </summary>
    HH,

    /// <summary>
    /// The two minute value. 
    /// </summary>
    MI,

    /// <summary>
    /// The two second value. 
    /// </summary>
    SS,

    /// <summary>
    /// The three milliseconds time value.
    /// </summary>
    MSC
  }

  /// <summary>
  /// Numbering starts at 1, so FtpSsh is 5 and zero is not a group.
  /// </summary>
  public enum MonitorGroup
  {
    Browser = 1,
    Emulated,
    Http,
    Network,
    FtpSsh
  }

  /// <summary>
  /// Test is zero and so is the default.
  /// </summary>
  public enum OverviewReportAggregation
  {
    Test = 0,
    Parent = 1
  }

  public enum PageSpeedImageType
  {
    /// <summary>
    /// Not actually known as of yet.
    /// </summary>
    None = 0,

    /// <summary>
    /// An image type of JPEG.
    /// </summary>
    Jpeg = 1,

    /// <summary>
    /// An image type of PNG.
    /// </summary>
    Png = 2,

    /// <summary>
    /// An image type of GIF.
    /// </summary>
    Gif = 3,

    /// <summary>
    /// An image type of SVG.
    /// </summary>
    Svg = 4,

    /// <summary>
    /// An image type of unknown.
    /// </summary>
    Unknown = 5,
        // members the BackEndDataObjects code (022/084) uses
        Optimized = 6,
        Other = 7
    }

  /// <summary>
  /// Implicit numbers: QueueFull is 0, NoValue is 1 and NoResponse is 2.
  /// </summary>
  public enum PartitionReportServerErrorType : int
  {
    QueueFull,
    NoValue,
    NoResponse,
        // members the BackEndDataObjects code (022/084) uses
        Client = 3,
        Server = 4
    }

  /// <summary>
  /// Shared constants for real user ingestion headers and report set names.
  /// </summary>
  public static class RealUserConstants
  {
    #region Constants

    /// <summary>
    /// Upper limit on indicators per record. It is a byte, so it could never exceed 255.
    /// </summary>
    public const Byte MaxIndicators = 30;
    /// <summary>
    /// Upper limit on tracepoints per record, also a byte.
    /// </summary>
    public const Byte MaxTracepoints = 30;
    /// <summary>
    /// The header name that carries the upload configuration for endpoint agent dumps.
    /// </summary>
    public const String RequestHeaderEndpointAgentDumpUploadConfiguration = "X-CP-EADUC";
    /// <summary>
    /// The header that carries the outcome. Its value is ResponseHeaderStatusSuccess ("1") or
    /// ResponseHeaderStatusFailure ("0"), compared as strings.
    /// </summary>
    public const String ResponseHeaderStatus = "X-CP-R";
    /// <summary>
    /// The header value for a failed result.
    /// </summary>
    public const String ResponseHeaderStatusFailure = "0";
    /// <summary>
    /// The header value for a successful result.
    /// </summary>
    public const String ResponseHeaderStatusSuccess = "1";

    // Failure value for when business rules say to reject successfully validated data.
    public const String ResponseHeaderLogServerFailureStatus = "X-CP-RF";

    //
    // Real User Report Set Prefixes and Report Suffixes
    public const string ReportSetPrefix = "real_user";

    /// <summary>
    /// Each full prefix equals ReportSetPrefix plus the matching suffix. For example, "real_user" +
    /// "_web" gives "real_user_web". Keep the two forms in step.
    /// </summary>
    public const string ReportSetPrefixFlex = "real_user_flex";
    /// <summary>
    /// Equals ReportSetPrefix + ReportSetSuffixMobile.
    /// </summary>
    public const string ReportSetPrefixMobile = "real_user_mobile";
    /// <summary>
    /// Equals ReportSetPrefix + ReportSetSuffixWeb.
    /// </summary>
    public const string ReportSetPrefixWeb = "real_user_web";
    /// <summary>
    /// Appended to a web report set name for the raw data set.
    /// </summary>
    public const string ReportSetSuffixWebRaw = "_raw";

    /// <summary>
    /// Combined with ReportSetPrefix to build the flex names.
    /// </summary>
    public const string ReportSetSuffixFlex = "_flex";
    /// <summary>
    /// ReportSubsetMobile* builds names from these suffix parts rather than from
    /// ReportSetPrefixMobile, but the result is the same.
    /// </summary>
    public const string ReportSetSuffixMobile = "_mobile";
    /// <summary>
    /// Combined with ReportSetPrefix to build the web names.
    /// </summary>
    public const string ReportSetSuffixWeb = "_web";

    /// <summary>
    /// The mobile request report grouping prefix.
    /// </summary>
    public const string ReportSubsetMobileRequest = ReportSetPrefix + ReportSetSuffixMobile + "_request";

    /// <summary>
    /// The mobile screen report grouping prefix.
    /// </summary>
    public const string ReportSubsetMobileScreen = ReportSetPrefix + ReportSetSuffixMobile + "_screen";

    /// <summary>
    /// The base web subset is the prefix itself. The others add an underscore part, for example
    /// "real_user_web_ajax".
    /// </summary>
    public const string ReportSubsetWeb = ReportSetPrefixWeb;
    /// <summary>
    /// Gives "real_user_web_ajax".
    /// </summary>
    public const string ReportSubsetWebAjax = ReportSetPrefixWeb + "_ajax";
    /// <summary>
    /// Gives "real_user_web_errors".
    /// </summary>
    public const string ReportSubsetWebErrors = ReportSetPrefixWeb + "_errors";
    /// <summary>
    /// Gives "real_user_web_product".
    /// </summary>
    public const string ReportSubsetWebProduct = ReportSetPrefixWeb + "_product";
    /// <summary>
    /// Gives "real_user_web_transaction".
    /// </summary>
    public const string ReportSubsetWebTransaction = ReportSetPrefixWeb + "_transaction";
    /// <summary>
    /// Gives "real_user_web_request".
    /// </summary>
    public const string ReportSubsetWebRequest = ReportSetPrefixWeb + "_request";
    /// <summary>
    /// Gives "real_user_web_zone".
    /// </summary>
    public const string ReportSubsetWebZone = ReportSetPrefixWeb + "_zone";

    /// <summary>
    /// The base flex subset is the prefix itself.
    /// </summary>
    public const string ReportSubsetFlex = ReportSetPrefixFlex;
    /// <summary>
    /// Gives "real_user_flex_endpoint_machine".
    /// </summary>
    public const string ReportSubsetFlexEndpointMachine = ReportSetPrefixFlex + "_endpoint_machine";
    /// <summary>
    /// Gives "real_user_flex_endpoint_process".
    /// </summary>
    public const string ReportSubsetFlexEndpointProcess = ReportSetPrefixFlex + "_endpoint_process";

    #endregion
  }

  /// <summary>
  /// Defines the types of baseline matches to be made. API Version 4.0
  /// </summary>
  public enum RumBenchmarkType
  {
    /// <summary>
    /// Default option, meaning that no subset of data to match.
    /// </summary>
    AllPages = 0,

    /// <summary>
    /// Considers an overview page report definition.
    /// </summary>
    PageGroup = 1,

    /// <summary>
    /// Considers a specific webpage definition (indicator preference).
    /// </summary>
    Variation = 2,

    /// <summary>
    /// Considers a page group and variation page report definition.
    /// </summary>
    PageGroupAndVariation = 3
  }

  /// <summary>
  /// Each value is the run interval in minutes. For example, Hours24 = 1440 is 24 × 60.
  /// </summary>
  public enum RunMinutes
  {
    Minutes1 = 1,
    Minutes2 = 2,
    Minutes3 = 3,
    Minutes4 = 4,
    Minutes5 = 5,
    Minutes10 = 10,
    Minutes15 = 15,
    Minutes20 = 20,
    Minutes30 = 30,
    Minutes60 = 60,
    Hours2 = 120,
    Hours3 = 180,
    Hours4 = 240,
    Hours6 = 360,
    Hours8 = 480,
    Hours12 = 720,
    Hours24 = 1440,
        // members the BackEndDataObjects code (022/084) uses
        DayOnly = 1441,
        EightHoursOnly = 1442,
        FifteenMinutes = 1443,
        FiveMinutesOnly = 1444,
        FourHoursOnly = 1445,
        FourMinutesOnly = 1446,
        Minutes0 = 0,
        OneHourOnly = 1448,
        OneMinuteOnly = 1449,
        RunMinutes1 = 1450,
        RunMinutes2 = 1451,
        RunMinutes3 = 1452,
        RunMinutes5 = 1453,
        SixHoursOnly = 1454,
        TenMinutesOnly = 1455,
        ThirtyMinutesOnly = 1456,
        ThreeHoursOnly = 1457,
        ThreeMinutesOnly = 1458,
        TwelveHoursOnly = 1459,
        TwentyMinutesOnly = 1460,
        TwoHoursOnly = 1461,
        TwoMinutesOnly = 1462
    }

  /// <summary>
  /// Implicit numbers from None = 0 up to OK = 5. The order is significant, so append new states
  /// only.
  /// </summary>
  public enum ScheduleSlippage
  {
    None,
    Request,
    Response,
    ResponseRetry,
    ResponseRecovered,
    OK,
        // members the BackEndDataObjects code (022/084) uses
        EventualSuccess = 6,
        Late = 7,
        OKSlippageResponse = 8,
        OnTime = 9,
        Recovered = 10,
        RequestSlippage = 11,
        ResponseSlippage = 12,
        Retried = 13,
        Retry = 14,
        RetryFailure = 15,
        RetryGiven = 16,
        RetrySuccess = 17,
        RuntimeResponseNeeded = 18,
        RuntimeResponseRetry = 19,
        ScheduleSkipped = 20,
        SlippageRequest = 21,
        Undefined = 22
    }

  /// <summary>
  /// Starts at 1 and counts upward, so InternetSonarIsp is 4. Byte-backed, and zero is not a valid
  /// source.
  /// </summary>
  public enum StackMapIssueSourceType : byte
  {
    /// <summary>
    /// Each trailing comment names the source that matches the member.
    /// </summary>
    StackMap = 1, // StackMap
    InternetSonarService, // StackMapZone
    IsDown, // IsDownRule
    InternetSonarIsp // IspNetwork
  }
}
