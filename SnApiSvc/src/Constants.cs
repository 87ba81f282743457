/*
 * Holds the service's shared constants: HTTP methods and route paths, CORS header names and the
 * values NancyHeaders sends, Windows registry key paths and value names for proxy, DNS and service
 * settings, timeouts and test limits, and enums for service start types, proxy option bits and DNS
 * server search order result codes. All members are const, so each is compiled into the code that
 * uses it, and changing one means rebuilding that code.
 */
namespace MivoRia.Hawk.Agent.Service.Api
{
    public static class Constants
    {
        public const string PostMethod          = "POST";
        public const string OptionMethod        = "OPTION";
        public const string FormClientId        = "client_id";
        public const string PathToken           = "/token";
        public const string PathTestsResults    = "/tests/result/";
        public const string PathTokenTest       = "/tokentest";

        public const string SnsLockFile         = "/var/run/mivoria/cpsns.pid";

        /// <summary>
        /// Names of the CORS response headers; NancyHeaders.AssignHeaders pairs them with Methods,
        /// True and Allowed below, and with the request's Origin.
        /// </summary>
        public const string HeaderAccessControlAllowOrigin  = "Access-Control-Allow-Origin";
        public const string HeaderAccessControlAllowMethods = "Access-Control-Allow-Methods";
        public const string HeaderAccessControlAllowCredentials = "Access-Control-Allow-Credentials";
        public const string HeaderAccessControlAllowHeaders = "Access-Control-Allow-Headers";
        public const string Authorization   = "Authorization";
        public const string Bearer          = "bearer";
        public const string Origin          = "Origin";
        public const string Methods         = "GET, POST, PUT, DELETE, OPTIONS";
        public const string True            = "true";
        /// <summary>
        /// Comma-separated request headers a browser may send cross-origin, sent as
        /// Access-Control-Allow-Headers; Authorization must stay listed for preflighted requests
        /// that carry a bearer token to pass.
        /// </summary>
        public const string Allowed         = "Content-Type, x-requested-with, Authorization, Accept, Origin";
        public const string EndpointToken   = "token";

        public const string PingAttempts     = "pingAttempts";

        public const string cpHostProxy      = "cp_host_proxy";

        // user sid for current user
        public const string CurrentUser     = null;
        public const string InteractiveUser = @"cpuser";

        /// <summary>
        /// The same six characters whatever the password value it replaces.
        /// </summary>
        public const string PasswordReplacement = "******";

        // connection settings < proxy state offset
        public const int ConnectionSettingsProxyStateOffset = 8;

        public const string DefaultUserInternetSettingKeyPath = @"\Default\Software\Microsoft\Windows\CurrentVersion\Internet Settings";

        // machine HKU HKLM registry key paths
        public const string PoliciesInternetExplorerKeyPath = @"Software\Policies\Microsoft\Internet Explorer\Control Panel";
        public const string PoliciesInternetExplorerProxy     = "Proxy";
        public const string PoliciesInternetExplorerAutoConfig = "AutoConfig";

        // machine HKU HKLM registry key paths
        public const string PoliciesInternetSettingsKeyPath = @"Software\Policies\Microsoft\Windows\CurrentVersion\Internet Settings";
        public const string PoliciesInternetSettingsProxySettingsPerUser = "ProxySettingsPerUser";

        public const string UserProfileListKey = @"Software\Microsoft\Windows NT\CurrentVersion\ProfileList";

        public const string CommonHttpKeyPath = @"Software\meldaLor\Hawk\SyntheticNode\Service";
        public const string CommonTesterSubKey = "snsvctest";
        public const string CommonHttpValueCommonHttpProxyServerHost = "szCommonHttpProxyServerHost";
        public const string CommonHttpValueCommonHttpProxyServerHostPort = "dwCommonHttpProxyServerHostPort";
        public const string CommonProxyUseNetworkSettingsFile = "dwCommonProxyUseNetworkSettingsFile";
        /// <summary>
        /// Same vendor path under Wow6432Node, the registry view 32-bit programs see on 64-bit
        /// Windows; it ends in Application, not Service as CommonHttpKeyPath does.
        /// </summary>
        public const string CommonHttpWowKeyPath = @"Software\Wow6432Node\meldaLor\Hawk\SyntheticNode\Application";
        public const string SnSecurityKeyPath = @"Software\meldaLor\Security";
        public const string HttpProxyKey = "HttpProxy";

        public const string DnsCacheKeyPath = @"SYSTEM\CurrentControlSet\Services\Dnscache";
        public const string DnsCacheServiceName = "Dnscache";
        /// <summary>
        /// Name of the Start value under a service's registry key, such as DnsCacheKeyPath; its
        /// number maps onto ServiceStart, so 4 reads as Disabled.
        /// </summary>
        public const string ServiceValueStart = "Start";

        public const string DnsServerKeyPath = @"SYSTEM\CurrentControlSet\Services\DNS";
        public const string DnsServiceName = "DNS";

        public const string EncryptToolPath = @"meldaLor\EncryptTool\EncryptTool.exe";
        public const string HawkSyntheticNodeServiceName = "cpsns";

        /// <summary>
        /// Spelled as the Windows environment variable for the 32-bit Program Files folder, not as
        /// a path.
        /// </summary>
        public const string ApplicationFolder = "ProgramFiles(x86)";
        public const int ProxyServerDefaultPortNumber = 80;
        /// <summary>
        /// 3 × 60 × 1000 = 180000, three minutes in milliseconds.
        /// </summary>
        public const int ServiceStopWaitTime = 3 * 60 * 1000;


        public const string HeaderHawkSyntheticNodeVersion = "Cp-Hawk-Synthetic-Node-Version";

        public const int DefaultMaxmimumConcurrentlyExecutingTests = 2;
        /// <summary>
        /// 5 × 60 × 1000 = 300000, five minutes in milliseconds.
        /// </summary>
        public const int DefaultMaximumTestExecutionQueueWaitTime = 5 * 60 * 1000;
        /// <summary>
        /// Key under which the per-request Autofac lifetime scope sits in NancyContext.Items;
        /// SimpleInternalErrorHandler reads it there and casts it to ILifetimeScope, so this string
        /// must match the key the scope is stored under.
        /// </summary>
        public const string RequestContainer = "Autofac.ILifetimeScopeBootstrapperChildContainer";
        public const int MinimumRegKeysToConfirmDnsServer = 2;
        /// <summary>
        /// Values run 0 to 4 in order, so Automatic is 2 and Disabled is 4, the numbers Windows
        /// keeps in a service's Start registry value.
        /// </summary>
        public enum ServiceStart { Boot = 0, System, Automatic, Manual, Disabled };
        /// <summary>
        /// Each member is a single bit, so they can be tested together against one byte with &amp;;
        /// the enum lacks [Flags], so a combined value such as 0x06 prints as a plain number.
        /// </summary>
        public enum ProxyOptions { Fixed = 0x02, Pac = 0x04, Wpad = 0x08 };

        /// <summary>
        /// Codes are 0, 1 and 64 to 98, then 100; 99 has no name, so casting it yields a bare
        /// number.
        /// </summary>
        public enum SetDnsServerSearchOrderReturnValues
            {
                Success = 0,
                SuccessRestartRequired = 1,
                MethodNotSupportedOnThisPlatform = 64,
                UnknownFailure = 65,
                InvalidSubnetMask = 66,
                AnErrorOccurredWhileProcessingAnInstanceThatWasReturned = 67,
                InvalidInputParameter = 68,
                MoreThan5GatewaysSpecified = 69,
                InvalidIPAddress = 70,
                InvalidGatewayIPAddress = 71,
                AnErrorOccurredWhileAccessingTheRegistryForTheRequestedInformation = 72,
                InvalidDomainName = 73,
                InvalidHostName = 74,
                NoPrimarySecondaryWINSServerDefined = 75,
                InvalidFile = 76,
                InvalidSystemPath = 77,
                FileCopyFailed = 78,
                InvalidSecurityParameter = 79,
                UnableToConfigureTCPIPService = 80,
                UnableToConfigureDHCPService = 81,
                UnableToRenewDHCPLease = 82,
                UnableToReleaseDHCPLease = 83,
                IPNotEnabledOnAdapter = 84,
                IPXNotEnabledOnAdapter = 85,
                FrameNetworkNumberBoundsError = 86,
                InvalidFrameType = 87,
                InvalidNetworkNumber = 88,
                DuplicateNetworkNumber = 89,
                ParameterOutOfBounds = 90,
                AccessDenied = 91,
                OutOfMemory = 92,
                AlreadyExists = 93,
                PathFileOrObjectNotFound = 94,
                UnableToNotifyService = 95,
                UnableToNotifyDNSService = 96,
                InterfaceNotConfigurable = 97,
                NotAllDHCPLeasesCouldBeReleasedRenewed = 98,
                DHCPNotEnabledOnAdapter = 100
            }


    };
}
