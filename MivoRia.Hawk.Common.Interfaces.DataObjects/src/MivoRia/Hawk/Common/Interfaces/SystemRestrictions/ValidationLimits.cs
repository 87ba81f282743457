using System;
using System.Text.RegularExpressions;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.Interfaces.SystemRestrictions
{
    public static class ValidationLimits
    {
        /// <summary>
        /// The minimum password length for users
        /// </summary>
        public const int PasswordMinimumRequiredPasswordLength = 8;

        /// <summary>
        /// The max password length for users.
        /// </summary>
        public const int PasswordMaximumPasswordLength = 32;

        /// <summary>
        /// The regular expression which defines the rules for user passwords.
        /// </summary>
        public const string PasswordValidator = @"^(?=.*?[A-Z])(?=.*?[a-z])(?=.*?[0-9])(?=.*?[#?!@$%^&*-.]).{8,32}$";

        /// <summary>
        /// The minimum count of uppercase, numeric or non-alpha characters required for password validation.
        /// </summary>
        public const int PasswordMinimumUpperNumericOrNonAlphaCount = 1;

        /// <summary>
        /// The maximum number of characters that may be in a test's post data.
        /// </summary>
        public const int PostDataMaxCharacters = 4000;

        /// <summary>
        /// Maximum number of characters allowed in the transaction data string.
        /// </summary>
        public const int TransactionMaxCharacters = 20000;

        /// <summary>
        /// The maximum number of characters that may be in a test's additional configuration data.
        /// </summary>
        public const int AdditionalConfigurationDataMaxCharacters = 255;

        /// <summary>
        /// Max length of the test URL/IP address.
        /// </summary>
        public const int MaxTestUrlLength = 2048;

        /// <summary>
        /// Max length of the test file path.
        /// </summary>
        public const int MaxTestPathLength = 2048;

        /// <summary>
        /// Max password length
        /// </summary>
        public const int MaxRequestPasswordLength = 64;

        /// <summary>
        /// Max app bundle id length.
        /// </summary>
        public const int MaxAppBundleIdLength = 50;

        /// <summary>
        /// FTP upload maximum size in MB for basic http or basic ftp.
        /// </summary>
        public const int MaxBasicFtpUploadSize = 100;

        /// <summary>
        /// FTP upload maximum size in MB for on premes nodes.
        /// </summary>
        public const int MaxOnPremFtpUploadSize = 2_097_151;

        /// <summary>
        /// FTP upload minimum size in MB for all ftp or http node types.
        /// </summary>
        public const int MinFtpUploadSize = 1;

        /// <summary>
        /// Max length of the URL for an alert.
        /// </summary>
        public const int MaxApiUrlLength = 1024;

        /// <summary>
        /// Max length of a request header value.
        /// </summary>
        public const int MaxRequestHeaderValueLength = 1024;

        /// <summary>
        /// Max length of the name of a child host pattern.
        /// </summary>
        public const int MaxChildHostPatternLength = 255;

        /// <summary>
        /// Maximum number of milliseconds between performing requests to the same host.
        /// </summary>
        public const int RequestHeaderRequestDelayMax = 30_000;

        /// <summary>
        /// Max height for a viewport size in pixels.
        /// </summary>
        public const short ViewportMaxHeight = 2000;

        /// <summary>
        /// Min height for a viewport size in pixels.
        /// </summary>
        public const short ViewportMinHeight = 300;

        /// <summary>
        /// Max width for a viewport size in pixels.
        /// </summary>
        public const short ViewportMaxWidth = 2000;

        /// <summary>
        /// Min width for a viewport size in pixels.
        /// </summary>
        public const short ViewportMinWidth = 300;

        /// <summary>
        /// Limit on the number of characters in a tag token.
        /// </summary>
        public const short TagTokenMaxLength = 60;

        /// <summary>
        /// Value designating the maximum number of alertable days a test can be paused.
        /// </summary>
        public const int MaxPauseAlertDays = 7;

        /// <summary>
        /// The maximum number of items that can be returned in one page.
        /// </summary>
        public const short MaxPageSize = 100;

        /// <summary>
        /// The maximum number of characters in an instruction template.
        /// </summary>
        public const int MaxAlertInstructionTemplateLength = 2048;

        /// <summary>
        /// The maximum number of characters in an AlertInstruction name.
        /// </summary>
        public const int MaxAlertInstructionTemplateNameLength = 255;

        /// <summary>
        /// Maximum number of characters in an imap search.
        /// </summary>
        public const int MaxCharactersImapSearch = 64;

        /// <summary>
        /// Maximum number of characters in an mqtt topic.
        /// </summary>
        public const int MaxCharactersMqttTopic = 255;

        /// <summary>
        /// Maximum number of characters in an mqtt message.
        /// </summary>
        public const int MaxCharactersMqttMessage = 2048;

        /// <summary>
        /// Maximum number of characters in an ssl certificate name.
        /// </summary>
        public const int MaxCharactersSslCertificateName = 64;

        /// <summary>
        /// The maximum number of bytes for image file uploads.
        /// </summary>
        public const int MaxFileUploadSize = 64_000;

        /// <summary>
        /// The number of media files (jpg, gif, png) per division.
        /// </summary>
        public const int MaxFilesPerDivision = 10;

        #region Regular Expressions

        /// <summary>
        /// Pattern for a TCP/IP path, consisting of host and port.
        /// </summary>
        public static readonly Regex TcpPathFormat = new Regex(@"^[^\s,]+:\d+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Pattern for a standard HTTP path with no query string.
        /// </summary>
        public static readonly Regex HttpUrlFormat = new Regex(@"^https?://[^\s,]+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Pattern for a standard HTTP path with an optional query string.
        /// </summary>
        public static readonly Regex HttpUrlFormatWithOptionalQueryString = new Regex(@"^https?://[^\s,]+(\?.*)?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Pattern for a standard HTTP path with an optional query string or a macro.
        /// </summary>
        public static readonly Regex HttpUrlFormatOrMacro = new Regex(@"(^https?://[^\s]+$)|(.*?\$\{.+(\(.*\))?\}.*)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Pattern for a FTP:// or SFTP:// path.
        /// </summary>
        public static readonly Regex FtpPathFormat = new Regex(@"^s?ftps?://[^\s,]+/[^\s,;]+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Pattern for an SMTP:// or SMTPS:// SSL path, consisting of smtp, and :PORT.
        /// </summary>
        public static readonly Regex SmtpPathFormat = new Regex(@"^smtps?://[^\s:,]+(:\d+)?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Pattern for an IMAP:// or IMAPS://, consisting of imap, and :PORT.
        /// </summary>
        public static readonly Regex ImapPathFormat = new Regex(@"^imaps?://[^\s:,]+(:\d+)?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// To validate if the host is a valid streaming URL
        /// </summary>
        public static readonly Regex StreamingPathFormat = new Regex(@"^(rtmp|https?)://[^\s,]+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Direct check host name
        /// </summary>
        public static readonly Regex DnsDirectDomainFormat = new Regex(@"^\S+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Experience check hostname
        /// </summary>
        public static readonly Regex DnsExperienceDomainFormat = new Regex(@"^(https?://)?\S+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Domain format X.X with the following rules
        /// At least one .
        /// no whitespace, colons or commas anywhere in the domain.
        /// </summary>
        public static readonly Regex DomainFormat = new Regex(@"^([^\s:.,]+(\.[^\s:.,]+)+)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Pattern for an optionally overridden port section at the end of an existing path.
        /// Existing path is broken into first match minus the :port section.
        /// </summary>
        public static readonly Regex PortOverrideFormat = new Regex(@"^(.+):\d+$");

        /// <summary>
        /// Pattern for macro usage that dynamically generates a random list.
        /// </summary>
        public static readonly Regex RandomMacroFormat = new Regex(@"^\$\{" + MacroKeyword.RandomList.ToString() + @"\(.*\)\}$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Pattern for an SSH:// path, consisting of ssh, and :PORT.
        /// </summary>
        public static readonly Regex SshPathFormat = new Regex(@"^ssh://[^\s:,]+(:\d+)?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Pattern for an NTP Address.
        /// </summary>
        public static readonly Regex NtpPathFormat = new Regex(@"^[^\s,]+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// A pattern for a host url with a protocol. Protocol can be dynamic.
        /// </summary>
        public static readonly Regex MqttPathFormat = new Regex(@"^[^\s,]+://[^\s:,]+(:\d+)?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Pattern for an SSL:// path, consisting of ssl, and :PORT.
        /// </summary>
        public static readonly Regex SslPathFormat = new Regex(@"^ssl://[^\s:,]+(:\d+)?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Alphanumerical letters, case insensitive.
        /// </summary>
        public static readonly Regex AlphaNumerical = new Regex(@"^[A-Za-z0-9]+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Alphanumerical string, lowercase only.
        /// </summary>
        public static readonly Regex LowerAlphaNumerical = new Regex(@"^[a-z0-9]+$");

        /// <summary>
        /// Alphanumerical string with underscore, lowercase only.
        /// </summary>
        public static readonly Regex LowerAlphaNumericalAndUnderscore = new Regex(@"^[a-z0-9_]+$");

        /// <summary>
        /// Alphanumerical and underscore, case insensitive
        /// </summary>
        public static readonly Regex AlphaNumericalAndUnderscore = new Regex(@"^[A-Za-z0-9_]+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// App bundle id case insentitive
        /// </summary>
        public static readonly Regex AppBundleFormat = new Regex(@"^[A-Za-z0-9\-\.]+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// This pattern matches and validates phone numbers in various formats.
        /// No letters are allowed.
        /// All formatting is optional.
        /// A plus sign is optional.
        /// 10 - 15 digits are needed to be valid.
        /// Valid numbers example:
        /// 1234567890
        /// +1234567890
        /// + 1234567890
        /// </summary>
        public static readonly Regex PhoneNumber = new Regex(@"^\s*\+?\s*(\d{10,15})\s*$");

        /// <summary>
        /// Email header for search node.
        /// </summary>
        public static readonly string EmailMessageSearchHeader = "Search:";

        /// <summary>
        /// Email header for to node.
        /// </summary>
        public static readonly string EmailMessageToHeader = "To:";

        /// <summary>
        /// Email header for from node.
        /// </summary>
        public static readonly string EmailMessageFromHeader = "From:";

        /// <summary>
        /// Email header for Bcc node.
        /// </summary>
        public static readonly string EmailMessageBccHeader = "Bcc:";

        /// <summary>
        /// Email header for CC node.
        /// </summary>
        public static readonly string EmailMessageCcHeader = "Cc:";

        /// <summary>
        /// Email header for subject node.
        /// </summary>
        public static readonly string EmailMessageSubjectHeader = "Subject:";

        /// <summary>
        /// The subscribe topic header
        /// </summary>
        public static readonly string SubscribeTopicHeader = "RequestType:Subscribe\nTopic:";

        /// <summary>
        /// The publish topic header
        /// </summary>
        public static readonly string PublishTopicHeader = "RequestType:Publish\nTopic:";

        /// <summary>
        /// The publish message header
        /// </summary>
        public static readonly string PublishMessageHeader = "Message:";
        
        /// <summary>
        /// The Mqtt Client Id Header
        /// </summary>
        public static readonly string ClientIdHeader = "RequestType:ClientId:";

        /// <summary>
        /// Common name for carriage return/line feed
        /// </summary>
        public static readonly string NewLine = "\r\n";

        /// <summary>
        /// Common name for two new lines.
        /// </summary>
        public static readonly string NewDoubleLine = "\r\n\r\n";

        /// <summary>
        /// Common name for email separator
        /// </summary>
        public static readonly char EmailSeparator = ';';

        /// <summary>
        /// The monitor version delimiter
        /// </summary>
        public static readonly string MonitorVersionDelimiter = "v";

        /// <summary>
        /// Used for validating uploaded files.
        /// </summary>
        public static readonly string AllowedFileTypes = "jpg, gif, png, json, xml, doc, pdf, txt, ppt, zip, csv, jar, xls";

        /// <summary>
        /// Pattern of file types that are acceptable.
        /// </summary>
        public static readonly Regex FileUploadTypes = new Regex(@"^.*\.(jpg|gif|png|json|xml|doc|pdf|txt|ppt|zip|csv|jar|xls)$", RegexOptions.IgnoreCase);
        #endregion

        /// <summary>
        /// Absolute minimum traceroute hop count setting.
        /// </summary>
        public static short MinTraceRtFailureHopCount = 7;

        /// <summary>
        /// Absolute maximum traceroute hop count setting.
        /// </summary>
        public static short MaxTraceRtFailureHopCount = 20;

        /// <summary>
        /// Minimum ping argument count setting.
        /// </summary>
        public static short MinTraceRtPingCount = 4;

        /// <summary>
        /// Absolute maximum ping argument count setting.
        /// </summary>
        public static short MaxTraceRtPingCount = 20;

        /// <summary>
        /// The datetime for the limit of the start date in the charts.
        /// </summary>
        public static readonly DateTime StartDateLimitDateForCharts = new DateTime(2009, 6, 1);
    }
}
