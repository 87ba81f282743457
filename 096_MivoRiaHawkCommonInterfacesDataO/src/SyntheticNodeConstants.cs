/*
 * String and number constants for synthetic node traffic. They cover CGI parameter keys and their
 * allowed values, reply codes, shutdown status texts, HTTP response header names and a base
 * monitor port. Each key is matched by its text, so the text, not the constant name, is what has
 * to stay stable. Because they are const, the values are compiled into every calling assembly and
 * change there only after a rebuild.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public static class SyntheticNodeConstants
    {
        #region CGI Parameters

        /// <summary>
        /// a carries one of the two action values: s for a response or q for a request.
        /// </summary>
        public const string CgiParameterAction = "a";
        public const string CgiParameterActionValueResponse = "s";
        public const string CgiParameterActionValueRequest = "q";
        public const string CgiParameterCompress = "gz";
        public const string CgiParameterData = "data";
        /// <summary>
        /// d is also CgiParameterFeederChangeDate's key, and t is shared by TestId and FeederType.
        /// One query string therefore cannot carry both meanings of the same letter at once.
        /// </summary>
        public const string CgiParameterDivisionId = "d";
        public const string CgiParameterEmulatedPlus = "e";
        public const string CgiParameterFeo = "feo";
        /// <summary>
        /// f takes one of the CgiParameterFormat values further down.
        /// </summary>
        public const string CgiParameterFormat = "f";
        public const string CgiParameterGlobalVariables = "g";         // global variables is in JSON format
        public const string CgiParameterGlobalVariablesMessagePack = "gmp"; // global variables is passed using MessagePack format
        public const string CgiParameterInstantaneousId = "i";
        public const string CgiParameterMaxTests = "n";
        public const string CgiParameterMonitorGroupNumber = "mg";     // New; use as alternative to 'CgiParameterMonitorTypeId'
        public const string CgiParameterMonitorGroupDetails = "mgd";     // New; use as alternative to 'CgiParameterMonitorTypeId'
        public const string CgiParameterMonitorTypeId = "m";           // Obsolete; use 'CgiParameterMonitorGroup' instead
        public const string CgiParameterSyntheticLocationId = "l";
        public const string CgiParameterSyntheticNodeTestVersion = "v";
        public const string CgiParameterTestId = "t";
        public const string CgiParameterReportWindowTime = "w";
        /// <summary>
        /// Single-letter keys already used here are a, d, e, f, g, i, l, m, n, t, v, w and x, so
        /// any new one-letter key must avoid them.
        /// </summary>
        public const string CgiParameterMultipleResponses = "x";

        /// <summary>
        /// Feeder requests reuse d and t. Here t takes one of the four feeder type codes: cz, gv,
        /// hcb or rh.
        /// </summary>
        public const string CgiParameterFeederChangeDate = "d";
        public const string CgiParameterFeederType = "t";
        public const string CgiParameterFeederTypeValueContentZone = "cz";
        public const string CgiParameterFeederTypeValueGlobalVariable = "gv";
        public const string CgiParameterFeederTypeValueHostCollectionBlacklist = "hcb";
        public const string CgiParameterFeederTypeValueRouterHost = "rh";

        /// <summary>
        /// Node configuration keys follow a first-letter scheme. c marks capacity and u marks usage
        /// (cp CPU, dc and dd drives, mm memory), a marks IP addresses, l marks last times and v
        /// marks versions.
        /// </summary>
        public const string CgiParameterSyntheticNodeConfigurationCapacityCPU = "ccp";
        public const string CgiParameterSyntheticNodeConfigurationCapacityDriveC = "cdc";
        public const string CgiParameterSyntheticNodeConfigurationCapacityDriveD = "cdd";
        public const string CgiParameterSyntheticNodeConfigurationCapacityMemory = "cmm";
        public const string CgiParameterSyntheticNodeConfigurationIPAddressDns = "ad";
        public const string CgiParameterSyntheticNodeConfigurationIPAddressExternal = "ae";
        public const string CgiParameterSyntheticNodeConfigurationIPAddressInternal = "ai";
        public const string CgiParameterSyntheticNodeConfigurationIPAddressProxy = "ap";
        public const string CgiParameterSyntheticNodeConfigurationLastBootupTime = "lbt";
        public const string CgiParameterSyntheticNodeConfigurationLastServiceStartupTime = "lst";
        public const string CgiParameterSyntheticNodeConfigurationLastTroubleshootTime = "ltt";
        public const string CgiParameterSyntheticNodeConfigurationMonitorStats = "ms";
        public const string CgiParameterSyntheticNodeConfigurationOSName = "osn";
        public const string CgiParameterSyntheticNodeConfigurationUsageCPU = "ucp";
        public const string CgiParameterSyntheticNodeConfigurationUsageDriveC = "udc";
        public const string CgiParameterSyntheticNodeConfigurationUsageDriveD = "udd";
        public const string CgiParameterSyntheticNodeConfigurationUsageMemory = "umm";
        public const string CgiParameterSyntheticNodeConfigurationUserName = "usr";
        public const string CgiParameterSyntheticNodeConfigurationVersionBrowserChrome = "vbc";
        public const string CgiParameterSyntheticNodeConfigurationVersionBrowserIE = "vbi";
        public const string CgiParameterSyntheticNodeConfigurationVersionFlashChrome = "vfc";
        public const string CgiParameterSyntheticNodeConfigurationVersionFlashIE = "vfi";
        public const string CgiParameterSyntheticNodeConfigurationVersionNET = "vnet";
        public const string CgiParameterSyntheticNodeConfigurationVersionSyntheticNode = "vsn";
        public const string CgiParameterSyntheticNodeConfigurationProcessThreadCount = "ptc";
        public const string CgiParameterSyntheticNodeConfigurationProcessHandleCount = "phc";

        /// <summary>
        /// A file reference is sent as an id together with a cksm checksum.
        /// </summary>
        public const string CgiParameterFileReferenceId = "id";
        public const string CgiParameterFileReferenceChecksum = "cksm";

        /// <summary>
        /// The license format uses its own key, fmt, with the value json, not the f key.
        /// </summary>
        public const string CgiParameterSyntheticNodeLicenseFormat = "fmt";
        public const string CgiParameterSyntheticNodeLicenseFormatJson = "json";

        // The order of values for "CgiParameterFormat" corresponds to enum "SyntheticNodeRequestDataFormatType" in SyntheticNode applicaiton
        public const string CgiParameterFormatBinary = "1";
        public const string CgiParameterFormatJson = "0";
        public const string CgiParameterFormatJsonDictionary = "2";
        public const string CgiParameterFormatBsonDictionary = "3"; // itemKeys in BSON dictionary must only be primitive value types, strings or binary data: https://docs.mongodb.com/csharp-driver/1.10/serialization/#deserializing-to-a-dictionary

        /// <summary>
        /// The only compression value defined here is 1, used with the gz key.
        /// </summary>
        public const string CgiParameterCompressOn = "1";

        /// <summary>
        /// Reply codes are text: 1 is valid, 0 is invalid, and 2 is invalid with no retry.
        /// </summary>
        public const string SyntheticNodeResponseValid = "1";
        public const string SyntheticNodeResponseInvalid = "0";
        public const string SyntheticNodeResponseInvalidDoNotRetry = "2";

        /// <summary>
        /// Feo result codes are ints 1 and 2. 0, the int default, matches neither.
        /// </summary>
        public const int SyntheticNodeFeoResponseSuccess = 1;
        public const int SyntheticNodeFeoResponseFailure = 2;

        // Used for restarting browser and Synthetic node application from JIRA portal
        public const string CgiParameterShutdown = "shutdown";
        public const string CgiParameterProcessing = "processing";
        /// <summary>
        /// The BrowserShutdownStatus texts are full sentences. Anything that matches on them must
        /// use the exact wording, including the final period.
        /// </summary>
        public const string BrowserShutdownStatusCannotRestartWhileProcessing = "The application is busy processing a test, hence the restart cannot occur.";
        public const string BrowserShutdownStatusShuttingDown = "The application is shutting down.";
        public const string BrowserShutdownStatusRestarting = "The application is restarting.";
        public const string BrowserShutdownStatusPendingRestart = "The application restart is pending.";
        public const string BrowserShutdownStatusPendingShutdown = "The application shutdown is pending.";
        public const string BrowserShutdownStatusInvalidAction = "Invalid action.";

        #endregion CGI Parameters

        #region HTTP Response Header Keys

        /// <summary>
        /// HTTP treats header names case-insensitively. The CP-prefixed headers carry the scheduler
        /// hash, test ids, status code and token.
        /// </summary>
        public const string ResponseHeaderKeyReportInterval = "ReportInterval";
        public const string ResponseHeaderSchedulerHash = "CPH";
        public const string ResponseHeaderTestIds = "CPTID";
        public const string ResponseHeaderSchedulerStatusCode = "CPS";
        public const string ResponseHeaderSchedulerToken = "CPT";

        #endregion HTTP Response Header Keys

        /// <summary>
        /// Base monitor port, an int within the 0 to 65535 port range.
        /// </summary>
        public const int SyntheticNodeApplicationBaseMonitorPort = 50150;
    }
}
