/*
 * Implements ICurlEasy by forwarding every property, option and call to one CurlEasy handle that
 * the constructor creates and the class holds for its lifetime. Options are set on the handle
 * first, Perform runs the transfer, and the read-only info properties and GetInfo overloads then
 * report on it. The wrapper adds no checks, defaults or caching, so values and CurlCode results
 * pass through unchanged. Code written against ICurlEasy can be given another implementation
 * instead of this one. The single handle field is the only state, and Dispose releases it and sets
 * it to null.
 */
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.CurlSharp;
using System;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal
{
    /// <summary>
    /// Holds no logic of its own: each getter and setter reads or writes the same-named member of
    /// the wrapped handle, and each method returns that handle's result as is, so failure codes
    /// come back as CurlCode values rather than being turned into exceptions here.
    /// </summary>
    internal class CurlEasyWrapper : ICurlEasy
    {
        /// <summary>
        /// Not readonly because Dispose sets it to null; after that, any member other than Dispose
        /// dereferences null and throws NullReferenceException.
        /// </summary>
        private CurlEasy _easy;

        /// <summary>
        /// Allocates the handle at construction, so each wrapper owns exactly one CurlEasy and must
        /// be disposed to release it; Reset reuses that same handle rather than creating a new one.
        /// </summary>
        public CurlEasyWrapper()
        {
            _easy = new CurlEasy();
        }

        /// <summary>
        /// String options from here on are stored on the handle when assigned and are applied by
        /// libcurl on the next Perform; nothing goes over the network at assignment time.
        /// </summary>
        public string FtpPort { get => _easy.FtpPort; set => _easy.FtpPort = value; }

        public string UserAgent { get => _easy.UserAgent; set => _easy.UserAgent = value; }

        public string Cookie { get => _easy.Cookie; set => _easy.Cookie = value; }

        public string SslCert { get => _easy.SslCert; set => _easy.SslCert = value; }

        /// <summary>
        /// Credential-carrying properties such as this one, SslKeyPasswd, UserPwd, Password and
        /// ProxyPassword pass the value straight to the handle; the wrapper itself keeps no copy,
        /// since its only field is the handle.
        /// </summary>
        public string SslCertPasswd { get => _easy.SslCertPasswd; set => _easy.SslCertPasswd = value; }

        public string CustomRequest { get => _easy.CustomRequest; set => _easy.CustomRequest = value; }

        public string Interface { get => _easy.Interface; set => _easy.Interface = value; }

        public string Encoding { get => _easy.Encoding; set => _easy.Encoding = value; }

        public string Krb4Level { get => _easy.Krb4Level; set => _easy.Krb4Level = value; }

        public string CaInfo { get => _easy.CaInfo; set => _easy.CaInfo = value; }

        public string ProxyCaInfo { get => _easy.ProxyCaInfo; set => _easy.ProxyCaInfo = value; }

        public string RandomFile { get => _easy.RandomFile; set => _easy.RandomFile = value; }

        public string EgdSocket { get => _easy.EgdSocket; set => _easy.EgdSocket = value; }

        public string CookieJar { get => _easy.CookieJar; set => _easy.CookieJar = value; }

        public string CookieFile { get => _easy.CookieFile; set => _easy.CookieFile = value; }

        public string SslCipherList { get => _easy.SslCipherList; set => _easy.SslCipherList = value; }

        public string WriteInfo { get => _easy.WriteInfo; set => _easy.WriteInfo = value; }

        public string Referer { get => _easy.Referer; set => _easy.Referer = value; }

        /// <summary>
        /// PostFields, PostData and PostFieldSize are separate members on the handle; the wrapper
        /// forwards each one as given and does nothing to keep them consistent with each other.
        /// </summary>
        public string PostFields { get => _easy.PostFields; set => _easy.PostFields = value; }

        public byte[] PostData { get => _easy.PostData; set => _easy.PostData = value; }

        public string Range { get => _easy.Range; set => _easy.Range = value; }

        public string ProxyUserPwd { get => _easy.ProxyUserPwd; set => _easy.ProxyUserPwd = value; }

        /// <summary>
        /// Integer options are passed through without any range check, so a zero or negative value
        /// reaches the handle exactly as the caller set it.
        /// </summary>
        public int PostFieldSize { get => _easy.PostFieldSize; set => _easy.PostFieldSize = value; }

        public int MaxRedirs { get => _easy.MaxRedirs; set => _easy.MaxRedirs = value; }

        public int MaxConnects { get => _easy.MaxConnects; set => _easy.MaxConnects = value; }

        public int ConnectTimeout { get => _easy.ConnectTimeout; set => _easy.ConnectTimeout = value; }

        public int BufferSize { get => _easy.BufferSize; set => _easy.BufferSize = value; }

        public int DnsCacheTimeout { get => _easy.DnsCacheTimeout; set => _easy.DnsCacheTimeout = value; }

        public int FtpResponseTimeout { get => _easy.FtpResponseTimeout; set => _easy.FtpResponseTimeout = value; }

        public string CaPath { get => _easy.CaPath; set => _easy.CaPath = value; }

        public string ProxyCaPath { get => _easy.ProxyCaPath; set => _easy.ProxyCaPath = value; }

        public long InfileSize { get => _easy.InfileSize; set => _easy.InfileSize = value; }

        /// <summary>
        /// The target of the transfer; the wrapper supplies no default, so it has to be set before
        /// Perform.
        /// </summary>
        public string Url { get => _easy.Url; set => _easy.Url = value; }

        public string Proxy { get => _easy.Proxy; set => _easy.Proxy = value; }

        public string ProxyServiceName { get => _easy.ProxyServiceName; set => _easy.ProxyServiceName = value; }

        public string NoProxy { get => _easy.NoProxy; set => _easy.NoProxy = value; }

        public string UserPwd { get => _easy.UserPwd; set => _easy.UserPwd = value; }

        public string Username { get => _easy.Username; set => _easy.Username = value; }

        public string Password { get => _easy.Password; set => _easy.Password = value; }

        public string ProxyUsername { get => _easy.ProxyUsername; set => _easy.ProxyUsername = value; }

        public string ProxyPassword { get => _easy.ProxyPassword; set => _easy.ProxyPassword = value; }

        public long MaxFileSize { get => _easy.MaxFileSize; set => _easy.MaxFileSize = value; }

        public string SslKey { get => _easy.SslKey; set => _easy.SslKey = value; }

        public string SslEngine { get => _easy.SslEngine; set => _easy.SslEngine = value; }

        public string SslKeyPasswd { get => _easy.SslKeyPasswd; set => _easy.SslKeyPasswd = value; }

        /// <summary>
        /// Read-only transfer figures from here down report what the handle measured for its
        /// transfer, so they are meaningful once Perform has run; each read is forwarded with no
        /// caching and returns whatever the handle reports at that moment.
        /// </summary>
        public double PreResolveTime => _easy.PreResolveTime;

        public double NameLookupTime => _easy.NameLookupTime;

        public double ConnectTime => _easy.ConnectTime;

        public double AppConnectTime => _easy.AppConnectTime;

        public double FirstSendTime => _easy.FirstSendTime;

        public string RedirectUrl => _easy.RedirectUrl;

        public string PrimaryIp => _easy.PrimaryIp;

        public double PreTransferTime => _easy.PreTransferTime;

        public double TotalTime => _easy.TotalTime;

        public double SizeUpload => _easy.SizeUpload;

        public double SpeedDownload => _easy.SpeedDownload;

        public double SpeedUpload => _easy.SpeedUpload;

        public double StartTransferTime => _easy.StartTransferTime;

        public double PostTransferTime => _easy.PostTransferTime;

        public double ContentLengthDownload => _easy.ContentLengthDownload;

        public double ContentLengthUpload => _easy.ContentLengthUpload;

        public double RedirectTime => _easy.RedirectTime;

        public double SizeDownload => _easy.SizeDownload;

        public int ProxyPort { get => _easy.ProxyPort; set => _easy.ProxyPort = value; }

        /// <summary>
        /// FileTime is the read-only result, while Filetime further down is the option that asks
        /// libcurl to fetch the remote file time; the two names differ only in letter case.
        /// </summary>
        public DateTime FileTime => _easy.FileTime;

        public bool Filetime { get => _easy.Filetime; set => _easy.Filetime = value; }

        public int HttpConnectCode => _easy.HttpConnectCode;

        /// <summary>
        /// Unlike most reported values this one also has a setter, which is forwarded to the handle
        /// like any option.
        /// </summary>
        public string ErrorBuffer { get => _easy.ErrorBuffer; set => _easy.ErrorBuffer = value; }

        public string NetRcFile { get => _easy.NetRcFile; set => _easy.NetRcFile = value; }

        public string FtpAccount { get => _easy.FtpAccount; set => _easy.FtpAccount = value; }

        public string SourceUrl { get => _easy.SourceUrl; set => _easy.SourceUrl = value; }

        public string EffectiveUrl => _easy.EffectiveUrl;

        public string ContentType => _easy.ContentType;

        public int ResponseCode => _easy.ResponseCode;

        public int LocalPort => _easy.LocalPort;

        public int HeaderSize => _easy.HeaderSize;

        /// <summary>
        /// With Verbose on, libcurl sends its trace through the delegate set on DebugFunction; the
        /// CurlInfoType values that CurlSslInfoBuilder.Append filters on are the kinds that
        /// callback reports.
        /// </summary>
        public bool Verbose { get => _easy.Verbose; set => _easy.Verbose = value; }

        public int HttpAuthAvail => _easy.HttpAuthAvail;

        public int SslVerifyResult => _easy.SslVerifyResult;

        public int RedirectCount => _easy.RedirectCount;

        public int ProxyAuthAvail => _easy.ProxyAuthAvail;

        public int OsErrno => _easy.OsErrno;

        public int NumConnects => _easy.NumConnects;

        public int RequestSize => _easy.RequestSize;

        public int TimeValue { get => _easy.TimeValue; set => _easy.TimeValue = value; }

        public int ResumeFrom { get => _easy.ResumeFrom; set => _easy.ResumeFrom = value; }

        public int LowSpeedTime { get => _easy.LowSpeedTime; set => _easy.LowSpeedTime = value; }

        /// <summary>
        /// Callback properties store a delegate on the handle, and the handle invokes it while
        /// Perform runs; the matching data objects further down, such as HeaderData and WriteData,
        /// are stored beside them on the same handle.
        /// </summary>
        public CurlIoctlCallback IoctlFunction { get => _easy.IoctlFunction; set => _easy.IoctlFunction = value; }

        public CurlProgressCallback ProgressFunction { get => _easy.ProgressFunction; set => _easy.ProgressFunction = value; }

        public CurlSlist SslEngines => _easy.SslEngines;

        public CurlDebugCallback DebugFunction { get => _easy.DebugFunction; set => _easy.DebugFunction = value; }

        public CurlHeaderCallback HeaderFunction { get => _easy.HeaderFunction; set => _easy.HeaderFunction = value; }

        public CurlWriteCallback WriteFunction { get => _easy.WriteFunction; set => _easy.WriteFunction = value; }

        public CurlClosePolicy ClosePolicy { get => _easy.ClosePolicy; set => _easy.ClosePolicy = value; }

        public CurlFtpSsl FtpSsl { get => _easy.FtpSsl; set => _easy.FtpSsl = value; }

        public CurlHttpAuth HttpAuth { get => _easy.HttpAuth; set => _easy.HttpAuth = value; }

        public CurlHttpAuth ProxyAuth { get => _easy.ProxyAuth; set => _easy.ProxyAuth = value; }

        public CurlProxyType ProxyType { get => _easy.ProxyType; set => _easy.ProxyType = value; }

        public CurlHttpVersion HttpVersion { get => _easy.HttpVersion; set => _easy.HttpVersion = value; }

        public CurlFtpAuth FtpAuth { get => _easy.FtpAuth; set => _easy.FtpAuth = value; }

        /// <summary>
        /// These list options are write-only through the wrapper: it offers no getter, so a caller
        /// that needs a list again later must keep its own reference to the CurlSlist it assigned.
        /// </summary>
        public CurlSlist Http200Aliases { set => _easy.Http200Aliases = value; }

        public CurlSlist SourceQuote { set => _easy.SourceQuote = value; }

        public CurlSlist Postquote { set => _easy.Postquote = value; }

        public CurlSlist Quote { set => _easy.Quote = value; }

        public CurlSlist Prequote { set => _easy.Prequote = value; }

        public CurlSlist HttpHeader { set => _easy.HttpHeader = value; }

        public CurlSlist ProxyHeader { set => _easy.ProxyHeader = value; }

        public CurlSlist ConnectTo { set => _easy.ConnectTo = value; }

        public CurlSlist Resolve { set => _easy.Resolve = value; }

        public CurlHttpMultiPartForm HttpPost { get => _easy.HttpPost; set => _easy.HttpPost = value; }

        /// <summary>
        /// Attaching a CurlShare lets several handles share data such as DNS or cookie caches; the
        /// wrapper only forwards the object and does not own or dispose it.
        /// </summary>
        public CurlShare Share { get => _easy.Share; set => _easy.Share = value; }

        public object IoctlData { get => _easy.IoctlData; set => _easy.IoctlData = value; }

        public object SslCtxData { get => _easy.SslCtxData; set => _easy.SslCtxData = value; }

        public object HeaderData { get => _easy.HeaderData; set => _easy.HeaderData = value; }

        public object DebugData { get => _easy.DebugData; set => _easy.DebugData = value; }

        public object ProgressData { get => _easy.ProgressData; set => _easy.ProgressData = value; }

        public object ReadData { get => _easy.ReadData; set => _easy.ReadData = value; }

        public object WriteData { get => _easy.WriteData; set => _easy.WriteData = value; }

        public object Private { get => _easy.Private; set => _easy.Private = value; }

        public CurlSslContextCallback SslContextFunction { get => _easy.SslContextFunction; set => _easy.SslContextFunction = value; }

        /// <summary>
        /// This and LastErrorCode below read the handle's record of its most recent failure; the
        /// wrapper never clears them, so check them straight after the call in question.
        /// </summary>
        public string LastErrorDescription => _easy.LastErrorDescription;

        public CurlReadCallback ReadFunction { get => _easy.ReadFunction; set => _easy.ReadFunction = value; }

        public bool NoBody { get => _easy.NoBody; set => _easy.NoBody = value; }

        /// <summary>
        /// Works together with LowSpeedTime: libcurl aborts a transfer whose speed stays below this
        /// many bytes per second for that many seconds.
        /// </summary>
        public int LowSpeedLimit { get => _easy.LowSpeedLimit; set => _easy.LowSpeedLimit = value; }

        public int Timeout { get => _easy.Timeout; set => _easy.Timeout = value; }

        public int Port { get => _easy.Port; set => _easy.Port = value; }

        public bool FtpSkipPasvIp { get => _easy.FtpSkipPasvIp; set => _easy.FtpSkipPasvIp = value; }

        public bool IgnoreContentLength { get => _easy.IgnoreContentLength; set => _easy.IgnoreContentLength = value; }

        public bool TcpNoDelay { get => _easy.TcpNoDelay; set => _easy.TcpNoDelay = value; }

        public bool FtpCreateMissingDirs { get => _easy.FtpCreateMissingDirs; set => _easy.FtpCreateMissingDirs = value; }

        public bool NoProgress { get => _easy.NoProgress; set => _easy.NoProgress = value; }

        public bool DnsUseGlobalCache { get => _easy.DnsUseGlobalCache; set => _easy.DnsUseGlobalCache = value; }

        public bool SslEngineDefault { get => _easy.SslEngineDefault; set => _easy.SslEngineDefault = value; }

        public bool CookieSession { get => _easy.CookieSession; set => _easy.CookieSession = value; }

        public bool AutoReferer { get => _easy.AutoReferer; set => _easy.AutoReferer = value; }

        public bool FtpUseEprt { get => _easy.FtpUseEprt; set => _easy.FtpUseEprt = value; }

        public bool UnrestrictedAuth { get => _easy.UnrestrictedAuth; set => _easy.UnrestrictedAuth = value; }

        public bool NoSignal { get => _easy.NoSignal; set => _easy.NoSignal = value; }

        public bool HttpGet { get => _easy.HttpGet; set => _easy.HttpGet = value; }

        public bool FtpUseEpsv { get => _easy.FtpUseEpsv; set => _easy.FtpUseEpsv = value; }

        /// <summary>
        /// When set, libcurl makes Perform return an error code for HTTP responses of 400 and
        /// above, which changes what the caller sees from Perform and LastErrorCode.
        /// </summary>
        public bool FailOnError { get => _easy.FailOnError; set => _easy.FailOnError = value; }

        public bool Upload { get => _easy.Upload; set => _easy.Upload = value; }

        public bool Post { get => _easy.Post; set => _easy.Post = value; }

        public bool FtpListOnly { get => _easy.FtpListOnly; set => _easy.FtpListOnly = value; }

        public bool FtpAppend { get => _easy.FtpAppend; set => _easy.FtpAppend = value; }

        /// <summary>
        /// Redirects followed under this flag are capped by MaxRedirs, and the outcome shows up in
        /// RedirectCount and EffectiveUrl after Perform.
        /// </summary>
        public bool FollowLocation { get => _easy.FollowLocation; set => _easy.FollowLocation = value; }

        public CurlCode LastErrorCode => _easy.LastErrorCode;

        public bool Put { get => _easy.Put; set => _easy.Put = value; }

        public bool HttpProxyTunnel { get => _easy.HttpProxyTunnel; set => _easy.HttpProxyTunnel = value; }

        public bool SslVerifyPeer { get => _easy.SslVerifyPeer; set => _easy.SslVerifyPeer = value; }

        public bool ProxySslVerifyPeer { get => _easy.ProxySslVerifyPeer; set => _easy.ProxySslVerifyPeer = value; }

        public bool SslVerifyhost { get => _easy.SslVerifyhost; set => _easy.SslVerifyhost = value; }

        public bool ProxySslVerifyhost { get => _easy.ProxySslVerifyhost; set => _easy.ProxySslVerifyhost = value; }

        public bool HaProxyProtocol { get => _easy.HaProxyProtocol; set => _easy.HaProxyProtocol = value; }

        /// <summary>
        /// FreshConnect and ForbidReuse govern connection reuse across Perform calls on the same
        /// handle, which matters when one wrapper is reset and reused.
        /// </summary>
        public bool FreshConnect { get => _easy.FreshConnect; set => _easy.FreshConnect = value; }

        public bool ForbidReuse { get => _easy.ForbidReuse; set => _easy.ForbidReuse = value; }

        public bool TransferText { get => _easy.TransferText; set => _easy.TransferText = value; }

        /// <summary>
        /// Returns whatever the handle's Clone produces as a bare CurlEasy rather than an ICurlEasy
        /// wrapper, so that object's disposal is not tied to this wrapper's Dispose.
        /// </summary>
        public CurlEasy Clone()
        {
            return _easy.Clone();
        }

        /// <summary>
        /// The null-conditional call together with clearing the field makes a second Dispose a
        /// no-op instead of a second release of the handle.
        /// </summary>
        public void Dispose()
        {
            _easy?.Dispose();
            _easy = null;
        }

        /// <summary>
        /// Escape and Unescape only transform the string passed in and return the result; nothing
        /// is stored on the wrapper.
        /// </summary>
        public string Escape(string url)
        {
            return _easy.Escape(url);
        }

        /// <summary>
        /// Overload resolution on the declared type of the ref argument picks which of these
        /// forwards runs; each returns the handle's CurlCode untouched, so the caller must check it
        /// before trusting the ref value.
        /// </summary>
        public CurlCode GetInfo(CurlInfo info, ref object objInfo)
        {
            return _easy.GetInfo(info, ref objInfo);
        }

        public CurlCode GetInfo(CurlInfo info, ref string strVal)
        {
            return _easy.GetInfo(info, ref strVal);
        }

        public CurlCode GetInfo(CurlInfo info, ref double dblVal)
        {
            return _easy.GetInfo(info, ref dblVal);
        }

        public CurlCode GetInfo(CurlInfo info, ref int intVal)
        {
            return _easy.GetInfo(info, ref intVal);
        }

        public CurlCode GetInfo(CurlInfo info, ref CurlSlist slist)
        {
            return _easy.GetInfo(info, ref slist);
        }

        public CurlCode GetInfo(CurlInfo info, ref DateTime dt)
        {
            return _easy.GetInfo(info, ref dt);
        }

        /// <summary>
        /// Runs the transfer synchronously with every option set so far and returns its CurlCode; a
        /// non-OK result is returned, not thrown.
        /// </summary>
        public CurlCode Perform()
        {
            return _easy.Perform();
        }

        /// <summary>
        /// Clears the options on the same handle so one wrapper can be set up for another transfer
        /// without allocating a new CurlEasy.
        /// </summary>
        public void Reset()
        {
            _easy.Reset();
        }

        /// <summary>
        /// Generic setter for options without a typed property; the parameter object has to suit
        /// the option, and the returned CurlCode tells whether the handle accepted it.
        /// </summary>
        public CurlCode SetOpt(CurlOption option, object parameter)
        {
            return _easy.SetOpt(option, parameter);
        }

        /// <summary>
        /// Turns a CurlCode, for example one returned by Perform, into the handle's text message
        /// for it.
        /// </summary>
        public string StrError(CurlCode code)
        {
            return _easy.StrError(code);
        }

        public string Unescape(string url)
        {
            return _easy.Unescape(url);
        }
    }
}
