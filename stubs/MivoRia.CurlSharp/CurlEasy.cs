// Replaces MivoRia.CurlSharp's CurlEasy (an in-house libcurl binding, not served): one libcurl easy handle of Debian's
// libcurl4, with the options, transfer results and callbacks the SNO plug-in
// (MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor) uses through its CurlEasyWrapper.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;

namespace MivoRia.CurlSharp
{
    /// <summary>
    /// Option setters apply at once through curl_easy_setopt and the getters return the value last set; result
    /// properties read curl_easy_getinfo after Perform. Managed callbacks run inside Perform; an exception thrown by one
    /// aborts the transfer and is rethrown by Perform.
    /// </summary>
    public sealed class CurlEasy : IDisposable
    {
        private const int ErrorSize = 256;
        private static readonly HashSet<CurlOption> DataOnly = new HashSet<CurlOption>
        {
            CurlOption.WriteData, CurlOption.ReadData, CurlOption.HeaderData, CurlOption.DebugData, CurlOption.ProgressData,
            CurlOption.SslCtxData, CurlOption.IoctlData, CurlOption.Private, CurlOption.ErrorBuffer
        };

        private readonly Dictionary<CurlOption, object> _options = new Dictionary<CurlOption, object>();
        private readonly NativeMethods.DataFunction _write, _header, _read;
        private readonly NativeMethods.DebugFunction _debug;
        private readonly NativeMethods.ProgressFunction _progress;
        private readonly NativeMethods.SslCtxFunction _sslCtx;
        private readonly NativeMethods.IoctlFunction _ioctl;
        private IntPtr _handle;
        private IntPtr _errorBuffer;
        private byte[] _postData;
        private ExceptionDispatchInfo _callbackError;

        public CurlEasy()
        {
            _handle = NativeMethods.curl_easy_init();
            if (_handle == IntPtr.Zero)
                throw new InvalidOperationException("curl_easy_init failed");
            _errorBuffer = Marshal.AllocHGlobal(ErrorSize);
            _write = (d, s, n, _) => OnData(CurlOption.WriteFunction, CurlOption.WriteData, d, s, n);
            _header = (d, s, n, _) => OnData(CurlOption.HeaderFunction, CurlOption.HeaderData, d, s, n);
            _read = OnRead;
            _debug = OnDebug;
            _progress = OnProgress;
            _sslCtx = OnSslContext;
            _ioctl = (_, cmd, _) => Guard(() => (int)Get<CurlIoctlCallback>(CurlOption.IoctlFunction)((CurlIoCommand)cmd, Get<object>(CurlOption.IoctlData)), (int)CurlIoError.FailRestart);
            InstallErrorBuffer();
        }

        // Options: text
        public string FtpPort { get => Get<string>(CurlOption.FtpPort); set => SetOpt(CurlOption.FtpPort, value); }
        public string UserAgent { get => Get<string>(CurlOption.UserAgent); set => SetOpt(CurlOption.UserAgent, value); }
        public string Cookie { get => Get<string>(CurlOption.Cookie); set => SetOpt(CurlOption.Cookie, value); }
        public string SslCert { get => Get<string>(CurlOption.SslCert); set => SetOpt(CurlOption.SslCert, value); }
        public string SslCertPasswd { get => Get<string>(CurlOption.SslCertPasswd); set => SetOpt(CurlOption.SslCertPasswd, value); }
        public string SslKeyPasswd { get => Get<string>(CurlOption.SslKeyPasswd); set => SetOpt(CurlOption.SslKeyPasswd, value); }
        public string CustomRequest { get => Get<string>(CurlOption.CustomRequest); set => SetOpt(CurlOption.CustomRequest, value); }
        public string Interface { get => Get<string>(CurlOption.Interface); set => SetOpt(CurlOption.Interface, value); }
        public string Encoding { get => Get<string>(CurlOption.Encoding); set => SetOpt(CurlOption.Encoding, value); }
        public string Krb4Level { get => Get<string>(CurlOption.Krb4Level); set => SetOpt(CurlOption.Krb4Level, value); }
        public string CaInfo { get => Get<string>(CurlOption.CaInfo); set => SetOpt(CurlOption.CaInfo, value); }
        public string CaPath { get => Get<string>(CurlOption.CaPath); set => SetOpt(CurlOption.CaPath, value); }
        public string ProxyCaInfo { get => Get<string>(CurlOption.ProxyCaInfo); set => SetOpt(CurlOption.ProxyCaInfo, value); }
        public string ProxyCaPath { get => Get<string>(CurlOption.ProxyCaPath); set => SetOpt(CurlOption.ProxyCaPath, value); }
        public string RandomFile { get => Get<string>(CurlOption.RandomFile); set => SetOpt(CurlOption.RandomFile, value); }
        public string EgdSocket { get => Get<string>(CurlOption.EgdSocket); set => SetOpt(CurlOption.EgdSocket, value); }
        public string CookieJar { get => Get<string>(CurlOption.CookieJar); set => SetOpt(CurlOption.CookieJar, value); }
        public string CookieFile { get => Get<string>(CurlOption.CookieFile); set => SetOpt(CurlOption.CookieFile, value); }
        public string SslCipherList { get => Get<string>(CurlOption.SslCipherList); set => SetOpt(CurlOption.SslCipherList, value); }
        public string WriteInfo { get => Get<string>(CurlOption.WriteInfo); set => SetOpt(CurlOption.WriteInfo, value); }
        public string Referer { get => Get<string>(CurlOption.Referer); set => SetOpt(CurlOption.Referer, value); }
        public string PostFields { get => Get<string>(CurlOption.PostFields); set => SetOpt(CurlOption.PostFields, value); }
        public string Range { get => Get<string>(CurlOption.Range); set => SetOpt(CurlOption.Range, value); }
        public string Url { get => Get<string>(CurlOption.Url); set => SetOpt(CurlOption.Url, value); }
        public string Proxy { get => Get<string>(CurlOption.Proxy); set => SetOpt(CurlOption.Proxy, value); }
        public string ProxyUserPwd { get => Get<string>(CurlOption.ProxyUserPwd); set => SetOpt(CurlOption.ProxyUserPwd, value); }
        public string ProxyServiceName { get => Get<string>(CurlOption.ProxyServiceName); set => SetOpt(CurlOption.ProxyServiceName, value); }
        public string NoProxy { get => Get<string>(CurlOption.NoProxy); set => SetOpt(CurlOption.NoProxy, value); }
        public string UserPwd { get => Get<string>(CurlOption.UserPwd); set => SetOpt(CurlOption.UserPwd, value); }
        public string Username { get => Get<string>(CurlOption.Username); set => SetOpt(CurlOption.Username, value); }
        public string Password { get => Get<string>(CurlOption.Password); set => SetOpt(CurlOption.Password, value); }
        public string ProxyUsername { get => Get<string>(CurlOption.ProxyUsername); set => SetOpt(CurlOption.ProxyUsername, value); }
        public string ProxyPassword { get => Get<string>(CurlOption.ProxyPassword); set => SetOpt(CurlOption.ProxyPassword, value); }
        public string SslKey { get => Get<string>(CurlOption.SslKey); set => SetOpt(CurlOption.SslKey, value); }
        public string SslEngine { get => Get<string>(CurlOption.SslEngine); set => SetOpt(CurlOption.SslEngine, value); }
        public string NetRcFile { get => Get<string>(CurlOption.NetRcFile); set => SetOpt(CurlOption.NetRcFile, value); }
        public string FtpAccount { get => Get<string>(CurlOption.FtpAccount); set => SetOpt(CurlOption.FtpAccount, value); }
        public string SourceUrl { get => Get<string>(CurlOption.SourceUrl); set => SetOpt(CurlOption.SourceUrl, value); }

        /// <summary>
        /// libcurl's error buffer (CURLOPT_ERRORBUFFER) of the last transfer; setting clears it.
        /// </summary>
        public string ErrorBuffer { get => Marshal.PtrToStringUTF8(_errorBuffer) ?? string.Empty; set => Marshal.WriteByte(_errorBuffer, 0); }

        /// <summary>
        /// The request body, copied by libcurl (CURLOPT_COPYPOSTFIELDS); it makes the request a POST.
        /// </summary>
        public byte[] PostData
        {
            get => _postData;
            set
            {
                _postData = value;
                if (value == null)
                    return;
                SetOpt(CurlOption.PostFieldSizeLarge, (long)value.Length);
                var pinned = GCHandle.Alloc(value, GCHandleType.Pinned);
                try { NativeMethods.curl_easy_setopt(_handle, (int)CurlOption.CopyPostFields, pinned.AddrOfPinnedObject()); }
                finally { pinned.Free(); }
            }
        }

        // Options: numbers
        public int PostFieldSize { get => Get<int>(CurlOption.PostFieldSize); set => SetOpt(CurlOption.PostFieldSize, value); }
        public int MaxRedirs { get => Get<int>(CurlOption.MaxRedirs); set => SetOpt(CurlOption.MaxRedirs, value); }
        public int MaxConnects { get => Get<int>(CurlOption.MaxConnects); set => SetOpt(CurlOption.MaxConnects, value); }
        public int ConnectTimeout { get => Get<int>(CurlOption.ConnectTimeout); set => SetOpt(CurlOption.ConnectTimeout, value); }
        public int BufferSize { get => Get<int>(CurlOption.BufferSize); set => SetOpt(CurlOption.BufferSize, value); }
        public int DnsCacheTimeout { get => Get<int>(CurlOption.DnsCacheTimeout); set => SetOpt(CurlOption.DnsCacheTimeout, value); }
        public int FtpResponseTimeout { get => Get<int>(CurlOption.FtpResponseTimeout); set => SetOpt(CurlOption.FtpResponseTimeout, value); }
        public int ProxyPort { get => Get<int>(CurlOption.ProxyPort); set => SetOpt(CurlOption.ProxyPort, value); }
        public int TimeValue { get => Get<int>(CurlOption.TimeValue); set => SetOpt(CurlOption.TimeValue, value); }
        public int ResumeFrom { get => Get<int>(CurlOption.ResumeFrom); set => SetOpt(CurlOption.ResumeFrom, value); }
        public int LowSpeedTime { get => Get<int>(CurlOption.LowSpeedTime); set => SetOpt(CurlOption.LowSpeedTime, value); }
        public int LowSpeedLimit { get => Get<int>(CurlOption.LowSpeedLimit); set => SetOpt(CurlOption.LowSpeedLimit, value); }
        public int Timeout { get => Get<int>(CurlOption.Timeout); set => SetOpt(CurlOption.Timeout, value); }
        public int Port { get => Get<int>(CurlOption.Port); set => SetOpt(CurlOption.Port, value); }
        public long InfileSize { get => Get<long>(CurlOption.InfileSize); set => SetOpt(CurlOption.InfileSize, value); }
        public long MaxFileSize { get => Get<long>(CurlOption.MaxFileSize); set => SetOpt(CurlOption.MaxFileSize, value); }

        // Options: switches (libcurl's default where it is on)
        public bool Verbose { get => Get(CurlOption.Verbose, false); set => SetOpt(CurlOption.Verbose, value); }
        public bool NoBody { get => Get(CurlOption.NoBody, false); set => SetOpt(CurlOption.NoBody, value); }
        public bool Filetime { get => Get(CurlOption.Filetime, false); set => SetOpt(CurlOption.Filetime, value); }
        public bool FtpSkipPasvIp { get => Get(CurlOption.FtpSkipPasvIp, true); set => SetOpt(CurlOption.FtpSkipPasvIp, value); }
        public bool IgnoreContentLength { get => Get(CurlOption.IgnoreContentLength, false); set => SetOpt(CurlOption.IgnoreContentLength, value); }
        public bool TcpNoDelay { get => Get(CurlOption.TcpNoDelay, true); set => SetOpt(CurlOption.TcpNoDelay, value); }
        public bool FtpCreateMissingDirs { get => Get(CurlOption.FtpCreateMissingDirs, false); set => SetOpt(CurlOption.FtpCreateMissingDirs, value); }
        public bool NoProgress { get => Get(CurlOption.NoProgress, true); set => SetOpt(CurlOption.NoProgress, value); }
        public bool DnsUseGlobalCache { get => Get(CurlOption.DnsUseGlobalCache, false); set => SetOpt(CurlOption.DnsUseGlobalCache, value); }
        public bool SslEngineDefault { get => Get(CurlOption.SslEngineDefault, false); set => SetOpt(CurlOption.SslEngineDefault, value); }
        public bool CookieSession { get => Get(CurlOption.CookieSession, false); set => SetOpt(CurlOption.CookieSession, value); }
        public bool AutoReferer { get => Get(CurlOption.AutoReferer, false); set => SetOpt(CurlOption.AutoReferer, value); }
        public bool FtpUseEprt { get => Get(CurlOption.FtpUseEprt, true); set => SetOpt(CurlOption.FtpUseEprt, value); }
        public bool FtpUseEpsv { get => Get(CurlOption.FtpUseEpsv, true); set => SetOpt(CurlOption.FtpUseEpsv, value); }
        public bool UnrestrictedAuth { get => Get(CurlOption.UnrestrictedAuth, false); set => SetOpt(CurlOption.UnrestrictedAuth, value); }
        public bool NoSignal { get => Get(CurlOption.NoSignal, false); set => SetOpt(CurlOption.NoSignal, value); }
        public bool HttpGet { get => Get(CurlOption.HttpGet, false); set => SetOpt(CurlOption.HttpGet, value); }
        public bool FailOnError { get => Get(CurlOption.FailOnError, false); set => SetOpt(CurlOption.FailOnError, value); }
        public bool Upload { get => Get(CurlOption.Upload, false); set => SetOpt(CurlOption.Upload, value); }
        public bool Post { get => Get(CurlOption.Post, false); set => SetOpt(CurlOption.Post, value); }
        public bool Put { get => Get(CurlOption.Put, false); set => SetOpt(CurlOption.Put, value); }
        public bool FtpListOnly { get => Get(CurlOption.FtpListOnly, false); set => SetOpt(CurlOption.FtpListOnly, value); }
        public bool FtpAppend { get => Get(CurlOption.FtpAppend, false); set => SetOpt(CurlOption.FtpAppend, value); }
        public bool FollowLocation { get => Get(CurlOption.FollowLocation, false); set => SetOpt(CurlOption.FollowLocation, value); }
        public bool HttpProxyTunnel { get => Get(CurlOption.HttpProxyTunnel, false); set => SetOpt(CurlOption.HttpProxyTunnel, value); }
        public bool SslVerifyPeer { get => Get(CurlOption.SslVerifyPeer, true); set => SetOpt(CurlOption.SslVerifyPeer, value); }
        public bool SslVerifyhost { get => Get(CurlOption.SslVerifyhost, true); set => SetOpt(CurlOption.SslVerifyhost, value); }
        public bool ProxySslVerifyPeer { get => Get(CurlOption.ProxySslVerifyPeer, true); set => SetOpt(CurlOption.ProxySslVerifyPeer, value); }
        public bool ProxySslVerifyhost { get => Get(CurlOption.ProxySslVerifyhost, true); set => SetOpt(CurlOption.ProxySslVerifyhost, value); }
        public bool HaProxyProtocol { get => Get(CurlOption.HaProxyProtocol, false); set => SetOpt(CurlOption.HaProxyProtocol, value); }
        public bool FreshConnect { get => Get(CurlOption.FreshConnect, false); set => SetOpt(CurlOption.FreshConnect, value); }
        public bool ForbidReuse { get => Get(CurlOption.ForbidReuse, false); set => SetOpt(CurlOption.ForbidReuse, value); }
        public bool TransferText { get => Get(CurlOption.TransferText, false); set => SetOpt(CurlOption.TransferText, value); }

        // Options: enumerations, lists, handles, callback data
        public CurlClosePolicy ClosePolicy { get => Get<CurlClosePolicy>(CurlOption.ClosePolicy); set => SetOpt(CurlOption.ClosePolicy, value); }
        public CurlFtpSsl FtpSsl { get => Get<CurlFtpSsl>(CurlOption.FtpSsl); set => SetOpt(CurlOption.FtpSsl, value); }
        public CurlFtpAuth FtpAuth { get => Get<CurlFtpAuth>(CurlOption.FtpAuth); set => SetOpt(CurlOption.FtpAuth, value); }
        public CurlHttpAuth HttpAuth { get => Get(CurlOption.HttpAuth, CurlHttpAuth.Basic); set => SetOpt(CurlOption.HttpAuth, value); }
        public CurlHttpAuth ProxyAuth { get => Get(CurlOption.ProxyAuth, CurlHttpAuth.Basic); set => SetOpt(CurlOption.ProxyAuth, value); }
        public CurlProxyType ProxyType { get => Get<CurlProxyType>(CurlOption.ProxyType); set => SetOpt(CurlOption.ProxyType, value); }
        public CurlHttpVersion HttpVersion { get => Get<CurlHttpVersion>(CurlOption.HttpVersion); set => SetOpt(CurlOption.HttpVersion, value); }
        public CurlSlist Http200Aliases { set => SetOpt(CurlOption.Http200Aliases, value); }
        public CurlSlist SourceQuote { set => SetOpt(CurlOption.SourceQuote, value); }
        public CurlSlist Postquote { set => SetOpt(CurlOption.Postquote, value); }
        public CurlSlist Quote { set => SetOpt(CurlOption.Quote, value); }
        public CurlSlist Prequote { set => SetOpt(CurlOption.Prequote, value); }
        public CurlSlist HttpHeader { set => SetOpt(CurlOption.HttpHeader, value); }
        public CurlSlist ProxyHeader { set => SetOpt(CurlOption.ProxyHeader, value); }
        public CurlSlist ConnectTo { set => SetOpt(CurlOption.ConnectTo, value); }
        public CurlSlist Resolve { set => SetOpt(CurlOption.Resolve, value); }
        public CurlHttpMultiPartForm HttpPost { get => Get<CurlHttpMultiPartForm>(CurlOption.HttpPost); set => SetOpt(CurlOption.HttpPost, value); }
        public CurlShare Share { get => Get<CurlShare>(CurlOption.Share); set => SetOpt(CurlOption.Share, value); }
        public object WriteData { get => Get<object>(CurlOption.WriteData); set => SetOpt(CurlOption.WriteData, value); }
        public object ReadData { get => Get<object>(CurlOption.ReadData); set => SetOpt(CurlOption.ReadData, value); }
        public object HeaderData { get => Get<object>(CurlOption.HeaderData); set => SetOpt(CurlOption.HeaderData, value); }
        public object DebugData { get => Get<object>(CurlOption.DebugData); set => SetOpt(CurlOption.DebugData, value); }
        public object ProgressData { get => Get<object>(CurlOption.ProgressData); set => SetOpt(CurlOption.ProgressData, value); }
        public object SslCtxData { get => Get<object>(CurlOption.SslCtxData); set => SetOpt(CurlOption.SslCtxData, value); }
        public object IoctlData { get => Get<object>(CurlOption.IoctlData); set => SetOpt(CurlOption.IoctlData, value); }
        public object Private { get => Get<object>(CurlOption.Private); set => SetOpt(CurlOption.Private, value); }

        // Callbacks (a progress callback also switches CURLOPT_NOPROGRESS off, so that libcurl calls it)
        public CurlWriteCallback WriteFunction { get => Get<CurlWriteCallback>(CurlOption.WriteFunction); set => SetOpt(CurlOption.WriteFunction, value); }
        public CurlHeaderCallback HeaderFunction { get => Get<CurlHeaderCallback>(CurlOption.HeaderFunction); set => SetOpt(CurlOption.HeaderFunction, value); }
        public CurlReadCallback ReadFunction { get => Get<CurlReadCallback>(CurlOption.ReadFunction); set => SetOpt(CurlOption.ReadFunction, value); }
        public CurlDebugCallback DebugFunction { get => Get<CurlDebugCallback>(CurlOption.DebugFunction); set => SetOpt(CurlOption.DebugFunction, value); }
        public CurlProgressCallback ProgressFunction { get => Get<CurlProgressCallback>(CurlOption.ProgressFunction); set => SetOpt(CurlOption.ProgressFunction, value); }
        public CurlSslContextCallback SslContextFunction { get => Get<CurlSslContextCallback>(CurlOption.SslContextFunction); set => SetOpt(CurlOption.SslContextFunction, value); }
        public CurlIoctlCallback IoctlFunction { get => Get<CurlIoctlCallback>(CurlOption.IoctlFunction); set => SetOpt(CurlOption.IoctlFunction, value); }

        // Results of the last transfer (seconds for times). libcurl 7.88 reports no queue time before name resolution and
        // no end-of-upload time: PreResolveTime and PostTransferTime are 0; FirstSendTime is the pre-transfer time.
        public double PreResolveTime => 0;
        public double NameLookupTime => Info(CurlInfo.NameLookupTime);
        public double ConnectTime => Info(CurlInfo.ConnectTime);
        public double AppConnectTime => Info(CurlInfo.AppConnectTime);
        public double FirstSendTime => Info(CurlInfo.PreTransferTime);
        public double PreTransferTime => Info(CurlInfo.PreTransferTime);
        public double StartTransferTime => Info(CurlInfo.StartTransferTime);
        public double PostTransferTime => 0;
        public double TotalTime => Info(CurlInfo.TotalTime);
        public double RedirectTime => Info(CurlInfo.RedirectTime);
        public double SizeUpload => Info(CurlInfo.SizeUpload);
        public double SizeDownload => Info(CurlInfo.SizeDownload);
        public double SpeedUpload => Info(CurlInfo.SpeedUpload);
        public double SpeedDownload => Info(CurlInfo.SpeedDownload);
        public double ContentLengthDownload => Info(CurlInfo.ContentLengthDownload);
        public double ContentLengthUpload => Info(CurlInfo.ContentLengthUpload);
        public string EffectiveUrl => InfoText(CurlInfo.EffectiveUrl);
        public string ContentType => InfoText(CurlInfo.ContentType);
        public string RedirectUrl => InfoText(CurlInfo.RedirectUrl);
        public string PrimaryIp => InfoText(CurlInfo.PrimaryIp);
        public int ResponseCode => InfoNumber(CurlInfo.ResponseCode);
        public int HttpConnectCode => InfoNumber(CurlInfo.HttpConnectCode);
        public int LocalPort => InfoNumber(CurlInfo.LocalPort);
        public int HeaderSize => InfoNumber(CurlInfo.HeaderSize);
        public int RequestSize => InfoNumber(CurlInfo.RequestSize);
        public int HttpAuthAvail => InfoNumber(CurlInfo.HttpAuthAvail);
        public int ProxyAuthAvail => InfoNumber(CurlInfo.ProxyAuthAvail);
        public int SslVerifyResult => InfoNumber(CurlInfo.SslVerifyResult);
        public int RedirectCount => InfoNumber(CurlInfo.RedirectCount);
        public int OsErrno => InfoNumber(CurlInfo.OsErrno);
        public int NumConnects => InfoNumber(CurlInfo.NumConnects);
        public DateTime FileTime { get { var t = DateTime.MinValue; GetInfo(CurlInfo.FileTime, ref t); return t; } }
        public CurlSlist SslEngines { get { CurlSlist list = null; GetInfo(CurlInfo.SslEngines, ref list); return list; } }
        public CurlCode LastErrorCode { get; private set; }
        public string LastErrorDescription => ErrorBuffer.Length != 0 ? ErrorBuffer : StrError(LastErrorCode);

        public CurlCode Perform()
        {
            _callbackError = null;
            Marshal.WriteByte(_errorBuffer, 0);
            LastErrorCode = NativeMethods.curl_easy_perform(_handle);
            var error = _callbackError;
            _callbackError = null;
            error?.Throw();
            return LastErrorCode;
        }

        /// <summary>
        /// Values: bool (on = 1; host verification on = 2), numbers and enumerations, string (libcurl copies it),
        /// CurlSlist, CurlShare, CurlHttpMultiPartForm, a callback delegate, or any object for the callback data options.
        /// </summary>
        public CurlCode SetOpt(CurlOption option, object parameter)
        {
            _options[option] = parameter;
            int code = (int)option;
            if (code >= 30000)
                return NativeMethods.curl_easy_setopt(_handle, code, Convert.ToInt64(parameter ?? 0L));
            if (code >= 20000)
                return SetCallback(option, parameter);
            if (code >= 10000)
            {
                if (DataOnly.Contains(option))
                    return CurlCode.Ok;
                switch (parameter)
                {
                    case string text:
                        // CURLOPT_POSTFIELDS would keep our pointer: the copying variant is used for text bodies.
                        var native = Marshal.StringToCoTaskMemUTF8(text);
                        try { return NativeMethods.curl_easy_setopt(_handle, option == CurlOption.PostFields ? (int)CurlOption.CopyPostFields : code, native); }
                        finally { Marshal.FreeCoTaskMem(native); }
                    case CurlSlist list: return NativeMethods.curl_easy_setopt(_handle, code, list.Handle);
                    case CurlShare share: return NativeMethods.curl_easy_setopt(_handle, code, share.Handle);
                    case CurlHttpMultiPartForm form: return NativeMethods.curl_easy_setopt(_handle, code, form.Handle);
                    default: return NativeMethods.curl_easy_setopt(_handle, code, IntPtr.Zero);
                }
            }
            long value = parameter switch
            {
                bool on => on ? (option == CurlOption.SslVerifyhost || option == CurlOption.ProxySslVerifyhost ? 2 : 1) : 0,
                null => 0,
                _ => Convert.ToInt64(parameter)
            };
            return NativeMethods.curl_easy_setopt(_handle, code, value);
        }

        public CurlCode GetInfo(CurlInfo info, ref object objInfo)
        {
            switch ((int)info & 0xF00000)
            {
                case 0x100000: { string v = null; var rc = GetInfo(info, ref v); objInfo = v; return rc; }
                case 0x200000: { int v = 0; var rc = GetInfo(info, ref v); objInfo = v; return rc; }
                case 0x300000: { double v = 0; var rc = GetInfo(info, ref v); objInfo = v; return rc; }
                default: { CurlSlist v = null; var rc = GetInfo(info, ref v); objInfo = v; return rc; }
            }
        }

        public CurlCode GetInfo(CurlInfo info, ref string strVal)
        {
            var rc = NativeMethods.curl_easy_getinfo(_handle, (int)info, out IntPtr value);
            strVal = Marshal.PtrToStringUTF8(value);
            return rc;
        }

        public CurlCode GetInfo(CurlInfo info, ref double dblVal) => NativeMethods.curl_easy_getinfo(_handle, (int)info, out dblVal);

        public CurlCode GetInfo(CurlInfo info, ref int intVal)
        {
            var rc = NativeMethods.curl_easy_getinfo(_handle, (int)info, out long value);
            intVal = (int)value;
            return rc;
        }

        public CurlCode GetInfo(CurlInfo info, ref CurlSlist slist)
        {
            var rc = NativeMethods.curl_easy_getinfo(_handle, (int)info, out IntPtr value);
            slist = new CurlSlist(value);
            return rc;
        }

        /// <summary>
        /// A time info (seconds since 1970) as UTC; DateTime.MinValue when the server gave none (-1).
        /// </summary>
        public CurlCode GetInfo(CurlInfo info, ref DateTime dt)
        {
            var rc = NativeMethods.curl_easy_getinfo(_handle, (int)info, out long seconds);
            dt = seconds < 0 ? DateTime.MinValue : DateTime.UnixEpoch.AddSeconds(seconds);
            return rc;
        }

        public string StrError(CurlCode code) => Marshal.PtrToStringUTF8(NativeMethods.curl_easy_strerror(code));

        public string Escape(string url)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(url);
            var escaped = NativeMethods.curl_easy_escape(_handle, bytes, bytes.Length);
            try { return Marshal.PtrToStringUTF8(escaped); }
            finally { NativeMethods.curl_free(escaped); }
        }

        public string Unescape(string url)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(url);
            var plain = NativeMethods.curl_easy_unescape(_handle, bytes, bytes.Length, out int length);
            try { return Marshal.PtrToStringUTF8(plain, length); }
            finally { NativeMethods.curl_free(plain); }
        }

        /// <summary>
        /// Back to libcurl's defaults on the same handle (curl_easy_reset).
        /// </summary>
        public void Reset()
        {
            NativeMethods.curl_easy_reset(_handle);
            _options.Clear();
            _postData = null;
            InstallErrorBuffer();
        }

        /// <summary>
        /// A new handle carrying every option set on this one, callbacks included.
        /// </summary>
        public CurlEasy Clone()
        {
            var clone = new CurlEasy();
            foreach (var option in _options)
                clone.SetOpt(option.Key, option.Value);
            clone.PostData = _postData;
            return clone;
        }

        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
                NativeMethods.curl_easy_cleanup(_handle);
            if (_errorBuffer != IntPtr.Zero)
                Marshal.FreeHGlobal(_errorBuffer);
            _handle = IntPtr.Zero;
            _errorBuffer = IntPtr.Zero;
        }

        private T Get<T>(CurlOption option, T fallback = default) => _options.TryGetValue(option, out var value) && value is T typed ? typed : fallback;

        private double Info(CurlInfo info) { double value = 0; GetInfo(info, ref value); return value; }

        private int InfoNumber(CurlInfo info) { int value = 0; GetInfo(info, ref value); return value; }

        private string InfoText(CurlInfo info) { string value = null; GetInfo(info, ref value); return value; }

        private void InstallErrorBuffer()
        {
            Marshal.WriteByte(_errorBuffer, 0);
            NativeMethods.curl_easy_setopt(_handle, (int)CurlOption.ErrorBuffer, _errorBuffer);
        }

        private CurlCode SetCallback(CurlOption option, object callback)
        {
            Delegate thunk = option switch
            {
                CurlOption.WriteFunction => _write,
                CurlOption.HeaderFunction => _header,
                CurlOption.ReadFunction => _read,
                CurlOption.DebugFunction => _debug,
                CurlOption.ProgressFunction => _progress,
                CurlOption.SslContextFunction => _sslCtx,
                _ => _ioctl
            };
            if (option == CurlOption.ProgressFunction)
                SetOpt(CurlOption.NoProgress, callback == null);
            var pointer = callback == null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(thunk);
            return NativeMethods.curl_easy_setopt(_handle, (int)option, pointer);
        }

        // Native-to-managed thunks: exceptions must not cross into libcurl, so they are kept for Perform.
        private int Guard(Func<int> callback, int onError)
        {
            if (_callbackError != null)
                return onError;
            try { return callback(); }
            catch (Exception ex)
            {
                _callbackError = ExceptionDispatchInfo.Capture(ex);
                return onError;
            }
        }

        private nuint OnData(CurlOption function, CurlOption data, IntPtr buffer, nuint size, nuint count)
        {
            return (nuint)Guard(() =>
            {
                var bytes = new byte[checked((int)(size * count))];
                Marshal.Copy(buffer, bytes, 0, bytes.Length);
                return function == CurlOption.WriteFunction
                    ? WriteFunction(bytes, (int)size, (int)count, Get<object>(data))
                    : HeaderFunction(bytes, (int)size, (int)count, Get<object>(data));
            }, 0);
        }

        private nuint OnRead(IntPtr buffer, nuint size, nuint count, IntPtr userdata)
        {
            const int abort = 0x10000000; // CURL_READFUNC_ABORT
            return (nuint)Guard(() =>
            {
                var bytes = new byte[checked((int)(size * count))];
                int read = ReadFunction(bytes, (int)size, (int)count, Get<object>(CurlOption.ReadData));
                Marshal.Copy(bytes, 0, buffer, Math.Min(read, bytes.Length));
                return read;
            }, abort);
        }

        private int OnDebug(IntPtr handle, int type, IntPtr data, nuint size, IntPtr userdata)
        {
            Guard(() =>
            {
                DebugFunction((CurlInfoType)type, Marshal.PtrToStringUTF8(data, (int)size), (int)size, Get<object>(CurlOption.DebugData));
                return 0;
            }, 0);
            return 0;
        }

        private int OnProgress(IntPtr clientp, double dlTotal, double dlNow, double ulTotal, double ulNow)
            => Guard(() => ProgressFunction(Get<object>(CurlOption.ProgressData), dlTotal, dlNow, ulTotal, ulNow), 1);

        private int OnSslContext(IntPtr handle, IntPtr sslCtx, IntPtr userdata)
            => Guard(() => (int)SslContextFunction(new CurlSslContext(sslCtx), Get<object>(CurlOption.SslCtxData)), (int)CurlCode.AbortedByCallback);
    }
}
