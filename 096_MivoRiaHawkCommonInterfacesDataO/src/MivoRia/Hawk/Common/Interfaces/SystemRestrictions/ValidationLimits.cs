/*
 * Defines the length, size and count bounds for user input, the regular expressions that each kind
 * of test target address must match, and the fixed header strings and separators used to build
 * email and messaging requests. Every regex is anchored with ^ and $, so a whole value must match,
 * not just part of it. Each Regex is built once, when the class is first used, and shared by all
 * callers.
 */
using System;
using System.Text.RegularExpressions;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.Interfaces.SystemRestrictions
{
	public static class ValidationLimits
	{
		/// <summary>
		/// A password must be 8 to 32 characters and include at least one character that is
		/// uppercase, numeric or not alphabetic.
		/// </summary>
		public const int PasswordMinimumRequiredPasswordLength = 8;
		public const int PasswordMaximumPasswordLength = 32;
		public const int PasswordMinimumUpperNumericOrNonAlphaCount = 1;

		public const int PostDataMaxCharacters = 4000;
		public const int TransactionMaxCharacters = 20000;
		public const int AdditionalConfigurationDataMaxCharacters = 255;
		public const int MaxTestUrlLength = 2048;
		public const int MaxTestPathLength = 2048;
		public const int MaxAppBundleIdLength = 50;

		public const int MaxBasicFtpUploadSize = 100; //100kb
		/// <summary>
		/// 2,147,483,647 / 1024 truncates to 2,097,151, so this is the web control's limit
		/// expressed in the same KB unit as the 100 KB basic limit.
		/// </summary>
		public const int MaxOnPremFtpUploadSize = 2097151; //2147483647 is the upper limit for web control so we limit it to ~2G

		public const int MinFtpUploadSize = 1;

		public const int MaxApiUrlLength = 1024;

		public const int MaxRequestHeaderValueLength = 1024;
		public const int MaxChildHostPatternLength = 255;
		public const int OutclipCodeMaxCharacters = 4000;

		public const int RequestHeaderRequestDelayMax = 30000;

		/// <summary>
		/// new DateTime(y, m, d) gives midnight with DateTimeKind.Unspecified, and DateTime
		/// comparisons ignore Kind, so UTC or local values are compared against it without
		/// conversion.
		/// </summary>
		public static readonly DateTime StartDateLimitDateForCharts = new DateTime(2009, 6, 1);
		//Acceptable path format for servers
		public static readonly Regex TcpPathFormat = new Regex(@"^\S+:\d+$", RegexOptions.IgnoreCase);
		public static readonly Regex HttpUrlFormat = new Regex(@"^https?://\S+$", RegexOptions.IgnoreCase);
		public static readonly Regex HttpUrlFormatWithOptionalQueryString = new Regex(@"^https?://\S+(\?.*)?$", RegexOptions.IgnoreCase);

		public const short ViewportMaxHeight = 2000;
		public const short ViewportMinHeight = 300;
		public const short ViewportMaxWidth = 2000;
		public const short ViewportMinWidth = 300;

		public const short TagTokenMaxLength = 30;

		public const int MaxPauseAlertDays = 7;
		public const short MaxPageSize = 100;

		public static readonly Regex FtpPathFormat = new Regex(@"^s?ftps?://\S+/\S+$", RegexOptions.IgnoreCase);
		public static readonly Regex SmtpPathFormat = new Regex(@"^smtps?://[^\s:]+(:\d+)?$", RegexOptions.IgnoreCase);
		public static readonly Regex ImapPathFormat = new Regex(@"^imaps?://[^\s:]+(:\d+)?$", RegexOptions.IgnoreCase);
		public static readonly Regex StreamingPathFormat = new Regex(@"^(rtmp|https?)://\S+$", RegexOptions.IgnoreCase);
		/// <summary>
		/// Any single run of non-whitespace passes, as with NtpPathFormat. Only empty values and
		/// values containing whitespace are rejected.
		/// </summary>
		public static readonly Regex DnsDirectDomainFormat = new Regex(@"^\S+$", RegexOptions.IgnoreCase);
		public static readonly Regex DnsExperienceDomainFormat = new Regex(@"^(https?://)?\S+$", RegexOptions.IgnoreCase);
		/// <summary>
		/// At least two dot-separated labels are needed, with no empty labels, colons or
		/// whitespace. So a.b matches, while a, a..b and a.b:80 do not.
		/// </summary>
		public static readonly Regex DomainFormat = new Regex(@"^([^\s:.]+(\.[^\s:.]+)+)$", RegexOptions.IgnoreCase);
		/// <summary>
		/// Group 1 captures everything before the final :digits. Because .+ is greedy, a:b:80
		/// yields a:b.
		/// </summary>
		public static readonly Regex PortOverrideFormat = new Regex(@"^(.+):\d+$");
		/// <summary>
		/// Only a value that is entirely one macro matches: ${, the RandomList keyword, a
		/// parenthesized argument list of any content, then }. These are the same delimiter
		/// characters as AlertUtility.ReservedKeywordPrefix and ReservedKeywordSuffix.
		/// </summary>
		public static readonly Regex RandomMacroFormat = new Regex(@"^\$\{" + MacroKeyword.RandomList + @"\(.*\)\}$", RegexOptions.IgnoreCase);
		public static readonly Regex SshPathFormat = new Regex(@"^ssh://[^\s:]+(:\d+)?$", RegexOptions.IgnoreCase);
		public static readonly Regex NtpPathFormat = new Regex(@"^\S+$", RegexOptions.IgnoreCase);
		//Acceptable path format for mqtt, can be mqtt or mqtts
		//Example:
		//mqtt://127.0.0.1:1883
		public static readonly Regex MqttPathFormat = new Regex(@"^\S+://[^\s:]+(:\d+)?$", RegexOptions.IgnoreCase);
		//Acceptable path format for ssl
		public static readonly Regex SslPathFormat = new Regex(@"^ssl://[^\s:]+(:\d+)?$", RegexOptions.IgnoreCase);

		//Acceptable format for alpha numeric 
		public static readonly Regex AlphaNumerical = new Regex(@"^[A-Za-z0-9]+$", RegexOptions.IgnoreCase);
		/// <summary>
		/// There is no IgnoreCase here, so uppercase letters are rejected. Adding the option would
		/// let them through.
		/// </summary>
		public static readonly Regex LowerAlphaNumerical = new Regex(@"^[a-z0-9]+$");
		public static readonly Regex LowerAlphaNumericalAndUnderscore = new Regex(@"^[a-z0-9_]+$");
		public static readonly Regex AlphaNumericalAndUnderscore = new Regex(@"^[A-Za-z0-9_]+$", RegexOptions.IgnoreCase);

		public static readonly Regex AppBundleFormat = new Regex(@"^[A-Za-z0-9\-\.]+$", RegexOptions.IgnoreCase);
		/// <summary>
		/// Group 1 captures the 10 to 15 digits, ignoring surrounding spaces and a leading +. For
		/// example, " + 441234567890 " yields 441234567890, while inner dashes or spaces cause a
		/// failure.
		/// </summary>
		public static readonly Regex PhoneNumber = new Regex(@"^\s*\+?\s*(\d{10,15})\s*$");

		public static readonly string EmailMessageSearchHeader = "Search:";
		public static readonly string EmailMessageToHeader = "To:";
		public static readonly string EmailMessageFromHeader = "From:";
		public static readonly string EmailMessageBccHeader = "Bcc:";
		public static readonly string EmailMessageCcHeader = "Cc:";
		public static readonly string EmailMessageSubjectHeader = "Subject:";

		/// <summary>
		/// The embedded \n puts RequestType and Topic on separate lines, and the topic text is
		/// appended after Topic:.
		/// </summary>
		public static readonly string SubscribeTopicHeader = "RequestType:Subscribe\nTopic:";
		public static readonly string PublishTopicHeader = "RequestType:Publish\nTopic:";
		public static readonly string PublishMessageHeader = "Message:";
		public static readonly string ClientIdHeader = "RequestType:ClientId:";
		/// <summary>
		/// Written as explicit CRLF, so it does not depend on Environment.NewLine of the host
		/// platform.
		/// </summary>
		public static readonly string NewLine = "\r\n";
		public static readonly string NewDoubleLine = "\r\n\r\n";
		public static readonly char EmailSeparator = ';'; //#7655

		public static readonly string MonitorVersionDelimiter = "v"; //#7750

		public const int MaxAlertInstructionTemplateLength = 2048; //#7382
		public const int MaxAlertInstructionTemplateNameLength = 255; //#7382

		public const int MaxCharactersImapSearch = 64; //#6928
		public const int MaxCharactersMqttTopic = 255;
		public const int MaxCharactersMqttMessage = 2048;

		public static readonly string AllowedFileTypes = "jpg, gif, png, json, xml, doc, pdf, txt, ppt, zip, csv, jar, xls"; // #2762
		/// <summary>
		/// Matching is case-insensitive on the last extension, so report.PDF passes and a.pdf.exe
		/// fails. The list mirrors AllowedFileTypes above, so the two need to change together.
		/// </summary>
		public static readonly Regex FileUploadTypes = new Regex(@"^.*\.(jpg|gif|png|json|xml|doc|pdf|txt|ppt|zip|csv|jar|xls)$", RegexOptions.IgnoreCase); // #2762
		public const int MaxFileUploadSize = 64000; //#2762
		public const int MaxFilesPerDivision = 10; //#2762

		// Mini release: #2444
		public const int MaxCharactersSslCertificateName = 64;
	}
}
