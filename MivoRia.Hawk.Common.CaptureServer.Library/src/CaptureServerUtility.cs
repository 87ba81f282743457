using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.CaptureServer.Library
{
    /// <summary>
    /// Capture-server settings and helpers shared by the agents (upload of capture files) and the
    /// capture server (where the files are stored): the upload URLs, the cache directories, the
    /// capture file names and the HTTP upload itself.
    /// </summary>
    public static class CaptureServerUtility
    {
        public const string ClassName = nameof(CaptureServerUtility);
        public const string UploadEndpointPath = "/hawkcaptureserver/up.ashx";
        public const string CaptureFileExtension = ".dat";
        public const string CaptureFileExtensionCompressed = ".dat.gz";

        private const string ParameterCaptureServerUrl = "CaptureServerUrl";
        private const string ParameterCaptureServerUrlDescription = "Specifies the URL the capture data is uploaded to.";
        private const string ParameterCaptureServerUrlDefault = "http://localhost" + UploadEndpointPath;
        private const string ParameterCaptureDirectory = "CaptureServerDirectory";
        private const string ParameterCaptureDirectoryDescription = "Specifies the root directory the capture server stores the test and instant-test capture files in.";
        private const string ParameterMaxResponseContentBytes = "CaptureServerMaxResponseContentBytes";
        private const string ParameterMaxResponseContentBytesDescription = "Specifies the max-#-of-bytes of captured response content kept per request.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxResponseContentBytesLimits = new ConfigParameterIntegerLimits(512 * 1024, 16 * 1024, 16 * 1024 * 1024);

        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        private static string _captureServerUrl = ParameterCaptureServerUrlDefault;
        private static string _captureServerUrlOverride;
        private static string _directoryRoot;

        public enum ImageFormatType : byte
        {
            Jpeg = 0,
            Png = 1,
        }

        public enum ImageContentType : byte
        {
            Final = 0,
            FilmStrip = 1,
        }

        [Flags]
        public enum TextContentSectionFlags
        {
            None = 0,
            RequestHeaders = 1,
            ResponseHeaders = 2,
            ResponseContent = 4,
            SslCertificateData = 8,
            All = RequestHeaders | ResponseHeaders | ResponseContent | SslCertificateData,
        }

        /// <summary>
        /// Format byte of a capture record; Protobuf is the 4 that CaptureFileData writes in its
        /// protobuf prefix.
        /// </summary>
        public enum SerializationFormat : byte
        {
            Binary = 0,
            Protobuf = 4,
        }

        public static int MaxRequestHeaderBytes { get; set; } = 64 * 1024;
        public static int MaxResponseHeaderBytes { get; set; } = 64 * 1024;
        public static int MaxResponseContentBytes { get; set; } = ParameterMaxResponseContentBytesLimits.DefaultInt;
        /// <summary>
        /// The root document of a page may keep more content than any other request.
        /// </summary>
        public static int MaxResponseContentBytesRoot { get; set; } = 4 * 1024 * 1024;
        public static int MaxSslCertificateDataBytes { get; set; } = 64 * 1024;

        /// <summary>
        /// The upload URL in use: the override when one is set, else the configured URL.
        /// </summary>
        public static string UploadUrl => _captureServerUrlOverride ?? _captureServerUrl;

        /// <summary>
        /// Upload URL for instant-test captures; null means UploadUrl.
        /// </summary>
        public static string InstantTestUploadUrl { get; set; }

        /// <summary>
        /// Root of the stored capture files; defaults to "captures" under the application root.
        /// </summary>
        public static string DirectoryRoot
        {
            get { return _directoryRoot ?? FileUtility.ConcatenatePaths(FileUtility.RootDirectory, "captures"); }
            set { _directoryRoot = value; }
        }

        public static string DirectoryTests => FileUtility.ConcatenatePaths(DirectoryRoot, "tests");
        public static string DirectoryInstantaneous => FileUtility.ConcatenatePaths(DirectoryRoot, "instantaneous");

        public static void AddParameters(ConfigParameterContainer parameters, bool isCaptureServer = false, bool isAgent = true)
        {
            if (isAgent)
            {
                parameters.Add(new StringConfigParameter(ParameterCaptureServerUrl, ParameterCaptureServerUrlDescription, ParameterCaptureServerUrlDefault,
                                                         x => _captureServerUrl = NormalizeUrl(x, false) ?? ParameterCaptureServerUrlDefault));
            }

            if (isCaptureServer)
            {
                parameters.Add(new StringConfigParameter(ParameterCaptureDirectory, ParameterCaptureDirectoryDescription, null,
                                                         x => _directoryRoot = string.IsNullOrEmpty(x) ? null : x));
            }

            parameters.Add(new IntConfigParameter(ParameterMaxResponseContentBytes, ParameterMaxResponseContentBytesDescription,
                                                  ParameterMaxResponseContentBytesLimits, x => MaxResponseContentBytes = x));
        }

        /// <summary>
        /// Creates the directories the upload cache and the capture store use.
        /// </summary>
        public static void Init()
        {
            Directory.CreateDirectory(FileUtility.ConcatenateDirectoryAndFile(FileUtility.DirectoryCache, "upload_capture"));
            Directory.CreateDirectory(DirectoryTests);
            Directory.CreateDirectory(DirectoryInstantaneous);
        }

        /// <summary>
        /// Sets (or, with null, clears) the capture-server URL. A bare server URL gets the upload
        /// path; a full upload URL is kept. saveConfiguration makes it the configured URL instead
        /// of an override; forceSslUsage switches http to https.
        /// </summary>
        public static void UpdateCaptureServerUrlOverride(string captureServerUrl, bool saveConfiguration = true, bool forceSslUsage = false)
        {
            var url = NormalizeUrl(captureServerUrl, forceSslUsage);
            if (saveConfiguration && url != null)
            {
                _captureServerUrl = url;
                _captureServerUrlOverride = null;
            }
            else
            {
                _captureServerUrlOverride = url;
            }
        }

        /// <summary>
        /// Name of the file a capture record is stored in, e.g. "12_34_5678_3_0_20240101120000.dat";
        /// extraHashData appends a unique part so records of one test run never share a file.
        /// </summary>
        public static string GetCaptureFileName(CaptureFileData data, bool compressed, bool extraHashData)
        {
            var name = string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}_{3}_{4}_{5:yyyyMMddHHmmss}",
                                     data.DivisionId, data.SyntheticLocationId, data.Id, data.MonitorTypeId, data.TransactionStepIndex, data.ReportWindowUtc);
            if (extraHashData)
            {
                name += "_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            }
            return name + (compressed ? CaptureFileExtensionCompressed : CaptureFileExtension);
        }

        /// <summary>
        /// The capture files of a directory, or null when the directory does not exist.
        /// </summary>
        public static string[] GetCaptureFilesFromDirectory(string directory)
        {
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return null;
            }
            return Directory.GetFiles(directory, "*" + CaptureFileExtension + "*");
        }

        /// <summary>
        /// POSTs one capture record to the capture server. error gets the HTTP status code (or 1
        /// when no response came); allowRepeat tells whether a later retry may succeed (no response,
        /// 408, 429 or 5xx).
        /// </summary>
        public static bool Upload(CaptureFileData data, bool compress, ref ushort error, out bool allowRepeat, ILogger log, string uploadUrl, SerializationFormat format)
        {
            allowRepeat = false;
            var url = uploadUrl ?? (data.IsInstantaneous ? InstantTestUploadUrl : null) ?? UploadUrl;
            try
            {
                byte[] body;
                if (format == SerializationFormat.Binary)
                {
                    body = data.ConvertToByteArray(compress);
                }
                else
                {
                    using (var stream = new MemoryStream())
                    {
                        data.Write(new BinaryWriter(stream));
                        body = stream.ToArray();
                    }
                    compress = false;
                }

                var content = new ByteArrayContent(body);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                if (compress)
                {
                    content.Headers.ContentEncoding.Add("gzip");
                }

                using (var response = Client.PostAsync(url, content).GetAwaiter().GetResult())
                {
                    var status = (int)response.StatusCode;
                    error = response.IsSuccessStatusCode ? (ushort)0 : (ushort)status;
                    allowRepeat = !response.IsSuccessStatusCode && (status >= 500 || status == 408 || status == 429);
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is System.Threading.Tasks.TaskCanceledException || ex is IOException)
            {
                error = 1;
                allowRepeat = true;
                log?.Warn("{0}.Upload - upload to '{1}' failed: {2}", ClassName, url, ex.Message);
                return false;
            }
        }

        private static string NormalizeUrl(string url, bool forceSslUsage)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }
            var builder = new UriBuilder(url.Trim());
            if (builder.Path.Length <= 1)
            {
                builder.Path = UploadEndpointPath;
            }
            if (forceSslUsage && builder.Scheme == Uri.UriSchemeHttp)
            {
                var isDefaultPort = builder.Uri.IsDefaultPort;
                builder.Scheme = Uri.UriSchemeHttps;
                if (isDefaultPort)
                {
                    builder.Port = -1;
                }
            }
            return builder.Uri.AbsoluteUri;
        }
    }
}
