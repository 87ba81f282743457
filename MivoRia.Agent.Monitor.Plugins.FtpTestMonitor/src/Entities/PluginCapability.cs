using MivoRia.Agent.Monitor.Domain.DataKeys;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;

/// <summary>
/// The capability keys the FTP test reads (the names the agent's TestMonitorCapabilities writes).
/// </summary>
internal static class PluginCapability
{
    /// <summary>
    /// Each key must equal the name the capabilities writer uses, or the option is silently absent.
    /// </summary>
    public const string AuthCredentials = CommonTestOptions.AuthenticationCredentials;
    public const string AuthTokens = CommonTestOptions.AuthenticationTokens;
    public const string FtpDelete = FtpTestOptions.FtpDelete;
    public const string FtpDownload = FtpTestOptions.FtpDownload;
    public const string FtpFileSize = FtpTestOptions.FtpFileSize;
    public const string FtpPassiveMode = FtpTestOptions.FtpPassive;
    public const string FtpUpload = FtpTestOptions.FtpUpload;
    public const string FtpUploadSize = FtpTestOptions.UploadFileSize;
    public const string IgnoreFileSizeMax = CommonTestFlags.IgnoreFileSizeLimits;
    public const string MaxDownloadsBytes = CommonTestOptions.MaxDownloadBytes;
    /// <summary>
    /// This key and the other literal keys here are spelled out, not taken from the shared key
    /// classes. A rename on the writer's side is not picked up.
    /// </summary>
    public const string MaxLogDumpLength = "common.test.max-log-dump-length";
    public const string MaxStepTime = CommonTestOptions.MaxStepTime;
    public const string Password = CommonTestOptions.AuthenticationPassword;
    public const string TestId = CommonTestOptions.TestId;
    public const string UserName = CommonTestOptions.AuthenticationUserName;

    /// <summary>
    /// The nested classes keep same-named keys apart: Password and ProxyServer.Password are
    /// different keys.
    /// </summary>
    public static class Core
    {
        public const string DnsAddressSelectionStrategy = CommonTestOptions.DnsAddressSelectionStrategy;
    }

    public static class ProxyServer
    {
        public const string BypassList = ProxyOptions.BypassList;
        public const string Domain = ProxyOptions.Domain;
        public const string Ftp = ProxyOptions.FixedProxyFtp;
        public const string Password = ProxyOptions.Password;
        /// <summary>
        /// This is the PAC URL, not the address of a fixed proxy; that one is Ftp.
        /// </summary>
        public const string Url = ProxyOptions.PacUrl;
        public const string Username = ProxyOptions.Username;
    }

    public static class Secure
    {
        public const string CertificatePassPhrase = CommonTestOptions.CertificatePassphrase;
        public const string IgnoreSslErrors = CommonTestFlags.IgnoreSslErrors;
        /// <summary>
        /// A literal key, like Tcp.ReadBufferSize.
        /// </summary>
        public const string Protocols = "common.test.network-secure-protocols";
    }

    public static class Tcp
    {
        public const string ReadBufferSize = "common.test.network-read-buffer-size";
    }
}
