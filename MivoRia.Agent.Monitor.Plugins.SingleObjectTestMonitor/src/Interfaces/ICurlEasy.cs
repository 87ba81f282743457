/*
 * Abstracts a CurlSharp easy handle as an interface. Generic calls (SetOpt, the GetInfo overloads,
 * Perform, Reset, Clone) sit beside typed properties for the same curl settings and transfer
 * information. Settable properties configure the handle for the next Perform. Get-only members
 * such as ResponseCode, TotalTime or SizeDownload describe a transfer already performed. Failures
 * surface as CurlCode results or through LastErrorCode and LastErrorDescription.
 */
using MivoRia.CurlSharp;
using System;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    internal interface ICurlEasy : IDisposable
    {
        /// <summary>
        /// Returns a concrete CurlEasy, not an ICurlEasy, so a clone is outside this abstraction.
        /// </summary>
        CurlEasy Clone();

        void Dispose();

        string Escape(string url);

        /// <summary>
        /// The overloads differ only in the type of the ref value. The CurlInfo requested must
        /// yield that type, and the returned CurlCode says whether the read succeeded.
        /// </summary>
        CurlCode GetInfo(CurlInfo info, ref object objInfo);

        CurlCode GetInfo(CurlInfo info, ref string strVal);

        CurlCode GetInfo(CurlInfo info, ref double dblVal);

        CurlCode GetInfo(CurlInfo info, ref int intVal);

        CurlCode GetInfo(CurlInfo info, ref CurlSlist slist);

        CurlCode GetInfo(CurlInfo info, ref DateTime dt);

        /// <summary>
        /// Runs the transfer with the options set so far and returns its result code.
        /// </summary>
        CurlCode Perform();

        /// <summary>
        /// Returns the handle's options to their defaults, so any settings must be applied again
        /// before the next Perform.
        /// </summary>
        void Reset();

        /// <summary>
        /// Untyped route for options without a matching property; the parameter's type has to suit
        /// the chosen CurlOption.
        /// </summary>
        CurlCode SetOpt(CurlOption option, Object parameter);

        string StrError(CurlCode code);

        string Unescape(string url);


        #region Properties

        /// <summary>
        /// String and numeric settings map onto curl options of similar names; changing one affects
        /// later Perform calls on this handle.
        /// </summary>
        string FtpPort { get; set; }

        string UserAgent { get; set; }

        string Cookie { get; set; }

        string SslCert { get; set; }

        string SslCertPasswd { get; set; }

        string CustomRequest { get; set; }

        string Interface { get; set; }

        string Encoding { get; set; }

        string Krb4Level { get; set; }

        string CaInfo { get; set; }

        string ProxyCaInfo { get; set; }

        string RandomFile { get; set; }

        string EgdSocket { get; set; }

        string CookieJar { get; set; }

        string CookieFile { get; set; }

        string SslCipherList { get; set; }

        string WriteInfo { get; set; }

        string Referer { get; set; }

        string PostFields { get; set; }

        /// <summary>
        /// Binary request body, alongside the string form PostFields; PostFieldSize carries a body
        /// length.
        /// </summary>
        byte[] PostData { get; set; }

        string Range { get; set; }

        string ProxyUserPwd { get; set; }

        int PostFieldSize { get; set; }

        int MaxRedirs { get; set; }

        int MaxConnects { get; set; }

        int ConnectTimeout { get; set; }

        int BufferSize { get; set; }

        int DnsCacheTimeout { get; set; }

        int FtpResponseTimeout { get; set; }

        string CaPath { get; set; }

        string ProxyCaPath { get; set; }

        long InfileSize { get; set; }

        string Url { get; set; }

        string Proxy { get; set; }

        string ProxyServiceName { get; set; }

        string NoProxy { get; set; }

        string UserPwd { get; set; }

        string Username { get; set; }

        string Password { get; set; }

        string ProxyUsername { get; set; }

        string ProxyPassword { get; set; }

        Int64 MaxFileSize { get; set; }

        string SslKey { get; set; }

        string SslEngine { get; set; }

        string SslKeyPasswd { get; set; }

        /// <summary>
        /// Get-only timing and size values read from the handle; they describe the most recent
        /// transfer rather than a configured value.
        /// </summary>
        double PreResolveTime { get; }

        double NameLookupTime { get; }

        double ConnectTime { get; }

        double AppConnectTime { get; }

        double FirstSendTime { get; }

        string RedirectUrl { get; }

        string PrimaryIp { get; }

        double PreTransferTime { get; }

        double TotalTime { get; }

        double SizeUpload { get; }

        double SpeedDownload { get; }

        double SpeedUpload { get; }

        double StartTransferTime { get; }

        double PostTransferTime { get; }

        double ContentLengthDownload { get; }

        double ContentLengthUpload { get; }

        double RedirectTime { get; }

        double SizeDownload { get; }

        int ProxyPort { get; set; }

        DateTime FileTime { get; }

        int HttpConnectCode { get; }

        string ErrorBuffer { get; set; }

        string NetRcFile { get; set; }

        string FtpAccount { get; set; }

        string SourceUrl { get; set; }

        string EffectiveUrl { get; }

        string ContentType { get; }

        int ResponseCode { get; }

        int LocalPort { get; }

        int HeaderSize { get; }

        bool Verbose { get; set; }

        int HttpAuthAvail { get; }

        int SslVerifyResult { get; }

        int RedirectCount { get; }

        int ProxyAuthAvail { get; }

        int OsErrno { get; }

        int NumConnects { get; }

        int RequestSize { get; }

        int TimeValue { get; set; }

        int ResumeFrom { get; set; }

        int LowSpeedTime { get; set; }

        /// <summary>
        /// Callbacks curl invokes during Perform; the Object properties further down, such as
        /// HeaderData, WriteData and ProgressData, hold the user data handed to them.
        /// </summary>
        CurlIoctlCallback IoctlFunction { get; set; }

        CurlProgressCallback ProgressFunction { get; set; }

        CurlDebugCallback DebugFunction { get; set; }

        CurlHeaderCallback HeaderFunction { get; set; }

        CurlSlist SslEngines { get; }

        CurlWriteCallback WriteFunction { get; set; }

        CurlClosePolicy ClosePolicy { get; set; }

        CurlFtpSsl FtpSsl { get; set; }

        CurlHttpAuth HttpAuth { get; set; }

        CurlHttpAuth ProxyAuth { get; set; }

        CurlProxyType ProxyType { get; set; }

        CurlHttpVersion HttpVersion { get; set; }

        CurlFtpAuth FtpAuth { get; set; }

        /// <summary>
        /// Write-only lists: values can be set but not read back through this interface, so callers
        /// must keep their own copy.
        /// </summary>
        CurlSlist Http200Aliases { set; }

        CurlSlist SourceQuote { set; }

        CurlSlist Postquote { set; }

        CurlSlist Quote { set; }

        CurlSlist Prequote { set; }

        CurlSlist HttpHeader { set; }

        CurlSlist ProxyHeader { set; }

        /// <summary>
        /// ConnectTo and Resolve steer the connection target and seed name resolution, as curl's
        /// CURLOPT_CONNECT_TO and CURLOPT_RESOLVE do.
        /// </summary>
        CurlSlist ConnectTo { set; }

        CurlSlist Resolve { set; }

        CurlHttpMultiPartForm HttpPost { get; set; }

        /// <summary>
        /// A CurlShare lets several handles share cached data such as DNS results.
        /// </summary>
        CurlShare Share { get; set; }

        Object IoctlData { get; set; }

        Object SslCtxData { get; set; }

        Object HeaderData { get; set; }

        Object DebugData { get; set; }

        Object ProgressData { get; set; }

        Object ReadData { get; set; }

        Object WriteData { get; set; }

        Object Private { get; set; }

        CurlSslContextCallback SslContextFunction { get; set; }

        string LastErrorDescription { get; }

        CurlReadCallback ReadFunction { get; set; }

        bool NoBody { get; set; }

        int LowSpeedLimit { get; set; }

        int Timeout { get; set; }

        int Port { get; set; }

        bool FtpSkipPasvIp { get; set; }

        bool IgnoreContentLength { get; set; }

        bool TcpNoDelay { get; set; }

        bool FtpCreateMissingDirs { get; set; }

        bool NoProgress { get; set; }

        bool DnsUseGlobalCache { get; set; }

        bool SslEngineDefault { get; set; }

        bool CookieSession { get; set; }

        bool AutoReferer { get; set; }

        bool FtpUseEprt { get; set; }

        bool UnrestrictedAuth { get; set; }

        bool Filetime { get; set; }

        bool NoSignal { get; set; }

        bool HttpGet { get; set; }

        bool FtpUseEpsv { get; set; }

        bool FailOnError { get; set; }

        bool Upload { get; set; }

        bool Post { get; set; }

        bool FtpListOnly { get; set; }

        bool FtpAppend { get; set; }

        bool FollowLocation { get; set; }

        CurlCode LastErrorCode { get; }

        bool Put { get; set; }

        bool HttpProxyTunnel { get; set; }

        /// <summary>
        /// Peer and host verification flags exist separately for the server connection and the
        /// proxy connection.
        /// </summary>
        bool SslVerifyPeer { get; set; }

        bool ProxySslVerifyPeer { get; set; }

        bool SslVerifyhost { get; set; }

        bool ProxySslVerifyhost { get; set; }

        bool HaProxyProtocol { get; set; }

        bool FreshConnect { get; set; }

        bool ForbidReuse { get; set; }

        bool TransferText { get; set; }

        #endregion
    }
}
