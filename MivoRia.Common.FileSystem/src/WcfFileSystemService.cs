using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using System.Xml;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.FileSystem
{
    /// <summary>
    /// ConcurrencyMode.Multiple lets WCF run several calls on one service instance at the same
    /// time. The static settings below are read without locking, and the per-instance _address can
    /// be written by overlapping calls.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class WcfFileSystemService : IFileSystemService, IFileSystemServiceStream
    {
        #region -- ENUMS ---------------------------------------------------------------------------
        /// <summary>
        /// How to connect (if a client) or listen (if the host).
        /// </summary>
        public enum ConnectivityMode : int
        {
            /// <summary>
            /// The integer values are what the FileSystemServiceConnectivityMode parameter stores,
            /// and its description text lists them, so keep the two in step.
            /// </summary>
            NonSecure = 0,
            Secure = 1,
            /// <summary>
            /// Both turns on AllowSecure and AllowNonSecure together, so the host builds both
            /// endpoint sets.
            /// </summary>
            Both = 2,
        }
        /// <summary>
        /// Size limits of request/response members.
        /// </summary>
        public enum DataLimit : int
        {
            PathBytes = 4096,
        }
        #endregion

        #region -- CONSTANTS -----------------------------------------------------------------------
        /// <summary>
        /// The current machine's name, in lower-case.
        /// </summary>
        public static readonly string MachineName = Environment.MachineName.ToLowerInvariant();

        /// <summary>
        /// The class-name when logging.
        /// </summary>
        public const string ClassName = "WcfFileSystemService";

        /// <summary>
        /// The name of the binding used for this service.
        /// </summary>
        private const string StreamBindingName = "FileSystemServiceStreaming";

        /// <summary>
        /// Title prefix of all monitor-values provided.
        /// </summary>
        internal const string TitlePrefix = "filesystem";

        // -- PARAMETERS ---------------------------------------------------------------------

        /// <summary>
        /// The name of 'FileSystemServiceCertificateNameClient'
        /// </summary>
        private const string ParameterCertificateNameClient = "FileSystemServiceCertificateNameClient";

        /// <summary>
        /// The description of 'FileSystemServiceCertificateNameClient'
        /// </summary>
        private const string ParameterCertificateNameClientDescription = "This is the client's certificate subject name used for secure connections.";

        /// <summary>
        /// The default for 'FileSystemServiceCertificateNameClient'
        /// </summary>
        private const string ParameterCertificateNameClientDefault = "CPFSS";

        /// <summary>
        /// The name of 'FileSystemServiceCertificateNameServer'
        /// </summary>
        private const string ParameterCertificateNameServer = "FileSystemServiceCertificateNameServer";

        /// <summary>
        /// The description of 'FileSystemServiceCertificateNameServer'
        /// </summary>
        private const string ParameterCertificateNameServerDescription = "This is the server's certificate subject name used for secure connections.";

        /// <summary>
        /// The default for 'FileSystemServiceCertificateNameServer'
        /// </summary>
        private const string ParameterCertificateNameServerDefault = "CPFSS";

        /// <summary>
        /// The name of 'FileSystemServiceClientCertificateValidationMode'
        /// </summary>
        private const string ParameterClientCertificateValidationMode = "FileSystemServiceClientCertificateValidationMode";

        /// <summary>
        /// The description of 'FileSystemServiceClientCertificateValidationMode'
        /// </summary>
        private const string ParameterClientCertificateValidationModeDescription = "Specifies the validation-mode of the client certificate.  The valid settings are:\r\n\t1 = PeerTrust (The certificate is valid if it is in the trusted people store.)\r\n\t2 = ChainTrust (The certificate is valid if the chain builds to a certification authority in the trusted root store.)\r\n\t3 = PeerOrChainTrust (PeerTrust or ChainTrust are accepted.)";

        /// <summary>
        /// The limits of 'FileSystemServiceClientCertificateValidationMode'
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterClientCertificateValidationModeLimits = new ConfigParameterIntegerLimits((int)X509CertificateValidationMode.PeerOrChainTrust, (int)X509CertificateValidationMode.PeerTrust, (int)X509CertificateValidationMode.PeerOrChainTrust);

        /// <summary>
        /// The name of 'FileSystemServiceClientSecurityMode'
        /// </summary>
        private const string ParameterClientSecurityMode = "FileSystemServiceClientSecurityMode";

        /// <summary>
        /// The description of 'FileSystemServiceClientSecurityMode'
        /// </summary>
        private const string ParameterClientSecurityModeDescription = "Specifies the client-security mode when connecting securely to the FileSystemService.\r\nThe modes are the following:\t\n\t0 = None\r\n\t1 = Transport\r\n\t2 = Message\r\n\t3 = TransportWithMessageCredential";

        /// <summary>
        /// The limits of 'FileSystemServiceClientSecurityMode'
        /// </summary>
        private static ConfigParameterIntegerLimits ParameterClientSecurityModeLimits = new ConfigParameterIntegerLimits((int)SecurityMode.Transport, (int)SecurityMode.None, (int)SecurityMode.TransportWithMessageCredential);

        /// <summary>
        /// The name of 'FileSystemServiceConnectivityMode'
        /// </summary>
        private const string ParameterConnectivityMode = "FileSystemServiceConnectivityMode";

        /// <summary>
        /// The description of 'FileSystemServiceConnectivityMode'
        /// </summary>
        private const string ParameterConnectivityModeDescription = "Specifies how to connect (if a client) or listen (if the host) thru the FileSystemService.\r\nThe modes are the following:\t\n\t0 = Non-Secure\r\n\t1 = Secure\r\n\t2 = Both (only relevant for the FileSystemService host)";

        /// <summary>
        /// The limits of 'FileSystemServiceConnectivityMode'
        /// </summary>
        private static ConfigParameterIntegerLimits ParameterConnectivityModeLimits = new ConfigParameterIntegerLimits((int)ConnectivityMode.NonSecure, (int)ConnectivityMode.NonSecure, (int)ConnectivityMode.Both);

        /// <summary>
        /// The name of 'FileSystemServiceMaxConcurrentSessions'
        /// </summary>
        private const string ParameterMaxConcurrentSessions = "FileSystemServiceMaxConcurrentSessions";

        /// <summary>
        /// The description of 'FileSystemServiceMaxConcurrentSessions'
        /// </summary>
        private const string ParameterMaxConcurrentSessionsDescription = "Specifies the 'MaxConcurrentSessions' for the partition-report service.";

        /// <summary>
        /// The limits of 'FileSystemServiceMaxConcurrentSessions'
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxConcurrentSessionsLimits = new ConfigParameterIntegerLimits(50, 10, 500);

        /// <summary>
        /// The name of 'FileSystemServiceMaxBufferPoolSize'
        /// </summary>
        private const string ParameterMaxBufferPoolSize = "FileSystemServiceMaxBufferPoolSize";

        /// <summary>
        /// The description of 'FileSystemServiceMaxBufferPoolSize'
        /// </summary>
        private const string ParameterMaxBufferPoolSizeDescription = "Specifies the max-buffer-pool-size (in bytes) when making file-read/writes streaming calls.";

        /// <summary>
        /// The limits of 'FileSystemServiceMaxBufferPoolSize'
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxBufferPoolSizeLimits = new ConfigParameterIntegerLimits(2097152, 131072, 67108864);

        /// <summary>
        /// The name of 'FileSystemServiceMaxChunkSize'
        /// </summary>
        private const string ParameterMaxChunkSize = "FileSystemServiceMaxChunkSize";

        /// <summary>
        /// The description of 'FileSystemServiceMaxChunkSize'
        /// </summary>
        private const string ParameterMaxChunkSizeDescription = "Specifies the max-chunk-size (in bytes) when making file-read/writes calls.";

        /// <summary>
        /// The limits of 'FileSystemServiceMaxChunkSize'
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxChunkSizeLimits = new ConfigParameterIntegerLimits(1048576, 1024, 33554432);

        /// <summary>
        /// The name of 'FileSystemServiceMaxDirectories'
        /// </summary>
        private const string ParameterMaxDirectories = "FileSystemServiceMaxDirectories";

        /// <summary>
        /// The description of 'FileSystemServiceMaxDirectories'
        /// </summary>
        private const string ParameterMaxDirectoriesDescription = "Specifies the max-#-of-directories to return for a file-search call.";

        /// <summary>
        /// The limits of 'FileSystemServiceMaxDirectories'
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxDirectoriesLimits = new ConfigParameterIntegerLimits(1000, 0, int.MaxValue);

        /// <summary>
        /// The name of 'FileSystemServiceMaxFiles'
        /// </summary>
        private const string ParameterMaxFiles = "FileSystemServiceMaxFiles";

        /// <summary>
        /// The description of 'FileSystemServiceMaxFiles'
        /// </summary>
        private const string ParameterMaxFilesDescription = "Specifies the max-#-of-files to return for a file-search call.";

        /// <summary>
        /// The limits of 'FileSystemServiceMaxFiles'
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxFilesLimits = new ConfigParameterIntegerLimits(1000, 0, int.MaxValue);

        /// <summary>
        /// The name of 'FileSystemServiceMaxReceivedMessageSize'
        /// </summary>
        private const string ParameterMaxReceivedMessageSize = "FileSystemServiceMaxReceivedMessageSize";

        /// <summary>
        /// The description of 'FileSystemServiceMaxReceivedMessageSize'
        /// </summary>
        private const string ParameterMaxReceivedMessageSizeDescription = "Specifies the 'MaxReceivedMessageSize' for clients of the file-system service.";

        /// <summary>
        /// The limits of 'FileSystemServiceMaxReceivedMessageSize'
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxReceivedMessageSizeLimits = new ConfigParameterIntegerLimits(8388608, 65536, 16777216);

        /// <summary>
        /// The name of 'FileSystemMinAgeSecOfLastWriteTimeToAssumeEndOfFile'
        /// </summary>
        private const string ParameterMinAgeSecOfLastWriteTimeToAssumeEndOfFile = "FileSystemMinAgeSecOfLastWriteTimeToAssumeEndOfFile";

        /// <summary>
        /// The description of 'FileSystemMinAgeSecOfLastWriteTimeToAssumeEndOfFile'
        /// </summary>
        private const string ParameterMinAgeSecOfLastWriteTimeToAssumeEndOfFileDescription = "Specifies the min-#-of-sec old the \"LastWriteTime\" of a given file must be to assume the EOF has been reached w/o needing to do an extra \"Refresh\" on the \"FileInfo\" object first.";

        /// <summary>
        /// The limits of 'FileSystemMinAgeSecOfLastWriteTimeToAssumeEndOfFile'
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinAgeSecOfLastWriteTimeToAssumeEndOfFileLimits = new ConfigParameterIntegerLimits(60, 30, 600);

        /// <summary>
        /// The name of 'FileSystemMinWaitForWcfRetrySec'
        /// </summary>
        private const string ParameterMinWaitForWcfRetrySec = "FileSystemMinWaitForWcfRetrySec";

        /// <summary>
        /// The description of 'FileSystemMinWaitForWcfRetrySec'
        /// </summary>
        private const string ParameterMinWaitForWcfRetrySecDescription = "Specifies the min-#-of-sec to wait before retrying WCF file-system calls, if the current connection-state isn't currently using WCF.";

        /// <summary>
        /// The limits of 'FileSystemMinWaitForWcfRetrySec'
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinWaitForWcfRetrySecLimits = new ConfigParameterIntegerLimits(60, 60, 86400);

        /// <summary>
        /// The name of 'FileSystemServicePort'
        /// </summary>
        private const string ParameterPort = "FileSystemServicePort";

        /// <summary>
        /// The description of 'FileSystemServicePort'
        /// </summary>
        private const string ParameterPortDescription = "Specifies the non-secure port upon which to listen for net-tcp requests to the file-system service.";

        /// <summary>
        /// The limits of 'FileSystemServicePort'
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPortLimits = new ConfigParameterIntegerLimits(50000, 1024, 65535);

        /// <summary>
        /// The name of 'FileSystemServicePortSecure'
        /// </summary>
        private const string ParameterPortSecure = "FileSystemServicePortSecure";

        /// <summary>
        /// The description of 'FileSystemServicePortSecure'
        /// </summary>
        private const string ParameterPortSecureDescription = "Specifies the secure port upon which to listen for net-tcp requests to the file-system service.";

        /// <summary>
        /// The limits of 'FileSystemServicePortSecure'
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPortSecureLimits = new ConfigParameterIntegerLimits(50005, 1024, 65535);

        /// <summary>
        /// The name of 'FileSystemServicePortStream'
        /// </summary>
        private const string ParameterPortStream = "FileSystemServicePortStream";

        /// <summary>
        /// The description of 'FileSystemServicePortStream'
        /// </summary>
        private const string ParameterPortStreamDescription = "Specifies the non-secure port upon which to listen for streaming requests to the file-system service.";

        /// <summary>
        /// The limits of 'FileSystemServicePortStream'
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPortStreamLimits = new ConfigParameterIntegerLimits(50004, 1024, 65535);

        /// <summary>
        /// The name of 'FileSystemServicePortWeb'
        /// </summary>
        private const string ParameterPortWeb = "FileSystemServicePortWeb";

        /// <summary>
        /// The description of 'FileSystemServicePortWeb'
        /// </summary>
        private const string ParameterPortWebDescription = "Specifies the non-secure port upon which to listen for web-interface requests to the file-system service.";

        /// <summary>
        /// The limits of 'FileSystemServicePortWeb'
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPortWebLimits = new ConfigParameterIntegerLimits(50001, 1024, 65535);

        /// <summary>
        /// The name of 'FileSystemServicePortWebSecure'
        /// </summary>
        private const string ParameterPortWebSecure = "FileSystemServicePortWebSecure";

        /// <summary>
        /// The description of 'FileSystemServicePortWebSecure'
        /// </summary>
        private const string ParameterPortWebSecureDescription = "Specifies the secure port upon which to listen for web-interface requests to the file-system service.";

        /// <summary>
        /// The limits of 'FileSystemServicePortWebSecure'
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPortWebSecureLimits = new ConfigParameterIntegerLimits(50006, 1024, 65535);

        /// <summary>
        /// The name of 'FileSystemServiceReaderQuotasMaxArrayLength'
        /// </summary>
        private const string ParameterReaderQuotasMaxArrayLength = "FileSystemServiceReaderQuotasMaxArrayLength";

        /// <summary>
        /// The description of 'FileSystemServiceReaderQuotasMaxArrayLength'
        /// </summary>
        private const string ParameterReaderQuotasMaxArrayLengthDescription = "Specifies the reader-quotas' max-array-length (in bytes) when reading 'WcfFileSystemService' request data.";

        /// <summary>
        /// The limits of 'FileSystemServiceReaderQuotasMaxArrayLength'
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterReaderQuotasMaxArrayLengthLimits = new ConfigParameterIntegerLimits(8388608, 2048, 67108864);

        /// <summary>
        /// The name of 'FileSystemServiceStreamingCompression'
        /// </summary>
        private const string ParameterStreamingCompression = "FileSystemServiceStreamingCompression";

        /// <summary>
        /// The description of 'FileSystemServiceStreamingCompression'
        /// </summary>
        private const string ParameterStreamingCompressionDescription = "Specifies the compression format to use during streaming, which are:\r\n\t> 0 = None\r\n\t> 1 = Gzip\r\n\t> 2 = Deflate";

        /// <summary>
        /// The limits of 'FileSystemServiceStreamingCompression'
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterStreamingCompressionLimits = new ConfigParameterIntegerLimits((int)CompressionFormat.GZip, (int)CompressionFormat.None, (int)CompressionFormat.Deflate);

        /// <summary>
        /// The name of 'FileSystemServiceTimeoutSecChannel'
        /// </summary>
        private const string ParameterTimeoutSecChannel = "FileSystemServiceTimeoutSecChannel";

        /// <summary>
        /// The description of 'FileSystemServiceTimeoutSecChannel'
        /// </summary>
        private const string ParameterTimeoutSecChannelDescription = "Specifies the max-#-of-seconds before any non-streaming WCF channel operation will timeout.";

        /// <summary>
        /// The limits of 'FileSystemServiceTimeoutSecChannel'
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterTimeoutSecChannelLimits = new ConfigParameterIntegerLimits(30, 5, 300);

        /// <summary>
        /// The name of 'FileSystemServiceTimeoutSecChannelStreaming'
        /// </summary>
        private const string ParameterTimeoutSecChannelStreaming = "FileSystemServiceTimeoutSecChannelStreaming";

        /// <summary>
        /// The description of 'FileSystemServiceTimeoutSecChannelStreaming'
        /// </summary>
        private const string ParameterTimeoutSecChannelStreamingDescription = "Specifies the max-#-of-seconds before any streaming WCF channel operation will timeout.";

        /// <summary>
        /// The limits of 'FileSystemServiceTimeoutSecChannelStreaming'
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterTimeoutSecChannelStreamingLimits = new ConfigParameterIntegerLimits(60, 5, 600);

        /// <summary>
        /// The name of 'FileSystemServiceTimeoutSecInactivity'
        /// </summary>
        private const string ParameterTimeoutSecInactivity = "FileSystemServiceTimeoutSecInactivity";

        /// <summary>
        /// The description of 'FileSystemServiceTimeoutSecInactivity'
        /// </summary>
        private const string ParameterTimeoutSecInactivityDescription = "Specifies the inactivty timeout' in seconds for the 'WcfFileSystemService'.";

        /// <summary>
        /// The limits of 'FileSystemServiceTimeoutSecInactivity'
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterTimeoutSecInactivityLimits = new ConfigParameterIntegerLimits(300, 60, 600);

        /// <summary>
        /// The name of 'FileSystemServiceTimeoutSecOpenClose'
        /// </summary>
        private const string ParameterTimeoutSecOpenClose = "FileSystemServiceTimeoutSecOpenClose";

        /// <summary>
        /// The description of 'FileSystemServiceTimeoutSecOpenClose'
        /// </summary>
        private const string ParameterTimeoutSecOpenCloseDescription = "Specifies the max-#-of-seconds before any WCF binding's open or close operation will timeout.";

        /// <summary>
        /// The limits of 'FileSystemServiceTimeoutSecOpenClose'
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterTimeoutSecOpenCloseLimits = new ConfigParameterIntegerLimits(20, 5, 300);

        /// <summary>
        /// The name of 'FileSystemServiceTimeoutSecReceiveSend'
        /// </summary>
        private const string ParameterTimeoutSecReceiveSend = "FileSystemServiceTimeoutSecReceiveSend";

        /// <summary>
        /// The description of 'FileSystemServiceTimeoutSecReceiveSend'
        /// </summary>
        private const string ParameterTimeoutSecReceiveSendDescription = "Specifies the max-#-of-seconds before any WCF binding's receive or send operation will timeout.";

        /// <summary>
        /// The limits of 'FileSystemServiceTimeoutSecReceiveSend'
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterTimeoutSecReceiveSendLimits = new ConfigParameterIntegerLimits(20, 5, 300);

        /// <summary>
        /// The name of 'FileSystemUseNetBiosFailover'
        /// </summary>
        private const string ParameterUseNetBiosFailover = "FileSystemUseNetBiosFailover";

        /// <summary>
        /// The default of 'FileSystemUseNetBiosFailover'
        /// </summary>
        private const bool ParameterUseNetBiosFailoverDefault = false;

        /// <summary>
        /// The description of 'FileSystemUseNetBiosFailover'
        /// </summary>
        private const string ParameterUseNetBiosFailoverDescription = "If true and the WCF call fails, it'll failover to using NetBios.";

        /// <summary>
        /// The name of 'FileSystemUseSecureFailover'
        /// </summary>
        private const string ParameterUseSecureFailover = "FileSystemUseSecureFailover";

        /// <summary>
        /// The description of 'FileSystemUseSecureFailover'
        /// </summary>
        private const string ParameterUseSecureFailoverDescription = "If set, secure FSS connections are enabled and the connection fail, it'll automatically re-attempt using a non-secure connection.";

        /// <summary>
        /// The default of 'FileSystemUseSecureFailover'
        /// </summary>
        private const bool ParameterUseSecureFailoverDefault = true;

        /// <summary>
        /// The drive-letter of the 'Home Directory'
        /// </summary>
        private static readonly char HomeDriveLetter;
        #endregion

        #region -- HTML Javascript -----------------------------------------------------------------
        /// <summary>
        /// The Title* values are display labels on the help page. The Url* values are the relative
        /// paths that the Get*Url helpers put into links.
        /// </summary>
        internal const string TitleHelpQuery = "help";
        internal const string TitleDrivesQuery = "drives";
        internal const string TitleFilesQuery = "files";
        internal const string TitleFileQuery = "file";
        internal const string TitleExecCommand = "execcmd";
        internal const string UrlDrivesQuery = "querydrives";
        internal const string UrlFilesQuery = "queryfiles";
        internal const string UrlFileQuery = "queryfile";
        internal const string UrlExecCommand = "execcmd";
        #endregion

        #region -- PROPERTIES ----------------------------------------------------------------------
        /// <summary>
        /// Returns if a non-secure connection is allowed.
        /// </summary>
        public static bool AllowNonSecure
        {
            // True for NonSecure and Both. Only Secure turns off the plain endpoints and the plain
            // metadata page.
            get { return _connectivityMode != ConnectivityMode.Secure; }
        }

        /// <summary>
        /// Returns if a secure connection is allowed.
        /// </summary>
        public static bool AllowSecure
        {
            // True for Secure and Both. StartHost can change this to false at runtime when it
            // falls back to non-secure mode.
            get { return _connectivityMode != ConnectivityMode.NonSecure; }
        }

        /// <summary>
        /// The port upon which to listen for requests to the file-system service.
        /// </summary>
        public static int Port
        {
            get { return _port; }
        }

        /// <summary>
        /// The port upon which to listen for streaming requests to the file-system service.
        /// </summary>
        public static int PortStream
        {
            get { return _portStream; }
        }

        /// <summary>
        /// The port upon which to listen for web requests to the file-system service.
        /// </summary>
        public static int PortWeb
        {
            get { return _portWeb; }
        }

        /// <summary>
        /// The max-# of bytes allowed in a received message.
        /// </summary>
        public static int MaxReceivedMessageSize
        {
            get { return _maxReceivedMessageSize; }
        }

        /// <summary>
        /// The min-#-of-sec old the "LastWriteTime" of a given file must be to
        /// assume the EOF has been reached w/o needing to do an extra "Refresh" on the "FileInfo" object first.
        /// </summary>
        public static int MinAgeSecOfLastWriteTimeToAssumeEndOfFile
        {
            // This returns the configured number of seconds, not a limits object. It defaults to
            // 60 and is kept within 30 to 600.
            get { return _minAgeSecOfLastWriteTimeToAssumeEndOfFileLimits; }
        }

        /// <summary>
        /// The min-#-of-seconds to wait before retrying the WCF call, if the current connection-state isn't currently using WCF.
        /// </summary>
        public static int MinWaitForWcfRetrySec
        {
            get { return _minWaitForWcfRetrySec; }
        }

        /// <summary>
        /// The max-#-of-bytes to read/write per call.
        /// </summary>
        public static int MaxChunkSize
        {
            get { return _maxChunkSize; }
        }

        /// <summary>
        /// The max-#-of-directories returned for a file-search call.
        /// </summary>
        public static int MaxDirectories
        {
            get { return _maxDirectories; }
        }

        /// <summary>
        /// The max-#-of-files returned for a file-search call.
        /// </summary>
        public static int MaxFiles
        {
            get { return _maxFiles; }
        }

        /// <summary>
        /// The reader-quotas' max-array-length (in bytes) when reading 'WcfFileSystemService' request data.
        /// </summary>
        public static int ReaderQuotasMaxArrayLength
        {
            get { return _readerQuotasMaxArrayLength; }
        }

        /// <summary>
        /// The reader-quotas' max "string content length" (in bytes) when reading 'WcfFileSystemService' request data.
        /// </summary>
        public static int ReaderQuotasMaxStringContentLength
        {
            get { return _readerQuotasMaxStringContentLength; }
            // The value is only read when a buffered net-tcp binding is created. Bindings and
            // hosts built earlier keep the old value, and the web-http binding never uses it.
            set { _readerQuotasMaxStringContentLength = value; }
        }

        /// <summary>
        /// Allows custom ability to determine if the IP address is allowed to access this service.
        /// </summary>
        public static RestrictedAddressDelegate RestrictedAddressDelegateObject
        {
            get { return _delRestrictedAccess; }
            // The setter takes the same lock as StartHost and StopHost. The delegate therefore
            // cannot be swapped while a host is open, but it can be set again after StopHost.
            set
            {
                lock (_lockService)
                {
                    // A running host always sees the delegate that was in place when it started.
                    if (_serviceHost == null)
                        _delRestrictedAccess = value;
                    else
                        throw new InvalidOperationException("You cannot set the restricted access delegate after the FileSystemService host has started.");
                }
            }
        }

        /// <summary>
        /// The max-#-of-seconds before any non-streaming WCF channel operation will timeout.
        /// </summary>
        public static int TimeoutSecChannel
        {
            get { return _timeoutSecChannel; }
        }

        /// <summary>
        /// The max-#-of-seconds before any streaming WCF channel operation will timeout.
        /// </summary>
        public static int TimeoutSecChannelStreaming
        {
            get { return _timeoutSecChannelStreaming; }
        }

        /// <summary>
        /// The max-#-of-seconds before any open or close WCF call will timeout.
        /// </summary>
        public static int TimeoutSecOpenClose
        {
            get { return _timeoutSecOpenClose; }
        }

        /// <summary>
        /// The max-#-of-seconds before any receive or send WCF call will timeout.
        /// </summary>
        public static int TimeoutSecReceiveSend
        {
            get { return _timeoutSecReceiveSend; }
        }

        /// <summary>
        /// If true and the WCF call fails, it'll failover to using NetBios.
        /// </summary>
        public static bool UseNetBiosFailover
        {
            get { return _useNetBiosFailover; }
        }

        /// <summary>
        /// If set, secure FSS connections are enabled and the connection fail, it'll automatically re-attempt using a non-secure connection.
        /// </summary>
        public static bool UseSecureFailover
        {
            get { return _useSecureFailover; }
        }

        #endregion

        #region -- FIELDS --------------------------------------------------------------------------
        /// <summary>
        /// Every setting starts at its parameter's default. Bindings and hosts therefore get usable
        /// values even if AddParameters is never called or a value is never set.
        /// </summary>
        private static bool _useNetBiosFailover = ParameterUseNetBiosFailoverDefault;
        private static bool _useSecureFailover = ParameterUseSecureFailoverDefault;
        private static CompressionFormat _streamingCompression = (CompressionFormat)ParameterStreamingCompressionLimits.DefaultInt;
        private static ConnectivityMode _connectivityMode = (ConnectivityMode)ParameterConnectivityModeLimits.DefaultInt;
        private static int _maxBufferPoolSize = ParameterMaxBufferPoolSizeLimits.DefaultInt;
        private static int _maxChunkSize = ParameterMaxChunkSizeLimits.DefaultInt;
        private static int _maxConcurrentSessions = ParameterMaxConcurrentSessionsLimits.DefaultInt;
        private static int _maxDirectories = ParameterMaxDirectoriesLimits.DefaultInt;
        private static int _maxFiles = ParameterMaxFilesLimits.DefaultInt;
        private static int _maxReceivedMessageSize = ParameterMaxReceivedMessageSizeLimits.DefaultInt;
        private static int _minAgeSecOfLastWriteTimeToAssumeEndOfFileLimits = ParameterMinAgeSecOfLastWriteTimeToAssumeEndOfFileLimits.DefaultInt;
        private static int _minWaitForWcfRetrySec = ParameterMinWaitForWcfRetrySecLimits.DefaultInt;
        private static int _port = ParameterPortLimits.DefaultInt;
        private static int _portSecure = ParameterPortSecureLimits.DefaultInt;
        private static int _portStream = ParameterPortStreamLimits.DefaultInt;
        private static int _portWeb = ParameterPortWebLimits.DefaultInt;
        private static int _portWebSecure = ParameterPortWebSecureLimits.DefaultInt;
        private static int _readerQuotasMaxArrayLength = ParameterReaderQuotasMaxArrayLengthLimits.DefaultInt;
        /// <summary>
        /// No config parameter sets this value. Only the ReaderQuotasMaxStringContentLength
        /// property changes it.
        /// </summary>
        private static int _readerQuotasMaxStringContentLength = 65536;
        private static int _timeoutSecOpenClose = ParameterTimeoutSecOpenCloseLimits.DefaultInt;
        private static int _timeoutSecChannel = ParameterTimeoutSecChannelLimits.DefaultInt;
        private static int _timeoutSecChannelStreaming = ParameterTimeoutSecChannelStreamingLimits.DefaultInt;
        private static int _timeoutSecInactivity = ParameterTimeoutSecInactivityLimits.DefaultInt;
        private static int _timeoutSecReceiveSend = ParameterTimeoutSecReceiveSendLimits.DefaultInt;
        private static ILogger _log;
        private static object _lockService = new object();
        private static RestrictedAddressDelegate _delRestrictedAccess;
        private static SecurityMode _clientSecurityMode = (SecurityMode)ParameterClientSecurityModeLimits.DefaultInt;
        private static ServiceHost _serviceHost;
        private static string _certificateNameClient = ParameterCertificateNameClientDefault;
        private static string _certificateNameServer = ParameterCertificateNameServerDefault;
        private static X509CertificateValidationMode _clientCertificateValidationMode = (X509CertificateValidationMode)ParameterClientCertificateValidationModeLimits.DefaultInt;
        /// <summary>
        /// This is set per instance by IsRestrictedMatch and only used to word unauthorized errors
        /// through Address.
        /// </summary>
        private string _address;
        #endregion

        #region -- LOG -----------------------------------------------------------------------------
        /// <summary>
        /// Optional application checks (secure-connection results per machine; 052 copy).
        /// </summary>
        public static IApplicationCheck ApplicationCheck { get; set; }

        /// <summary>
        /// An optional log.
        /// </summary>
        public static ILogger Log
        {
            // When no logger has been assigned, this falls back to the singleton. The result can
            // still be null, so callers check it or use ?. before logging.
            get { return _log ?? Core.Log.LoggerSingleton.Log; }
            set { _log = value; }
        }
        #endregion

        #region -- Address -------------------------------------------------------------------------
        /// <summary>
        /// The current IP address, otherwise '(no address)'.
        /// </summary>
        private string Address
        {
            // "(no address)" appears when IsRestrictedMatch has not resolved an address: there is
            // no delegate, or there is no remote-endpoint property.
            get { return _address ?? NoAddress; }
        }

        /// <summary>
        /// Returned when no '_address' is known.
        /// </summary>
        private const string NoAddress = "(no address)";
        #endregion

        #region -- NetSh Constants -----------------------------------------------------------------
        /// <summary>
        /// The drive letter is left off on purpose. ApplyHostCertificate prefixes the first
        /// character of Environment.SystemDirectory, so "C" plus this gives
        /// "C:\windows\system32\netsh.exe".
        /// </summary>
        private const string NetShExePath = @":\windows\system32\netsh.exe";
        #endregion

        #region -- Constructor ---------------------------------------------------------------------
        /// <summary>
        /// Performs the static initialization.
        /// </summary>
        static WcfFileSystemService()
        {
            // Attempt to get the first local hard-drive...
            DriveInfo[] drives = DriveInfo.GetDrives();
            // This takes the first fixed drive in the order DriveInfo.GetDrives returns them. With
            // no fixed drive, HomeDriveLetter stays '\0'.
            foreach (DriveInfo drive in drives)
            {
                if (drive.DriveType == DriveType.Fixed)
                {
                    // Found it...
                    HomeDriveLetter = drive.Name[0];
                    // Stop at the first match, so later fixed drives never override it.
                    break;
                }
            }
        }
        #endregion

        #region -- METHODS -------------------------------------------------------------------------
        /// <summary>
        /// The single-argument call registers the client set of parameters.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters) { AddParameters(parameters, false); }

        /// <summary>
        /// Registers this service's settings in the container. Each OnSetValue handler writes a
        /// static field, so a new value affects every binding, proxy and host created afterwards,
        /// but not ones that already exist. Host-only: server certificate name, client-certificate
        /// validation mode, max sessions, and the inactivity, open/close and receive/send timeouts.
        /// Client-only: client certificate name and NetBIOS failover. Everything else is registered
        /// for both.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = false)
        {
            ConfigParameter param = null;

            // A host identifies itself with the server certificate and decides how to validate
            // callers' certificates.
            if (isHost)
            {
                // Server-Certificate
                param = new ConfigParameter(ParameterCertificateNameServer, ParameterCertificateNameServerDescription, ParameterCertificateNameServerDefault);
                param.OnSetValue += (sender, e) => _certificateNameServer = ((ConfigParameter)sender).ValueString;
                parameters.Add(param);

                // Client-Certificate-Validation-Mode
                param = new ConfigParameter(ParameterClientCertificateValidationMode, ParameterClientCertificateValidationModeDescription, ParameterClientCertificateValidationModeLimits);
                // The limits keep the value between PeerTrust and PeerOrChainTrust before the
                // cast.
                param.OnSetValue += (sender, e) => _clientCertificateValidationMode = (X509CertificateValidationMode)((ConfigParameter)sender).ValueInt;
                parameters.Add(param);
            }
            else
            {
                // Client-Certificate
                param = new ConfigParameter(ParameterCertificateNameClient, ParameterCertificateNameClientDescription, ParameterCertificateNameClientDefault);
                param.OnSetValue += (sender, e) => _certificateNameClient = ((ConfigParameter)sender).ValueString;
                parameters.Add(param);
            }

            // Client-Security-Mode
            param = new ConfigParameter(ParameterClientSecurityMode, ParameterClientSecurityModeDescription, ParameterClientSecurityModeLimits);
            // This only applies to secure buffered bindings. Non-secure bindings always use
            // SecurityMode.None.
            param.OnSetValue += (sender, e) => _clientSecurityMode = (SecurityMode)((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // Connectivity-Mode
            param = new ConfigParameter(ParameterConnectivityMode, ParameterConnectivityModeDescription, ParameterConnectivityModeLimits);
            // The mode is read again each time a host or proxy is built. Changing it later does
            // not touch endpoints that are already open.
            param.OnSetValue += (sender, e) => _connectivityMode = (ConnectivityMode)((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // The host uses one value for sessions, calls and instances, so clients never register
            // it.
            if (isHost)
            {
                // Max-Concurrent-Sessions
                param = new ConfigParameter(ParameterMaxConcurrentSessions, ParameterMaxConcurrentSessionsDescription, ParameterMaxConcurrentSessionsLimits);
                param.OnSetValue += (sender, e) => _maxConcurrentSessions = ((ConfigParameter)sender).ValueInt;
                parameters.Add(param);
            }

            // Port
            param = new ConfigParameter(ParameterPort, ParameterPortDescription, ParameterPortLimits);
            // This port is used for non-secure buffered net.tcp on both sides, so host and client
            // must agree on it.
            param.OnSetValue += (sender, e) => _port = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // Port-Stream
            param = new ConfigParameter(ParameterPortStream, ParameterPortStreamDescription, ParameterPortStreamLimits);
            // This port carries all streaming traffic, whatever the secure setting is.
            param.OnSetValue += (sender, e) => _portStream = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // Port-Web
            param = new ConfigParameter(ParameterPortWeb, ParameterPortWebDescription, ParameterPortWebLimits);
            param.OnSetValue += (sender, e) => _portWeb = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // Port-Secure
            param = new ConfigParameter(ParameterPortSecure, ParameterPortSecureDescription, ParameterPortSecureLimits);
            param.OnSetValue += (sender, e) => _portSecure = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // Port-Web-Secure
            param = new ConfigParameter(ParameterPortWebSecure, ParameterPortWebSecureDescription, ParameterPortWebSecureLimits);
            param.OnSetValue += (sender, e) => _portWebSecure = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // Max-Buffer-Pool-Size
            param = new ConfigParameter(ParameterMaxBufferPoolSize, ParameterMaxBufferPoolSizeDescription, ParameterMaxBufferPoolSizeLimits);
            param.OnSetValue += (sender, e) => _maxBufferPoolSize = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // Max-Chunk-Size
            param = new ConfigParameter(ParameterMaxChunkSize, ParameterMaxChunkSizeDescription, ParameterMaxChunkSizeLimits);
            // MaxChunkSize sizes the streaming TCP connection buffer and the Upload read buffer.
            // The range is 1 KiB to 32 MiB, with a default of 1 MiB.
            param.OnSetValue += (sender, e) => _maxChunkSize = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // Max-Directories
            param = new ConfigParameter(ParameterMaxDirectories, ParameterMaxDirectoriesDescription, ParameterMaxDirectoriesLimits);
            param.OnSetValue += (sender, e) => _maxDirectories = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // Max-Files
            param = new ConfigParameter(ParameterMaxFiles, ParameterMaxFilesDescription, ParameterMaxFilesLimits);
            param.OnSetValue += (sender, e) => _maxFiles = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // Max-Received-Message-Size
            param = new ConfigParameter(ParameterMaxReceivedMessageSize, ParameterMaxReceivedMessageSizeDescription, ParameterMaxReceivedMessageSizeLimits);
            param.OnSetValue += (sender, e) => _maxReceivedMessageSize = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // Min-Age-Sec-Of-Last-Write-Time-To-Assume-End-Of-File
            param = new ConfigParameter(ParameterMinAgeSecOfLastWriteTimeToAssumeEndOfFile, ParameterMinAgeSecOfLastWriteTimeToAssumeEndOfFileDescription, ParameterMinAgeSecOfLastWriteTimeToAssumeEndOfFileLimits);
            // This is stored in the seconds field that feeds
            // MinAgeSecOfLastWriteTimeToAssumeEndOfFile.
            param.OnSetValue += (sender, e) => _minAgeSecOfLastWriteTimeToAssumeEndOfFileLimits = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // Min-Wait-For-Wcf-Retry-Sec
            param = new ConfigParameter(ParameterMinWaitForWcfRetrySec, ParameterMinWaitForWcfRetrySecDescription, ParameterMinWaitForWcfRetrySecLimits);
            param.OnSetValue += (sender, e) => _minWaitForWcfRetrySec = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // Reader-Quotas-Max-Array-Length
            param = new ConfigParameter(ParameterReaderQuotasMaxArrayLength, ParameterReaderQuotasMaxArrayLengthDescription, ParameterReaderQuotasMaxArrayLengthLimits);
            param.OnSetValue += (sender, e) => _readerQuotasMaxArrayLength = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // Streaming-Compression
            param = new ConfigParameter(ParameterStreamingCompression, ParameterStreamingCompressionDescription, ParameterStreamingCompressionLimits);
            // Host and client build the streaming binding from this same setting. Both sides need
            // the same compression format.
            param.OnSetValue += (sender, e) => _streamingCompression = (CompressionFormat)((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // WCF-Timeout-Sec-Channel
            param = new ConfigParameter(ParameterTimeoutSecChannel, ParameterTimeoutSecChannelDescription, ParameterTimeoutSecChannelLimits);
            param.OnSetValue += (sender, e) => _timeoutSecChannel = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // WCF-Timeout-Sec-Channel-Streaming
            param = new ConfigParameter(ParameterTimeoutSecChannelStreaming, ParameterTimeoutSecChannelStreamingDescription, ParameterTimeoutSecChannelStreamingLimits);
            param.OnSetValue += (sender, e) => _timeoutSecChannelStreaming = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            // Clients never register these timeouts. Client bindings therefore always use the
            // defaults from AssignBindingTimeouts: 20 s open/close, 20 s receive/send, and 300 s
            // inactivity.
            if (isHost)
            {
                // WCF-Timeout-Sec-Inactivity
                param = new ConfigParameter(ParameterTimeoutSecInactivity, ParameterTimeoutSecInactivityDescription, ParameterTimeoutSecInactivityLimits);
                param.OnSetValue += (sender, e) => _timeoutSecInactivity = ((ConfigParameter)sender).ValueInt;
                parameters.Add(param);

                // WCF-Timeout-Sec-Open-Close
                param = new ConfigParameter(ParameterTimeoutSecOpenClose, ParameterTimeoutSecOpenCloseDescription, ParameterTimeoutSecOpenCloseLimits);
                param.OnSetValue += (sender, e) => _timeoutSecOpenClose = ((ConfigParameter)sender).ValueInt;
                parameters.Add(param);

                // WCF-Timeout-Sec-Receive-Send
                param = new ConfigParameter(ParameterTimeoutSecReceiveSend, ParameterTimeoutSecReceiveSendDescription, ParameterTimeoutSecReceiveSendLimits);
                param.OnSetValue += (sender, e) => _timeoutSecReceiveSend = ((ConfigParameter)sender).ValueInt;
                parameters.Add(param);
            }
            else
            {
                // WCF-Failover-To-NetBIOS
                param = new ConfigParameter(ParameterUseNetBiosFailover, ParameterUseNetBiosFailoverDescription, ParameterUseNetBiosFailoverDefault);
                param.OnSetValue += (sender, e) => _useNetBiosFailover = ((ConfigParameter)sender).ValueBool;
                parameters.Add(param);
            }

            // Use-Secure-Failover
            param = new ConfigParameter(ParameterUseSecureFailover, ParameterUseSecureFailoverDescription, ParameterUseSecureFailoverDefault);
            param.OnSetValue += (sender, e) => _useSecureFailover = ((ConfigParameter)sender).ValueBool;
            parameters.Add(param);
        }

        /// <summary>
        /// Returns a "net.tcp" WCF service address of the host, in the format of "net.tcp://HOST:PORT/filesystemservice/tcp".
        /// </summary>
        /// <param name="machineName"></param>
        /// <param name="useStream">If true, the request is for a streaming service call.</param>
        /// <param name="useSecure">If set, the connection is secure.</param>
        /// <returns></returns>
        public static string GetHostAddressNetTcp(string machineName, bool useStream = false, bool useSecure = false) { return GetHostAddress("net.tcp", machineName, false, useStream, useSecure) + (!useStream ? "/tcp" : "/tcps"); }

        /// <summary>
        /// Returns a "http(s)" WCF service address of the FileSystemService.
        /// </summary>
        /// <param name="machineName"></param>
        /// <param name="useSecure">If set, the connection is secure.</param>
        /// <returns></returns>
        public static string GetHostAddressHttp(string machineName, bool useSecure = false) { var secure = useSecure ? "s" : string.Empty; return GetHostAddress("http" + secure, machineName, true, false, useSecure) + "/web" + secure; }

        /// <summary>
        /// Returns a WCF service address of the host, in the format of "net.tcp://HOST:PORT/filesystemservice" or "http://HOST:PORT/filesystemservice".
        /// </summary>
        /// <param name="prefix">The service's prefix, i.e. "net.tcp" or "http".</param>
        /// <param name="machineName"></param>
        /// <param name="webPort">If true, the port used is the web-port..</param>
        /// <param name="useStream">If true, the stream-port is used..</param>
        /// <param name="useSecure">If set, the connection is secure.</param>
        /// <returns></returns>
        public static string GetHostAddress(string prefix, string machineName, bool webPort, bool useStream = false, bool useSecure = false) { return string.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}/filesystemservice", prefix, machineName, webPort ? (useSecure ? _portWebSecure : _portWeb) : (useStream ? _portStream : (useSecure ? _portSecure : _port))); }

        /// <summary>
        /// Create the FileSystemService host.
        /// </summary>
        /// <returns></returns>
        public static ServiceHost CreateServiceHost()
        {
            var baseAddress = new Uri(GetHostAddress("http", "localhost", true));
            var host = new ServiceHost(typeof(WcfFileSystemService), baseAddress);
            ServiceEndpoint endp;

            // Read the mode once, so the endpoint blocks and the metadata flags below all see the
            // same value even if a parameter changes while the host is being built.
            var allowNonSecure = AllowNonSecure;
            var allowSecure = AllowSecure;

            // Non-secure adds three endpoints: buffered net.tcp on Port ("/tcp"), web-http on
            // PortWeb ("/web"), and streaming net.tcp on PortStream ("/tcps"). The streaming
            // endpoint is only hosted in this branch.
            if (allowNonSecure)
            {
                // Add Host Endpoint(s)...
                endp = host.AddServiceEndpoint(typeof(IFileSystemService), CreateNetTcpBindingBuffered(false), new Uri(GetHostAddressNetTcp("localhost", false, false)));
                endp = host.AddServiceEndpoint(typeof(IFileSystemService), CreateWebHttpBinding(false), new Uri(GetHostAddressHttp("localhost", false)));
                // A webHttpBinding endpoint needs WebHttpBehavior before WCF can dispatch
                // URI-template web calls to it.
                endp.Behaviors.Add(new WebHttpBehavior());
                // The "/tcps" suffix marks the streaming path, not a secure one. The streaming
                // binding has no security settings.
                endp = host.AddServiceEndpoint(typeof(IFileSystemServiceStream), CreateNetTcpBindingStreaming(), new Uri(GetHostAddressNetTcp("localhost", true, false)));
            }

            // The && stops ApplyHostCertificate from running when secure mode is off. If the
            // certificate cannot be loaded, the secure endpoints are left out and the plain ones
            // above remain.
            if (allowSecure && ApplyHostCertificate(host))
            {
                // Add Host Endpoint(s)...
                endp = host.AddServiceEndpoint(typeof(IFileSystemService), CreateNetTcpBindingBuffered(true), new Uri(GetHostAddressNetTcp("localhost", false, true)));
                endp = host.AddServiceEndpoint(typeof(IFileSystemService), CreateWebHttpBinding(true), new Uri(GetHostAddressHttp("localhost", true)));
                endp.Behaviors.Add(new WebHttpBehavior());
            }

            ServiceMetadataBehavior smb = new ServiceMetadataBehavior();

            if (allowNonSecure)
                smb.HttpGetEnabled = true;

            // The https metadata flag follows allowSecure alone, even when ApplyHostCertificate
            // failed and no secure endpoint was added.
            if (allowSecure)
            {
                smb.HttpsGetEnabled = true;
                smb.HttpsGetUrl = new Uri(GetHostAddress("https", "localhost", true, false, true));
            }

            host.Description.Behaviors.Add(smb);
            var throttle = new ServiceThrottlingBehavior();
            // One setting caps sessions, calls and instances together. The default is 50, within a
            // range of 10 to 500.
            throttle.MaxConcurrentSessions = _maxConcurrentSessions;
            throttle.MaxConcurrentCalls = _maxConcurrentSessions;
            throttle.MaxConcurrentInstances = _maxConcurrentSessions;
            host.Description.Behaviors.Add(throttle);
            return host;
        }

        /// <summary>
        /// Create a service-proxy.
        /// </summary>
        /// <param name="machineName"></param>
        /// <param name="forceNonSecure">If true, a non-secure connection is forced.</param>
        /// <returns></returns>
        public static IFileSystemService CreateServiceProxy(string machineName, bool forceNonSecure = false)
        {
            // Secure is preferred whenever the mode allows it, so in Both mode the proxy tries
            // secure first.
            var useSecure = !forceNonSecure && AllowSecure;
            var webAddress = GetHostAddressNetTcp(machineName, false, useSecure);
            // The expected DNS identity is the server certificate's subject name, so it must match
            // the name the host loaded its certificate by.
            var webEndpoint = useSecure ? new EndpointAddress(new Uri(webAddress), EndpointIdentity.CreateDnsIdentity(_certificateNameServer)) : new EndpointAddress(webAddress);
            var proxyFactory = new ChannelFactory<IFileSystemService>(CreateNetTcpBindingBuffered(useSecure), webEndpoint);

            // Fall back only when the client certificate cannot be applied and secure failover is
            // enabled. If failover is off, the secure factory is kept without a client
            // certificate.
            if (useSecure && !ApplyClientCertificate(proxyFactory) && _useSecureFailover)
            {
                // Both the address and the binding are rebuilt for the non-secure port, so no part
                // of the secure setup carries over.
                webAddress = GetHostAddressNetTcp(machineName);
                proxyFactory = new ChannelFactory<IFileSystemService>(CreateNetTcpBindingBuffered(false), new EndpointAddress(webAddress));
            }

            var proxy = proxyFactory.CreateChannel();
            var log = Log;

            if (log != null && log.AllowDebug)
                log.Debug("{0}.{1} ({2})", ClassName, "CreateServiceProxy", webAddress);

            return proxy;
        }

        /// <summary>
        /// Create a service-proxy.
        /// </summary>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public static IFileSystemServiceStream CreateServiceProxyStream(string machineName)
        {
            var streamAddress = GetHostAddressNetTcp(machineName, true);
            var streamFactory = new ChannelFactory<IFileSystemServiceStream>(CreateNetTcpBindingStreaming(), new EndpointAddress(streamAddress));
            var proxy = streamFactory.CreateChannel();
            var log = Log;

            if (log != null && log.AllowDebug)
                log.Debug("{0}.{1} ({2})", ClassName, "CreateServiceProxyStream", streamAddress);

            return proxy;
        }

        /// <summary>
        /// Performs some validation on the given path and returns a potentially decorated value.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string ValidatePath(string path)
        {
            // A null path throws, while an empty string is returned unchanged.
            if (path == null)
                throw new ArgumentNullException("path");

            string p = path;
            int l = path.Length;

            if (0 < l)
            {
                if (path[0].Equals('\\') || path[0].Equals('/'))
                {
                    p = Path.Combine(FileUtility.RootDrive, path);
                }
                else
                {
                    // A bare "X:" on Windows gets a trailing backslash, so "D:" becomes "D:\". The
                    // length-2 test keeps "D:\logs" unchanged.
                    if (1 < l && path[1].Equals(':') && 2 == l && !OsDetectionUtility.IsUnix)
                        p = path + "\\";
                    else if (1 == l && !OsDetectionUtility.IsUnix)
                        p = path + ":\\";
                }
            }

            return p;
        }

        /// <summary>
        /// Start the host.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if already in progress.</exception>
        public static void StartHost()
        {
            // Serializes start, stop and the restricted-access delegate setter on one lock.
            lock (_lockService)
            {
                var log = Log;

                if (_serviceHost == null)
                {
                    // StartHostPrivate leaves _serviceHost null on failure, which is what allows
                    // the retry below.
                    if (!StartHostPrivate(log))
                    {
                        if (AllowSecure && _useSecureFailover)
                        {
                            if (log != null)
                                log.Warn(String.Format("{0}.{1} - Failover to non-secure mode", ClassName, "StartHost"));

                            // Switching to non-secure is process-wide and permanent until the
                            // parameter is set again. Proxies created afterwards in this process
                            // also stop using secure connections.
                            _connectivityMode = ConnectivityMode.NonSecure;
                            // The result of the retry is not checked. If it also fails,
                            // _serviceHost stays null and StartHost can be called again.
                            StartHostPrivate(log);
                        }
                    }
                }
                else
                    throw new InvalidOperationException("The 'WcfFileSystemService' host has already started.");
            }
        }

        /// <summary>
        /// Start the host.
        /// </summary>
        private static bool StartHostPrivate(ILogger log)
        {
            try
            {
                // The host is assigned before Open so the catch can clear it when Open throws.
                _serviceHost = CreateServiceHost();
                _serviceHost.Open();

                if (log != null)
                {
                    var sb = new StringBuilder();
                    var endpoints = _serviceHost.Description.Endpoints;

                    foreach (var endpoint in endpoints)
                    {
                        if (0 < sb.Length)
                            sb.Append(", ");

                        // Collects every endpoint address into one comma-separated log line.
                        sb.Append(endpoint.Address);
                    }

                    // Final debug...
                    log.Info("{0}.{1} ({2})", ClassName, "StartHost", sb);
                }
            }
            catch (Exception e)
            {
                _serviceHost = null;

                if (log != null)
                    log.Exception(e);
            }

            // True only when CreateServiceHost and Open both completed.
            return _serviceHost != null;
        }

        /// <summary>
        /// Stop the host.
        /// </summary>
        public static void StopHost()
        {
            lock (_lockService)
            {
                if (_serviceHost != null)
                {
                    try
                    {
                        // Close can throw on a faulted host. The finally block clears the field
                        // either way, so StartHost can run again.
                        _serviceHost.Close();
                        Log?.Info("{0}.{1}", ClassName, "StopHost");
                    }
                    catch (Exception e)
                    {
                        Log?.Exception(e);
                    }
                    finally
                    {
                        // NULLify...
                        _serviceHost = null;
                    }
                }
            }
        }

        /// <summary>
        /// Return a URL to the 'QueryHelp' web-method.
        /// </summary>
        /// <returns></returns>
        public static string GetQueryHelpUrl()
        {
            // Relative links resolve against the page that serves them, so the help page works on
            // any host and port.
            return String.Format(CultureInfo.InvariantCulture, "./{0}", "query?");
        }

        /// <summary>
        /// Return a URL to the 'GetDrives' web-method.
        /// </summary>
        /// <returns></returns>
        public static string GetQueryDrivesUrl(char letter)
        {
            // The letter goes in unencoded. '0' asks for all hard drives, for example
            // "./querydrives?letter=C".
            return String.Format(CultureInfo.InvariantCulture, "./{0}?letter={1}", UrlDrivesQuery, letter);
        }

        /// <summary>
        /// Return a URL to the 'GetFiles' web-method.
        /// </summary>
        /// <returns></returns>
        public static string GetQueryFilesUrl(string path, string pattern, DateTime utcTimestampSince, int maxFiles, int maxDirectories)
        {
            // Path and pattern are inserted as given, and a null pattern becomes empty.
            // DateTime.MinValue is written as "0"; any other time is written as ISO 8601.
            return String.Format(CultureInfo.InvariantCulture, "./{0}?path={1}&pattern={2}&timestamp={3}&filemax={4}&dirmax={5}", UrlFilesQuery, path, pattern ?? "", utcTimestampSince.Equals(DateTime.MinValue) ? "0" : DateTimeUtility.GetString(utcTimestampSince, DateTimeUtility.Format.ISO8601), maxFiles, maxDirectories);
        }

        /// <summary>
        /// Return a URL to the 'GetFile' web-method.
        /// </summary>
        /// <returns></returns>
        public static string GetQueryFileUrl(string file, int bytesToRead, long filePositionToStart, bool overrideHtml = false)
        {
            // The bool prints as "True" or "False", for example
            // "./queryfile?file=C:\x.log&bytes=0&position=0&plaintext=False".
            return String.Format(CultureInfo.InvariantCulture, "./{0}?file={1}&bytes={2}&position={3}&plaintext={4}", UrlFileQuery, file, bytesToRead, filePositionToStart, overrideHtml);
        }

        /// <summary>
        /// Return a URL to the 'GetFile' web-method, with a regex filter of the lines (052 copy).
        /// </summary>
        public static string GetQueryFileUrl(string file, int bytesToRead, long filePositionToStart, bool overrideHtml, string regexPattern)
        {
            // This overload always adds "regex=" and an empty "sep=" after the plaintext flag.
            return String.Format(CultureInfo.InvariantCulture, "./{0}?file={1}&bytes={2}&position={3}&plaintext={4}&regex={5}&sep=", UrlFileQuery, file, bytesToRead, filePositionToStart, overrideHtml, regexPattern);
        }

        /// <summary>
        /// Return a URL to the 'ExecCommand' web-method.
        /// </summary>
        /// <returns></returns>
        public static string GetExecCommandUrl(FileSystemCommandType cmd, string parameters)
        {
            // The command goes in as its byte value. Parameters are URL-encoded because
            // ExecCommandSimple later splits them on '|'.
            return String.Format(CultureInfo.InvariantCulture, "./{0}?cmd={1}&parameters={2}", UrlExecCommand, (byte)cmd, HttpUtility.UrlEncode(parameters));
        }

        /// <summary>
        /// Returns the Adler32 check-sum of given data.
        /// </summary>
        /// <param name="data">The data from which to calculate the check-sum.</param>
        /// <returns></returns>
        public static uint CalculateCheckSum(byte[] data)
        {
            // Read calls this on response.Bytes after compression, so the check-sum covers the
            // bytes exactly as sent.
            return CheckSumUtility.CalculateAdler32Optimized(data);
        }

        /// <summary>
        /// Assign the timeouts of the given net-tcp binding.
        /// </summary>
        /// <param name="binding"></param>
        private static void AssignBindingTimeouts(Binding binding)
        {
            // Set timeouts...
            binding.CloseTimeout = new TimeSpan(0, 0, _timeoutSecOpenClose);
            // TimeSpan(0, 0, s) takes whole seconds, so 20 becomes 00:00:20. The streaming binding
            // also takes these values, and TimeoutSecChannelStreaming only reaches its
            // MaxOutputDelay.
            binding.OpenTimeout = new TimeSpan(0, 0, _timeoutSecOpenClose);
            binding.ReceiveTimeout = new TimeSpan(0, 0, _timeoutSecReceiveSend);
            binding.SendTimeout = new TimeSpan(0, 0, _timeoutSecReceiveSend);
        }

        /// <summary>
        /// A helper call to create a buffered net-tcp binding.
        /// </summary>
        /// <returns></returns>
        private static Binding CreateNetTcpBindingBuffered(bool isSecure = false)
        {
            var net = new NetTcpBinding();
            // In buffered mode WCF requires MaxBufferSize to equal MaxReceivedMessageSize. Both
            // come from one setting, with a default of 8 MiB.
            net.MaxBufferSize = _maxReceivedMessageSize;
            net.MaxReceivedMessageSize = _maxReceivedMessageSize;
            // A fresh quotas object replaces the defaults. Only array length and string length are
            // raised; every other quota keeps the WCF default.
            net.ReaderQuotas = new XmlDictionaryReaderQuotas();
            net.ReaderQuotas.MaxArrayLength = _readerQuotasMaxArrayLength;
            net.ReaderQuotas.MaxStringContentLength = _readerQuotasMaxStringContentLength;
            net.TransferMode = TransferMode.Buffered;
            var sec = net.Security;
            var tmode = sec.Transport;

            if (!isSecure)
            {
                // A non-secure binding has no transport security, so no certificate is needed on
                // either side.
                sec.Mode = SecurityMode.None;
            }
            else
            {
                // The secure mode comes from configuration (default Transport), and the client
                // must present a certificate.
                sec.Mode = _clientSecurityMode;
                tmode.ClientCredentialType = TcpClientCredentialType.Certificate;
            }

            AssignBindingTimeouts(net);

            // These values only matter if reliable sessions are enabled. NetTcpBinding leaves them
            // disabled by default.
            var rel = net.ReliableSession;

            if (rel != null)
            {
                rel.Ordered = false;
                rel.InactivityTimeout = new TimeSpan(0, 0, _timeoutSecInactivity);
            }

            return net;
        }

        /// <summary>
        /// A helper call to create a streaming net-tcp binding.
        /// </summary>
        /// <returns></returns>
        private static Binding CreateNetTcpBindingStreaming()
        {
            // See: https://docs.microsoft.com/en-us/dotnet/framework/wcf/feature-details/binary-encoding-compression-support
            var tbinding = new TcpTransportBindingElement();
            // The connection buffer is one chunk in size, with a default of 1 MiB.
            tbinding.ConnectionBufferSize = _maxChunkSize;
            tbinding.MaxOutputDelay = new TimeSpan(0, 0, _timeoutSecChannelStreaming);
            tbinding.MaxBufferPoolSize = _maxBufferPoolSize;
            // Streamed messages have no size cap, so a file transfer is bounded only by the
            // timeouts.
            tbinding.MaxReceivedMessageSize = long.MaxValue;
            tbinding.TransferMode = TransferMode.Streamed;
            var binaryBinding = new BinaryMessageEncodingBindingElement();
            // Compression is negotiated in the binary encoder, so client and host must use the
            // same format or the messages cannot be decoded.
            binaryBinding.CompressionFormat = _streamingCompression;
            // The encoding element comes before the transport element, because a CustomBinding
            // needs the transport element last.
            var cbinding = new CustomBinding(binaryBinding, tbinding);
            cbinding.Name = StreamBindingName;
            AssignBindingTimeouts(cbinding);
            return cbinding;
        }

        /// <summary>
        /// A helper call to create web-http binding.
        /// </summary>
        /// <returns></returns>
        private static Binding CreateWebHttpBinding(bool isSecure = false)
        {
            var http = new WebHttpBinding();
            http.MaxBufferSize = _maxReceivedMessageSize;
            http.MaxReceivedMessageSize = _maxReceivedMessageSize;
            http.ReaderQuotas.MaxArrayLength = _readerQuotasMaxArrayLength;
            http.TransferMode = TransferMode.Streamed;
            // Transport security switches the endpoint to https and needs the certificate that
            // ApplyHostCertificate registers for the secure web port.
            http.Security.Mode = isSecure ? WebHttpSecurityMode.Transport : WebHttpSecurityMode.None;
            AssignBindingTimeouts(http);
            return http;
        }

        /// <summary>
        /// Attempt to assign the host's certificate.
        /// </summary>
        /// <param name="host"></param>
        private static bool ApplyHostCertificate(ServiceHost host)
        {
            // A failure of the netsh steps does not clear this flag. Only a failure to load or
            // configure the certificate does.
            bool success = true;
            var logger = Core.Log.LoggerSingleton.Log;

            try
            {
                // Looks the certificate up by subject name in LocalMachine\My. A throw here makes
                // the method return false, and the secure endpoints are skipped.
                host.Credentials.ServiceCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectName, _certificateNameServer);
                host.Credentials.ClientCertificate.Authentication.CertificateValidationMode = _clientCertificateValidationMode;

                // Attempt to register the host's certificate at the secure web-port...
                FileInfo fi = new FileInfo(Environment.SystemDirectory[0].ToString() + NetShExePath);

                // Without netsh at that path the port binding is not touched, and the method still
                // reports success.
                if (fi.Exists)
                {
                    try
                    {
                        var fullName = fi.FullName;
                        var processName = ClassName + ".ApplyHostCertificate";
                        var appGuid = ProcessUtility.GetGuidFromAssembly(Assembly.GetEntryAssembly());
                        var args = string.Format("http delete sslcert ipport=0.0.0.0:{0}", _portWebSecure);

                        // Execute the delete...
                        ProcessUtility.RunProcess(fullName, args, logger, processName);

                        // Execute the add...
                        args = string.Format("http add sslcert ipport=0.0.0.0:{0} certhash={1} appid={{{2}}} clientcertnegotiation=enable", _portWebSecure, host.Credentials.ServiceCertificate.Certificate.GetCertHashString().ToLowerInvariant(), appGuid);
                        // Errors from either netsh run are only logged as warnings, and the host
                        // still starts its secure endpoints.
                        ProcessUtility.RunProcess(fullName, args, logger, processName);
                    }
                    catch (Exception e)
                    {
                        if (logger != null)
                            logger.Warn(Core.Log.Logger.GetExceptionMessage(e));
                    }
                }
            }
            catch (Exception e)
            {
                success = false;
                if (logger != null)
                    logger.Warn(Core.Log.Logger.GetExceptionMessage(e));
            }

            return success;
        }

        /// <summary>
        /// Attempt to assign the client's certificate.
        /// </summary>
        /// <param name="client"></param>
        private static bool ApplyClientCertificate(ChannelFactory client)
        {
            bool success = true;

            try
            {
                // The client certificate comes from the same LocalMachine\My store, looked up by
                // the configured client subject name.
                client.Credentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectName, _certificateNameClient);
            }
            catch (Exception e)
            {
                success = false;
                ILogger log = Core.Log.LoggerSingleton.Log;

                // The warning is only written when debug logging is allowed, so a failed client
                // certificate is otherwise silent.
                if (log != null && log.AllowDebug)
                    log.Warn(Core.Log.Logger.GetExceptionMessage(e));
            }

            return success;
        }
        #endregion

        #region -- WEB METHODS ---------------------------------------------------------------------

        /// <summary>
        /// Returns an HTML self-service help page.
        /// </summary>
        /// <returns></returns>
        public System.IO.Stream QueryHelp()
        {
            var cxt = WebOperationContext.Current;
            // The content type is set before the access check, so the unauthorized body renders as
            // HTML too.
            cxt.OutgoingResponse.ContentType = "text/html";

            if (!IsRestrictedMatch())
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.Unauthorized;
                return new MemoryStream(Encoding.UTF8.GetBytes(string.Format(CultureInfo.InvariantCulture, "<b>Unauthorized Access ({0})</b>", Address)));
            }

            HtmlWriter html = new HtmlWriter();
            // The sample links use the system drive's letter, so they point at a drive that exists
            // on this machine.
            var drive = Environment.SystemDirectory[0];

            html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(MonitorFormat.Html, TitleHelpQuery, false, HtmlUtility.Anchor(GetQueryHelpUrl(), TitlePrefix)));
            html.Table().Tr().Th("Command").Th("Description").TrEnd();
            // Passing '0' asks for all hard drives.
            html.Tr().Td(HtmlUtility.Anchor(GetQueryDrivesUrl('0'), TitleDrivesQuery)).Td("Queries the machine for one or all (default) hard-drives.").TrEnd();
            // The help text quotes the built-in defaults, not the configured values.
            html.Tr().Td(HtmlUtility.Anchor(GetQueryFilesUrl(drive.ToString() + ":", string.Empty, DateTime.MinValue, 0, 0), TitleFilesQuery)).Td(string.Format(CultureInfo.InvariantCulture, "Queries the machine for a set of files and/or directories in a particular path, given a max-#-of-files (default={0}) and max-#-of-directories (default={1}).", ParameterMaxFilesLimits.DefaultInt, ParameterMaxDirectoriesLimits.DefaultInt)).TrEnd();
            html.Tr().Td(HtmlUtility.Anchor(GetQueryFileUrl(drive.ToString() + @":\boot.ini", 0, 0), TitleFilesQuery)).Td(string.Format(CultureInfo.InvariantCulture, "Queries the machine for a particular file, given a max-#-of-bytes (default={0}) and a starting file-position (default=0).", ParameterMaxChunkSizeLimits.DefaultInt)).TrEnd();
            html.Tr().Td(HtmlUtility.Anchor(GetExecCommandUrl(FileSystemCommandType.None, string.Empty), UrlExecCommand)).Td("Executes a restricted remote command on the given machine, namely:<br/>1 = MsiExec<br/>2 = FinishPendingMsi<br/>3 = StopService<br/>4 = StartService<br/>5 = RestartService<br/>6 = CleanupOldLogFiles").TrEnd();
            html.Tr().Td(HtmlUtility.Anchor(string.Format(@"http://{0}:50080/monitorservice/web/query", cxt.IncomingRequest.UriTemplateMatch.BaseUri.Host), "monitor-service")).Td("This is used for redirecting the user to the 'FileSystemService' service-monitoring UI.").TrEnd();
            html.TableEnd();
            html.BodyEndHtmlEnd();
            return new MemoryStream(Encoding.UTF8.GetBytes(((object)html).ToString()));
        }

        /// <summary>
        /// Returns a simple plain-text drive search request.
        /// </summary>
        /// <param name="letter">The drive-letter to match...if 0, then all HDs are returned.</param>
        public System.IO.Stream GetDrivesSimple(char letter)
        {
            // The access check happens inside GetDrives.
            var request = new DriveSearchRequest(letter);
            var response = GetDrives(request);
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";
            return new MemoryStream(Encoding.UTF8.GetBytes(response.GetMonitorContent(MonitorFormat.Html)));
        }

        /// <summary>
        /// Returns what hard-drives are on the current machine.
        /// </summary>
        public DriveSearchResponse GetDrives(DriveSearchRequest request)
        {
            // Disallowed callers get a response that carries UnauthorizedAccessException instead
            // of a thrown fault.
            if (IsRestrictedMatch())
                return FileSystemUtility.SearchDrives(request);

            return new DriveSearchResponse(new UnauthorizedAccessException(Address), FileSystemConnectionState.None);
        }

        /// <summary>
        /// Returns a simple plain-text file search request.
        /// </summary>
        public System.IO.Stream GetFilesSimple(string path, string pattern, long timestampLastWriteUtc, int maxFiles, int maxDirectories)
        {
            // Default if null...
            if (path == null)
                path = FileUtility.RootDrive;

            // Zero or negative counts fall back to the built-in default of 1000, not the
            // configured MaxFiles or MaxDirectories.
            if (maxFiles <= 0)
                maxFiles = ParameterMaxFilesLimits.DefaultInt;

            if (maxDirectories <= 0)
                maxDirectories = ParameterMaxDirectoriesLimits.DefaultInt;

            var request = new FileSearchRequest(path, pattern, DateTimeUtility.ConvertStringToDateTimeUtc(timestampLastWriteUtc.ToString(CultureInfo.InvariantCulture), false), false, maxFiles, maxDirectories, FileSystemConnectionState.None);
            var response = GetFiles(request);
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";
            return new MemoryStream(Encoding.UTF8.GetBytes(response.GetMonitorContent(MonitorFormat.Html)));
        }

        /// <summary>
        /// Returns the files and directories matching the given search request.
        /// </summary>
        public FileSearchResponse GetFiles(FileSearchRequest request)
        {
            // The response is created before the try block, so a failed access check or bad path
            // still returns the request with the exception attached.
            FileSearchResponse response = new FileSearchResponse();
            response.Request = request;
            string path = null;

            try
            {
                if (!IsRestrictedMatch())
                    throw new UnauthorizedAccessException(Address);

                // ValidatePath throws on a null path, and that exception ends up on the response.
                path = ValidatePath(request.Path);
                response = FileSystemUtility.SearchDirectory(path, request);
            }
            catch (Exception E)
            {
                // Keep the exception and attach to the response...
                response.SetException(E);
            }

            return response;
        }

        /// <summary>
        /// Returns a simple plain-text file-read request.
        /// </summary>
        public System.IO.Stream ReadSimple(string file, int bytes, long positionStart, bool overrideHtml = false)
        {
            // A zero or negative length falls back to the built-in 1 MiB default, not the
            // configured MaxChunkSize.
            if (bytes <= 0)
                bytes = ParameterMaxChunkSizeLimits.DefaultInt;

            // Web reads always go uncompressed.
            var request = new ReadFileChunkRequest(file, positionStart, bytes, false, overrideHtml);
            var response = Read(request);

            WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";
            return new MemoryStream(Encoding.UTF8.GetBytes(response.GetMonitorContent(MonitorFormat.Html)));
        }

        /// <summary>
        /// Reads a chunk of file data.
        /// </summary>
        public ReadFileChunkResponse Read(ReadFileChunkRequest request)
        {
            ReadFileChunkResponse response = new ReadFileChunkResponse();
            response.Request = request;
            bool useComp;
            byte[] bytes, data;
            DateTime utcTimestampReadStart = DateTime.UtcNow;
            int read, read2;
            long avail, endFilePosition;
            FileInfo fi;
            FileStream fs = null;

            // Attempt to use cached version...
            WcfFileCacheJob job = WcfFileCacheJob.Instance;

            try
            {
                if (request == null)
                    throw new ArgumentNullException("request");

                if (!IsRestrictedMatch())
                    throw new UnauthorizedAccessException(Address);

                // When the cache job exists it performs the whole read. The direct file path below
                // only runs without it.
                if (job != null)
                {
                    job.HandleReading(utcTimestampReadStart, request, response);
                }
                else
                {
                    read2 = request.ReadLength;
                    endFilePosition = request.FilePosition;
                    useComp = request.UseCompression;
                    fi = new FileInfo(request.FullName);

                    if (!fi.Exists)
                        throw new FileNotFoundException("File not found.", request.FullName);

                    response.CreationTimeUtc = fi.CreationTimeUtc;
                    response.LastWriteTimeUtc = fi.LastWriteTimeUtc;
                    response.TotalFileSize = fi.Length;

                    // For example, a 1000-byte file read from position 900 with ReadLength 512
                    // gives avail 100, so read2 is cut to 100.
                    avail = fi.Length - endFilePosition;

                    if (0 < avail)
                    {
                        if (avail < (long)read2)
                            read2 = (int)avail;
                    }
                    else
                    {
                        // A position at or past the end returns no bytes and marks the last chunk.
                        read2 = 0;
                        response.IsLastChunk = true;
                    }

                    if (0 < read2)
                    {
                        // Open the file...
                        fs = new FileStream(request.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, read2);
                        bytes = new byte[read2];

                        if (0 < endFilePosition)
                            fs.Seek(endFilePosition, SeekOrigin.Begin);

                        // A single Read may return fewer bytes than requested, and the code below
                        // handles that.
                        read = fs.Read(bytes, 0, read2);

                        if (0 < read)
                        {
                            if (read == bytes.Length)
                            {
                                data = bytes;
                            }
                            else
                            {
                                // Read less-than requested...
                                data = new byte[read];
                                // The data is copied into an array of the exact length, so the
                                // response never carries unread trailing bytes.
                                Array.Copy(bytes, data, read);
                                bytes = null;
                            }

                            // The flow is trim, then compress, then check-sum, so the check-sum
                            // matches the compressed payload.
                            response.Bytes = useComp ? CompressionUtility.Compress(data) : data;
                            response.IsCompressed = useComp;

                            // Include a check-sum...
                            if (request.UseCheckSum)
                                response.CheckSum = CalculateCheckSum(response.Bytes);
                        }

                        // Check if last chunk...
                        if (fi.Length <= fs.Position)
                        {
                            // For files that are less than 'n' seconds old from the current time, refresh the last write time as sometimes it can lag for new 'Created' files...
                            if (response.LastWriteTimeUtc > utcTimestampReadStart.AddSeconds(-_minAgeSecOfLastWriteTimeToAssumeEndOfFileLimits))
                            {
                                // If the last write is newer than N seconds before the read
                                // started (default 60), refresh and test the length again. For
                                // example, with the read starting at 12:00:00, a write time after
                                // 11:59:00 triggers the refresh, and a file that grew in the
                                // meantime is not reported as ended.
                                fi.Refresh();
                                response.IsLastChunk = (fi.Length <= fs.Position);
                            }
                            else
                            {
                                // Older files are trusted to be complete without an extra refresh.
                                response.IsLastChunk = true;
                            }
                        }
                    }
                    else
                    {
                        // This branch is also reached when ReadLength is 0 with data still left.
                        // IsLastChunk then stays false.
                        response.Bytes = null;
                    }
                }
            }
            catch (Exception E)
            {
                // Keep the exception and attach to the response...
                response.SetException(E);
            }
            finally
            {
                // With the cache job, a failed read drops that file from the job's reading set.
                if (job != null)
                {
                    if (!response.IsOk)
                        job.RemoveFromReading(request.FullName);
                }
                else if (fs != null)
                {
                    // A failure while closing is ignored, so it cannot replace the real result of
                    // the read.
                    try { fs.Close(); } catch (Exception) { }
                }
            }

            return response;
        }

        /// <summary>
        /// Writes a chunk of file data.
        /// </summary>
        public WriteFileChunkResponse Write(WriteFileChunkRequest request)
        {
            WriteFileChunkResponse response = new WriteFileChunkResponse();
            bool temp = false;
            byte[] bytes = null;
            FileInfo fi = null;
            FileShare fshare = FileShare.Read;
            FileStream fs = null;
            int len = 0;
            long fpos = 0L;
            string path = null, sFullName = null;

            // Attempt to use cached version...
            WcfFileCacheJob job = WcfFileCacheJob.Instance;

            try
            {
                if (request == null)
                    throw new ArgumentNullException("request");

                if (!IsRestrictedMatch())
                    throw new UnauthorizedAccessException(Address);

                // Validate the check-sum...
                path = request.FullName;
                // path keeps the real destination, and sFullName may get ".tmp" added below.
                sFullName = path;
                fpos = request.FilePosition;

                // The check-sum is checked before anything touches the disk. A throw from it is
                // stored on the response, and nothing is written.
                request.ValidateCheckSum();

                // The skip test only runs for the chunk at position 0. Later chunks of the same
                // file are written whatever this chunk decided.
                if (fpos == 0L)
                {
                    // See if file already exists of same length and timestamp...
                    fi = new FileInfo(sFullName);

                    // A file is skipped only when both its length and its UTC last-write time
                    // match the request.
                    if (fi.Exists && fi.Length == request.TotalFileSize && fi.LastWriteTimeUtc == request.LastWriteTimeUtc)
                        response.Skipped = true;
                }

                if (!response.Skipped)
                {
                    if (job != null)
                    {
                        job.HandleWriting(DateTime.UtcNow, request);
                    }
                    else
                    {
                        temp = request.UseTempExtension;
                        bytes = request.GetBytesDecompressed();
                        len = bytes != null ? bytes.Length : 0;

                        // Use a '.tmp' extension?
                        if (temp)
                        {
                            // Chunks go into "<name>.tmp" opened with no sharing. The real file is
                            // only replaced on the last chunk.
                            sFullName += ".tmp";
                            fshare = FileShare.None;
                        }

                        // (Re)Create the FileInfo object...
                        if (fi == null || !fi.Exists || temp)
                            fi = new FileInfo(sFullName);

                        // Create directory(s) if needed...
                        if (fpos == 0L && !Directory.Exists(fi.DirectoryName))
                            Directory.CreateDirectory(fi.DirectoryName);

                        // Create or open to start appending...
                        fs = new FileStream(sFullName, (fpos == 0L ? FileMode.OpenOrCreate : FileMode.Open), FileAccess.Write, fshare, (0 < len ? len : FileUtility.DefaultBufferSize));

                        // The file is set to its final length up front, which also truncates a
                        // longer existing file. For example, a 5000-byte file receiving
                        // TotalFileSize 3000 becomes 3000 bytes.
                        if (fi.Length != request.TotalFileSize)
                            fs.SetLength(request.TotalFileSize);

                        // Each chunk is written at its own offset, so chunks may arrive in any
                        // order.
                        if (fs.Position != fpos)
                            fs.Seek(fpos, SeekOrigin.Begin);

                        if (0 < len)
                            fs.Write(bytes, 0, len);

                        // The file is closed here, before finally, so the timestamp update and the
                        // copy see the complete file.
                        fs.Close();
                        fs = null;
                    }
                }
            }
            catch (Exception E)
            {
                // Keep the exception and attach to the response...
                response.SetException(E);
            }
            finally
            {
                if (job != null)
                {
                    if (!response.IsOk)
                        job.RemoveFromWriting(request.FullName);
                }
                else
                {
                    if (fs != null)
                    {
                        try { fs.Close(); } catch (Exception) { }
                    }

                    // The final steps run once, on the last chunk, and only if nothing failed or
                    // was skipped.
                    if (!response.Skipped && response.IsOk && request.IsLastChunk)
                    {
                        if (temp)
                        {
                            try
                            {
                                // Update temp...
                                BaseFileSystem.UpdateFileInfoTimestamps(fi, request.CreationTimeUtc, request.LastWriteTimeUtc);

                                // Copy file, overwriting destination...
                                Core.IO.FileUtility.Copy(sFullName, path, true, true);
                            }
                            catch (Exception E)
                            {
                                // Keep the exception and attach to the response...
                                response.SetException(E);
                            }
                        }

                        // A failed copy leaves the response in error, and the destination
                        // timestamps are not touched.
                        if (response.IsOk)
                        {
                            // Finally, update the time-stamp of the file...
                            fi = new FileInfo(path);

                            try
                            {
                                // A timestamp failure is only logged as a warning. The write still
                                // counts as successful.
                                BaseFileSystem.UpdateFileInfoTimestamps(fi, request.CreationTimeUtc, request.LastWriteTimeUtc);
                            }
                            catch (Exception e) { Log?.Exception(e, LoggerOptions.None, LoggerLevel.Warn, null); }
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Begin to download the requested file's contents.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public DownloadFileResponse Download(DownloadFileRequest request)
        {
            DownloadFileResponse response = new DownloadFileResponse();

            long fpos = request.FilePositionStart;
            FileInfo fi;
            FileStream fs = null;
            OperationContext cxt = OperationContext.Current;

            // The returned FileStream must stay open until WCF has sent the body. It is disposed
            // only when the operation completes, and the lambda sees whatever fs holds at that
            // moment.
            cxt.OperationCompleted += (sender, args) =>
            {
                // Close stream...
                try { fs?.Dispose(); } catch (Exception) { }
            };

            try
            {
                if (request == null)
                    throw new ArgumentNullException("request");

                if (!IsRestrictedMatch())
                    throw new UnauthorizedAccessException(Address);

                // Validate the file...
                fi = new FileInfo(request.FullName);

                if (!fi.Exists)
                    throw new FileNotFoundException("File not found.", request.FullName);

                // Open the file...
                fs = new FileStream(request.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, FileUtility.DefaultBufferSize);

                // Move it to the start-position...
                if (0L < fpos)
                    fs.Seek(fpos, SeekOrigin.Begin);

                // Assign some fields...
                response.CreationTimeUtc = fi.CreationTimeUtc;
                response.LastWriteTimeUtc = fi.LastWriteTimeUtc;
                response.TotalFileSize = fi.Length;
                // The response now owns the open stream until OperationCompleted disposes it.
                response.Stream = fs;
            }
            catch (Exception E)
            {
                // Error...
                response.SetException(E);

                // Close stream...
                if (fs != null)
                {
                    // On error the stream is closed now and fs is cleared, so the completion
                    // handler has nothing left to dispose.
                    try { fs.Close(); fs = null; } catch (Exception) { }
                }
            }

            return response;
        }

        /// <summary>
        /// Begin to upload the requested file's contents.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UploadFileResponse Upload(UploadFileRequest request)
        {
            UploadFileResponse response = new UploadFileResponse();

            string path = null, sFullName = null;
            long fpos;
            FileInfo fi = null;
            bool temp = false;
            FileShare fshare = FileShare.Read;
            FileStream fs = null;
            byte[] data = null;
            // The read buffer starts at the configured chunk size and is reduced below for small
            // files.
            int read, rlen = MaxChunkSize;
            Stream stream = null;
            OperationContext cxt = OperationContext.Current;

            // The completion handler only covers a stream still open at the end. The normal path
            // closes and clears fs itself.
            cxt.OperationCompleted += (sender, args) =>
            {
                // Close stream...
                try { fs?.Dispose(); } catch (Exception) { }
            };

            try
            {
                if (request == null)
                    throw new ArgumentNullException("request");

                if (!IsRestrictedMatch())
                    throw new UnauthorizedAccessException(Address);

                // Validate the stream...
                stream = request.Stream;

                // A request without a body stream is reported as an error on the response.
                if (stream == null)
                    throw new ArgumentNullException("request.Stream");

                // Remember the full-name of the destination file, usually...
                path = request.FullName;
                sFullName = path;
                fpos = request.FilePosition;

                // As in Write, the same-length and same-timestamp skip test only applies when the
                // upload starts at position 0.
                if (fpos == 0L)
                {
                    // See if file already exists of same length and timestamp...
                    fi = new FileInfo(sFullName);

                    if (fi.Exists && fi.Length == request.TotalFileSize && fi.LastWriteTimeUtc == request.LastWriteTimeUtc)
                        response.Skipped = true;
                }

                if (!response.Skipped)
                {
                    temp = request.UseTempExtension;

                    // Use a '.tmp' extension?
                    if (temp)
                    {
                        // With a temp extension the upload goes to "<name>.tmp" with no sharing
                        // and is copied over the destination when complete.
                        sFullName += ".tmp";
                        fshare = FileShare.None;
                    }

                    // (Re)Create the FileInfo object...
                    if (fi == null || !fi.Exists || temp)
                        fi = new FileInfo(sFullName);

                    // Create directory(s) if needed...
                    if (fpos == 0L && !Directory.Exists(fi.DirectoryName))
                        Directory.CreateDirectory(fi.DirectoryName);

                    // Create or open to start appending...
                    fs = new FileStream(sFullName, (fpos == 0L ? FileMode.OpenOrCreate : FileMode.Open), FileAccess.Write, fshare, FileUtility.DefaultBufferSize);

                    // The file is set to its final length before writing, which truncates a longer
                    // existing file.
                    if (fi.Length != request.TotalFileSize)
                        fs.SetLength(request.TotalFileSize);

                    if (fs.Position != fpos)
                        fs.Seek(fpos, SeekOrigin.Begin);

                    // Handle reading all data in the stream...
                    if (request.TotalFileSize < rlen)
                        rlen = (int)request.TotalFileSize;

                    if (0 < rlen)
                    {
                        data = new byte[rlen];

                        for (; ; )
                        {
                            // The loop reads until the stream returns 0, not until TotalFileSize.
                            // Extra bytes are written past the preset length.
                            read = stream.Read(data, 0, rlen);

                            if (0 >= read)
                                break; // all done!

                            fs.Write(data, 0, read);
                        }
                    }

                    // The file is closed before finally, so the copy and the timestamp update see
                    // all the data.
                    fs.Close();
                    fs = null;
                }
            }
            catch (Exception E)
            {
                // Keep the exception and attach to the response...
                response.SetException(E);
            }
            finally
            {
                if (fs != null)
                {
                    try { fs.Close(); fs = null; } catch (Exception) { }
                }

                // One upload call carries the rest of the file, so the final steps run on every
                // successful, non-skipped upload, with no last-chunk flag.
                if (!response.Skipped && response.IsOk)
                {
                    if (temp)
                    {
                        try
                        {
                            // Update temp...
                            BaseFileSystem.UpdateFileInfoTimestamps(fi, request.CreationTimeUtc, request.LastWriteTimeUtc);

                            // Copy file, overwriting destination...
                            Core.IO.FileUtility.Copy(sFullName, path, true, true);
                        }
                        catch (Exception E)
                        {
                            // Keep the exception and attach to the response...
                            response.SetException(E);
                        }
                    }

                    if (response.IsOk)
                    {
                        // Finally, update the time-stamp of the file...
                        fi = new FileInfo(path);

                        try
                        {
                            // A timestamp failure is only logged. The upload still counts as
                            // successful.
                            BaseFileSystem.UpdateFileInfoTimestamps(fi, request.CreationTimeUtc, request.LastWriteTimeUtc);
                        }
                        catch (Exception e) { Log?.Exception(e, LoggerOptions.None, LoggerLevel.Warn, null); }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Executes a command.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public System.IO.Stream ExecCommandSimple(byte command, string parameters)
        {
            // Parameters are separated by '|', and a null parameter string stays null.
            var prms = parameters?.Split('|');
            var request = new ExecCommandRequest(Environment.MachineName, (FileSystemCommandType)command, prms);
            var response = ExecCommand(request);
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";
            return new MemoryStream(Encoding.UTF8.GetBytes(response.GetMonitorContent(MonitorFormat.Html)));
        }

        /// <summary>
        /// Executes the given command and returns the results.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public ExecCommandResponse ExecCommand(ExecCommandRequest request)
        {
            var job = ExecCommandJob.Instance;
            ExecCommandResponse response;

            try
            {
                // The job check comes before the access check, so an uninitialized job is reported
                // even to callers who would be refused.
                if (job == null)
                    throw new SingletonNotInitializedException("ExecCommandJob");

                if (!IsRestrictedMatch())
                    throw new UnauthorizedAccessException(Address);

                // A true result only means the command was queued. It runs later inside
                // ExecCommandJob.
                if (job.Enqueue(request))
                    response = new ExecCommandResponse(true, request);
                else
                    response = new ExecCommandResponse(false, request);
            }
            catch (Exception E)
            {
                // Return immediately not accepted...
                response = new ExecCommandResponse(E, FileSystemConnectionState.Wcf);
                response.Request = request;
            }

            return response;
        }
        #endregion

        #region -- METHODS -------------------------------------------------------------------------
        /// <summary>
        /// When an unrecognized operation is requested.
        /// </summary>
        public void UnrecognizedMessageHandler(Message msg)
        {
            // Unmatched messages are only logged as warnings. No reply body is produced.
            Log?.Warn("{0}.{1} - {2}", ClassName, "UnrecognizedMessageHandler", msg);
        }
        #endregion

        #region -- Restricted Address Matching -----------------------------------------------------
        /// <summary>
        /// Allows the implementing class to handle the matching algorithm of client-ip-address of allowed monitors.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public delegate bool RestrictedAddressDelegate(string address);

        /// <summary>
        /// Uses a provided callback LAMBDA expression to determine if the given monitor-client's 'ipv4' address is part of the 'allowed' set.
        /// </summary>
        /// <returns></returns>
        private bool IsRestrictedMatch()
        {
            // Callers are allowed by default. Without a delegate, or without a remote-endpoint
            // property, every call passes.
            bool isValid = true;

            if (_delRestrictedAccess != null)
            {
                RemoteEndpointMessageProperty endpoint = OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                // The caller's address is stored on the instance so unauthorized errors can name
                // it. Without a delegate it is never updated.
                _address = endpoint?.Address;

                if (_address != null)
                    isValid = _delRestrictedAccess(_address);
            }

            return isValid;
        }
        #endregion
    }
}
