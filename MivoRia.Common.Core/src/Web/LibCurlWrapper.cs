using System;
using System.Runtime.InteropServices;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Web
{
    /// <summary>
    /// One libcurl easy handle (Debian's libcurl4, libcurl.so.4) with the options HttpUploader uses: URL,
    /// headers, POST body, timeouts, TLS verification, header/body/debug callbacks and the timing infos.
    /// </summary>
    public sealed class LibCurlWrapper : IDisposable
    {
        /// <summary>
        /// Resolved by file name through the native loader; a system without this soname fails with
        /// DllNotFoundException on the first native call.
        /// </summary>
        private const string LibCurl = "libcurl.so.4";

        /// <summary>
        /// Values must equal libcurl's CURLcode numbers, because curl_easy_perform's int result is
        /// read straight into this enum.
        /// </summary>
        public enum CurlCode
        {
            Ok = 0, UnsupportedProtocol = 1, FailedInit = 2, UrlMalformat = 3, CouldntResolveProxy = 5, CouldntResolveHost = 6,
            CouldntConnect = 7, RemoteAccessDenied = 9, FtpAcceptFailed = 10, FtpCantGetHost = 15, PartialFile = 18, WriteError = 23,
            OperationTimedout = 28, SslConnectError = 35, AbortedByCallback = 42, TooManyRedirects = 47, GotNothing = 52,
            SslEngineNotFound = 53, SslEngineSetFailed = 54, SendError = 55, RecvError = 56, SslCertProblem = 58, SslCipher = 59,
            PeerFailedVerification = 60, FileSizeExceeded = 63, UseSslFailed = 64, SendFailRewind = 65, SslEngineInitFailed = 66,
            LoginDenied = 67, SslCaCertBadFile = 77, SslShutdownFailed = 80, SslCrlBadFile = 82, SslIssuerError = 83,
            SslPinnedPubKeyNotMatch = 90, SslInvalidCertStatus = 91, AuthError = 94, Http3 = 95, QuicConnectError = 96, Proxy = 97,
            SslClientCert = 98, UnrecoverablePoll = 99,
        }

        public enum CurlInfoType
        {
            Text = 0, HeaderIn = 1, HeaderOut = 2, DataIn = 3, DataOut = 4, SslDataIn = 5, SslDataOut = 6,
        }

        /// <summary>Body/header callback: returns the bytes taken (size * nmemb), anything else aborts.</summary>
        public delegate int DataCallback(IntPtr buffer, int size, int nmemb, IntPtr userData);

        /// <summary>Debug callback (CURLOPT_DEBUGFUNCTION): type is a CurlInfoType; returns 0.</summary>
        public delegate int DebugCallback(IntPtr handle, int type, IntPtr data, int size, IntPtr userPtr);

        /// <summary>
        /// Option ids follow libcurl's numbering: below 10000 takes a long, 10000 and up a pointer,
        /// 20000 and up a function pointer, 30000 and up a curl_off_t. Example: OptUrl = 10000 + 2.
        /// Each must go through the matching SetOpt overload.
        /// </summary>
        private const int OptWriteData = 10001, OptUrl = 10002, OptPostFields = 10015, OptHttpHeader = 10023, OptHeaderData = 10029,
            OptDebugData = 10095, OptWriteFunction = 20011, OptHeaderFunction = 20079, OptDebugFunction = 20094, OptTimeout = 13,
            OptVerbose = 41, OptPost = 47, OptSslVerifyPeer = 64, OptConnectTimeout = 78, OptSslVerifyHost = 81, OptNoSignal = 99,
            OptPostFieldSizeLarge = 30120;
        /// <summary>
        /// 0x200000 marks long infos and 0x300000 marks double infos; the low bits pick the item,
        /// so each id must be read with the matching GetInfo overload.
        /// </summary>
        private const int InfoResponseCode = 0x200002, InfoTotalTime = 0x300003, InfoNameLookupTime = 0x300004, InfoConnectTime = 0x300005,
            InfoPreTransferTime = 0x300006, InfoStartTransferTime = 0x300011, InfoAppConnectTime = 0x300021;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate UIntPtr NativeDataCallback(IntPtr buffer, UIntPtr size, UIntPtr nmemb, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int NativeDebugCallback(IntPtr handle, int type, IntPtr data, UIntPtr size, IntPtr userPtr);

        [DllImport(LibCurl)] private static extern int curl_global_init(long flags);
        [DllImport(LibCurl)] private static extern IntPtr curl_easy_init();
        [DllImport(LibCurl)] private static extern void curl_easy_cleanup(IntPtr handle);
        [DllImport(LibCurl)] private static extern CurlCode curl_easy_perform(IntPtr handle);
        [DllImport(LibCurl, EntryPoint = "curl_easy_setopt")] private static extern CurlCode SetOptLong(IntPtr handle, int option, long value);
        [DllImport(LibCurl, EntryPoint = "curl_easy_setopt")] private static extern CurlCode SetOptPtr(IntPtr handle, int option, IntPtr value);
        /// <summary>
        /// libcurl copies string options, so the marshalled UTF-8 buffer can be freed once the call
        /// returns; POSTFIELDS is the exception and is kept alive through _postData.
        /// </summary>
        [DllImport(LibCurl, EntryPoint = "curl_easy_setopt")] private static extern CurlCode SetOptString(IntPtr handle, int option, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);
        [DllImport(LibCurl, EntryPoint = "curl_easy_setopt")] private static extern CurlCode SetOptData(IntPtr handle, int option, NativeDataCallback value);
        [DllImport(LibCurl, EntryPoint = "curl_easy_setopt")] private static extern CurlCode SetOptDebug(IntPtr handle, int option, NativeDebugCallback value);
        [DllImport(LibCurl, EntryPoint = "curl_easy_getinfo")] private static extern CurlCode GetInfoLong(IntPtr handle, int info, out long value);
        [DllImport(LibCurl, EntryPoint = "curl_easy_getinfo")] private static extern CurlCode GetInfoDouble(IntPtr handle, int info, out double value);
        [DllImport(LibCurl)] private static extern IntPtr curl_slist_append(IntPtr list, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);
        [DllImport(LibCurl)] private static extern void curl_slist_free_all(IntPtr list);

        private static readonly object LockInit = new object();
        private static bool _globalInitDone;

        private readonly ILogger _logger;
        private IntPtr _handle;
        private IntPtr _headerList;
        private IntPtr _postData;
        // The native callbacks must live as long as the handle may call them.
        private NativeDataCallback _writeCallback, _headerCallback;
        private NativeDebugCallback _debugCallback;

        public LibCurlWrapper(ILogger logger)
        {
            _logger = logger;
            // curl_global_init runs once per process for all instances; the lock keeps two
            // constructors from running it at the same time.
            lock (LockInit)
            {
                if (!_globalInitDone)
                {
                    curl_global_init(3); // CURL_GLOBAL_ALL
                    _globalInitDone = true;
                }
            }
            _handle = curl_easy_init();
            if (IntPtr.Zero == _handle)
            {
                throw new InvalidOperationException("curl_easy_init failed.");
            }
            // NOSIGNAL stops libcurl from using signals for timeouts, which is needed when handles
            // are used from several threads.
            SetOptLong(_handle, OptNoSignal, 1);
        }

        public long ResponseCode => GetInfoLong(_handle, InfoResponseCode, out long value) == CurlCode.Ok ? value : 0;
        public double TotalTime => GetDouble(InfoTotalTime);
        public double NameLookupTime => GetDouble(InfoNameLookupTime);
        public double ConnectTime => GetDouble(InfoConnectTime);
        public double PreTransferTime => GetDouble(InfoPreTransferTime);
        public double AppConnectTime => GetDouble(InfoAppConnectTime);
        public double StartTransferTime => GetDouble(InfoStartTransferTime);

        public void IgnoreSslFailures(bool ignore)
        {
            SetOptLong(_handle, OptSslVerifyPeer, ignore ? 0 : 1);
            SetOptLong(_handle, OptSslVerifyHost, ignore ? 0 : 2);
        }

        public void SetConnectTimeout(long seconds) => SetOptLong(_handle, OptConnectTimeout, seconds);

        public void SetTimeout(long seconds) => SetOptLong(_handle, OptTimeout, seconds);

        public void SetUrl(string url) => SetOptString(_handle, OptUrl, url);

        /// <summary>Header lines separated by CR/LF ("Name: value").</summary>
        public void AddHeaders(string headers)
        {
            // This replaces the previous list rather than extending it. Null or blank input leaves
            // _headerList zero, and setting a null list clears the custom headers.
            FreeHeaders();
            foreach (string line in (headers ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                _headerList = curl_slist_append(_headerList, line.Trim());
            }
            SetOptPtr(_handle, OptHttpHeader, _headerList);
        }

        /// <summary>The POST body (copied to native memory; null sends a GET).</summary>
        public void AddPostData(byte[] data)
        {
            FreePostData();
            if (null == data)
            {
                return;
            }
            // At least one byte is allocated so an empty body still has a non-null pointer;
            // libcurl reads only the size set below.
            _postData = Marshal.AllocHGlobal(Math.Max(1, data.Length));
            Marshal.Copy(data, 0, _postData, data.Length);
            SetOptLong(_handle, OptPost, 1);
            // An explicit size makes libcurl send the bytes as given instead of stopping at the
            // first zero byte.
            SetOptLong(_handle, OptPostFieldSizeLarge, data.Length);
            // libcurl does not copy POSTFIELDS, so the buffer stays allocated until the next
            // AddPostData or Dispose.
            SetOptPtr(_handle, OptPostFields, _postData);
        }

        public void AddWriteCallback(DataCallback callback, IntPtr userData)
        {
            // Keeping the delegate in a field stops the GC from collecting it while libcurl holds
            // its pointer.
            _writeCallback = Wrap(callback);
            SetOptData(_handle, OptWriteFunction, _writeCallback);
            SetOptPtr(_handle, OptWriteData, userData);
        }

        public void AddHeaderCallback(DataCallback callback, IntPtr userData)
        {
            _headerCallback = Wrap(callback);
            SetOptData(_handle, OptHeaderFunction, _headerCallback);
            SetOptPtr(_handle, OptHeaderData, userData);
        }

        public void AddDebugCallback(DebugCallback callback, IntPtr userData)
        {
            _debugCallback = (handle, type, data, size, user) => callback(handle, type, data, (int)size, user);
            SetOptDebug(_handle, OptDebugFunction, _debugCallback);
            SetOptPtr(_handle, OptDebugData, userData);
            // libcurl calls the debug function only when verbose mode is on.
            SetOptLong(_handle, OptVerbose, 1);
        }

        public CurlCode PerformRequest()
        {
            CurlCode code = curl_easy_perform(_handle);
            if (CurlCode.Ok != code)
            {
                _logger?.Debug("LibCurlWrapper: curl_easy_perform returned {0}", code);
            }
            return code;
        }

        public void Dispose()
        {
            // The handle is cleaned up before the header list and body it points to are freed.
            // Repeated calls do nothing further.
            if (IntPtr.Zero != _handle)
            {
                curl_easy_cleanup(_handle);
                _handle = IntPtr.Zero;
            }
            FreeHeaders();
            FreePostData();
        }

        private static NativeDataCallback Wrap(DataCallback callback)
        {
            // A negative return is clamped to 0. Any value other than size * nmemb makes libcurl
            // abort the transfer with WriteError.
            return (buffer, size, nmemb, user) => (UIntPtr)(ulong)Math.Max(0, callback(buffer, (int)size, (int)nmemb, user));
        }

        private double GetDouble(int info)
        {
            return GetInfoDouble(_handle, info, out double value) == CurlCode.Ok ? value : 0.0;
        }

        private void FreeHeaders()
        {
            if (IntPtr.Zero != _headerList)
            {
                curl_slist_free_all(_headerList);
                _headerList = IntPtr.Zero;
            }
        }

        private void FreePostData()
        {
            if (IntPtr.Zero != _postData)
            {
                Marshal.FreeHGlobal(_postData);
                _postData = IntPtr.Zero;
            }
        }
    }
}
