/*
 * Posts a block of sync data to a sibling scheduler machine's sync handler and reports whether the
 * sibling accepted it. DoSyncAsync stores the target, payload, sync type and optional header value
 * in instance fields and then starts the base class request. The base class reads those fields
 * back through AcquirePostData, GetNextWebRequestHeaders and GetNextWebRequestUrl, and judges the
 * reply with ValidateResponseDataAsync. Each call to DoSyncAsync overwrites the fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    public class SynchronizerRequestJob : BaseHttpClientRequestJob
    {
        #region Members
        public const string PostFromKey = @"from";
        public const string PostTypeKey = @"type";
        public const string ResponseValueFailure = @"0";
        public const string ResponseValueSuccess = @"1";
        private const string HandlerPathPreFormat = @"{{0}}/hawkscheduleserver/sync.ashx?from={0}&type={{1}}";
        public static HttpClient HttpClientForUnitTesing { get; set; }
        /// <summary>
        /// All instances share this client unless HttpClientForUnitTesing is non-null when the job
        /// is constructed.
        /// </summary>
        private static readonly HttpClient SiblingHttpClient = new HttpClient();

        private AvailableSchedulerStatusCode _statusCode;
        private byte[] _syncPostDataBytes;
        private string _handlerPathFormat;
        private string _headerMachineName;
        private string _sibilingMachineName;
        private SyncType _syncType;
        #endregion

        #region Properties
        public enum SyncType
        {
            TestQueue = 0,
            GlobalVariable = 1,
            EmulatedPlus = 2,
            AgentToken = 3,
            Feo = 4,
            AgentActivity = 5
        }

        public AvailableSchedulerStatusCode StatusCode { get { return _statusCode; } }
        #endregion

        #region Construction
        public SynchronizerRequestJob()
            : base(HttpClientForUnitTesing ?? SiblingHttpClient, "test-queue-sync", null) // the URL comes from GetNextWebRequestUrl
        {
            HttpMethod = HttpMethod.Post;
            _handlerPathFormat = string.Format(CultureInfo.InvariantCulture, HandlerPathPreFormat, MachineJobUtility.MachineName);
        }
        #endregion

        public async Task<bool> DoSyncAsync(string sibilingMachineName, byte[] syncPostDataBytes, SyncType syncType, string headerMachineName = null, bool useSecureConnection = false, CancellationToken token = new CancellationToken())
        {
            _sibilingMachineName = UrlUtility.ReplaceScheme(sibilingMachineName, useSecureConnection ? @"https://" : @"http://");
            _syncPostDataBytes = syncPostDataBytes;
            _syncType = syncType;
            // The status code is reset before the request so that a value read on an earlier call
            // does not survive a response without a CPS header.
            _statusCode = AvailableSchedulerStatusCode.NotAvailable;
            _headerMachineName = headerMachineName;
            var isSuccessful = await DoWebRequestAsync(token);
            return isSuccessful;
        }

        protected override byte[] AcquirePostData()
        {
            return _syncPostDataBytes;
        }

        protected override string GetNextWebRequestHeaders()
        {
            return _headerMachineName;
        }

        protected override string GetNextWebRequestUrl()
        {
            return string.Format(CultureInfo.InvariantCulture, _handlerPathFormat, _sibilingMachineName, (byte)_syncType);
        }

        protected override bool HasMoreWebRequests()
        {
            // This is true only while a payload is set.
            return _syncPostDataBytes != null;
        }

        protected override async Task<bool> ValidateResponseDataAsync(HttpResponseMessage response)
        {
            // A non-success status throws HttpRequestException instead of returning false.
            response.EnsureSuccessStatusCode();
            // The first CPS header value that parses as an integer becomes StatusCode, and values
            // that fail to parse are skipped.
            if (response.Headers.TryGetValues(@"CPS", out var headerValues))
            {
                foreach (var headerValue in headerValues)
                {
                    if (int.TryParse(headerValue, out var val))
                    {
                        _statusCode = (AvailableSchedulerStatusCode)val;
                        break;
                    }
                }
            }
            var syncResultByteData = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            var syncResult = syncResultByteData != null ? Encoding.UTF8.GetString(syncResultByteData) : (string)null;
            // The comparison is ordinal, so only a body of exactly 1 succeeds. A body of 0, an
            // empty body or trailing whitespace all yield false.
            return string.Equals(syncResult, ResponseValueSuccess);
        }

        [ExcludeFromCodeCoverage]
        protected override bool ValidateResponseData(byte[] responseData)
        {
            return false;
        }
    }
}
