/*
 * Holds the settings for one single-object HTTP test session and enforces its download limits.
 * Create fills the backing fields from a capabilities dictionary, then builds a list of secret
 * values and logs the capabilities with sensitive entries masked. Most property getters resolve a
 * value on each read: an option set through SetOption or SetOptionAll wins, a few also consult
 * user settings, and otherwise the capability-set field or its default is returned. Headers and
 * options live in two collections that keep step-scoped and transaction-scoped entries, and the
 * Clear and Consolidate methods manage those scopes between steps and transactions. The Verify
 * methods add response sizes to running totals and throw once a limit is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities
{
    /// <summary>
    /// Most public values are computed on each read rather than stored, so an option added
    /// mid-session changes the next read without touching the backing field.
    /// </summary>
    internal class SnoMonitorTestSessionPolicy : ISnoMonitorTestSessionPolicy
    {
        #region PRIVATE DEFAULTS FIELDS
        /// <summary>
        /// Used when no authentication-method capability or option is present.
        /// </summary>
        private static readonly AuthenticationSchemes DefaultAuthenticationSchemes = AuthenticationSchemes.Negotiate;
        private static readonly Agent.Domain.ValueTypes.Time.Milliseconds DefaultConnectTimeout = new (30000);
        private static readonly Agent.Domain.ValueTypes.Time.Milliseconds DefaultRegexTimeout = new (3000);
        private static readonly HttpMethod DefaultHttpMethod = HttpMethod.Get;
        private static readonly Agent.Domain.ValueTypes.Time.Seconds DefaultMaxStepTime = new (30);
        /// <summary>
        /// Seeded into the header collection by the constructor, so every new policy starts with
        /// these three request headers.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> DefaultRequestHeadersTable = new Dictionary<string, string>
        {
            {"Accept", "*/*"},
            {"Accept-Language", "en-us"},
            {"Connection", "Keep-Alive"}
        };
        private const DnsAddressSelectionStrategy DefaultDnsAddressSelectionStrategy = DnsAddressSelectionStrategy.Sequential;
        private const int DefaultHttpVersion = 1;
        private const bool DefaultIsKerberosEnabled = true;
        /// <summary>
        /// Together with MaxBytesPerUrlLimitMax this bounds the accepted per-URL limit;
        /// GetNormalisedMaxBytesPerUrl replaces anything outside 1,000,000..200,000,000 with
        /// DefaultMaxBytesPerUrlLimit, except int.MaxValue.
        /// </summary>
        private const int MaxBytesPerUrlLimitMin = 1000000; //1 MB
        private const int DefaultMaxBytesPerUrlLimit = 15000000;//15 MB
        private const int MaxBytesPerUrlLimitMax = 200000000;// 200MB
        private const int DefaultMaxDownloadedBytes = 15000000; // 15 MB.
        private const int DefaultMaxLogDumpLength = 5000;
        private const int DefaultMaxRedirections = 50;
        /// <summary>
        /// 131072 bytes is the default ceiling for the sum of response header lengths in one step.
        /// </summary>
        private const int DefaultMaxResponseHeaderLength = 131072; // 2^17
        private const string DefaultUserAgent = "Mozilla/4.0 (compatible; Mivoria)";
        #endregion

        #region PRIVATE FIELDS
        private AuthenticationSchemes _authenticationSchemes = DefaultAuthenticationSchemes;
        private Agent.Domain.ValueTypes.Time.Milliseconds _connectTimeout = DefaultConnectTimeout; // 30 seconds
        private Agent.Domain.ValueTypes.Time.Milliseconds _regexTimeout = DefaultRegexTimeout; // 3 seconds
        private HttpMethod _httpMethod = DefaultHttpMethod;
        private IHttpHeaderCollection _httpHeaderCollection;
        private ITestOptionCollection _testOptionCollection;
        /// <summary>
        /// Running sum of header bytes for the current step, compared against
        /// MaxResponseHeaderLengthAllowed in VerifyDownloadedHeaderBytesLimit and reset to 0 by
        /// ClearPreviousStepData.
        /// </summary>
        private int _downloadedHeaderSizePerStep; // bytes
        private int _httpVersion = DefaultHttpVersion;
        private bool _isKerberosEnabled = DefaultIsKerberosEnabled;
        private int _maxBytesPerTest = DefaultMaxDownloadedBytes; // 15 MB
        private int _maxBytesPerUrl = DefaultMaxBytesPerUrlLimit; // 15 MB
        private int _maxLogDumpLength = DefaultMaxLogDumpLength;
        /// <summary>
        /// Starts from the same default as the dump length; MaxLogLength falls back to it only when
        /// user settings give no value.
        /// </summary>
        private int _maxLogLength = DefaultMaxLogDumpLength;
        private int _maxRedirectionsAllowed = DefaultMaxRedirections;
        private int _maxResponseHeaderLengthAllowed = DefaultMaxResponseHeaderLength;
        private Agent.Domain.ValueTypes.Time.Seconds _maxStepTime = DefaultMaxStepTime;
        private string _userAgent = DefaultUserAgent;
        private WebDriverSessionId _sessionId;
        /// <summary>
        /// Keyed collections of extra credentials and tokens; they have no public property and are
        /// only read by SetSecretsList.
        /// </summary>
        private IReadOnlyDictionary<string, (TestUserName,TestPassword)> _authenticationCredentials;
        private IReadOnlyDictionary<string, TestToken> _authenticationTokens;
        private DnsAddressSelectionStrategy _dnsAddressStrategy = DefaultDnsAddressSelectionStrategy;
        private bool _ignore4xx5xxErrors;
        private bool _ignoreRedirections;
        private bool _ignoreSslErrors;
        private bool _useIpv6;
        private bool _isChildFlag;
        private TestPassword _password = TestPassword.Invalid;
        private TestPassword _proxyPassword = TestPassword.Invalid;
        private Uri _fixedProxyHttp;
        private Uri _fixedProxyHttps;
        private Uri _pacUrl;
        private List<string> _bypassList;
        /// <summary>
        /// Filled once by SetSecretsList during Create; stays null for a policy built with the
        /// constructor alone.
        /// </summary>
        private List<string> _secretsList;
        private byte[] _sendData = Array.Empty<byte>();
        /// <summary>
        /// Assigned in Create; getters that read user settings dereference it, so a policy built
        /// only through the constructor leaves it null.
        /// </summary>
        private ISnoUserSettingsPolicy2 _snoUserSettingsPolicy;
        private string _cookieFilePath;
        private string _kerberosTempDir = null;
        private string _domain = null;
        private TestUserName _userName = TestUserName.Invalid;
        public TestPassword CertificatesPassphrase { get; private set; } = TestPassword.Invalid;
        public TestId TestId { get; private set; } = TestId.Invalid;
        private TestUserName _proxyUserName = TestUserName.Invalid;
        private bool _useStrictTransportSecurity;
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// The constructor only sets paths, the default headers and an option collection; Create
        /// supplies user settings, session id and capabilities.
        /// </summary>
        public SnoMonitorTestSessionPolicy(string cookieFilePath, string kerberosTempDir)
        {
            _cookieFilePath = cookieFilePath;
            _kerberosTempDir = kerberosTempDir;

            _httpHeaderCollection = HttpHeaderCollectionFactory.Create(DefaultRequestHeadersTable);
            _testOptionCollection = TestOptionCollectionFactory.Create();

            // Byte counters begin at zero; VerifyDownloadedContentBytesLimit and
            // VerifyDownloadedHeaderBytesLimit accumulate into them.
            DownloadedBytesPerStep = 0;
            DownloadedBytesPerTest = 0;
            DownloadedHeaderSizePerStep = 0;
        }
        #endregion

        #region PUBLIC COMMON TEST PROPERTIES
        public AuthenticationSchemes AuthenticationSchemes
        {
            private set { _authenticationSchemes = value; }
            get
            {
                // The option value must exactly match an enum member name, since Enum.IsDefined
                // with a string compares names case-sensitively; for example "negotiate" is not
                // defined, so the getter falls back to the capability value.
                var authenticationScheme = _testOptionCollection.GetAuthenticationSchemes();
                if (!string.IsNullOrWhiteSpace(authenticationScheme) && Enum.IsDefined(typeof(AuthenticationSchemes), authenticationScheme))
                {
                    return Enum.Parse<AuthenticationSchemes>(authenticationScheme);
                }
                return _authenticationSchemes;
            }
        }

        public IReadOnlyList<byte> ClientCertificates { get; private set; }

        public Agent.Domain.ValueTypes.Time.Milliseconds ConnectTimeout
        {
            private set { _connectTimeout = value; }
            get
            {
                // An option timeout is treated as milliseconds; when none is set the capability
                // value or the 30000 ms default is returned.
                var timeout = _testOptionCollection.GetConnectTimeout();
                return timeout.HasValue ? new Agent.Domain.ValueTypes.Time.Milliseconds(timeout.Value) : _connectTimeout;
            }
        }

        public Agent.Domain.ValueTypes.Time.Milliseconds BypassRegexTimeout
        {
            private set { _regexTimeout = value; }
            get
            {
                // Unlike most getters, user settings take precedence here over both options and
                // the capability value.
                if (_snoUserSettingsPolicy.BypassRegexTimeout != null)
                {
                    return new Agent.Domain.ValueTypes.Time.Milliseconds((int)_snoUserSettingsPolicy.BypassRegexTimeout);
                }

                var timeout = _testOptionCollection.GetBypassRegexTimeout();
                return timeout.HasValue ? new Agent.Domain.ValueTypes.Time.Milliseconds(timeout.Value) : _regexTimeout;
            }
        }

        public DnsAddressSelectionStrategy DnsAddressSelectionStrategy
        {
            private set { _dnsAddressStrategy = value; }
            get
            {
                // Same name-matching rule as AuthenticationSchemes: a blank or unknown name yields
                // the capability value or Sequential.
                var strategy = _testOptionCollection.GetDnsAddressSelectionStrategy();
                if (!string.IsNullOrWhiteSpace(strategy) && Enum.IsDefined(typeof(DnsAddressSelectionStrategy), strategy))
                {
                    return Enum.Parse<DnsAddressSelectionStrategy>(strategy);
                }
                return _dnsAddressStrategy;
            }
        }

        /// <summary>
        /// Both counters are long so additions can go past int.MaxValue; the Verify methods check
        /// that bound explicitly.
        /// </summary>
        public long DownloadedBytesPerStep { get; private set; }

        public long DownloadedBytesPerTest { get; private set; }

        public int DownloadedHeaderSizePerStep { get; private set; }

        public HttpMethod HttpMethod
        {
            private set { _httpMethod = value; }
            get
            {
                // Any non-blank option string becomes a new HttpMethod, so the option replaces the
                // capability method for as long as it is present.
                var httpMethod = _testOptionCollection.GetHttpMethod();
                return string.IsNullOrWhiteSpace(httpMethod) ? _httpMethod : new HttpMethod(httpMethod);
            }
        }

        public HttpProtocolVersion HttpVersion
        {
            get
            {
                // Resolution order is option, then user settings, then the capability-set field,
                // whose default is 1.
                var version = _testOptionCollection.GetHttpVersion() ?? _snoUserSettingsPolicy.HttpVersion ?? _httpVersion;

                return GetHttpProtocolVersion(version);
            }
        }
        
        /// <summary>
        /// Maps the integer to a protocol: 3 gives OverUdp, 2 OverHttps, 4 Http2OverCleartext; 1, 0
        /// or any other number gives OverHttp.
        /// </summary>
        private HttpProtocolVersion GetHttpProtocolVersion(int version)
        {
            return version switch
            {
                3 => HttpProtocolVersion.OverUdp,
                2 => HttpProtocolVersion.OverHttps,
                4 => HttpProtocolVersion.Http2OverCleartext,
                _ => HttpProtocolVersion.OverHttp
            };
        }
        #endregion

        #region PUBLIC COMMON TEST FLAGS
        public bool Ignore4xx5xxErrors
        {
            private set { _ignore4xx5xxErrors = value; }
            get
            {
                // Each flag getter returns the option when it is set, else the capability value,
                // which defaults to false.
                var ignore4xx5XxErrors = _testOptionCollection.GetIgnore4xx5xxErrorsFlag();
                return ignore4xx5XxErrors ?? _ignore4xx5xxErrors;
            }
        }

        public bool IgnoreRedirections
        {
            private set { _ignoreRedirections = value; }
            get
            {
                var ignoreRedirections = _testOptionCollection.GetIgnoreRedirectionFlag();
                return ignoreRedirections ?? _ignoreRedirections;
            }
        }

        public bool IgnoreSslErrors
        {
            private set { _ignoreSslErrors = value; }
            get
            {
                var ignoreSslErrors = _testOptionCollection.GetIgnoreSslErrorsFlag();
                return ignoreSslErrors ?? _ignoreSslErrors;
            }
        }

        public bool IsChildRequest
        {
            private set { _isChildFlag = value; }
            get
            {
                var isChild = _testOptionCollection.GetIsChildFlag();
                return isChild ?? _isChildFlag;
            }
        }

        public bool UseIpv6
        {
            private set { _useIpv6 = value; }
            get
            {
                var useIpv6 = _testOptionCollection.UseIpv6();
                return useIpv6 ?? _useIpv6;
            }
        }

        #endregion

        #region PUBLIC COMMON TEST LIMITS
        public int MaxBytesPerTest
        {
            private set { _maxBytesPerTest = value; }
            get
            {
                // An option value is returned unchecked; only the per-URL limit is normalised.
                var maxBytes = _testOptionCollection.GetMaxBytesPerTest();
                return maxBytes ?? _maxBytesPerTest;
            }
        }

        public int MaxBytesPerUrl
        {
            private set { _maxBytesPerUrl = value; }
            get
            {
                // An option of exactly int.MaxValue means no per-URL limit and is returned before
                // any other source is consulted.
                var maxBytes = _testOptionCollection.GetMaxBytesPerUrl();
                if (maxBytes == int.MaxValue)
                {
                    return int.MaxValue;
                }

                // Falls back through user settings and then the capability-set field; the chosen
                // value is then range-checked, so a field value of 500 reads back as 15,000,000.
                var maxRedirections = maxBytes ?? _snoUserSettingsPolicy.MaxBytesPerUrl ?? _maxBytesPerUrl;

                return GetNormalisedMaxBytesPerUrl(maxRedirections);
            }
        }

        /// <summary>
        /// Examples: 2,000,000 is in range and returned; 500,000 and 300,000,000 are out of range
        /// and become 15,000,000; int.MaxValue passes through as the unlimited marker.
        /// </summary>
        private int GetNormalisedMaxBytesPerUrl(int limit)
        {
            // Return as it is.
            if (limit == int.MaxValue)
            {
                return limit;
            }

            // Return as it is in Valid Range.
            if (limit >= MaxBytesPerUrlLimitMin && limit <= MaxBytesPerUrlLimitMax)
            {
                return limit;
            }

            // Return default
            return DefaultMaxBytesPerUrlLimit;
        }

        public int MaxLogDumpLength
        {
            private set { _maxLogDumpLength = value; }
            get
            {
                // Option value wins; otherwise the capability value or 5000.
                var maxDumpLength = _testOptionCollection.GetMaxLogDumpLength();
                return maxDumpLength ?? _maxLogDumpLength;
            }
        }

        public int MaxLogLength
        {
            get
            {
                // Only user settings and the field are consulted here, not options; any negative
                // user setting is collapsed to -1, and a null setting falls back to the field.
                var maxLogLength = _snoUserSettingsPolicy
                    .MaxLogLength;
                ;
                if ((maxLogLength is {} limit and < 0))
                {
                    return -1;
                }
                return maxLogLength ?? _maxLogLength;
            }
        }

        public int MaxRedirectionsAllowed
        {
            private set { _maxRedirectionsAllowed = value; }
            get
            {
                var maxRedirections = _testOptionCollection.GetMaxRedirectionsAllowed();
                return maxRedirections ?? _maxRedirectionsAllowed;
            }
        }

        public int MaxResponseHeaderLengthAllowed
        {
            private set { _maxResponseHeaderLengthAllowed = value; }
            get
            {
                var maxHeaderLength = _testOptionCollection.GetMaxResponseHeaderLengthAllowed();
                return maxHeaderLength ?? _maxResponseHeaderLengthAllowed;
            }
        }

        public Agent.Domain.ValueTypes.Time.Seconds MaxStepTime
        {
            private set { _maxStepTime = value; }
            get
            {
                var maxTime = _testOptionCollection.GetMaxStepTime();
                return maxTime.HasValue ? new Agent.Domain.ValueTypes.Time.Seconds(maxTime.Value) : _maxStepTime;
            }
        }
        #endregion

        #region PUBLIC COMMON TEST DATA PROPERTIES
        public TestPassword Password
        {
            private set { _password = value; }
            get
            {
                // A non-null option string is wrapped in a new TestPassword on each read;
                // otherwise the capability password or TestPassword.Invalid is returned.
                var password = _testOptionCollection.GetPassword();
                return password == null ? _password : new TestPassword(password);
            }
        }

        public TestPassword ProxyPassword
        {
            private set { _proxyPassword = value; }
            get
            {
                var password = _testOptionCollection.GetProxyPassword();
                return password == null ? _proxyPassword : new TestPassword(password);
            }
        }
        #endregion

        #region PUBLIC SNO TEST DATA PROPERTIES
        public Uri FixedProxyHttp
        {
            private set { _fixedProxyHttp = value; }
            get
            {
                // The option string is parsed with new Uri on each read, so a malformed option
                // surfaces as a UriFormatException from the getter.
                var proxyHttp = _testOptionCollection.GetFixedProxyHttp();
                return proxyHttp == null ? _fixedProxyHttp : new Uri(proxyHttp);
            }
        }

        public Uri FixedProxyHttps
        {
            private set { _fixedProxyHttps = value; }
            get
            {
                var proxyHttps = _testOptionCollection.GetFixedProxyHttps();
                return proxyHttps == null ? _fixedProxyHttps : new Uri(proxyHttps);
            }
        }

        public Uri PacUrl
        {
            private set { _pacUrl = value; }
            get
            {
                var pacUrl = _testOptionCollection.GetPacUrl();
                return pacUrl == null ? _pacUrl : new Uri(pacUrl);
            }
        }

        public string Domain
        {
            private set { _domain = value; }
            get
            {
                var domain = _testOptionCollection.GetDomain();
                return domain ?? _domain;
            }
        }

        public IReadOnlyList<string> BypassList
        {
            // The setter copies the incoming list, so later changes to the caller's list do not
            // reach the policy.
            private set { _bypassList = value.ToList(); }
            get
            {
                // The option is one semicolon-separated string; "a;b;" splits into "a", "b" and an
                // empty entry because empty entries are not removed.
                var bypassList = _testOptionCollection.GetBypassList();
                if ( bypassList is not null )
                {
                    return bypassList.Split(';').ToList();
                }                
                return _bypassList;
            }
        }

        public IReadOnlyList<string> SecretsList { get { return _secretsList; } }

        public byte[] SendData
        {
            private set { _sendData = value; }
            // An option post body replaces the capability bytes; otherwise the capability bytes or
            // an empty array are returned.
            get { return _testOptionCollection.GetPostData() ?? _sendData; }
        }

        public string CookieFilePath
        {
            get { return _cookieFilePath; }
        }

        public bool IsKerberosEnabled
        {
            private set { _isKerberosEnabled = value; }
            get
            {
                // Read from user settings first; the field supplies true when user settings give
                // no value.
                var kerberosFlag = _snoUserSettingsPolicy.IsKerberosEnabled;
                return kerberosFlag ?? _isKerberosEnabled;
            }
        }

        public string KerberosTempPath
        {
            get { return _kerberosTempDir; }
        }

        public string UserAgent
        {
            private set { _userAgent = value; }
            get
            {
                var userAgent = _testOptionCollection.GetUserAgent();
                return userAgent ?? _userAgent;
            }
        }

        public TestUserName UserName
        {
            private set { _userName = value; }
            get
            {
                var username = _testOptionCollection.GetUserName();
                return username == null ? _userName : new TestUserName(username);
            }
        }

        public TestUserName ProxyUserName
        {
            private set { _proxyUserName = value; }
            get
            {
                var username = _testOptionCollection.GetProxyUserName();
                return username == null ? _proxyUserName : new TestUserName(username);
            }
        }
        public string UniqueId
        {
            // Example: a session id "abcdefgh" and a test id T give "sno-abcde-T"; an id shorter
            // than five characters gives "sno--T".
            get { return $"sno-{GetFirstFiveCharsOfSessionId()}-{TestId}"; }
        }
        public bool UseStrictTransportSecurity
        {
            private set { _useStrictTransportSecurity = value; }
            get
            {
                var hsts = _testOptionCollection.GetHstsFlag();
                return hsts ?? _useStrictTransportSecurity;
            }
        }

        #endregion

        #region PUBLIC STATIC CREATE METHOD
        /// <summary>
        /// Call order matters: user settings and the session id are set in the initializer because
        /// later getters read them, SetCapabilities fills TestId and credentials that
        /// SetSecretsList reads, and LogCapabilities needs TestId for UniqueId and user settings
        /// for MaxLogLength.
        /// </summary>
        public static SnoMonitorTestSessionPolicy Create(ITestMonitorCapabilities desiredCapabilities, IMonitorContext context,
            string cookieFilePath, string kerberosTempDir, WebDriverSessionId sessionId)
        {
            var policy = new SnoMonitorTestSessionPolicy(cookieFilePath, kerberosTempDir)
            {
                _snoUserSettingsPolicy = new Internal.SnoUserSettingsPolicy(context.HostContext.Configuration),
                _sessionId = sessionId
            };
            SetCapabilities(policy, desiredCapabilities.Capabilities);
            policy.SetSecretsList();
            LogCapabilities(desiredCapabilities, context, policy);
            return policy;
        }
        #endregion

        #region PUBLIC INSTANCE METHODS
        private string GetFirstFiveCharsOfSessionId()
        {
            // Returns an empty string for a blank or short id rather than letting Substring throw.
            var sessionIdString = _sessionId.OpaqueId;
            if(string.IsNullOrWhiteSpace(sessionIdString) || sessionIdString.Length < 5)
            {
                return string.Empty;
            }

            return sessionIdString.Substring(0, 5);
        }
        private static void LogCapabilities(ITestMonitorCapabilities desiredCapabilities, IMonitorContext context, SnoMonitorTestSessionPolicy policy)
        {
            var logger = context.LoggerServices.GetLogger(policy.GetType());
            // Each capability becomes one line with its key right-aligned in a 50-character
            // column.
            var logMessageSB = new StringBuilder($"[{policy.UniqueId}]Received SNO Capabilities...{Environment.NewLine}");
            foreach (var kvp in desiredCapabilities.Capabilities)
            {
                var key = $"Capabilities[{kvp.Key}]";
                // Values for the username, password, certificate pass phrase, proxy username and
                // proxy password keys are replaced by asterisks; key matching ignores case, all
                // other values are printed as given.
                var value = (kvp.Key.Equals("common.test.auth-username", StringComparison.InvariantCultureIgnoreCase)
                                || kvp.Key.Equals("common.test.auth-password", StringComparison.InvariantCultureIgnoreCase)
                                || kvp.Key.Equals("test.common.certificate-pass-phrase", StringComparison.InvariantCultureIgnoreCase)
                                || kvp.Key.Equals("test.proxy.username", StringComparison.InvariantCultureIgnoreCase)
                                || kvp.Key.Equals("test.proxy.password", StringComparison.InvariantCultureIgnoreCase)) ? "*****" : kvp.Value;
                logMessageSB.AppendLine($"{key,50} = {value}");
            }

            // The whole message is cut to MaxLogLength before being written at debug level.
            var logMessage = StringUtility.TruncateAndEllipsize(logMessageSB.ToString(), policy.MaxLogLength);
            logger.Debug(logMessage);
        }
        /// <summary>
        /// Each key is applied only when present and its value has the exact expected runtime type;
        /// a missing key or a value of another type is skipped and the default stays in place.
        /// </summary>
        private static void SetCapabilities(SnoMonitorTestSessionPolicy policy, IReadOnlyDictionary<string,object> capabilities)
        {
            if (capabilities.TryGetValue("common.test.test-id", out var value) && value is TestId testId)
            {
                policy.TestId = testId;
            }

            if (capabilities.TryGetValue("test.common.authentication-method", out value) && value is AuthenticationSchemes authMethod)
            {
                policy.AuthenticationSchemes = authMethod;
            }

            if (capabilities.TryGetValue("common.test.auth-certificates", out value) && value is IReadOnlyList<byte> certificates)
            {
                policy.ClientCertificates = certificates;
            }

            if (capabilities.TryGetValue("test.common.certificate-pass-phrase", out value) && value is TestPassword certificatePassPhrase)
            {
                policy.CertificatesPassphrase = certificatePassPhrase;
            }

            if (capabilities.TryGetValue("common.test.dns-addr-select-strategy", out value) && value is DnsAddressSelectionStrategy addressSelectionStrategy)
            {
                policy.DnsAddressSelectionStrategy = addressSelectionStrategy;
            }

            if (capabilities.TryGetValue("common.test.max-step-time", out value) && value is Agent.Domain.ValueTypes.Time.Seconds maxStepTime)
            {
                policy.MaxStepTime = maxStepTime;
            }

            if (capabilities.TryGetValue("common.test.web.connect-timeout", out value) && value is Agent.Domain.ValueTypes.Time.Milliseconds connectTimeout)
            {
                policy.ConnectTimeout = connectTimeout;
            }

            if (capabilities.TryGetValue("test.proxy.bypass-regex-timeout", out value) && value is Agent.Domain.ValueTypes.Time.Milliseconds regexTimeout)
            {
                policy.BypassRegexTimeout = regexTimeout;
            }

            if (capabilities.TryGetValue("common.test.auth-username", out value) && value is TestUserName username)
            {
                policy.UserName = username;
            }

            if (capabilities.TryGetValue("test.proxy.username", out value) && value is TestUserName proxyUserName)
            {
                policy.ProxyUserName = proxyUserName;
            }

            if (capabilities.TryGetValue("common.test.auth-password", out value) && value is TestPassword password)
            {
                policy.Password = password;
            }

            if (capabilities.TryGetValue("test.proxy.password", out value) && value is TestPassword proxyPassword)
            {
                policy.ProxyPassword = proxyPassword;
            }

            if (capabilities.TryGetValue("test.common.auth-credentials", out value) && value is IReadOnlyDictionary<string, (TestUserName, TestPassword)> credentials)
            {
                // Credentials and tokens have no property, so they are written straight to the
                // fields that SetSecretsList reads.
                policy._authenticationCredentials = credentials;
            }

            if (capabilities.TryGetValue("test.common.auth-tokens", out value) && value is IReadOnlyDictionary<string, TestToken> tokens)
            {
                policy._authenticationTokens = tokens;
            }

            if (capabilities.TryGetValue("test.proxy.http", out value) && value is Uri fixedProxyHttp)
            {
                policy.FixedProxyHttp = fixedProxyHttp;
            }

            if (capabilities.TryGetValue("test.proxy.https", out value) && value is Uri fixedProxyHttps)
            {
                policy.FixedProxyHttps = fixedProxyHttps;
            }

            if (capabilities.TryGetValue("test.proxy.pacfile-url", out value) && value is Uri pacUrl)
            {
                policy.PacUrl = pacUrl;
            }

            if (capabilities.TryGetValue("test.proxy.bypass-list", out value) && value is IReadOnlyList<string> bypassList)
            {
                policy.BypassList = bypassList;
            }

            if (capabilities.TryGetValue("common.test.flag.ignore-ssl-errors", out value) && value is bool ignoreSslErrors)
            {
                policy.IgnoreSslErrors = ignoreSslErrors;
            }

            if (capabilities.TryGetValue("common.test.web.enforce-hsts", out value) && value is bool strictTransport)
            {
                policy.UseStrictTransportSecurity = strictTransport;
            }

            if (capabilities.TryGetValue("test.web.flags.ignore-redirections", out value) && value is bool ignoreRedirections)
            {
                policy.IgnoreRedirections = ignoreRedirections;
            }

            if (capabilities.TryGetValue("test.web.flags.ignore-response-code-failures", out value) && value is bool ignoreFailingHttpResponses)
            {
                policy.Ignore4xx5xxErrors = ignoreFailingHttpResponses;
            }

            if (capabilities.TryGetValue("test.common.use-ipv6", out value) && value is bool useIpv6)
            {
                policy.UseIpv6 = useIpv6;
            }

            if (capabilities.TryGetValue("common.test.flag.get-child", out value) && value is bool getChildren)
            {
                policy.IsChildRequest = getChildren;
            }

            if (capabilities.TryGetValue("common.test.web.max-redirections-allowed", out value) && value is int maxRedirections)
            {
                policy.MaxRedirectionsAllowed = maxRedirections;
            }

            if (capabilities.TryGetValue("common.test.web.max-response-header-length", out value) && value is int maxResponseHeaderLength)
            {
                policy.MaxResponseHeaderLengthAllowed = maxResponseHeaderLength;
            }

            // An Invalid byte count is read as no limit and stored as int.MaxValue; the per-test
            // value, as read back through its getter, is then copied to the per-URL limit.
            if (capabilities.TryGetValue("common.test.max-downloads-bytes", out value) && value is Agent.Domain.ValueTypes.General.Bytes maxTestBytes)
            {
                if (maxTestBytes != Agent.Domain.ValueTypes.General.Bytes.Invalid)
                {
                    policy.MaxBytesPerTest = (int)maxTestBytes;
                }
                else
                {
                    policy.MaxBytesPerTest = int.MaxValue;
                }

                // This copy reads MaxBytesPerTest through its getter, so an option already in the
                // collection would be copied instead of the capability value.
                policy.MaxBytesPerUrl = policy.MaxBytesPerTest;
            }
            // Checked after the download-bytes key, so an explicit per-request limit overrides the
            // value copied from the per-test limit.
            if (capabilities.TryGetValue("common.test.max-bytes-request", out value) && value is int maxBytesPerRequest)
            {
                policy.MaxBytesPerUrl = maxBytesPerRequest;
            }

            if (capabilities.TryGetValue("common.test.web.user-agent", out value) && value is string userAgent)
            {
                policy.UserAgent = userAgent;
            }

            if (capabilities.TryGetValue("test.proxy.domain", out value) && value is string domain)
            {
                policy.Domain = domain;
            }

            if (capabilities.TryGetValue("common.test.web.http-request-method", out value) && value is HttpMethod method)
            {
                policy.HttpMethod = method;
            }

            if (capabilities.TryGetValue("test.web.flags.http-protocol-version", out value) && value is HttpProtocolVersion httpVersion)
            {
                // The enum is stored as its integer value and converted back through
                // GetHttpProtocolVersion when HttpVersion is read.
                policy._httpVersion = (int)httpVersion;
            }

            if (capabilities.TryGetValue("common.test.send-data-bytes", out value) && value is byte[] sendData)
            {
                policy.SendData = sendData;
            }

            if (capabilities.TryGetValue("common.test.max-log-dump-length", out value) && value is int maxLogDumpLength)
            {
                policy.MaxLogDumpLength = maxLogDumpLength;
            }
        }

        /// <summary>
        /// Sets a header and will verify to remove it
        /// </summary>
        /// <param name="headerName">
	    /// The name of the header.
	    /// </param>
        /// <param name="overrideValue">
        /// This is the value the header should use.
        /// </param>
        /// <param name="childRegex">
        /// This is a <code>mivoria::regex</code> value if the header is to only apply to a child request.
        /// If not child specific, then this value should be <code>""</code>.
        /// </param>
        public void SetHeader(string headerName, string overrideValue, MivoRia.Common.Shared.SafeRegex.Regex childRegex)
        {
            // A blank name is rejected before any collection is touched.
            if (string.IsNullOrWhiteSpace(headerName))
            {
                throw new InvalidArgumentException("Mivoria Single Object (SNO) Test Monitor",
                new[] { "Header Name may not be null, empty, or whitespace." });
            }
            // Cookie headers are merged into an existing step cookie of the same child scope
            // instead of being added as a second header.
            if (headerName.Equals("Cookie", StringComparison.InvariantCultureIgnoreCase))
            {
                AddOrUpdateStepCookie(overrideValue, childRegex);
                return;
            }
            _httpHeaderCollection.AddToStep(new HttpHeader(headerName, overrideValue, childRegex, HeaderType.New));
        }

        /// <summary>
        /// This method sets a header that stays with the session until it observes a new session policy.
        /// </summary>
        /// <param name="headerName">
	    /// The name of the header.
	    /// </param>
        /// <param name="overrideValue">
        /// This is the value the header should use.
        /// </param>
        /// <param name="childRegex">
        /// This is a <code>mivoria::regex</code> value if the header is to only apply to a child request.
        /// If not child specific, then this value should be <code>""</code>.
        /// </param>
        public void SetHeaderAll(string headerName, string overrideValue, MivoRia.Common.Shared.SafeRegex.Regex childRegex)
        {
            if (string.IsNullOrWhiteSpace(headerName))
            {
                throw new InvalidArgumentException("Mivoria Single Object (SNO) Test Monitor",
                new[] { "Header Name may not be null, empty, or whitespace." });
            }
            // Same cookie merging as SetHeader, but against the transaction-scoped cookie header.
            if (headerName.Equals("Cookie", StringComparison.InvariantCultureIgnoreCase))
            {
                AddOrUpdateTransactionCookie(overrideValue, childRegex);
                return;
            }
            _httpHeaderCollection.AddToTransaction(new HttpHeader(headerName, overrideValue, childRegex, HeaderType.Applicable));
        }
        /// <summary>
        /// Set option by the caller. The caller may not know the specific option type so we accept 'object'.
        /// </summary>
        /// <param name="optionName"></param>
        /// <param name="optionValue"></param>
        public void SetOption(string optionName, object optionValue, Regex childRegex = null)
        {
            if (string.IsNullOrWhiteSpace(optionName))
            {
                throw new InvalidArgumentException("Mivoria Single Object (SNO) Test Monitor",
                new[] { "Option Name may not be null, empty, or whitespace." });
            }

            // Only string values are accepted, and they are stored for the current step only; any
            // other type throws.
            if (optionValue is string)
            {
                _testOptionCollection.AddToStep(new TestOption(optionName, (string)optionValue, childRegex, OptionType.New));
                return;
            }

            throw new InvalidArgumentException("Mivoria Single Object (SNO) Test Monitor",
            new[] { "Option Value must be a string." });
        }

        /// <summary>
        /// Sets an option and will persist it for the entire session
        /// </summary>
        /// <param name="optionName">
	    /// The name of the header.
	    /// </param>
        /// <param name="optionValue">
        /// This is the value the header should use.
        /// </param>
        /// <param name="childRegex">
        /// This is a <code>mivoria::regex</code> value if the header is to only apply to a child request.
        /// If not child specific, then this value should be <code>""</code>.
        /// </param>
        public void SetOptionAll(string optionName, string optionValue, Regex childRegex)
        {
            if (string.IsNullOrWhiteSpace(optionName))
            {
                throw new InvalidArgumentException("Mivoria Single Object (SNO) Test Monitor",
                new[] { "Option Name may not be null, empty, or whitespace." });
            }

            // Transaction-scoped options are marked Applicable and, unlike SetOption, the value is
            // stored without a type check because the parameter is already a string.
            _testOptionCollection.AddToTransaction(new TestOption(optionName, optionValue, childRegex, OptionType.Applicable));
        }
        
        public bool AddHostHeader(string value)
        {
            return _httpHeaderCollection.AddHostHeader(value);
        }
        /// <summary>
        /// Removes headers that are only applicable to the current session step
        /// </summary>
        public void ClearPreviousStepData()
        {
            // Both collections drop their step-scoped entries, then the per-step byte and header
            // counters restart at zero while the per-test counter keeps accumulating.
            _httpHeaderCollection.ClearPreviousStepData();
            _testOptionCollection.ClearPreviousStepData();

            _downloadedHeaderSizePerStep = 0;
            DownloadedBytesPerStep = 0;
        }

        public void ClearStepLevelData()
        {
            // Only the child flag option is removed; headers and other options are left as they
            // are.
            _testOptionCollection.RemoveIsChildFlag();
        }

        /// <summary>
        /// Removes headers that are only applicable to the current session transaction
        /// </summary>
        public void ClearTransactionLevelData()
        {
            _httpHeaderCollection.ClearTransactionLevelData();
            _testOptionCollection.ClearTransactionLevelData();

            // The per-test byte total restarts here; per-step counters are reset by
            // ClearPreviousStepData instead.
            DownloadedBytesPerTest = 0;
        }

        /// <summary>
        /// Perform any post-test consolidations
        /// </summary>
        public void ConsolidateStepLevelData()
        {
            _httpHeaderCollection.ConsolidateStepLevelData();
            // The child flag key is passed to the option collection's consolidation.
            _testOptionCollection.ConsolidateStepLevelData("common.test.flag.get-child");
        }

        public HttpHeader[] GetAllHeaders(HostLevel hostLevel)
        {
            // Includes non-HTTP headers; the result may be null when the collection returns null.
            var result = _httpHeaderCollection.GetAllHeaders(hostLevel, NonHttpHeaders.Include)?.ToArray();
            return result;
        }
        public HttpHeader[] GetAllHttpHeaders(HostLevel hostLevel)
        {
            var result = _httpHeaderCollection.GetAllHeaders(hostLevel, NonHttpHeaders.Exclude)?.ToArray();
            return result;
        }
        public HttpHeader[] GetAllHttpHeadersExceptCookie(HostLevel hostLevel)
        {
            // Excludes non-HTTP headers and then removes every header named Cookie, ignoring case.
            var headerList = _httpHeaderCollection.GetAllHeaders(hostLevel, NonHttpHeaders.Exclude);
            headerList.RemoveAll(header => header.Name.Equals("Cookie", StringComparison.InvariantCultureIgnoreCase));
            return headerList.ToArray();
        }
        public string GetCookie(string hostNameOrAddress)
        {
            // A cookie for the child level is preferred; the root-level cookie is used only when
            // no child value exists.
            return _httpHeaderCollection.GetHeaderValue("Cookie", HostLevel.Child, hostNameOrAddress) 
                ?? _httpHeaderCollection.GetHeaderValue("Cookie", HostLevel.Root, hostNameOrAddress);
        }

        public string GetHeaderValue(string headerName, HostLevel hostLevel, string hostNameOrAddress)
        {
            return _httpHeaderCollection.GetHeaderValue(headerName, hostLevel, hostNameOrAddress);
        }

        public bool RemoveHostHeader()
        {
            return _httpHeaderCollection.RemoveHostHeader();
        }

        private void IncrementDownloadedBytes(int length)
        {
            DownloadedBytesPerStep += length;
            DownloadedBytesPerTest += length;
        }
        /// <summary>
        /// The bytes are counted before any check, so the totals include the response that triggers
        /// an exception.
        /// </summary>
        public void VerifyDownloadedContentBytesLimit(int responseContentLength)
        {
            IncrementDownloadedBytes(responseContentLength);

            // An unlimited per-URL value skips both the per-URL and the per-test checks.
            if (MaxBytesPerUrl == int.MaxValue)
            {
                return;
            }

            // Example: with a 15,000,000 limit and 14,999,000 bytes already in the step, a
            // 2,000-byte response makes 15,001,000 and throws TooManyBytesRequestException.
            if (DownloadedBytesPerStep > MaxBytesPerUrl || DownloadedBytesPerStep > Int32.MaxValue)
            {
                throw new TooManyBytesRequestException();
            }
            // The per-test check only runs when the per-URL check passed, so a response over both
            // limits reports the per-URL failure.
            if (DownloadedBytesPerTest > MaxBytesPerTest || DownloadedBytesPerTest > Int32.MaxValue)
            {
                throw new TooManyBytesTestException();
            }
        }
        public void VerifyDownloadedHeaderBytesLimit(int headerLength)
        {
            // The header total is checked before the bytes are added to the download counters, so
            // an oversized header throws without being counted there.
            _downloadedHeaderSizePerStep += headerLength;
            
            if(_downloadedHeaderSizePerStep > MaxResponseHeaderLengthAllowed)
            {
                throw new TooManyBytesHeaderException();
            }

            IncrementDownloadedBytes(headerLength);
        }

        #endregion

        #region PRIVATE INSTANCE METHODS
        private void AddOrUpdateStepCookie(string cookieValue, MivoRia.Common.Shared.SafeRegex.Regex childRegex)
        {
            cookieValue = SanitizeCookieValue(cookieValue);
            // Looks for a step cookie with the same child regex; when found its pairs are merged,
            // otherwise a new cookie header is added.
            var cookieHeader = _httpHeaderCollection.GetStepHeader("Cookie", childRegex, HeaderType.New);
            if (cookieHeader is not null)
            {
                UpdateCookieHeader(cookieHeader, cookieValue, HeaderType.New);
            }
            else
            {
                _httpHeaderCollection.AddToStep(new HttpHeader("Cookie", cookieValue, childRegex, HeaderType.New));
            }
        }
        private void AddOrUpdateTransactionCookie(string cookieValue, MivoRia.Common.Shared.SafeRegex.Regex childRegex)
        {
            cookieValue = SanitizeCookieValue(cookieValue);
            // Transaction counterpart of AddOrUpdateStepCookie, using Applicable headers.
            var cookieHeader = _httpHeaderCollection.GetTransactionHeader("Cookie", childRegex, HeaderType.Applicable);
            if (cookieHeader is not null)
            {
                UpdateCookieHeader(cookieHeader, cookieValue, HeaderType.Applicable);
            }
            else
            {
                _httpHeaderCollection.AddToTransaction(new HttpHeader("Cookie", cookieValue, childRegex, HeaderType.Applicable));
            }
        }
        /// <summary>
        /// Expects every non-empty part to be in name=value form, as SanitizeCookieValue produces;
        /// splitting at the first '=' keeps any later '=' inside the value.
        /// </summary>
        private void AddOrUpdateCookiesInDictionary(Dictionary<string, string> cookiesDict, string cookieValue)
        {
            foreach (var cookie in cookieValue.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!string.IsNullOrWhiteSpace(cookie))
                {
                    var keyValue = cookie.Split('=', 2);
                    //The key always belongs to the new cookie
                    cookiesDict[keyValue[0].Trim()] = keyValue[1].Trim();
                }
            }
        }

        /// <summary>
        /// Example: an existing value "a=1; b=2" merged with "b=3; c=4" gives "a=1; b=3; c=4"; old
        /// names keep their place and new names follow.
        /// </summary>
        private void UpdateCookieHeader(HttpHeader cookieHeader, string cookieValue, HeaderType headerType)
        {
            var cookieHeaderValue = new StringBuilder();
            var cookiesDict = new Dictionary<string, string>();
            //First add the old cookie into the dict to set the order
            AddOrUpdateCookiesInDictionary(cookiesDict, cookieHeader.Value);
            //Update the existing value or add a new one if doesn't exist
            AddOrUpdateCookiesInDictionary(cookiesDict, cookieValue);

            //build the new cookie
            foreach (var cookie in cookiesDict)
            {
                cookieHeaderValue.Append($"{cookie.Key}{'='}{cookie.Value}{';'}{' '}");
            }
            // The trailing separator left by the loop is stripped before the value is written
            // back, and the header takes the scope type of the caller.
            cookieHeader.Value = cookieHeaderValue.ToString().TrimEnd(';', ' ');
            cookieHeader.HeaderType = headerType;
        }

        /// <summary>
        /// Normalises a cookie string: example " a = 1 ;b=2;" becomes "a=1; b=2"; a part without
        /// '=' such as "a" throws InvalidArgumentException with the whole input in the message.
        /// </summary>
        private string SanitizeCookieValue(string cookieValue)
        {
            if (cookieValue is null)
            {
                throw new ArgumentNullException(nameof(cookieValue));
            }
            // A value made only of whitespace is rejected separately from null, with a different
            // exception type.
            if (string.IsNullOrWhiteSpace(cookieValue))
            {
                throw new ArgumentException(nameof(cookieValue));
            }

            var cookiesPart = cookieValue.Split(';', StringSplitOptions.RemoveEmptyEntries);
            var sanitizedCookie = new StringBuilder();
            foreach (var cookie in cookiesPart)
            {
                if (!string.IsNullOrWhiteSpace(cookie))
                {
                    var keyValue = cookie.Split('=', 2);
                    if (keyValue.Length != 2)
                    {
                        throw new InvalidArgumentException("Mivoria Single Object (SNO) Test Monitor",
                                        new[] { $"Invalid Cookie value: {cookieValue}" });
                    }

                    // The separator goes only between pairs, so the result has no leading or
                    // trailing "; ".
                    if (sanitizedCookie.Length > 0)
                    {
                        sanitizedCookie.Append($"{';'}{' '}");
                    }

                    sanitizedCookie.Append($"{keyValue[0].Trim()}={keyValue[1].Trim()}");
                }
            }

            return sanitizedCookie.ToString();
        }
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Gathers every valid username, password and token, reading the main and proxy values
        /// through their getters so any options already present are included.
        /// </summary>
        private void SetSecretsList() 
        {
            var secretsList = new List<string>();
            if (UserName != TestUserName.Invalid)
            {
                secretsList.Add($"{UserName}");
            }

            if (Password != TestPassword.Invalid)
            {
                secretsList.Add($"{Password}");
            }

            if (ProxyUserName != TestUserName.Invalid)
            {
                secretsList.Add($"{ProxyUserName}");
            }

            if (ProxyPassword != TestPassword.Invalid)
            {
                secretsList.Add($"{ProxyPassword}");
            }
            
            if (_authenticationCredentials != null)
            {
                foreach (var credential in _authenticationCredentials)
                {
                    // Each credential contributes its username and password separately, skipping
                    // whichever is Invalid.
                    var (userName, passWord) = credential.Value;
                    if (userName != TestUserName.Invalid)
                    {
                        secretsList.Add($"{userName}");
                    }

                    if (passWord != TestPassword.Invalid)
                    {
                        secretsList.Add($"{passWord}");
                    }
                }
            }

            if (_authenticationTokens != null)
            {
                foreach (var token in _authenticationTokens)
                {
                    var value = token.Value;
                    if (value != TestToken.Invalid)
                    {
                        secretsList.Add($"{value}");
                    }
                }
            }

            // Sorted longest first; for example "abcdef" is placed before "abc".
            _secretsList = secretsList.OrderByDescending(item => item.Length).ToList();
        }
        #endregion
    }
}
