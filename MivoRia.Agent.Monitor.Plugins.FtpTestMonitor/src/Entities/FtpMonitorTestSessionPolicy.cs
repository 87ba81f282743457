using System.Security.Authentication;
using System.Text;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Internal;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;

/// <summary>
///     Configuration parameters necessary for an FTP test
/// </summary>
internal class FtpMonitorTestSessionPolicy : ISessionPolicy {
    private const DnsAddressSelectionStrategy DefaultDnsAddressSelectionStrategy = DnsAddressSelectionStrategy.IpV4Only;
    private const bool DefaultIsDelete = false;
    private const bool DefaultIsDownload = false;
    private const bool DefaultIsFileSize = false;
    private const bool DefaultIsPassive = false;
    private const bool DefaultIsUpload = false;
    private const bool DefaultIgnoreFileSizeLimits = false;
    private const bool DefaultIgnoreSslErrorsSetting = false;
    private const int DefaultMaxLogDumpLength = 5000;
    private const int DefaultReadBufferSize = 4096;
    private const bool DefaultSecureCheckCertificateRevocationSetting = false;
    /// <summary>
    /// Tls and Tls11 are included, so older protocol versions are offered by default unless a
    /// capability replaces this set.
    /// </summary>
    private const SslProtocols DefaultSecureProtocolsSetting = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
    /// <summary>
    /// 5,000,000 bytes, used when no valid positive download limit is given.
    /// </summary>
    private const int DefaultMaxDownloadSize = 5000 * 1000;
    /// <summary>
    /// This is also the default minimum upload limit, so by default an upload of exactly 1000 bytes
    /// is at the lower bound.
    /// </summary>
    private const int DefaultUploadSize = 1000;
    private const int DefaultMaxUploadSize = 100000;
    /// <summary>
    /// When size limits are ignored, uploads are capped only by the range of int.
    /// </summary>
    private const int DefaultMaxUploadSizeWithIgnoreSize = int.MaxValue;
    /// <summary>
    /// The anonymous-login convention pairs the user "anonymous" with an email-style password.
    /// </summary>
    private static readonly TestPassword DefaultFtpPassword = new("anonymous@ftp-monitor.example");
    private static readonly TestUserName DefaultFtpUsername = new("anonymous");
    private static readonly Milliseconds DefaultRegexTimeout = new(3000);
    private static readonly Seconds DefaultMaxStepTime = new(30);
    private static readonly Milliseconds DefaultConnectTimeOut = new(30000);
    private static readonly Milliseconds DefaultDeleteTimeOut = new(30000);
    private static readonly Milliseconds DefaultDownloadTimeOut = new(30000);
    private static readonly Milliseconds DefaultGetTimeOut = new(30000);
    private static readonly Milliseconds DefaultSendAndReceiveTimeOut = new(30000);
    private static readonly Milliseconds DefaultUploadTimeOut = new(30000);
    /// <summary>
    /// A standard local bypass set covering the IPv4 and IPv6 loopback addresses and localhost.
    /// </summary>
    private const string LocalProxyBypass = "localhost;127.0.0.1;::1";
    /// <summary>
    /// This stays null until SetSecretsList runs, so SecretsList returns null on an instance not
    /// built by Create and not changed through SetOption.
    /// </summary>
    private List<string>? _secretsList;
    private IFtpUserSettingsPolicy _ftpUserSettingsPolicy;

    /// <summary>
    ///     Dictionary of Username and Password
    /// </summary>
    public IReadOnlyDictionary<string, (TestUserName UserName, TestPassword Password)>? AuthenticationCredentials { get; private set; }

    /// <summary>
    ///     Dictionary of Token
    /// </summary>
    public IReadOnlyDictionary<string, TestToken>? AuthenticationTokens { get; private set; }

    /// <summary>
    ///     Strategy on how to select the server's IP address for some test engines
    /// </summary>
    public DnsAddressSelectionStrategy DnsAddressSelectionStrategy { get; set; } = DefaultDnsAddressSelectionStrategy;

    /// <summary>
    ///     The connection timeout for ftp client in milliseconds.
    /// </summary>
    public Milliseconds MaxConnectionTimeout { get; set; } = DefaultConnectTimeOut;

    /// <summary>
    ///     The delete timeout for ftp client in milliseconds.
    /// </summary>
    public Milliseconds MaxDeleteTimeout { get; set; } = DefaultDeleteTimeOut;

    /// <summary>
    ///     The download timeout for ftp client in milliseconds.
    /// </summary>
    public Milliseconds MaxDownloadTimeout { get; set; } = DefaultDownloadTimeOut;

    /// <summary>
    ///     The get timeout for ftp client in milliseconds.
    /// </summary>
    public Milliseconds MaxGetTimeout { get; set; } = DefaultGetTimeOut;

    /// <summary>
    ///     The send and receive timeout for ftp client in milliseconds.
    /// </summary>
    public Milliseconds MaxSendAndRecieveTimeout { get; set; } = DefaultSendAndReceiveTimeOut;

    /// <summary>
    ///     The upload timeout for ftp client in milliseconds.
    /// </summary>
    public Milliseconds MaxUploadTimeout { get; set; } = DefaultUploadTimeOut;

    /// <summary>
    ///     Bypass list of hostnames
    /// </summary>
    public IReadOnlyList<string>? BypassList { get; set; }

    /// <summary>
    ///     Whether or not to test the delete of a file on a F(T)P server
    /// </summary>
    public bool IsDelete { get; set; } = DefaultIsDelete;

    /// <summary>
    ///     Whether or not to test the download of a file from a F(T)P server
    /// </summary>
    public bool IsDownload { get; set; } = DefaultIsDownload;

    /// <summary>
    ///     Whether or not to test the file size of a file on a F(T)P server
    /// </summary>
    public bool IsFileSize { get; set; } = DefaultIsFileSize;

    /// <summary>
    ///     Whether or not to test the upload of a file to a F(T)P server
    /// </summary>
    public bool IsUpload { get; set; } = DefaultIsUpload;

    /// <summary>
    ///     Is passive mode set for the transfer
    /// </summary>
    public bool IsPassive { get; set; } = DefaultIsPassive;

    /// <summary>
    ///     Indicates whether or not to not enforce the MaxDownload or MaxUpload Limits
    ///     Allows for much larger downloads and uploads when set to TRUE
    /// </summary>
    public bool IgnoreFileSizeLimits { get; set; } = DefaultIgnoreFileSizeLimits;

    /// <summary>
    ///     Whether or not to ignore Ssl errors
    /// </summary>
    public bool IgnoreSslErrors { get; set; } = DefaultIgnoreSslErrorsSetting;

    /// <summary>
    ///     The maximum characters to include when dumping data to log.
    /// </summary>
    public int MaxLogDumpLength { get; set; } = DefaultMaxLogDumpLength;

    /// <summary>
    ///     The maximum amount of time that the test is allowed to run.
    /// </summary>
    public Seconds MaxStepTime { get; set; } = DefaultMaxStepTime;

    /// <summary>
    ///     The maximum size of the downloads.
    /// </summary>
    public long MaxDownloadSize { get; set; } = DefaultMaxDownloadSize;

    /// <summary>
    ///     The Password for the FTP test.
    /// </summary>
    public TestPassword FtpPassword { get; set; } = DefaultFtpPassword;

    /// <summary>
    ///     The size in bytes of the read buffer used.
    /// </summary>
    public int ReadBufferSize { get; set; } = DefaultReadBufferSize;

    /// <summary>
    ///     A collection of secrets (usernames, passwords) that should be removed from the output when errors and exceptions are
    ///     logged.
    /// </summary>
    public IReadOnlyList<string> SecretsList => _secretsList;

    /// <summary>
    ///     Protocols to attempt to use with SSL encryption.
    /// </summary>
    public SslProtocols SecureProtocols { get; set; } = DefaultSecureProtocolsSetting;

    /// <summary>
    ///     Test ID
    /// </summary>
    public TestId TestId { get; set; }

    /// <summary>
    ///     The username to use with the FTP test.
    /// </summary>
    public TestUserName FtpUserName { get; set; } = DefaultFtpUsername;

    /// <summary>
    ///     The size of the data to upload
    /// </summary>
    public int UploadSize { get; set; } = DefaultUploadSize;

    /// <summary>
    ///     The minimum upload limit.
    /// </summary>
    public int MinUploadSizeLimit { get; set; } = DefaultUploadSize;

    /// <summary>
    ///     The maximum upload limit
    /// </summary>
    public int MaxUploadSizeLimit { get; set; } = DefaultMaxUploadSize;

    /// <summary>
    ///     The maximum upload limit when we ignore file size
    /// </summary>
    public int MaxUploadSizeLimitWithIgnoreFileSize { get; set; } = DefaultMaxUploadSizeWithIgnoreSize;

    /// <summary>
    ///     The username used for the Proxy Server
    /// </summary>
    public TestUserName ProxyUserName { get; set; } = TestUserName.Invalid;

    /// <summary>
    ///     The password used for the Proxy Server
    /// </summary>
    public TestPassword ProxyPassword { get; set; } = TestPassword.Invalid;

    /// <summary>
    ///     The domain of the proxy server
    /// </summary>
    public string Domain { get; set; }

    /// <summary>
    ///     Address of the FTP proxy server to use for all FTP accesses.
    /// </summary>
    public Uri? FixedProxyFtp { get; set; }

    /// <summary>
    ///     Address of the Proxy AutoConfig (PAC) file to use.
    /// </summary>
    public Uri? PacUrl { get; set; }

    /// <summary>
    ///     Time (in milliseconds) after which regular expression matching is terminated
    /// </summary>
    public Milliseconds RegexTimeout {
        // The value comes from the host configuration on every read and falls back to 3000 ms when
        // none is configured. Capabilities cannot change it, because the setter discards its
        // value.
        get {
            if (_ftpUserSettingsPolicy.RegexTimeout.HasValue) {
                return new Milliseconds(_ftpUserSettingsPolicy.RegexTimeout.Value);
            }

            return DefaultRegexTimeout;
        }
        set { }
    }

    /// <summary>
    ///     Creates an instance of the policy from the capabilities in the given context
    /// </summary>
    /// <param name="desiredCapabilities">Desired test monitor capabilities from <c>Test Monitor Manager</c></param>
    /// <param name="context">Monitor context from which we can get services and configured settings</param>
    public static FtpMonitorTestSessionPolicy Create(ITestMonitorCapabilities desiredCapabilities, IMonitorContext context) {
        // The user settings policy is assigned in the initializer because RegexTimeout reads it.
        // Without it, reading RegexTimeout throws a NullReferenceException.
        var policy = new FtpMonitorTestSessionPolicy { _ftpUserSettingsPolicy = new FtpUserSettingsPolicy(context.HostContext.Configuration) };
        SetCapabilities(policy, desiredCapabilities.Capabilities);
        // This must run after SetCapabilities, because the list is built from the final user name,
        // passwords, credentials and tokens. Options set later through SetOption rebuild it as
        // well.
        policy.SetSecretsList();
        LogCapabilities(desiredCapabilities, context, policy);
        return policy;
    }

    /// <summary>
    ///     Sets an option to the given value.
    /// </summary>
    /// <param name="optionName">The name of the option to set. This is what is given in the header of the capabilities CSV file.</param>
    /// <param name="optionValue">The value of the option to set.</param>
    /// <param name="regex">Not used.</param>
    /// <exception cref="InvalidArgumentException">Throws if optionName is null, empty, or consists of only whitespace characters</exception>
    public void SetOption(string optionName, object optionValue, Regex regex = null) {
        // Rejecting blank names up front keeps an empty key out of the single-entry dictionary
        // below.
        if (string.IsNullOrWhiteSpace(optionName)) {
            throw new InvalidArgumentException("Mivoria File Transfer Protocol (FTP) Test Monitor", "Option name may not be null, empty, or whitespace.");
        }

        // A one-entry dictionary reuses the same parsing rules as Create, so null and wrong-type
        // handling is identical here.
        var capability = new Dictionary<string, object>(1) {
            { optionName, optionValue }
        };

        SetCapabilities(this, capability);
        SetSecretsList();
    }

    private static void LogCapabilities(ITestMonitorCapabilities desiredCapabilities, IMonitorContext context, FtpMonitorTestSessionPolicy policy) {
        ILog log = context.LoggerServices.GetLogger(policy.GetType());
        var logBuilder = new StringBuilder($"Received FTP Capabilities...{Environment.NewLine}");

        foreach (KeyValuePair<string, object> kvp in desiredCapabilities.Capabilities) {
            var logKey = $"Capabilities[{kvp.Key}]";
            // Keys are matched case-insensitively, so "PASSWORD" and "password" are both masked.
            // Secrets under any other key, such as auth credentials or tokens, are logged as
            // given.
            object logValue = kvp.Key.Equals(PluginCapability.UserName, StringComparison.InvariantCultureIgnoreCase) ||
                              kvp.Key.Equals(PluginCapability.Password, StringComparison.InvariantCultureIgnoreCase) ||
                              kvp.Key.Equals(PluginCapability.Secure.CertificatePassPhrase, StringComparison.InvariantCultureIgnoreCase) ||
                              kvp.Key.Equals(PluginCapability.ProxyServer.Username, StringComparison.InvariantCultureIgnoreCase) ||
                              kvp.Key.Equals(PluginCapability.ProxyServer.Password, StringComparison.InvariantCultureIgnoreCase)
                ? "*****"
                : kvp.Value;

            // The key is right-aligned in a 50-character column so that the values line up in the
            // debug dump.
            logBuilder.AppendLine($"{logKey,50} = {logValue}");
        }

        log.Debug(logBuilder.ToString());
    }

    /// <summary>
    /// Each option follows the same rules. An absent key leaves the current value. A null value
    /// restores the default. A value of the wrong type is ignored silently. Options are applied in
    /// the order below, and none depends on another.
    /// </summary>
    private static void SetCapabilities(FtpMonitorTestSessionPolicy policy, IReadOnlyDictionary<string, object> capabilities) {
        if (capabilities.TryGetValue(PluginCapability.Core.DnsAddressSelectionStrategy, out object dnsAddressSelectionStrategy)) {
            // A null value selects IPv4 only, which is also the default.
            if (dnsAddressSelectionStrategy == null) {
                policy.DnsAddressSelectionStrategy = DnsAddressSelectionStrategy.IpV4Only;
            } else if (dnsAddressSelectionStrategy is DnsAddressSelectionStrategy) {
                var strategy = (DnsAddressSelectionStrategy)dnsAddressSelectionStrategy;
                policy.DnsAddressSelectionStrategy = strategy;
            }
        }

        // A null password restores the anonymous default password rather than clearing it.
        if (capabilities.TryGetValue(PluginCapability.Password, out object userPassword)) {
            if (userPassword == null) {
                policy.FtpPassword = DefaultFtpPassword;
            } else if (userPassword is TestPassword) {
                var password = (TestPassword)userPassword;
                policy.FtpPassword = password;
            }
        }

        // A null user name restores "anonymous".
        if (capabilities.TryGetValue(PluginCapability.UserName, out object userName)) {
            if (userName == null) {
                policy.FtpUserName = DefaultFtpUsername;
            } else if (userName is TestUserName) {
                var username = (TestUserName)userName;
                policy.FtpUserName = username;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.FtpDelete, out object isDelete)) {
            if (isDelete == null) {
                policy.IsDelete = DefaultIsDelete;
            } else if (isDelete is bool) {
                var delete = (bool)isDelete;
                policy.IsDelete = delete;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.FtpDownload, out object isDownload)) {
            if (isDownload == null) {
                policy.IsDownload = DefaultIsDownload;
            } else if (isDownload is bool) {
                var download = (bool)isDownload;
                policy.IsDownload = download;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.FtpFileSize, out object isFileSize)) {
            if (isFileSize == null) {
                policy.IsFileSize = DefaultIsFileSize;
            } else if (isFileSize is bool) {
                var fileSize = (bool)isFileSize;
                policy.IsFileSize = fileSize;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.FtpPassiveMode, out object isPassive)) {
            if (isPassive == null) {
                policy.IsPassive = DefaultIsPassive;
            } else if (isPassive is bool) {
                var passive = (bool)isPassive;
                policy.IsPassive = passive;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.FtpUpload, out object isUpload)) {
            if (isUpload == null) {
                policy.IsUpload = DefaultIsUpload;
            } else if (isUpload is bool) {
                var upload = (bool)isUpload;
                policy.IsUpload = upload;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.Secure.IgnoreSslErrors, out object ignoreSslErrors)) {
            if (ignoreSslErrors == null) {
                policy.IgnoreSslErrors = DefaultIgnoreSslErrorsSetting;
            } else if (ignoreSslErrors is bool) {
                var ignoreSslError = (bool)ignoreSslErrors;
                policy.IgnoreSslErrors = ignoreSslError;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.MaxStepTime, out object isMaxStepTime)) {
            if (isMaxStepTime == null) {
                policy.MaxStepTime = DefaultMaxStepTime;
            } else if (isMaxStepTime is Seconds) {
                var seconds = (Seconds)isMaxStepTime;
                policy.MaxStepTime = seconds;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.MaxDownloadsBytes, out object maxDownloadBytes)) {
            if (maxDownloadBytes == null) {
                policy.MaxDownloadSize = DefaultMaxDownloadSize;
            } else if (maxDownloadBytes is Bytes) {
                var byteStorage = (Bytes)maxDownloadBytes;
                // Only a valid, positive size replaces the limit, so zero, negative or invalid
                // values keep the previous limit. The cast to int truncates sizes above
                // int.MaxValue before they are stored in the long property.
                if (byteStorage != Bytes.Invalid && (int)byteStorage > 0) {
                    policy.MaxDownloadSize = (int)byteStorage;
                }
            }
        }

        if (capabilities.TryGetValue(PluginCapability.Tcp.ReadBufferSize, out object readBufferSize)) {
            if (readBufferSize == null) {
                policy.ReadBufferSize = DefaultReadBufferSize;
            } else if (readBufferSize is int) {
                var readBuffer = (int)readBufferSize;
                policy.ReadBufferSize = readBuffer;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.Secure.Protocols, out object secureProtocols)) {
            if (secureProtocols == null) {
                policy.SecureProtocols = DefaultSecureProtocolsSetting;
            } else if (secureProtocols is SslProtocols) {
                var protocols = (SslProtocols)secureProtocols;
                policy.SecureProtocols = protocols;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.TestId, out object testId)) {
            if (testId == null) {
                // A null test id becomes TestId.Invalid, not the value it had before.
                policy.TestId = TestId.Invalid;
            } else if (testId is TestId) {
                var theTest = (TestId)testId;
                policy.TestId = theTest;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.FtpUploadSize, out object sendDataBytes)) {
            if (sendDataBytes == null) {
                policy.UploadSize = DefaultUploadSize;
            } else if (sendDataBytes is Bytes) {
                var byteStorage = (Bytes)sendDataBytes;
                // Unlike the download limit, this value is not range-checked here. Zero, negative
                // or invalid sizes are stored as given, and checks against MinUploadSizeLimit and
                // MaxUploadSizeLimit are left to the caller.
                policy.UploadSize = (int)byteStorage;
            }
        }

        // Ignore File Size Limits
        if (capabilities.TryGetValue(PluginCapability.IgnoreFileSizeMax, out object ignoreFileSizeLimits)) {
            // A null value leaves the current setting and does not reset it to the default, unlike
            // the other flags.
            if (ignoreFileSizeLimits != null && ignoreFileSizeLimits is bool) {
                var ignore = (bool)ignoreFileSizeLimits;
                policy.IgnoreFileSizeLimits = ignore;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.MaxLogDumpLength, out object logDumpLength)) {
            if (logDumpLength == null) {
                policy.MaxLogDumpLength = DefaultMaxLogDumpLength;
            } else if (logDumpLength is int) {
                var dumpLength = (int)logDumpLength;
                policy.MaxLogDumpLength = dumpLength;
            }
        }

        // From here on, a null value or a value of the wrong type leaves the property unchanged;
        // none of these options resets to a default.
        if (capabilities.TryGetValue(PluginCapability.AuthCredentials, out object credentialsObject)) {
            if (credentialsObject is IReadOnlyDictionary<string, (TestUserName UserName, TestPassword Password)> credentials) {
                policy.AuthenticationCredentials = credentials;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.AuthTokens, out object authTokensObject)) {
            if (authTokensObject is IReadOnlyDictionary<string, TestToken> authTokens) {
                policy.AuthenticationTokens = authTokens;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.ProxyServer.BypassList, out object bypassListObject)) {
            if (bypassListObject is IReadOnlyList<string> bypassList) {
                policy.BypassList = bypassList;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.ProxyServer.Domain, out object domainObject)) {
            if (domainObject is string domain) {
                policy.Domain = domain;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.ProxyServer.Ftp, out object proxyFtpObject)) {
            if (proxyFtpObject is Uri proxyFtp) {
                policy.FixedProxyFtp = proxyFtp;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.ProxyServer.Url, out object pacUrlObject)) {
            if (pacUrlObject is Uri pacUrl) {
                policy.PacUrl = pacUrl;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.ProxyServer.Password, out object proxyPassword)) {
            if (proxyPassword is TestPassword proxyPass) {
                policy.ProxyPassword = proxyPass;
            }
        }

        if (capabilities.TryGetValue(PluginCapability.ProxyServer.Username, out object proxyUserName)) {
            if (proxyUserName is TestUserName proxyUser) {
                policy.ProxyUserName = proxyUser;
            }
        }
    }

    /// <summary>
    /// Only values that are not Invalid are added, so placeholder values are never scrubbed from
    /// output. Duplicates are kept as they are.
    /// </summary>
    private void SetSecretsList() {
        var tempList = new List<string>();
        if (FtpUserName != TestUserName.Invalid) {
            tempList.Add($"{FtpUserName}");
        }

        if (FtpPassword != TestPassword.Invalid) {
            tempList.Add($"{FtpPassword}");
        }

        if (ProxyUserName != TestUserName.Invalid) {
            tempList.Add($"{ProxyUserName}");
        }

        if (ProxyPassword != TestPassword.Invalid) {
            tempList.Add($"{ProxyPassword}");
        }

        // Null dictionaries mean the options were never given or had the wrong type, so they add
        // nothing.
        if (AuthenticationCredentials != null) {
            foreach (KeyValuePair<string, (TestUserName UserName, TestPassword Password)> credential in AuthenticationCredentials) {
                (TestUserName UserName, TestPassword Password) tuple = credential.Value;
                TestUserName name = tuple.UserName;
                TestPassword password = tuple.Password;
                if (name != TestUserName.Invalid) {
                    tempList.Add($"{name}");
                }

                if (password != TestPassword.Invalid) {
                    tempList.Add($"{password}");
                }
            }
        }

        if (AuthenticationTokens != null) {
            foreach (KeyValuePair<string, TestToken> token in AuthenticationTokens) {
                TestToken tokenValue = token.Value;
                if (tokenValue != TestToken.Invalid) {
                    tempList.Add($"{tokenValue}");
                }
            }
        }

        // Longest secrets come first so that a secret containing a shorter one is scrubbed whole
        // before the shorter one can replace part of it. For example, "pass123" is handled before
        // "pass", so it is never left as a partial "123" fragment.
        _secretsList = tempList.OrderByDescending(item => item.Length).ToList();
    }
}
