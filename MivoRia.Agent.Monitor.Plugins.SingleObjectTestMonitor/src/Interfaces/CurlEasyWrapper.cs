/*
 * Adapts one CurlSharp CurlEasy handle to the ICurlEasy interface, so code can work against the
 * interface rather than the concrete handle. The constructor creates the handle and stores it in a
 * single private field. Every property and method then forwards to that field, with no conversion,
 * validation, locking or caching of its own. Results such as timings, response codes and error
 * state are read live from the handle, so they show whatever the last Perform left there. Dispose
 * releases the handle and nulls the field, after which any other member throws
 * NullReferenceException.
 */
using System;
using MivoRia.CurlSharp;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    /// <summary>
    /// Wrapper class for CurlEasy. Implements ICurlEasy.
    /// </summary>
    internal class CurlEasyWrapper : ICurlEasy
    {
        /// <summary>
        /// The only state, owned by this wrapper from construction until Dispose sets it to null;
        /// it is not readonly because Dispose has to clear it.
        /// </summary>
        private CurlEasy _easy;

        /// <summary>
        /// Each wrapper creates its own fresh handle and accepts none from outside, so two wrappers
        /// never forward to the same CurlEasy.
        /// </summary>
        public CurlEasyWrapper()
        {
            _easy = new CurlEasy();
        }

        /// <summary>
        /// Settable options from here on write straight through to the handle, and reading one back
        /// returns what the handle reports, not a copy kept by the wrapper.
        /// </summary>
        public string  FtpPort { get => _easy.FtpPort; set => _easy.FtpPort = value; }
        public string  UserAgent { get => _easy.UserAgent; set => _easy.UserAgent = value; }
        public string  Cookie { get => _easy.Cookie; set => _easy.Cookie = value; }
        public string  SslCert { get => _easy.SslCert; set => _easy.SslCert = value; }
        public string  SslCertPasswd { get => _easy.SslCertPasswd; set => _easy.SslCertPasswd = value; }
        public string  CustomRequest { get => _easy.CustomRequest; set => _easy.CustomRequest = value; }
        public string  Interface { get => _easy.Interface; set => _easy.Interface = value; }
        public string  Encoding { get => _easy.Encoding; set => _easy.Encoding = value; }
        public string  Krb4Level { get => _easy.Krb4Level; set => _easy.Krb4Level = value; }
        /// <summary>
        /// Only stored on the handle; the wrapper does not check that the path exists.
        /// </summary>
        public string  CaInfo { get => _easy.CaInfo; set => _easy.CaInfo = value; }
        public string  RandomFile { get => _easy.RandomFile; set => _easy.RandomFile = value; }
        public string  EgdSocket { get => _easy.EgdSocket; set => _easy.EgdSocket = value; }
        public string  CookieJar { get => _easy.CookieJar; set => _easy.CookieJar = value; }
        public string  CookieFile { get => _easy.CookieFile; set => _easy.CookieFile = value; }
        public string  SslCipherList { get => _easy.SslCipherList; set => _easy.SslCipherList = value; }
        public string  WriteInfo { get => _easy.WriteInfo; set => _easy.WriteInfo = value; }
        public string  Referer { get => _easy.Referer; set => _easy.Referer = value; }
        /// <summary>
        /// There are two body forms, PostFields as text and PostData as raw bytes, and the wrapper
        /// does not reconcile them.
        /// </summary>
        public string  PostFields { get => _easy.PostFields; set => _easy.PostFields = value; }
        public byte[]  PostData { get => _easy.PostData; set => _easy.PostData = value; }
        public string  Range { get => _easy.Range; set => _easy.Range = value; }
        public string  ProxyUserPwd { get => _easy.ProxyUserPwd; set => _easy.ProxyUserPwd = value; }
        /// <summary>
        /// Independent of PostFields and PostData here, since setting one does not update the other
        /// in this wrapper.
        /// </summary>
        public int     PostFieldSize { get => _easy.PostFieldSize; set => _easy.PostFieldSize = value; }
        public int     MaxRedirs { get => _easy.MaxRedirs; set => _easy.MaxRedirs = value; }
        public int     MaxConnects { get => _easy.MaxConnects; set => _easy.MaxConnects = value; }
        public int     ConnectTimeout { get => _easy.ConnectTimeout; set => _easy.ConnectTimeout = value; }
        public int     BufferSize { get => _easy.BufferSize; set => _easy.BufferSize = value; }
        public int     DnsCacheTimeout { get => _easy.DnsCacheTimeout; set => _easy.DnsCacheTimeout = value; }
        public int     FtpResponseTimeout { get => _easy.FtpResponseTimeout; set => _easy.FtpResponseTimeout = value; }
        public string  CaPath { get => _easy.CaPath; set => _easy.CaPath = value; }
        /// <summary>
        /// InfileSize and MaxFileSize are long, unlike the int size and timeout options, so a limit
        /// past int.MaxValue, such as 3 GB = 3,221,225,472 bytes, fits only in these two.
        /// </summary>
        public long   InfileSize { get => _easy.InfileSize; set => _easy.InfileSize = value; }
        public string  Url { get => _easy.Url; set => _easy.Url = value; }
        public string  Proxy { get => _easy.Proxy; set => _easy.Proxy = value; }
        /// <summary>
        /// The combined UserPwd string and the separate Username and Password are distinct options,
        /// and the wrapper keeps no link between them.
        /// </summary>
        public string  UserPwd { get => _easy.UserPwd; set => _easy.UserPwd = value; }
        public string  Username { get => _easy.Username; set => _easy.Username = value; }
        public string  Password { get => _easy.Password; set => _easy.Password = value; }
        public string  ProxyUsername { get => _easy.ProxyUsername; set => _easy.ProxyUsername = value; }
        public string  ProxyPassword { get => _easy.ProxyPassword; set => _easy.ProxyPassword = value; }
        public long   MaxFileSize { get => _easy.MaxFileSize; set => _easy.MaxFileSize = value; }
        public string  SslKey { get => _easy.SslKey; set => _easy.SslKey = value; }
        public string  SslEngine { get => _easy.SslEngine; set => _easy.SslEngine = value; }
        public string  SslKeyPasswd { get => _easy.SslKeyPasswd; set => _easy.SslKeyPasswd = value; }
        /// <summary>
        /// Read-only transfer timings come straight from the handle as doubles, with no unit
        /// conversion here, and are typed differently from IHttpResponse's Milliseconds values.
        /// They are read live, so before Perform or after Reset they show whatever the handle holds
        /// at that moment.
        /// </summary>
        public double   PreResolveTime => _easy.PreResolveTime;
        public double   NameLookupTime => _easy.NameLookupTime;
        public double   ConnectTime => _easy.ConnectTime;
        public double   AppConnectTime => _easy.AppConnectTime;
        public double   FirstSendTime => _easy.FirstSendTime;
        /// <summary>
        /// Read-only and live, so it changes with each Perform on the handle.
        /// </summary>
        public string  RedirectUrl => _easy.RedirectUrl;
        public double   PreTransferTime => _easy.PreTransferTime;
        public double   TotalTime => _easy.TotalTime;
        public double   SizeUpload => _easy.SizeUpload;
        public double   SpeedDownload => _easy.SpeedDownload;
        public double   SpeedUpload => _easy.SpeedUpload;
        public double   StartTransferTime => _easy.StartTransferTime;
        public double   PostTransferTime => _easy.PostTransferTime;
        public double   ContentLengthDownload => _easy.ContentLengthDownload;
        public double   ContentLengthUpload => _easy.ContentLengthUpload;
        public double   RedirectTime => _easy.RedirectTime;
        public double   SizeDownload => _easy.SizeDownload;
        public int     ProxyPort { get => _easy.ProxyPort; set => _easy.ProxyPort = value; }
        /// <summary>
        /// FileTime and the next property differ only by letter case: this one is a read-only
        /// DateTime and Filetime is a settable bool, so picking the wrong one fails to compile.
        /// </summary>
        public DateTime FileTime => _easy.FileTime;
        public bool   Filetime { get => _easy.Filetime; set => _easy.Filetime = value; }
        public int     HttpConnectCode => _easy.HttpConnectCode;
        public string  ErrorBuffer { get => _easy.ErrorBuffer; set => _easy.ErrorBuffer = value; }
        public string  NetRcFile { get => _easy.NetRcFile; set => _easy.NetRcFile = value; }
        public string  FtpAccount { get => _easy.FtpAccount; set => _easy.FtpAccount = value; }
        public string  SourceUrl { get => _easy.SourceUrl; set => _easy.SourceUrl = value; }
        public string  EffectiveUrl => _easy.EffectiveUrl;
        public string  ContentType => _easy.ContentType;
        /// <summary>
        /// Same int type as IHttpResponse.ResponseCode, so the value can be copied across directly.
        /// </summary>
        public int     ResponseCode => _easy.ResponseCode;
        public int     LocalPort => _easy.LocalPort;
        public int     HeaderSize => _easy.HeaderSize;
        public bool   Verbose { get => _easy.Verbose; set => _easy.Verbose = value; }
        /// <summary>
        /// HttpAuthAvail and ProxyAuthAvail are read-only ints, matching the int type of
        /// IHttpResponse's ServerRequested authentication method properties.
        /// </summary>
        public int     HttpAuthAvail => _easy.HttpAuthAvail;
        public int     SslVerifyResult => _easy.SslVerifyResult;
        public int     RedirectCount => _easy.RedirectCount;
        public int     ProxyAuthAvail => _easy.ProxyAuthAvail;
        public int     OsErrno => _easy.OsErrno;
        public int     NumConnects => _easy.NumConnects;
        public int     RequestSize => _easy.RequestSize;
        public int     TimeValue { get => _easy.TimeValue; set => _easy.TimeValue = value; }
        public int     ResumeFrom { get => _easy.ResumeFrom; set => _easy.ResumeFrom = value; }
        public int     LowSpeedTime { get => _easy.LowSpeedTime; set => _easy.LowSpeedTime = value; }
        /// <summary>
        /// Callback delegates are handed to the handle unchanged, and the wrapper installs none of
        /// its own.
        /// </summary>
        public CurlIoctlCallback IoctlFunction { get => _easy.IoctlFunction; set => _easy.IoctlFunction = value; }
        public CurlProgressCallback ProgressFunction { get => _easy.ProgressFunction; set => _easy.ProgressFunction = value; }
        public CurlDebugCallback DebugFunction { get => _easy.DebugFunction; set => _easy.DebugFunction = value; }
        public CurlHeaderCallback HeaderFunction { get => _easy.HeaderFunction; set => _easy.HeaderFunction = value; }
        /// <summary>
        /// Read-only list taken from the handle.
        /// </summary>
        public CurlSlist SslEngines => _easy.SslEngines;
        public CurlWriteCallback WriteFunction { get => _easy.WriteFunction; set => _easy.WriteFunction = value; }
        public CurlClosePolicy ClosePolicy { get => _easy.ClosePolicy; set => _easy.ClosePolicy = value; }
        public CurlFtpSsl FtpSsl { get => _easy.FtpSsl; set => _easy.FtpSsl = value; }
        public CurlHttpAuth HttpAuth { get => _easy.HttpAuth; set => _easy.HttpAuth = value; }
        public CurlHttpVersion HttpVersion { get => _easy.HttpVersion; set => _easy.HttpVersion = value; }
        public CurlFtpAuth FtpAuth { get => _easy.FtpAuth; set => _easy.FtpAuth = value; }
        /// <summary>
        /// These CurlSlist options are write-only, with no getter. Code cannot read back the
        /// header, resolve or connect-to lists it set, so it must keep its own reference if it
        /// needs them again.
        /// </summary>
        public CurlSlist Http200Aliases { set => _easy.Http200Aliases = value; }
        public CurlSlist SourceQuote { set => _easy.SourceQuote = value; }
        public CurlSlist Postquote { set => _easy.Postquote = value; }
        public CurlSlist Quote { set => _easy.Quote = value; }
        public CurlSlist Prequote { set => _easy.Prequote = value; }
        public CurlSlist HttpHeader { set => _easy.HttpHeader = value; }
        public CurlSlist ConnectTo { set => _easy.ConnectTo = value; }
        public CurlSlist Resolve { set => _easy.Resolve = value; }
        public CurlHttpMultiPartForm HttpPost { get => _easy.HttpPost; set => _easy.HttpPost = value; }
        public CurlShare Share { get => _easy.Share; set => _easy.Share = value; }
        /// <summary>
        /// Opaque objects stored on the handle; the wrapper never reads or inspects them.
        /// </summary>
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
        /// Reflects the handle's most recent error state rather than a value captured per call.
        /// </summary>
        public string LastErrorDescription => _easy.LastErrorDescription;
        public CurlReadCallback ReadFunction { get => _easy.ReadFunction; set => _easy.ReadFunction = value; }
        public bool NoBody { get => _easy.NoBody; set => _easy.NoBody = value; }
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
        public bool FailOnError { get => _easy.FailOnError; set => _easy.FailOnError = value; }
        public bool Upload { get => _easy.Upload; set => _easy.Upload = value; }
        public bool Post { get => _easy.Post; set => _easy.Post = value; }
        public bool FtpListOnly { get => _easy.FtpListOnly; set => _easy.FtpListOnly = value; }
        public bool FtpAppend { get => _easy.FtpAppend; set => _easy.FtpAppend = value; }
        public bool FollowLocation { get => _easy.FollowLocation; set => _easy.FollowLocation = value; }
        /// <summary>
        /// Like LastErrorDescription, this is read from the handle's current state each time it is
        /// accessed.
        /// </summary>
        public CurlCode LastErrorCode => _easy.LastErrorCode;
        public bool Put { get => _easy.Put; set => _easy.Put = value; }
        public bool HttpProxyTunnel { get => _easy.HttpProxyTunnel; set => _easy.HttpProxyTunnel = value; }
        public bool SslVerifyPeer { get => _easy.SslVerifyPeer; set => _easy.SslVerifyPeer = value; }
        /// <summary>
        /// Spelled with a lower-case h, matching the CurlEasy member it forwards to.
        /// </summary>
        public bool SslVerifyhost { get => _easy.SslVerifyhost; set => _easy.SslVerifyhost = value; }
        public bool FreshConnect { get => _easy.FreshConnect; set => _easy.FreshConnect = value; }
        public bool ForbidReuse { get => _easy.ForbidReuse; set => _easy.ForbidReuse = value; }
        public bool TransferText { get => _easy.TransferText; set => _easy.TransferText = value; }

        /// <summary>
        /// Returns a bare CurlEasy, not a new wrapper. Nothing here owns or disposes the copy, and
        /// it must be wrapped before use where an ICurlEasy is expected.
        /// </summary>
        public CurlEasy Clone()
        {
            return _easy.Clone();
        }

        /// <summary>
        /// A second call does nothing, because ?. skips a null field. Nulling the field makes later
        /// use fail with NullReferenceException instead of reaching a released handle.
        /// </summary>
        public void Dispose()
        {
            _easy?.Dispose();
            _easy = null;
        }

        /// <summary>
        /// The URL encoding is done by the handle; Unescape below reverses it the same way.
        /// </summary>
        public string Escape(string url)
        {
            return _easy.Escape(url);
        }

        /// <summary>
        /// These overloads pick the value type from the ref argument. The handle writes the result
        /// into it, and the returned CurlCode reports whether that worked, so check it before
        /// trusting the value.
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
        /// Runs the transfer with the options set so far and returns the handle's CurlCode
        /// unchanged. The wrapper neither throws on failure nor retries, so failure has to be
        /// detected from the returned code.
        /// </summary>
        public CurlCode Perform()
        {
            return _easy.Perform();
        }

        /// <summary>
        /// Resets this same handle rather than replacing it, so unlike Dispose the wrapper stays
        /// usable afterwards, but options have to be set again.
        /// </summary>
        public void Reset()
        {
            _easy.Reset();
        }

        /// <summary>
        /// Generic entry point for options that have no typed property above. The parameter is an
        /// object, so nothing at compile time ties its type to the option.
        /// </summary>
        public CurlCode SetOpt(CurlOption option, object parameter)
        {
            return _easy.SetOpt(option, parameter);
        }

        /// <summary>
        /// Turns a CurlCode, such as one returned by Perform, into text.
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
