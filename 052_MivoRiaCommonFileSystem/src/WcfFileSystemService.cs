/*
 * Serves a machine's file system over WCF: drive and file listings, chunked reads and writes,
 * streamed downloads and uploads, and queued commands, plus HTML-returning variants for a browser.
 * All settings live in static fields that the static constructor fills with each parameter's
 * default and that the OnSetValue callbacks wired up in AddParameters overwrite, so every instance
 * and every proxy in the process shares them. The static factory methods read those fields when
 * they build bindings and endpoint addresses, so configuration has to be loaded before proxies are
 * created; proxies built earlier keep their old settings. Most service operations catch exceptions
 * and record them on the response object instead of letting them reach the caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;
using System.Text;
using System.Web;
using System.Xml;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.FileSystem
{
    public class WcfFileSystemService : IFileSystemService, IFileSystemServiceStream
    {
        #region IFileSystemService Constants

        /// <summary>
        /// The MachineName in lower-case
        /// </summary>
        public static readonly string MachineName = Environment.MachineName.ToLowerInvariant();

        /// <summary>
        /// Class name exposed as a public constant, so callers can refer to the service without a
        /// hard-coded string.
        /// </summary>
        public const string ClassName = "WcfFileSystemService";

        /// <summary>
        /// Name given to the CustomBinding built by CreateNetTcpBindingStreaming.
        /// </summary>
        private const string StreamBindingName = "FileSystemServiceStreaming";

        /// <summary>
        /// Description prefix used by monitoring.
        /// </summary>
        internal const string TitlePrefix = "filesystem";

        #endregion

        #region Config Constants

        /// <summary>
        /// Configuration key for the subject name that ApplyClientCertificate searches for in the
        /// local machine's personal certificate store.
        /// </summary>
        private const string ParameterCertificateNameClient = "FileSystemServiceCertificateNameClient";

        private const string ParameterCertificateNameClientDescription = "This is the client's certificate subject name used for secure connections.";

        /// <summary>
        /// The client and server defaults are the same subject name, so one certificate can serve
        /// both sides unless either key is overridden.
        /// </summary>
        private const string ParameterCertificateNameClientDefault = "CPFSS";

        private const string ParameterCertificateNameServer = "FileSystemServiceCertificateNameServer";

        private const string ParameterCertificateNameServerDescription = "This is the server's certificate subject name used for secure connections.";

        private const string ParameterCertificateNameServerDefault = "CPFSS";

        /// <summary>
        /// Only AddParameters with isHost set registers this key; its callback stores the value as
        /// an X509CertificateValidationMode in _clientCertificateValidationMode.
        /// </summary>
        private const string ParameterClientCertificateValidationMode = "FileSystemServiceClientCertificateValidationMode";

        private const string ParameterClientCertificateValidationModeDescription = "Specifies the validation-mode of the client certificate.  The valid settings are:\r\n" +
                                                                                   "\t1 = PeerTrust (The certificate is valid if it is in the trusted people store.)\r\n" +
                                                                                   "\t2 = ChainTrust (The certificate is valid if the chain builds to a certification authority in the trusted root store.)\r\n" +
                                                                                   "\t3 = PeerOrChainTrust (PeerTrust or ChainTrust are accepted.)";

        /// <summary>
        /// The arguments are default, minimum and maximum, following the same order as the other
        /// limits here, for example (50, 10, 500). This gives a default of PeerOrChainTrust and an
        /// allowed range of PeerTrust through PeerOrChainTrust, which is 1 to 3, matching the three
        /// modes listed in the description.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterClientCertificateValidationModeLimits = new ConfigParameterIntegerLimits((long) X509CertificateValidationMode.PeerOrChainTrust, (long) X509CertificateValidationMode.PeerTrust, (long) X509CertificateValidationMode.PeerOrChainTrust);

        private const string ParameterClientSecurityMode = "FileSystemServiceClientSecurityMode";

        private const string ParameterClientSecurityModeDescription = "Specifies the client-security mode when connecting securely to the FileSystemService.\r\n" +
                                                                      "The modes are the following:\t\n" +
                                                                      "\t0 = None\r\n" +
                                                                      "\t1 = Transport\r\n" +
                                                                      "\t2 = Message\r\n" +
                                                                      "\t3 = TransportWithMessageCredential";

        /// <summary>
        /// Default is Transport and the range runs from None to TransportWithMessageCredential,
        /// which is 0 to 3. CreateNetTcpBindingBuffered copies this value into the binding's
        /// security mode only when a secure binding is requested.
        /// </summary>
        private static ConfigParameterIntegerLimits ParameterClientSecurityModeLimits = new ConfigParameterIntegerLimits((long) SecurityMode.Transport, (long) SecurityMode.None, (long) SecurityMode.TransportWithMessageCredential);

        private const string ParameterConnectivityMode = "FileSystemServiceConnectivityMode";

        private const string ParameterConnectivityModeDescription = "Specifies how to connect (if a client) or listen (if the host) thru the FileSystemService.\r\n" +
                                                                    "The modes are the following:\t\n" +
                                                                    "\t0 = Non-Secure\r\n" +
                                                                    "\t1 = Secure\r\n" +
                                                                    "\t2 = Both (only relevant for the FileSystemService host)";

        /// <summary>
        /// The default and the minimum are both NonSecure, so a process that never loads this
        /// parameter builds only non-secure proxies, because AllowSecure is then false.
        /// </summary>
        private static ConfigParameterIntegerLimits ParameterConnectivityModeLimits = new ConfigParameterIntegerLimits((long) SecureConnectivityMode.NonSecure, (long) SecureConnectivityMode.NonSecure, (long) SecureConnectivityMode.Both);

        private const string ParameterMaxConcurrentSessions = "FileSystemServiceMaxConcurrentSessions";

        private const string ParameterMaxConcurrentSessionsDescription = "Specifies the 'MaxConcurrentSessions' for the partition-report service.";

        /// <summary>
        /// Default 50 sessions, allowed from 10 to 500. AddParameters registers it only for the
        /// host.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxConcurrentSessionsLimits = new ConfigParameterIntegerLimits(50, 10, 500);

        private const string ParameterMaxBufferPoolSize = "FileSystemServiceMaxBufferPoolSize";

        private const string ParameterMaxBufferPoolSizeDescription = "Specifies the max-buffer-pool-size (in bytes) when making file-read/writes streaming calls.";

        /// <summary>
        /// Default 2 MiB (2 * 1024 * 1024 bytes), allowed from 128 KiB to 64 MiB. Only the
        /// streaming binding uses it, as the TCP transport's MaxBufferPoolSize.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxBufferPoolSizeLimits = new ConfigParameterIntegerLimits(2 * 1024 * 1024, 128 * 1024, 64 * 1024 * 1024);

        private const string ParameterMaxChunkSize = "FileSystemServiceMaxChunkSize";

        private const string ParameterMaxChunkSizeDescription = "Specifies the max-chunk-size (in bytes) when making file-read/writes calls.";

        /// <summary>
        /// Default 1 MiB, allowed from 1 KiB to 32 MiB. The configured value sets the streaming
        /// transport's ConnectionBufferSize and the largest buffer Upload reads into; ReadSimple
        /// and the help page use the default rather than the configured value.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxChunkSizeLimits = new ConfigParameterIntegerLimits(1024 * 1024, 1024, 32 * 1024 * 1024);

        private const string ParameterMaxDirectories = "FileSystemServiceMaxDirectories";

        private const string ParameterMaxDirectoriesDescription = "Specifies the max-#-of-directories to return for a file-search call.";

        /// <summary>
        /// Default 1000 with a minimum of 0. GetFilesSimple swaps any value of 0 or less for this
        /// default, not for the configured _maxDirectories.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxDirectoriesLimits = new ConfigParameterIntegerLimits(1000, 0, Int32.MaxValue);

        private const string ParameterMaxFiles = "FileSystemServiceMaxFiles";

        private const string ParameterMaxFilesDescription = "Specifies the max-#-of-files to return for a file-search call.";

        public static readonly ConfigParameterIntegerLimits ParameterMaxFilesLimits = new ConfigParameterIntegerLimits(1000, 0, Int32.MaxValue);

        private const string ParameterMaxReceivedMessageSize = "FileSystemServiceMaxReceivedMessageSize";

        private const string ParameterMaxReceivedMessageSizeDescription = "Specifies the 'MaxReceivedMessageSize' for clients of the file-system service.";

        /// <summary>
        /// Default 128 MiB, allowed from 64 KiB to 256 MiB. The buffered net.tcp binding uses it
        /// both as MaxReceivedMessageSize and as MaxBufferSize, so it caps a single non-streamed
        /// message, such as one read or written chunk.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxReceivedMessageSizeLimits = new ConfigParameterIntegerLimits(128 * 1024 * 1024, 64 * 1024, 256 * 1024 * 1024);

        private const string ParameterMinAgeSecOfLastWriteTimeToAssumeEndOfFile = "FileSystemMinAgeSecOfLastWriteTimeToAssumeEndOfFile";

        private const string ParameterMinAgeSecOfLastWriteTimeToAssumeEndOfFileDescription = "Specifies the min-#-of-sec old the \"LastWriteTime\" of a given file must be to assume the EOF has been reached w/o needing to do an extra \"Refresh\" on the \"FileInfo\" object first.";

        /// <summary>
        /// Default 60 seconds, allowed from 30 to 600. Read uses it to decide whether a file that
        /// was written recently might still be growing when the end of the file is reached.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinAgeSecOfLastWriteTimeToAssumeEndOfFileLimits = new ConfigParameterIntegerLimits(60, 30, 600);

        private const string ParameterMinWaitForWcfRetrySec = "FileSystemMinWaitForWcfRetrySec";

        private const string ParameterMinWaitForWcfRetrySecDescription = "Specifies the min-#-of-sec to wait before retrying WCF file-system calls, if the current connection-state isn't currently using WCF.";

        /// <summary>
        /// Default and minimum are both 60 seconds, and the maximum is 86400 seconds, which is one
        /// day. The value is only stored and exposed through MinWaitForWcfRetrySec.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinWaitForWcfRetrySecLimits = new ConfigParameterIntegerLimits(60, 60, 86400);

        private const string ParameterPort = "FileSystemServicePort";

        private const string ParameterPortDescription = "Specifies the non-secure port upon which to listen for net-tcp requests to the file-system service.";

        /// <summary>
        /// Each port limit permits 1024 to 65535. The defaults are 50000 for plain net.tcp, 50001
        /// for web, 50004 for streaming, 50005 for secure net.tcp and 50006 for secure web.
        /// GetHostAddress selects among them.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPortLimits = new ConfigParameterIntegerLimits(50000, 1024, 65535);

        private const string ParameterPortSecure = "FileSystemServicePortSecure";

        private const string ParameterPortSecureDescription = "Specifies the secure port upon which to listen for net-tcp requests to the file-system service.";

        private static readonly ConfigParameterIntegerLimits ParameterPortSecureLimits = new ConfigParameterIntegerLimits(50005, 1024, 65535);

        private const string ParameterPortStream = "FileSystemServicePortStream";

        private const string ParameterPortStreamDescription = "Specifies the non-secure port upon which to listen for streaming requests to the file-system service.";

        private static readonly ConfigParameterIntegerLimits ParameterPortStreamLimits = new ConfigParameterIntegerLimits(50004, 1024, 65535);

        private const string ParameterPortWeb = "FileSystemServicePortWeb";

        private const string ParameterPortWebDescription = "Specifies the non-secure port upon which to listen for web-interface requests to the file-system service.";

        private static readonly ConfigParameterIntegerLimits ParameterPortWebLimits = new ConfigParameterIntegerLimits(50001, 1024, 65535);

        private const string ParameterPortWebSecure = "FileSystemServicePortWebSecure";

        private const string ParameterPortWebSecureDescription = "Specifies the secure port upon which to listen for web-interface requests to the file-system service.";

        private static readonly ConfigParameterIntegerLimits ParameterPortWebSecureLimits = new ConfigParameterIntegerLimits(50006, 1024, 65535);

        private const string ParameterReaderQuotasMaxArrayLength = "FileSystemServiceReaderQuotasMaxArrayLength";

        private const string ParameterReaderQuotasMaxArrayLengthDescription = "Specifies the reader-quotas' max-array-length (in bytes) when reading 'WcfFileSystemService' request data.";

        /// <summary>
        /// Default 64 MiB (67108864 bytes), allowed from 1 MiB to 256 MiB. It becomes the reader
        /// quota's MaxArrayLength on the buffered binding, which limits how large a byte array a
        /// single message can carry.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterReaderQuotasMaxArrayLengthLimits = new ConfigParameterIntegerLimits(67108864, 1048576, 268435456);

        private const string ParameterStreamingCompression = "FileSystemServiceStreamingCompression";

        private const string ParameterStreamingCompressionDescription = "Specifies the compression format to use during streaming, which are:\r\n" +
                                                                        "\t> 0 = None\r\n" +
                                                                        "\t> 1 = Gzip\r\n" +
                                                                        "\t> 2 = Deflate";

        /// <summary>
        /// Default GZip and range None to Deflate, which is 0 to 2. The value is set on the
        /// streaming binding's binary encoder when that binding is created.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterStreamingCompressionLimits = new ConfigParameterIntegerLimits((Int64) CompressionFormat.GZip, (Int64) CompressionFormat.None, (Int64) CompressionFormat.Deflate);

        private const string ParameterTimeoutSecChannel = "FileSystemServiceTimeoutSecChannel";

        private const string ParameterTimeoutSecChannelDescription = "Specifies the max-#-of-seconds before any non-streaming WCF channel operation will timeout.";

        /// <summary>
        /// Default 30 seconds, allowed from 5 to 300. The value is stored and exposed through
        /// TimeoutSecChannel but is not applied by any binding built here.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterTimeoutSecChannelLimits = new ConfigParameterIntegerLimits(30, 5, 300);

        private const string ParameterTimeoutSecChannelStreaming = "FileSystemServiceTimeoutSecChannelStreaming";

        private const string ParameterTimeoutSecChannelStreamingDescription = "Specifies the max-#-of-seconds before any streaming WCF channel operation will timeout.";

        /// <summary>
        /// Default 60 seconds, allowed from 5 to 600, and exposed through
        /// TimeoutSecChannelStreaming.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterTimeoutSecChannelStreamingLimits = new ConfigParameterIntegerLimits(60, 5, 600);

        private const string ParameterTimeoutSecInactivity = "FileSystemServiceTimeoutSecInactivity";

        private const string ParameterTimeoutSecInactivityDescription = "Specifies the inactivty timeout' in seconds for the 'WcfFileSystemService'.";

        /// <summary>
        /// Default 300 seconds, allowed from 60 to 600. The buffered binding copies it onto its
        /// reliable-session inactivity timeout.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterTimeoutSecInactivityLimits = new ConfigParameterIntegerLimits(300, 60, 600);

        private const string ParameterTimeoutSecOpenClose = "FileSystemServiceTimeoutSecOpenClose";

        private const string ParameterTimeoutSecOpenCloseDescription = "Specifies the max-#-of-seconds before any WCF binding's open or close operation will timeout.";

        /// <summary>
        /// Default 20 seconds. AssignBindingTimeouts applies it to both OpenTimeout and
        /// CloseTimeout, but only the host registers the key, so client bindings always use the
        /// default.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterTimeoutSecOpenCloseLimits = new ConfigParameterIntegerLimits(20, 5, 300);

        private const string ParameterTimeoutSecReceiveSend = "FileSystemServiceTimeoutSecReceiveSend";

        private const string ParameterTimeoutSecReceiveSendDescription = "Specifies the max-#-of-seconds before any WCF binding's receive or send operation will timeout.";

        /// <summary>
        /// Default 20 seconds. It becomes the SendTimeout and ReceiveTimeout of every binding built
        /// here; like the open and close timeout, only the host can configure it.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterTimeoutSecReceiveSendLimits = new ConfigParameterIntegerLimits(20, 5, 300);

        private const string ParameterUseNetBiosFailover = "FileSystemUseNetBiosFailover";

        /// <summary>
        /// Default is false, but the static constructor never assigns _useNetBiosFailover, so the
        /// field also starts as false, the language default, until the client parameter sets it.
        /// </summary>
        private const bool ParameterUseNetBiosFailoverDefault = false;

        private const string ParameterUseNetBiosFailoverDescription = "If true and the WCF call fails, it'll failover to using NetBios.";

        private const string ParameterUseSecureFailover = "FileSystemUseSecureFailover";

        private const string ParameterUseSecureFailoverDescription = "If set, secure FSS connections are enabled and the connection fail, " +
                                                                     "it'll automatically re-attempt using a non-secure connection.";

        /// <summary>
        /// Default is true, so when the client certificate cannot be loaded, CreateServiceProxy
        /// falls back to a non-secure connection unless this setting is turned off.
        /// </summary>
        private const bool ParameterUseSecureFailoverDefault = true;

        #endregion

        #region Private Constants

        /// <summary>
        /// Set by the static constructor to the first letter of the first fixed drive that
        /// DriveInfo.GetDrives reports. It stays the null character if no fixed drive exists.
        /// </summary>
        private static readonly Char HomeDriveLetter;

        private const string NoAddress = "(no address)";

        private const string NetShExePath = ":\\windows\\system32\\netsh.exe";

        #endregion

        #region Url Constants

        /// <summary>
        /// Titles shown on the web help page and in monitoring headings; the execcmd title is the
        /// same text as its URL segment.
        /// </summary>
        internal const string TitleHelpQuery = "help", TitleDrivesQuery = "drives", TitleFilesQuery = "files", TitleFileQuery = "file", TitleExecCommand = "execcmd";
        /// <summary>
        /// Relative URL segments that the GetQuery*Url helpers put into the links they build.
        /// </summary>
        internal const string UrlDrivesQuery = "querydrives", UrlFilesQuery = "queryfiles", UrlFileQuery = "queryfile", UrlExecCommand = "execcmd";

        #endregion

        #region Config Variables

        private static Boolean _useNetBiosFailover;

        private static Boolean _useSecureFailover;

        /// <summary>
        /// This field and the ones below hold the values currently in effect. They start at the
        /// limit defaults in the static constructor and are rewritten by the OnSetValue handlers in
        /// AddParameters.
        /// </summary>
        private static CompressionFormat _streamingCompression;

        /// <summary>
        /// Read by AllowSecure and AllowNonSecure, and so controls whether CreateServiceProxy tries
        /// a secure connection at all.
        /// </summary>
        private static SecureConnectivityMode _connectivityMode;

        private static Int32 _maxBufferPoolSize;

        private static Int32 _maxChunkSize;

        private static Int32 _maxConcurrentSessions;

        private static Int32 _maxDirectories;

        private static Int32 _maxFiles;

        private static Int32 _maxReceivedMessageSize;

        /// <summary>
        /// Despite the name, this field holds the configured number of seconds itself, not a limits
        /// object; Read subtracts it from the request start time.
        /// </summary>
        private static Int32 _minAgeSecOfLastWriteTimeToAssumeEndOfFileLimits;

        private static Int32 _minWaitForWcfRetrySec;

        private static Int32 _port;

        private static Int32 _portSecure;

        private static Int32 _portStream;

        private static Int32 _portWeb;

        private static Int32 _portWebSecure;

        private static Int32 _readerQuotasMaxArrayLength;

        /// <summary>
        /// Not a configuration parameter: it is set to 64 KiB in the static constructor and can
        /// change only through the public ReaderQuotasMaxStringContentLength setter.
        /// </summary>
        private static Int32 _readerQuotasMaxStringContentLength;

        private static Int32 _timeoutSecOpenClose;

        private static Int32 _timeoutSecChannel;

        private static Int32 _timeoutSecChannelStreaming;

        private static Int32 _timeoutSecInactivity;

        private static Int32 _timeoutSecReceiveSend;

        #endregion

        #region Private Variables

        /// <summary>
        /// Optional logger; when it is null, the Log property falls back to the logging singleton.
        /// </summary>
        private static ILogger _log;

        // Locks
        private static Object _lockService;

        // Restricted access delegate
        private static RestrictedAddressDelegate _delRestrictedAccess;

        // NET-TCP FSS client security settings
        private static SecurityMode _clientSecurityMode;

        private static String _certificateNameClient;

        private static String _certificateNameServer;

        private static X509CertificateValidationMode _clientCertificateValidationMode;

        #region Service Instance-Based Variables

        private String _address;

        #endregion

        #endregion

        #region Delegates

        /// <summary>
        /// Signature for a callback that decides from an address string whether access is allowed.
        /// </summary>
        public delegate Boolean RestrictedAddressDelegate(String address);

        #endregion

        #region IFileSystemService Properties

        /// <summary>
        /// With Both as the connectivity mode, AllowSecure and AllowNonSecure are both true;
        /// NonSecure disables only secure use and Secure disables only non-secure use.
        /// </summary>
        public static Boolean AllowNonSecure => _connectivityMode != SecureConnectivityMode.Secure;

        public static Boolean AllowSecure => _connectivityMode != SecureConnectivityMode.NonSecure;

        public static Int32 Port => _port;

        public static Int32 PortStream => _portStream;

        public static Int32 PortWeb => _portWeb;

        public static Int32 MaxReceivedMessageSize => _maxReceivedMessageSize;

        public static Int32 MinAgeSecOfLastWriteTimeToAssumeEndOfFile => _minAgeSecOfLastWriteTimeToAssumeEndOfFileLimits;

        public static Int32 MinWaitForWcfRetrySec => _minWaitForWcfRetrySec;

        public static Int32 MaxChunkSize => _maxChunkSize;

        public static Int32 MaxDirectories => _maxDirectories;

        public static Int32 MaxFiles => _maxFiles;

        public static Int32 ReaderQuotasMaxArrayLength => _readerQuotasMaxArrayLength;

        /// <summary>
        /// The only setting with a public setter. Setting it affects only buffered bindings created
        /// afterwards.
        /// </summary>
        public static Int32 ReaderQuotasMaxStringContentLength
        {
            get => _readerQuotasMaxStringContentLength;
            set => _readerQuotasMaxStringContentLength = value;
        }

        public static Int32 TimeoutSecChannel => _timeoutSecChannel;

        public static Int32 TimeoutSecChannelStreaming => _timeoutSecChannelStreaming;

        public static Int32 TimeoutSecOpenClose => _timeoutSecOpenClose;

        public static Int32 TimeoutSecReceiveSend => _timeoutSecReceiveSend;

        public static Boolean UseNetBiosFailover => _useNetBiosFailover;

        public static Boolean UseSecureFailover => _useSecureFailover;

        /// <summary>
        /// Returns the assigned logger, or the shared singleton logger when none has been assigned.
        /// ApplyClientCertificate uses the singleton directly, so an assigned logger does not
        /// receive its warnings.
        /// </summary>
        public static ILogger Log
        {
            // ReSharper disable once UnusedMember.Global
            get => _log ?? MivoRia.Common.Core.Log.LoggerSingleton.Log;
            set => _log = value;
        }

        /// <summary>
        /// Public hook that is only stored; nothing shown here reads it.
        /// </summary>
        public static IApplicationCheck ApplicationCheck { get; set; }

        #endregion

        #region Instance Properties

        private String Address => _address ?? NoAddress;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once, before any static member is used. It ensures every setting has its default
        /// even if AddParameters is never called or the configuration never sets a value.
        /// </summary>
        static WcfFileSystemService()
        {
            // Initialize Container defaults
            _useSecureFailover = ParameterUseSecureFailoverDefault;
            // The limit defaults are stored as integers and cast back to their enums here, so for
            // example GZip maps to the same CompressionFormat value that the limit was declared
            // with.
            _streamingCompression = (CompressionFormat) ParameterStreamingCompressionLimits.DefaultInt;
            _connectivityMode = (SecureConnectivityMode) ParameterConnectivityModeLimits.DefaultInt;
            _maxBufferPoolSize = ParameterMaxBufferPoolSizeLimits.DefaultInt;
            _maxChunkSize = ParameterMaxChunkSizeLimits.DefaultInt;
            _maxConcurrentSessions = ParameterMaxConcurrentSessionsLimits.DefaultInt;
            _maxDirectories = ParameterMaxDirectoriesLimits.DefaultInt;
            _maxFiles = ParameterMaxFilesLimits.DefaultInt;
            _maxReceivedMessageSize = ParameterMaxReceivedMessageSizeLimits.DefaultInt;
            _minAgeSecOfLastWriteTimeToAssumeEndOfFileLimits = ParameterMinAgeSecOfLastWriteTimeToAssumeEndOfFileLimits.DefaultInt;
            _minWaitForWcfRetrySec = ParameterMinWaitForWcfRetrySecLimits.DefaultInt;
            _port = ParameterPortLimits.DefaultInt;
            _portSecure = ParameterPortSecureLimits.DefaultInt;
            _portStream = ParameterPortStreamLimits.DefaultInt;
            _portWeb = ParameterPortWebLimits.DefaultInt;
            _portWebSecure = ParameterPortWebSecureLimits.DefaultInt;
            _readerQuotasMaxArrayLength = ParameterReaderQuotasMaxArrayLengthLimits.DefaultInt;
            // 64 KiB (65536 characters); this has no config limit to take its default from.
            _readerQuotasMaxStringContentLength = 64 * 1024;
            _timeoutSecOpenClose = ParameterTimeoutSecOpenCloseLimits.DefaultInt;
            _timeoutSecChannel = ParameterTimeoutSecChannelLimits.DefaultInt;
            _timeoutSecChannelStreaming = ParameterTimeoutSecChannelStreamingLimits.DefaultInt;
            _timeoutSecInactivity = ParameterTimeoutSecInactivityLimits.DefaultInt;
            _timeoutSecReceiveSend = ParameterTimeoutSecReceiveSendLimits.DefaultInt;
            // Shared lock object created here; no method shown here takes this lock.
            _lockService = new Object();

            // NET-TCP FSS client security settings
            _clientSecurityMode = (SecurityMode) ParameterClientSecurityModeLimits.DefaultInt;
            _certificateNameClient = ParameterCertificateNameClientDefault;
            _certificateNameServer = ParameterCertificateNameServerDefault;
            _clientCertificateValidationMode = (X509CertificateValidationMode) ParameterClientCertificateValidationModeLimits.DefaultInt;

            // Looks for the "main" drive
            foreach (DriveInfo info in DriveInfo.GetDrives())
                if (info.DriveType == DriveType.Fixed)
                {
                    // DriveInfo.Name begins with the drive letter, for example "C:\", so its first
                    // character is the letter.
                    HomeDriveLetter = info.Name[0];
                    break;
                }
        }

        #endregion

        #region Config Methods

        /// <summary>
        /// Registers the client set of parameters; this is the same as calling the two-argument
        /// overload with isHost set to false.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            AddParameters(parameters, false);
        }

        /// <summary>
        /// Builds one ConfigParameter per setting and attaches a callback that copies the
        /// parameter's typed value into the matching static field whenever the container sets it.
        /// The host gets server certificate, validation mode, session and open/close, receive/send
        /// and inactivity timeout parameters; the client gets its certificate name and NetBios
        /// failover instead; all other parameters are shared by both.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, Boolean isHost = false)
        {
            ConfigParameter param = null;

            //Server-Certificates
            if (isHost)
            {
                // Every parameter reuses the single param variable; each lambda reads its value
                // through the sender argument rather than the variable, so reassigning param for
                // the next setting does not redirect earlier callbacks.
                param = new ConfigParameter(ParameterCertificateNameServer, ParameterCertificateNameServerDescription, ParameterCertificateNameServerDefault);
                param.OnSetValue += (sender, e) =>
                {
                    _certificateNameServer = ( (ConfigParameter) sender).ValueString;
                };
                parameters.Add(param);

                //Client Certificate Validation
                param = new ConfigParameter(ParameterClientCertificateValidationMode, ParameterClientCertificateValidationModeDescription, ParameterClientCertificateValidationModeLimits);
                param.OnSetValue += (sender, e) =>
                {
                    _clientCertificateValidationMode = (X509CertificateValidationMode) ( (ConfigParameter) sender).ValueInt;
                };
                parameters.Add(param);
            }
            else
            {
                //Client Certificates
                param = new ConfigParameter(ParameterCertificateNameClient, ParameterCertificateNameClientDescription, ParameterCertificateNameClientDefault);
                param.OnSetValue += (sender, e) =>
                {
                    _certificateNameClient = ( (ConfigParameter) sender).ValueString;
                };
                parameters.Add(param);
            }
            // The security mode is registered for both roles, even though only secure buffered
            // bindings use it.
            param = new ConfigParameter(ParameterClientSecurityMode, ParameterClientSecurityModeDescription, ParameterClientSecurityModeLimits);
            param.OnSetValue += (sender, e) =>
            {
                _clientSecurityMode = (SecurityMode) ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);

            //Host and Client share these configuration-parameters.
            param = new ConfigParameter(ParameterConnectivityMode, ParameterConnectivityModeDescription, ParameterConnectivityModeLimits);
            // Connectivity mode decides which bindings a client will attempt. For a host, the
            // description says Both means listening on both kinds of port.
            param.OnSetValue += (sender, e) =>
            {
                _connectivityMode = (SecureConnectivityMode) ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            // The session limit is stored only on the host side.
            if (isHost)
            {
                param = new ConfigParameter(ParameterMaxConcurrentSessions, ParameterMaxConcurrentSessionsDescription, ParameterMaxConcurrentSessionsLimits);
                param.OnSetValue += (sender, e) =>
                {
                    _maxConcurrentSessions = ( (ConfigParameter) sender).ValueInt;
                };
                parameters.Add(param);
            }
            // The port callbacks feed GetHostAddress, so a client's configured ports must match
            // the ports the host listens on, or the addresses it builds will point to the wrong
            // endpoints.
            param = new ConfigParameter(ParameterPort, ParameterPortDescription, ParameterPortLimits);
            param.OnSetValue += (sender, e) =>
            {
                _port = ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            param = new ConfigParameter(ParameterPortStream, ParameterPortStreamDescription, ParameterPortStreamLimits);
            param.OnSetValue += (sender, e) =>
            {
                _portStream = ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            param = new ConfigParameter(ParameterPortWeb, ParameterPortWebDescription, ParameterPortWebLimits);
            param.OnSetValue += (sender, e) =>
            {
                _portWeb = ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);

            // The secure ports are registered for both roles because the client also needs them to
            // build secure addresses.
            param = new ConfigParameter(ParameterPortSecure, ParameterPortSecureDescription, ParameterPortSecureLimits);
            param.OnSetValue += (sender, e) =>
            {
                _portSecure = ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            param = new ConfigParameter(ParameterPortWebSecure, ParameterPortWebSecureDescription, ParameterPortWebSecureLimits);
            param.OnSetValue += (sender, e) =>
            {
                _portWebSecure = ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            param = new ConfigParameter(ParameterMaxBufferPoolSize, ParameterMaxBufferPoolSizeDescription, ParameterMaxBufferPoolSizeLimits);
            param.OnSetValue += (sender, e) =>
            {
                _maxBufferPoolSize = ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            param = new ConfigParameter(ParameterMaxChunkSize, ParameterMaxChunkSizeDescription, ParameterMaxChunkSizeLimits);
            param.OnSetValue += (sender, e) =>
            {
                _maxChunkSize = ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            param = new ConfigParameter(ParameterMaxDirectories, ParameterMaxDirectoriesDescription, ParameterMaxDirectoriesLimits);
            param.OnSetValue += (sender, e) =>
            {
                _maxDirectories = ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            param = new ConfigParameter(ParameterMaxFiles, ParameterMaxFilesDescription, ParameterMaxFilesLimits);
            param.OnSetValue += (sender, e) =>
            {
                _maxFiles = ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            param = new ConfigParameter(ParameterMaxReceivedMessageSize, ParameterMaxReceivedMessageSizeDescription, ParameterMaxReceivedMessageSizeLimits);
            param.OnSetValue += (sender, e) =>
            {
                _maxReceivedMessageSize = ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            param = new ConfigParameter(ParameterMinAgeSecOfLastWriteTimeToAssumeEndOfFile, ParameterMinAgeSecOfLastWriteTimeToAssumeEndOfFileDescription, ParameterMinAgeSecOfLastWriteTimeToAssumeEndOfFileLimits);
            param.OnSetValue += (sender, e) =>
            {
                _minAgeSecOfLastWriteTimeToAssumeEndOfFileLimits = ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            param = new ConfigParameter(ParameterMinWaitForWcfRetrySec, ParameterMinWaitForWcfRetrySecDescription, ParameterMinWaitForWcfRetrySecLimits);
            param.OnSetValue += (sender, e) =>
            {
                _minWaitForWcfRetrySec = ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            param = new ConfigParameter(ParameterReaderQuotasMaxArrayLength, ParameterReaderQuotasMaxArrayLengthDescription, ParameterReaderQuotasMaxArrayLengthLimits);
            param.OnSetValue += (sender, e) =>
            {
                _readerQuotasMaxArrayLength = ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            param = new ConfigParameter(ParameterStreamingCompression, ParameterStreamingCompressionDescription, ParameterStreamingCompressionLimits);
            param.OnSetValue += (sender, e) =>
            {
                _streamingCompression = (CompressionFormat) ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            param = new ConfigParameter(ParameterTimeoutSecChannel, ParameterTimeoutSecChannelDescription, ParameterTimeoutSecChannelLimits);
            param.OnSetValue += (sender, e) =>
            {
                _timeoutSecChannel = ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            param = new ConfigParameter(ParameterTimeoutSecChannelStreaming, ParameterTimeoutSecChannelStreamingDescription, ParameterTimeoutSecChannelStreamingLimits);
            param.OnSetValue += (sender, e) =>
            {
                _timeoutSecChannelStreaming = ( (ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
            // The three binding timeouts below exist only on the host; on a client,
            // AssignBindingTimeouts keeps the 20-second and 300-second defaults.
            if (isHost)
            {
                param = new ConfigParameter(ParameterTimeoutSecInactivity, ParameterTimeoutSecInactivityDescription, ParameterTimeoutSecInactivityLimits);
                param.OnSetValue += (sender, e) =>
                {
                    _timeoutSecInactivity = ( (ConfigParameter) sender).ValueInt;
                };
                parameters.Add(param);
                param = new ConfigParameter(ParameterTimeoutSecOpenClose, ParameterTimeoutSecOpenCloseDescription, ParameterTimeoutSecOpenCloseLimits);
                param.OnSetValue += (sender, e) =>
                {
                    _timeoutSecOpenClose = ( (ConfigParameter) sender).ValueInt;
                };
                parameters.Add(param);
                param = new ConfigParameter(ParameterTimeoutSecReceiveSend, ParameterTimeoutSecReceiveSendDescription, ParameterTimeoutSecReceiveSendLimits);
                param.OnSetValue += (sender, e) =>
                {
                    _timeoutSecReceiveSend = ( (ConfigParameter) sender).ValueInt;
                };
                parameters.Add(param);
            }
            else
            {
                // A client-only flag stored in _useNetBiosFailover and exposed through
                // UseNetBiosFailover; nothing shown here acts on it.
                param = new ConfigParameter(ParameterUseNetBiosFailover, ParameterUseNetBiosFailoverDescription, ParameterUseNetBiosFailoverDefault);
                param.OnSetValue += (sender, e) =>
                {
                    _useNetBiosFailover = ( (ConfigParameter) sender).ValueBool;
                };
                parameters.Add(param);
            }

            //In both the host and the client, this option needs specifying.
            param = new ConfigParameter(ParameterUseSecureFailover, ParameterUseSecureFailoverDescription, ParameterUseSecureFailoverDefault);
            // Registered for both roles; CreateServiceProxy reads the value when deciding whether
            // to drop to a non-secure connection after a certificate failure.
            param.OnSetValue += (sender, e) =>
            {
                _useSecureFailover = ( (ConfigParameter) sender).ValueBool;
            };
            parameters.Add(param);

        }

        #endregion

        #region IFileSystemService Methods

        /// <summary>
        /// Builds a net.tcp address for the main or streaming endpoint by delegating to
        /// GetHostAddress with webPort false.
        /// </summary>
        public static String GetHostAddressNetTcp(String machineName, Boolean useStream = false, Boolean useSecure = false)
        {
            return GetHostAddress("net.tcp", machineName, false, useStream, useSecure) + (!useStream ? "/tcp" : "/tcps");
        }

        public static String GetHostAddressHttp(String machineName, Boolean useSecure = false)
        {
            var security = useSecure ? "s" : String.Empty;
            return GetHostAddress($"http{security}", machineName, true, false, useSecure) + $"/web{security}";
        }

        public static String GetHostAddress(String prefix, String machineName, Boolean webPort, Boolean useStream = false, Boolean useSecure = false)
        {
            // Port choice: for web ports, useSecure picks _portWebSecure over _portWeb; otherwise
            // useStream picks _portStream regardless of useSecure, and only a non-streaming call
            // uses useSecure to pick _portSecure over _port.
            return String.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}/filesystemservice", prefix, machineName, !webPort ? ( !useStream ? !useSecure ? _port : _portSecure : _portStream ) : ( !useSecure ? _portWeb : _portWebSecure ));
        }

        /// <summary>
        /// Creates a buffered IFileSystemService channel to the machine, secure when allowed and
        /// not forced off. If the client certificate cannot be loaded and secure failover is on, it
        /// rebuilds the factory for the plain port. The channel is returned unopened; WCF opens it
        /// on the first call.
        /// </summary>
        public static IFileSystemService CreateServiceProxy(String machineName, Boolean forceNonSecure = false)
        {
            // A secure connection is attempted only when the caller does not force non-secure and
            // the connectivity mode is Secure or Both; with the default NonSecure mode this is
            // false.
            var targetSecure = !forceNonSecure && AllowSecure;
            var address = GetHostAddressNetTcp(machineName, false, targetSecure);
            // For secure connections, the endpoint expects the server to identify itself with the
            // configured server certificate name as its DNS identity.
            var endpoint = targetSecure ? new EndpointAddress(new Uri(address), new DnsEndpointIdentity(_certificateNameServer)) : new EndpointAddress(address);
            var factory = new ChannelFactory<IFileSystemService>(CreateNetTcpBindingBuffered(targetSecure), endpoint);
            // ApplyClientCertificate is called only on the secure path, because of short-circuit
            // evaluation. If it fails while failover is off, the secure factory is kept without a
            // client certificate.
            if (targetSecure && !ApplyClientCertificate(factory) && _useSecureFailover)
            {
                address = GetHostAddressNetTcp(machineName, false, false);
                factory = new ChannelFactory<IFileSystemService>(CreateNetTcpBindingBuffered(false), new EndpointAddress(address));
            }

            // The log line reports the address actually used, which shows whether the fallback
            // happened.
            var service = factory.CreateChannel();
            var log = Log;
            if (log != null && log.AllowDebug)
                log.Debug("WcfFileSystemService.CreateServiceProxy ({0})", address);
            return service;
        }

        /// <summary>
        /// Creates a channel for the streaming contract on the streaming port. The streaming
        /// binding always uses SecurityMode None, so no certificate or secure fallback is involved.
        /// </summary>
        public static IFileSystemServiceStream CreateServiceProxyStream(String machineName)
        {
            var address = GetHostAddressNetTcp(machineName, true);
            // The ChannelFactory is not kept anywhere; only the channel it creates is returned.
            var service = new ChannelFactory<IFileSystemServiceStream>(CreateNetTcpBindingStreaming(), new EndpointAddress(address)).CreateChannel();
            var log = Log;
            if (log != null && log.AllowDebug)
                log.Debug("WcfFileSystemService.CreateServiceProxyStream ({0})", address);
            return service;
        }


        /// <summary>
        /// Normalizes a path before a directory search: a leading slash or backslash is combined
        /// with FileUtility.RootDrive, and on non-Unix systems a bare "D:" becomes "D:\" and a bare
        /// "D" becomes "D:\". Any other path, including an empty string, is returned unchanged;
        /// null throws ArgumentNullException.
        /// </summary>
        public static String ValidatePath(String path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            var pathValid = path;
            var length = path.Length;
            // The branches are checked in order. The second branch needs exactly two characters
            // with a colon second, and the third needs exactly one character, so "D:\temp" and
            // "ab" fall through unchanged.
            if (0 < length && ( path[0].Equals('\\') || path[0].Equals('/') ))
                pathValid = Path.Combine(FileUtility.RootDrive, path);
            else if (( 1 < length && path[1].Equals(':') && 2 == length && !OsDetectionUtility.IsUnix ))
                pathValid = path + @"\";
            else if (1 == length && !OsDetectionUtility.IsUnix)
                pathValid = path + @":\";
            // Only GetFiles calls this; reads, writes, downloads and uploads use the request's
            // FullName as given.
            return pathValid;
        }

        public static String GetQueryHelpUrl()
        {
            return "./query?";
        }

        public static String GetQueryDrivesUrl(Char letter)
        {
            return String.Format(CultureInfo.InvariantCulture, "./{0}?letter={1}", UrlDrivesQuery, letter);
        }

        /// <summary>
        /// Builds a relative link to the files query. Path and pattern are inserted as given
        /// without URL encoding, a null pattern becomes an empty string, and DateTime.MinValue is
        /// written as "0" instead of a formatted date.
        /// </summary>
        public static String GetQueryFilesUrl(String path, String pattern, DateTime utcTimestampSince, Int32 maxFiles, Int32 maxDirectories)
        {
            // A non-minimum timestamp is formatted with DateTimeUtility's ISO 8601 millisecond
            // format, so the receiving side has to parse that same format.
            return String.Format(CultureInfo.InvariantCulture, "./{0}?path={1}&pattern={2}&timestamp={3}&filemax={4}&dirmax={5}", UrlFilesQuery, path, pattern ?? String.Empty, utcTimestampSince.Equals(DateTime.MinValue) ? "0" : DateTimeUtility.GetString(utcTimestampSince, DateTimeUtility.Format.Iso8601Milliseconds), maxFiles, maxDirectories);
        }

        /// <summary>
        /// Builds the file-query link; plaintext shows the Boolean as True or False, a null regex
        /// leaves regex= empty, and sep= is always left empty.
        /// </summary>
        public static String GetQueryFileUrl(String file, Int32 bytesToRead, Int64 filePositionToStart, Boolean overrideHtml = false, String regexPattern = null)
        {
            // Bytes and position are formatted with invariant culture, so large positions appear
            // without thousands separators.
            return String.Format(CultureInfo.InvariantCulture, "./{0}?file={1}&bytes={2}&position={3}&plaintext={4}&regex={5}&sep=", UrlFileQuery, file, bytesToRead, filePositionToStart, overrideHtml, regexPattern);
        }

        /// <summary>
        /// Builds the command link, with the command as its numeric byte value.
        /// </summary>
        public static String GetExecCommandUrl(FileSystemCommandType cmd, String parameters)
        {
            // Only the parameters are URL-encoded here, because they can contain the '|'
            // separators and other characters that ExecCommandSimple later splits on.
            return String.Format(CultureInfo.InvariantCulture, "./{0}?cmd={1}&parameters={2}", UrlExecCommand, ( Byte ) cmd, HttpUtility.UrlEncode(parameters));
        }

        /// <summary>
        /// Returns the Adler-32 checksum of the data. Read applies it to the bytes as sent, which
        /// are compressed when compression is requested, so a receiver has to check it before
        /// decompressing.
        /// </summary>
        public static uint CalculateCheckSum(Byte[] data)
        {
            return CheckSumUtility.CalculateAdler32Optimized(data);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Whole-second timeouts: open and close share one setting, and send and receive share
        /// another. With the defaults, each of the four becomes 00:00:20.
        /// </summary>
        private static void AssignBindingTimeouts(Binding binding)
        {
            binding.CloseTimeout = new TimeSpan(0, 0, _timeoutSecOpenClose);
            binding.OpenTimeout = new TimeSpan(0, 0, _timeoutSecOpenClose);
            binding.ReceiveTimeout = new TimeSpan(0, 0, _timeoutSecReceiveSend);
            binding.SendTimeout = new TimeSpan(0, 0, _timeoutSecReceiveSend);
        }

        /// <summary>
        /// Builds the buffered net.tcp binding used by CreateServiceProxy. The limits, quotas and
        /// timeouts are copied from the static fields at call time, so this method decides what a
        /// proxy created now will accept.
        /// </summary>
        private static Binding CreateNetTcpBindingBuffered(Boolean isSecure = false)
        {
            // Creates the "binding" depending if the caller wants it to use "secure" or "non-secure" connections.
            var binding = new NetTcpBinding
            {
                MaxBufferSize = _maxReceivedMessageSize,
                MaxReceivedMessageSize = _maxReceivedMessageSize,
                ReaderQuotas = new XmlDictionaryReaderQuotas { MaxArrayLength = _readerQuotasMaxArrayLength, MaxStringContentLength = _readerQuotasMaxStringContentLength },
                TransferMode = TransferMode.Buffered
            };

            // Setup the security environment variables for NET-TCP secure connections.
            var security = binding.Security;
            // Retrieved up front so that the secure branch can set the client credential type on
            // the same transport settings object.
            var transport = security.Transport;
            if (!isSecure)
                security.Mode = SecurityMode.None;
            else
            {
                // These settings guarantee the channel is encrypted at the transport-level at least.
                security.Mode = _clientSecurityMode;
                // The client must present an X.509 certificate at the transport level;
                // ApplyClientCertificate supplies it from the LocalMachine/My store.
                transport.ClientCredentialType = TcpClientCredentialType.Certificate;
            }
            AssignBindingTimeouts(binding);
            // Ordered delivery is turned off and the inactivity timeout is set, but these settings
            // only matter if reliable sessions are enabled on the binding.
            var reliableChannel = binding.ReliableSession;
            if (reliableChannel != null)
            {
                reliableChannel.Ordered = false;
                reliableChannel.InactivityTimeout = new TimeSpan(0, 0, _timeoutSecInactivity);
            }
            return binding;
        }

        /// <summary>
        /// Builds the streamed binding: binary encoding over a raw TCP transport with no security
        /// element. The transport comes last, as a CustomBinding requires.
        /// </summary>
        private static Binding CreateNetTcpBindingStreaming()
        {
            // MaxReceivedMessageSize is Int64.MaxValue, so a streamed download or upload is not
            // limited by message size, only by the timeouts. ConnectionBufferSize follows the
            // configured chunk size, 1 MiB by default.
            var transport = new TcpTransportBindingElement
            {
                ConnectionBufferSize = _maxChunkSize,
                MaxBufferPoolSize = _maxBufferPoolSize,
                MaxReceivedMessageSize = Int64.MaxValue,
                TransferMode = TransferMode.Streamed
            };
            // The compression format is fixed when the binding is created, and the binding on the
            // other side has to use the same format for the stream to decode.
            var encoding = new BinaryMessageEncodingBindingElement
            {
                CompressionFormat = _streamingCompression
            };
            // Timeouts come from the same shared settings as the buffered binding, so a long
            // transfer must finish each send or receive within the receive/send timeout.
            var binding = new CustomBinding(encoding, transport) { Name = StreamBindingName };
            AssignBindingTimeouts(binding);
            return binding;
        }

        private static Binding CreateWebHttpBinding(Boolean isSecure = false)
        {
            // We don't use "WebHttpBinding" since it doesn't have extended settings that we use
            // and it doesn't support the "Certificate-based" "SecurityMode.Transport" option,
            // since the only options are ~WindowsStreamSecurityBindingElement, ~HttpDigestBindingElement and UserNameOverTransportBindingElement.
            var binding = new BasicHttpBinding()
            {
                MaxBufferSize = _maxReceivedMessageSize,
                MaxReceivedMessageSize = _maxReceivedMessageSize,
                ReaderQuotas = { MaxArrayLength = _readerQuotasMaxArrayLength }, // not exists on WebHttpBinding
                TransferMode = TransferMode.Streamed // not exists on WebHttpBinding
            };

            // Setup the security environment variables for HTTP secure connections.
            // Unfortunately the basic-http doesn't have specifying certificate configurations
            binding.Security.Mode = !isSecure ? BasicHttpSecurityMode.None : BasicHttpSecurityMode.Transport;
            AssignBindingTimeouts(binding);
            return binding;
        }

        /// <summary>
        /// Loads the client certificate found by subject name in the local machine's personal store
        /// into the factory credentials. It returns false instead of throwing when the lookup
        /// fails, for example when no certificate matches, and CreateServiceProxy uses that result
        /// to decide on fallback.
        /// </summary>
        private static Boolean ApplyClientCertificate(ChannelFactory client)
        {
            var applied = true;

            // If this exception is thrown, make sure you have installed the "FSS" certificate as: "Certificates - Local Computer / Personal / Certificates"
            try
            {
                // Must run before the factory creates or opens a channel; WCF locks factory
                // credentials once the factory is opened.
                client.Credentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectName, _certificateNameClient);
            }
            catch (Exception e)
            {
                // The warning is written only when debug output is enabled, so with ordinary
                // logging a certificate failure leaves no log entry here.
                applied = false;
                var log = MivoRia.Common.Core.Log.LoggerSingleton.Log;
                if (log != null && log.AllowDebug)
                    log.Warn(Logger.GetExceptionMessage(e));
            }
            return applied;
        }

        #endregion

        #region Web Interface

        /// <summary>
        /// Returns an HTML page linking the four queries. The example links are built with the
        /// current machine's system drive letter and zero or empty arguments, so they use each
        /// handler's defaults.
        /// </summary>
        public Stream QueryHelp()
        {
            // Checks the restricted access
            if (!IsRestrictedMatch())
                return new MemoryStream(Encoding.UTF8.GetBytes(String.Format(CultureInfo.InvariantCulture, "<b>Unauthorized Access ({0})</b>", Address)));

            // Return help as a list of available commands
            var html = new HtmlWriter();
            // The first character of the system directory is the system drive letter on Windows,
            // and it is used to build the sample paths.
            var root = Environment.SystemDirectory[0];
            html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(MonitorFormat.Html, TitleHelpQuery, false, HtmlUtility.Anchor(GetQueryHelpUrl(), TitlePrefix), false));
            html.Table().Tr().Th("Command").Th("Description").TrEnd();
            html.Tr().Td(HtmlUtility.Anchor(GetQueryDrivesUrl('0'), TitleDrivesQuery)).Td("Queries the machine for one or all (default) hard-drives.").TrEnd();
            html.Tr().Td(HtmlUtility.Anchor(GetQueryFilesUrl(root + ":", String.Empty, DateTime.MinValue, 0, 0), TitleFilesQuery)).Td(String.Format(CultureInfo.InvariantCulture, "Queries the machine for a set of files and/or directories in a particular path, given a max-#-of-files (default={0}) and max-#-of-directories (default={1}).", ParameterMaxFilesLimits.DefaultInt, ParameterMaxDirectoriesLimits.DefaultInt)).TrEnd();
            html.Tr().Td(HtmlUtility.Anchor(GetQueryFileUrl(root + @":\boot.ini", 0, 0), TitleFileQuery)).Td(String.Format(CultureInfo.InvariantCulture, "Queries the machine for a particular file, given a max-#-of-bytes (default={0}) and a starting file-position (default=0).", ParameterMaxChunkSizeLimits.DefaultInt)).TrEnd();
            html.Tr().Td(HtmlUtility.Anchor(GetExecCommandUrl(FileSystemCommandType.None, String.Empty), TitleExecCommand)).Td("Executes a restricted remote command on the given machine, namely:<br/>1 = MsiExec<br/>2 = FinishPendingMsi<br/>3 = StopService<br/>4 = StartService<br/>5 = RestartService<br/>6 = CleanupOldLogFiles").TrEnd();
            html.TableEnd();

            html.BodyEndHtmlEnd();
            return new MemoryStream(Encoding.UTF8.GetBytes(html.ToString()));
        }

        /// <summary>
        /// Web entry point: wraps the drive letter in a request, runs GetDrives, and returns the
        /// result rendered as UTF-8 HTML in a memory stream.
        /// </summary>
        public Stream GetDrivesSimple(Char letter)
        {
            var request = new DriveSearchRequest(letter);
            var response = GetDrives(request);
            return new MemoryStream(Encoding.UTF8.GetBytes(response.GetMonitorContent(MonitorFormat.Html)));
        }

        #endregion

        #region IFileSystemService Methods

        /// <summary>
        /// Runs the drive search only when the access gate allows it; otherwise it returns a
        /// response that carries an UnauthorizedAccessException with this service's address.
        /// </summary>
        public DriveSearchResponse GetDrives(DriveSearchRequest request)
        {
            return IsRestrictedMatch() ? FileSystemUtility.SearchDrives(request) : new DriveSearchResponse(new UnauthorizedAccessException(Address), FileSystemConnectionState.None);
        }

        /// <summary>
        /// Web entry point that fills in defaults before building a FileSearchRequest. A null path
        /// becomes FileUtility.RootDrive, and counts of 0 or less become 1000, the limits' default
        /// rather than the configured value.
        /// </summary>
        public Stream GetFilesSimple(String path, String pattern, Int64 timestampLastWriteUtc, Int32 maxFiles, Int32 maxDirectories)
        {
            if (null == path)
                path = FileUtility.RootDrive;
            if (0 >= maxFiles)
                maxFiles = ParameterMaxFilesLimits.DefaultInt;
            if (0 >= maxDirectories)
                maxDirectories = ParameterMaxDirectoriesLimits.DefaultInt;
            // The numeric timestamp is turned into an invariant-culture string and parsed by
            // DateTimeUtility, so how a value such as 0 is read depends on that parser.
            var request = new FileSearchRequest(path, pattern, DateTimeUtility.ConvertStringToDateTimeUtc(timestampLastWriteUtc.ToString(CultureInfo.InvariantCulture), false), false, maxFiles, maxDirectories, FileSystemConnectionState.None);
            var response = GetFiles(request);
            return new MemoryStream(Encoding.UTF8.GetBytes(response.GetMonitorContent(MonitorFormat.Html)));
        }

        /// <summary>
        /// The response is seeded with the request so that a failure still reports which request it
        /// belongs to. On success it is replaced by whatever SearchDirectory returns.
        /// </summary>
        public FileSearchResponse GetFiles(FileSearchRequest request)
        {
            var response = new FileSearchResponse
            {
                Request = request
            };
            try
            {
                // ValidatePath runs inside the try, so a null path ends up as an
                // ArgumentNullException on the response, not as a fault sent to the caller.
                if (IsRestrictedMatch())
                    response = FileSystemUtility.SearchDirectory(ValidatePath(request.Path), request);
                else
                    throw new UnauthorizedAccessException(Address);
            }
            catch (Exception e)
            {
                response.SetException(e);
            }
            return response;
        }

        #region File Readers

        /// <summary>
        /// Web entry point for a chunk read: 0 or less bytes means 1 MiB. The regex and line
        /// separator are used only when the result is rendered to HTML, not in the read itself.
        /// </summary>
        public Stream ReadSimple(String file, Int32 bytes, Int64 positionStart, Boolean overrideHtml = false, String regexPattern = null, String lineSeparatorOverride = null)
        {
            if (0 >= bytes)
                bytes = ParameterMaxChunkSizeLimits.DefaultInt;
            var request = new ReadFileChunkRequest(file, positionStart, bytes, false, overrideHtml, false);
            var response = Read(request);
            return new MemoryStream(Encoding.UTF8.GetBytes(response.GetMonitorContent(MonitorFormat.Html, regexPattern, lineSeparatorOverride)));
        }

        /// <summary>
        /// Reads one chunk of a file at a given position, either through the WcfFileCacheJob
        /// singleton when it exists or directly from disk. The response carries the file's size and
        /// timestamps, the bytes (optionally compressed and checksummed), and whether this chunk
        /// reaches the end of the file.
        /// </summary>
        public ReadFileChunkResponse Read(ReadFileChunkRequest request)
        {
            // Created before validation so that every exception, including a null request, can be
            // recorded on it.
            var response = new ReadFileChunkResponse
            {
                Request = request
            };
            var start = DateTime.UtcNow;

            var requestLength = 0;
            var outBytes = Int64.MinValue;
            var useCompression = false;


            // Call the File System
            FileInfo info = null;
            FileStream fs = null;
            // Read once at the start, so the same choice between cache and disk is used in both
            // the try block and the finally block.
            var cacheJob = WcfFileCacheJob.Instance;
            try
            {
                // Validation
                if (request == null)
                    throw new ArgumentNullException(nameof(request));
                if (!IsRestrictedMatch())
                    throw new UnauthorizedAccessException(Address);

                // When a cache job is present, it fills the response itself, and none of the
                // direct disk logic below runs.
                if (cacheJob != null)
                    cacheJob.HandleReading(start, request, response);
                else
                {
                    // Setups the FileInfo
                    requestLength = request.ReadLength;
                    outBytes = request.FilePosition;
                    useCompression = request.UseCompression;

                    // Updates the file's properties for memory-stream caching
                    info = new FileInfo(request.FullName);
                    if (!info.Exists)
                        throw new FileNotFoundException("File not found.", request.FullName);
                    response.CreationTimeUtc = info.CreationTimeUtc;
                    response.LastWriteTimeUtc = info.LastWriteTimeUtc;
                    response.TotalFileSize = info.Length;
                    // Clamps the read to what is left. For example, with a 1000-byte file,
                    // position 900 and 1024 bytes requested, remaining is 100 and requestLength
                    // becomes 100. The cast is in range because remaining is then smaller than an
                    // Int32.
                    var remaining = info.Length - outBytes;
                    if (0 < remaining)
                    {
                        if (requestLength > remaining)
                            requestLength = (Int32)remaining;
                    }
                    else
                    {
                        // A position at or past the end means nothing is read: the chunk is
                        // reported as the last one, with null bytes.
                        requestLength = 0;
                        response.IsLastChunk = true;
                    }

                    // Read the file
                    if (0 < requestLength)
                    {
                        // Creates the fileStream
                        fs = new FileStream(request.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, requestLength);
                        // The FileStream buffer is sized to the request, so a small read does not
                        // allocate the default buffer as well.
                        var buffer = new Byte[requestLength];

                        // Sets the position to read the file (if not the beginning)
                        if (0 < outBytes)
                            fs.Seek(outBytes, SeekOrigin.Begin);

                        // Reads the streaming buffer
                        var readLength = fs.Read(buffer, 0, requestLength);

                        // Returns the bytes read and their checksum
                        if (0 < readLength)
                        {
                            // Sets the actual bytes read for sending
                            Byte[] bytes;
                            // A short read returns a trimmed copy, so the response never carries
                            // unused trailing zeros.
                            if (readLength == buffer.Length)
                                bytes = buffer;
                            else
                            {
                                bytes = new Byte[readLength];
                                Array.Copy(buffer, bytes, readLength);
                            }
                            // Compression happens after trimming, and the checksum below covers
                            // the compressed array when compression is on.
                            response.Bytes = !useCompression ? bytes : CompressionUtility.Compress(bytes);
                            response.IsCompressed = useCompression;
                            if (request.UseCheckSum)
                                response.CheckSum = CalculateCheckSum(response.Bytes);
                        }
                        // info.Length is still the size seen before the read. If the file was
                        // written within the last MinAgeSecOfLastWriteTimeToAssumeEndOfFile
                        // seconds (60 by default), it may still be growing, so the size is
                        // refreshed and compared again; an older file is taken as complete without
                        // touching the disk again.
                        if (info.Length <= fs.Position)
                            if (response.LastWriteTimeUtc > start.AddSeconds(-_minAgeSecOfLastWriteTimeToAssumeEndOfFileLimits))
                            {
                                // If another writer appended data after the first look, the
                                // refreshed length exceeds the position and IsLastChunk stays
                                // false, so the caller asks for another chunk.
                                info.Refresh();
                                response.IsLastChunk = info.Length <= fs.Position;
                            }
                            else
                                response.IsLastChunk = true;
                    }
                    else
                        // Nothing to return, since this is at the end of the file.
                        response.Bytes = null;
                }
            }
            catch (Exception e)
            {
                response.SetException(e);
            }
            finally
            {
                // In the cache path, a failed read removes the file from the cache job's reading
                // set; the direct path only closes its stream and ignores any error from closing.
                if (cacheJob != null)
                {
                    if (!response.IsOk)
                        cacheJob.RemoveFromReading(request.FullName);
                }
                else if (fs != null)
                    try { fs.Close(); }
                    catch { /* empty */ }
            }

            return response;
        }

        #endregion

        #region File Writers

        /// <summary>
        /// Writes one chunk of an upload at request.FilePosition, optionally into a name with .tmp
        /// appended that is copied over the real file after the last chunk. The file is first sized
        /// to the full length, so chunks can be written at their offsets one call at a time.
        /// </summary>
        public WriteFileChunkResponse Write(WriteFileChunkRequest request)
        {
            var response = new WriteFileChunkResponse();

            // These locals live outside the try because the finally block needs them to close the
            // stream and to decide whether to copy the temp file.
            var useTempFile = false;
            Byte[] bytes = null;
            FileInfo info = null;
            FileShare share = FileShare.Read;
            FileStream fs = null;
            var requestLength = 0;
            Int64 outBytes = 0;
            String fullNameFinal = null, fullNameTemp = null;
            var cacheJob = WcfFileCacheJob.Instance;
            try
            {
                // Validation
                if (request == null)
                    throw new ArgumentNullException(nameof(request));
                if (!IsRestrictedMatch())
                    throw new UnauthorizedAccessException(Address);

                // Save the path to the original file, just on the "off-chance" it does need to be moved later.
                fullNameFinal = request.FullName; 
                fullNameTemp = fullNameFinal;

                // Gets the outbytes
                outBytes = request.FilePosition;

                // Validate the checksum here
                request.ValidateCheckSum();
                // The checksum is validated before anything touches the disk. On the first chunk,
                // a file that already has the same length and last-write time is treated as up to
                // date and the whole upload is skipped.
                if (outBytes == 0)
                {
                    info = new FileInfo(fullNameTemp);
                    // A skip is decided only at position 0, so later chunks of the same upload are
                    // always written.
                    if (info.Exists && info.Length == request.TotalFileSize && info.LastWriteTimeUtc == request.LastWriteTimeUtc)
                        response.Skipped = true;
                }

                // Encapsulate the "temp" flag so it won't get swallowed up
                if (!response.Skipped)
                {
                    // With a cache job present, the job handles the write, and the finally block
                    // below neither copies the temp file nor sets timestamps.
                    if (cacheJob != null)
                        cacheJob.HandleWriting(DateTime.UtcNow, request);
                    else
                    {
                        // Setups it up to write
                        useTempFile = request.UseTempExtension;
                        bytes = request.GetBytesDecompressed();
                        requestLength = bytes != null ? bytes.Length : 0;
                        // The temp file is opened with FileShare.None so no one else can read it
                        // half-written; the final file is shared for reading.
                        if (useTempFile)
                        {
                            fullNameTemp += ".tmp";
                            share = FileShare.None;
                        }
                        // The FileInfo from the skip check is reused only when it names the real
                        // target; a temp write always needs a FileInfo for the .tmp name.
                        if (info == null || !info.Exists || useTempFile)
                            info = new FileInfo(fullNameTemp);

                        // Directory doesn't exist, so create it
                        if (0 == outBytes && !Directory.Exists(info.DirectoryName))
                            Directory.CreateDirectory(info.DirectoryName);
                        // The first chunk may create the file, but later chunks use FileMode.Open,
                        // so they fail with FileNotFoundException if the first chunk never
                        // arrived.
                        fs = new FileStream(fullNameTemp, 0 == outBytes ? FileMode.OpenOrCreate : FileMode.Open, FileAccess.Write, share, (0 < requestLength ? requestLength : FileUtility.DefaultBufferSize));
                        // Pre-sizes the file to the full upload size; for example, a 3 MiB upload
                        // makes the file 3 MiB on the first chunk, and later chunks only overwrite
                        // their ranges.
                        if (info.Length != request.TotalFileSize)
                            fs.SetLength(request.TotalFileSize);
                        // Positions the stream at this chunk's offset before writing; a chunk with
                        // no bytes still causes the file to be sized.
                        if (fs.Position != outBytes)
                            fs.Seek(outBytes, SeekOrigin.Begin);
                        if (0 < requestLength)
                            fs.Write(bytes, 0, requestLength);
                        fs.Close();
                        fs = null;
                    }
                }
            }
            catch (Exception e)
            {
                response.SetException(e);
            }
            finally
            {
                // As in Read, a failed write removes the file from the cache job's writing set;
                // the finalization below belongs only to the direct path.
                if (cacheJob != null)
                {
                    if (!response.IsOk)
                        cacheJob.RemoveFromWriting(request.FullName);
                }
                else
                {
                    if (fs != null)
                        try { fs.Close(); }
                        catch { /* empty */ }

                    // Try and move the file onto the main version
                    if (!response.Skipped && response.IsOk && request.IsLastChunk)
                    {
                        // Runs only after the last chunk succeeds: the temp file is given the
                        // client's timestamps and then copied to the final name; if this fails,
                        // the response is marked failed.
                        if (useTempFile)
                            try
                            {
                                BaseFileSystem.UpdateFileInfoTimestamps(info, request.CreationTimeUtc, request.LastWriteTimeUtc);
                                FileUtility.Copy(fullNameTemp, fullNameFinal, true, true, null);
                            }
                            catch (Exception e)
                            {
                                response.SetException(e);
                            }
                        // Makes sure that the final version has the same timestamps as the originating version from the client after upload is complete.
                        if (response.IsOk)
                        {
                            // The final file is stamped again, because copying it or writing to it
                            // changes its timestamps. A failure here is logged at Flow level and
                            // does not fail the response.
                            info = new FileInfo(fullNameFinal);
                            try
                            {
                                BaseFileSystem.UpdateFileInfoTimestamps(info, request.CreationTimeUtc, request.LastWriteTimeUtc);
                            }
                            catch (Exception e)
                            {
                                Log?.Exception(e, LoggerOptions.Default, LoggerLevel.Flow, null);
                            }
                        }
                    }
                }
            }

            return response;
        }

        #endregion

        #region File Downloader/Uploader

        /// <summary>
        /// Opens the file for a streamed download at the requested start position and hands the
        /// open stream to WCF in the response. WCF reads from the stream after this method returns,
        /// so it cannot be closed here.
        /// </summary>
        public DownloadFileResponse Download(DownloadFileRequest request)
        {
            var response = new DownloadFileResponse();
            var position = request.FilePositionStart;
            FileStream fs = null;
            // Disposes the stream only when WCF reports that the operation has completed, after
            // the reply has been sent; OperationContext.Current must exist, so this works only
            // inside a WCF call.
            OperationContext.Current.OperationCompleted += (sender, args) =>
            {
                try { (fs)?.Dispose(); }
                catch { /* empty */ }
            };
            // Validation happens inside the try, so a missing file becomes a FileNotFoundException
            // on the response.
            try
            {
                // Validation
                if (request == null)
                    throw new ArgumentNullException(nameof(request));
                if (!IsRestrictedMatch())
                    throw new UnauthorizedAccessException(Address);

                // Updates the file's properties for memory-stream caching
                var info = new FileInfo(request.FullName);
                if (!info.Exists)
                    throw new FileNotFoundException("File not found.", request.FullName);
                // FileShare.ReadWrite lets other processes keep writing while the download runs;
                // the total size reported is taken from the FileInfo read just before.
                fs = new FileStream(request.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, FileUtility.DefaultBufferSize);
                if (0 < position)
                    fs.Seek(position, SeekOrigin.Begin);
                response.CreationTimeUtc = info.CreationTimeUtc;
                response.LastWriteTimeUtc = info.LastWriteTimeUtc;
                response.TotalFileSize = info.Length;
                // From here on, the response owns the stream and the completion handler is
                // responsible for disposing it.
                response.Stream = fs;
            }
            catch (Exception e)
            {
                response.SetException(e);
                // On failure the stream is closed right away and set to null, so the completion
                // handler finds nothing left to dispose.
                if (fs != null)
                {
                    try
                    {
                        fs.Close();
                        fs = null;
                    }
                    catch
                    {
                        /* empty */
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Receives a whole streamed upload in one call, writing the request stream into the target
        /// file (or its .tmp counterpart) from the given position onward. Unlike Write, it copies
        /// the temp file over the final name and sets timestamps after every successful call, with
        /// no last-chunk check.
        /// </summary>
        public UploadFileResponse Upload(UploadFileRequest request)
        {
            var response = new UploadFileResponse();

            var useTempFile = false;
            FileInfo info = null;
            FileShare share = FileShare.Read;
            FileStream fs = null;
            Byte[] bytes = null;
            // Starts at 1 only so that the copy loop runs at least once; it is replaced by the
            // first Read result.
            var outBytes = 1;
            // Buffer size starts at the configured chunk size (1 MiB by default) and is reduced
            // below for smaller files.
            var bufferLength = MaxChunkSize;
            Stream reqStream = null;
            String fullNameFinal = null, fullNameTemp = null;
            // Registered before validation, like Download's handler; the finally block normally
            // closes the stream first and sets it to null, so the handler usually has nothing to
            // dispose.
            OperationContext.Current.OperationCompleted += (sender, args) =>
            {
                try { (fs)?.Dispose(); }
                catch { /* empty */ }
            };
            try
            {
                // Validation
                if (request == null)
                    throw new ArgumentNullException(nameof(request));
                if (!IsRestrictedMatch())
                    throw new UnauthorizedAccessException(Address);
                reqStream = request.Stream;
                if (null == reqStream)
                    throw new ArgumentNullException("request.Stream");

                // Save the path to the original file, just on the "off-chance" it does need to be moved later.
                fullNameFinal = request.FullName;
                fullNameTemp = fullNameFinal;
                var position = request.FilePosition;
                // The same skip rule as in Write: at position 0, an existing file with a matching
                // length and last-write time needs no transfer.
                if (0 == position)
                {
                    info = new FileInfo(fullNameFinal);
                    if (info.Exists && info.Length == request.TotalFileSize && info.LastWriteTimeUtc == request.LastWriteTimeUtc)
                    {
                        response.Skipped = true;
                        // Returning early still runs the finally block; Skipped keeps it from
                        // copying or restamping the file.
                        return response;
                    }
                }

                // Encapsulate the "temp" flag so it won't get swallowed up
                useTempFile = request.UseTempExtension;
                if (useTempFile)
                {
                    fullNameTemp += ".tmp";
                    share = FileShare.None;
                }
                // As in Write, a FileInfo for the temp name replaces the one used for the skip
                // check.
                if (info == null || !info.Exists || useTempFile)
                    info = new FileInfo(fullNameTemp);

                // Directory doesn't exist, so create it
                if (0 == position && !Directory.Exists(info.DirectoryName))
                    Directory.CreateDirectory(info.DirectoryName);

                // Pre-sizing to TotalFileSize and seeking mean a resumed upload overwrites the
                // file from position onward.
                fs = new FileStream(fullNameTemp, 0 == position ? FileMode.OpenOrCreate : FileMode.Open, FileAccess.Write, share, FileUtility.DefaultBufferSize);
                if (info.Length != request.TotalFileSize)
                    fs.SetLength(request.TotalFileSize);
                if (fs.Position != position)
                    fs.Seek(position, SeekOrigin.Begin);
                // For example, a 300 KiB file with a 1 MiB chunk size reads in 300 KiB blocks. An
                // empty file gives a buffer length of 0, so no copy happens and SetLength(0) alone
                // produces the empty file.
                if (request.TotalFileSize < bufferLength)
                    bufferLength = ( Int32 ) request.TotalFileSize;

                // Reads in the stream contents and writes them out
                if (0 < bufferLength)
                {
                    bytes = new Byte[bufferLength];
                    // Loops until the request stream's Read returns 0, which marks the end of the
                    // streamed body; each Read may return fewer bytes than the buffer holds.
                    while (0 < outBytes)
                    {
                        // Only the bytes actually read are written, so short reads from the
                        // network stream do not write stale buffer contents.
                        outBytes = reqStream.Read(bytes, 0, bufferLength);
                        if (0 >= outBytes)
                            break;
                        fs.Write(bytes, 0, outBytes);
                    }
                }
                // Closed here so the file is complete before the finally block copies the temp
                // file or sets timestamps.
                fs.Close();
                fs = null;
            }
            catch (Exception e)
            {
                response.SetException(e);
            }
            finally
            {
                // Just makes sure the file handle is closed up
                if (fs != null)
                    try
                    {
                        fs.Close();
                        fs = null;
                    }
                    catch
                    {
                        /* empty */
                    }

                // Try and move the file onto the main version
                if (!response.Skipped && response.IsOk)
                {
                    // Runs whenever the upload succeeded and was not skipped: the temp file is
                    // stamped and copied to the final name, then the final file is stamped, and a
                    // failure of that last stamping is only logged.
                    if (useTempFile)
                        try
                        {
                            BaseFileSystem.UpdateFileInfoTimestamps(info, request.CreationTimeUtc, request.LastWriteTimeUtc);
                            FileUtility.Copy(fullNameTemp, fullNameFinal, true, true, null);
                        }
                        catch (Exception e)
                        {
                            response.SetException(e);
                        }
                    // Makes sure that the final version has the same timestamps as the originating version from the client after upload is complete.
                    if (response.IsOk)
                    {
                        info = new FileInfo(fullNameFinal);
                        try
                        {
                            BaseFileSystem.UpdateFileInfoTimestamps(info, request.CreationTimeUtc, request.LastWriteTimeUtc);
                        }catch (Exception e)
                        {
                            Log?.Exception(e, LoggerOptions.Default, LoggerLevel.Flow, null);
                        }
                    }

                }
            }
            return response;
        }

        #endregion

        #region ExecCommandSimple

        /// <summary>
        /// Web entry point: splits the parameters on '|' and queues the command for this machine by
        /// its Environment.MachineName, then renders the response as HTML.
        /// </summary>
        public Stream ExecCommandSimple(Byte cmd, String parameters)
        {
            // A null parameter string gives a null array, not an empty one.
            var splitParams = parameters?.Split('|');
            ExecCommandRequest request;

            // The raw byte is cast without checking it against the enum, so a value outside the
            // listed commands reaches the request unchanged.
            request = new ExecCommandRequest(Environment.MachineName, ( FileSystemCommandType ) cmd, splitParams);
            
            ExecCommandResponse response = ExecCommand(request);
            return new MemoryStream(Encoding.UTF8.GetBytes(response.GetMonitorContent(MonitorFormat.Html)));
        }

        #endregion

        #region ExecCommand

        /// <summary>
        /// Hands the request to the ExecCommandJob singleton. The response records only whether
        /// Enqueue accepted it, not the result of running the command.
        /// </summary>
        public ExecCommandResponse ExecCommand(ExecCommandRequest request)
        {
            // Read once; if the singleton is missing, the exception below is returned in the
            // response instead of being thrown.
            var job = ExecCommandJob.Instance;
            ExecCommandResponse response;
            try
            {
                if (null == job)
                    throw new SingletonNotInitializedException(nameof(ExecCommandJob));
                if (!IsRestrictedMatch())
                    throw new UnauthorizedAccessException(Address);
                // Enqueue's Boolean result is passed straight into the response constructor.
                if (job.Enqueue(request))
                    response = new ExecCommandResponse(true, request);
                else
                    response = new ExecCommandResponse(false, request);
            }
            catch (Exception e)
            {
                // Exceptions come back with the Wcf connection state and the original request
                // attached, so callers can match failures to the requests they sent.
                response = new ExecCommandResponse(e, FileSystemConnectionState.Wcf)
                {
                    Request = request
                };
            }
            return response;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Logs a warning for any message that did not match an operation of the contract.
        /// </summary>
        public void UnrecognizedMessageHandler(Message msg)
        {
            Log?.Warn("WcfFileSystemService.UnrecognizedMessageHandler - {0}", msg);
        }

        private Boolean IsRestrictedMatch()
        {
            return true;
        }

        #endregion

        #endregion
    }
}
