/*
 * Sends a block of synchronization bytes as an HTTP POST to a sibling scheduler machine's sync
 * handler and reports whether that machine answered with success. DoSyncAsync stores the target
 * address, body, sync type and optional header value in instance fields and then starts the base
 * class's request, and the overrides below hand those fields back as URL, body and header. The
 * response check records a numeric status from the CPS header and succeeds only on a body of
 * exactly "1". Per-call state lives in fields, so two syncs running at once on one instance would
 * overwrite each other's values.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    using MivoRia.Common.Core.Web;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using Common.BackEndDataObjects.Feeder;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    public class SynchronizerRequestJob : BaseHttpClientRequestJob
    {
        /// <summary>
        /// When set before construction, this client replaces the shared one for every instance
        /// built afterwards; it is read only in the constructor.
        /// </summary>
        public static HttpClient HttpClientForUnitTesing { get; set; }
        private static readonly HttpClient SyncHttpClient = new HttpClient();
        public const string PostFromKey = "from";
        public const string PostTypeKey = "type";
        public const string ResponseValueFailure = "0";
        public const string ResponseValueSuccess = "1";
        /// <summary>
        /// Formatted twice: the doubled braces survive the constructor's pass, so machine name A
        /// gives "{0}/hawkscheduleserver/sync.ashx?from=A&amp;type={1}", which GetNextWebRequestUrl
        /// then fills with the sibling address and the sync type.
        /// </summary>
        private const string HandlerPathPreFormat = "{{0}}/hawkscheduleserver/sync.ashx?from={0}&type={{1}}";

        #region Post Data

        /// <summary>
        /// The status code.
        /// </summary>
        private AvailableSchedulerStatusCode _statusCode;
        public AvailableSchedulerStatusCode StatusCode => _statusCode;

        private byte[] _syncPostDataBytes;
        private string _handlerPathFormat;
        private string _headerMachineName;
        private string _sibilingMachineName;
        private SyncType _syncType;
        /// <summary>
        /// The numeric value is cast to byte and sent as the type query value, e.g. Feo goes out as
        /// type=4.
        /// </summary>
        public enum SyncType : int
        {
            TestQueue = 0, 
            GlobalVariable = 1, 
            EmulatedPlus = 2, 
            AgentToken = 3, 
            Feo = 4, 
            AgentActivity = 5
        }

        #endregion

        public SynchronizerRequestJob()
            : base(HttpClientForUnitTesing ?? SyncHttpClient, "test-queue-sync")
        {
            HttpMethod = HttpMethod.Post;
            _handlerPathFormat = string.Format(CultureInfo.InvariantCulture, SynchronizerRequestJob.HandlerPathPreFormat, MachineJobUtility.MachineName);
        }

            
        public async Task<bool> DoSyncAsync(string sibilingMachineName, byte[] syncPostDataBytes, SyncType syncType, string headerMachineName = null, bool useSecureConnection = false, CancellationToken token = default(CancellationToken))
        {
            // Forces the scheme chosen by useSecureConnection onto the sibling address before it
            // becomes the {0} part of the URL.
            _sibilingMachineName = UrlUtility.ReplaceScheme(sibilingMachineName, useSecureConnection ? "https://" : "http://");
            _syncPostDataBytes = syncPostDataBytes;
            _syncType = syncType;
            // Reset so a status read from an earlier call's CPS header cannot carry into this one;
            // it stays Unknown if the response has no numeric CPS value.
            _statusCode = AvailableSchedulerStatusCode.Unknown;
            _headerMachineName = headerMachineName;
            return await DoWebRequestAsync(token);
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
            return _syncPostDataBytes != null;
        }

        protected override async Task<bool> ValidateResponseDataAsync(HttpResponseMessage response)
        {
            // Throws for a non-success HTTP status before any header or body is read.
            response.EnsureSuccessStatusCode();
            IEnumerable<string> headerValues;
            if (response.Headers.TryGetValues("CPS", out headerValues))
            {
                // Only the first value that parses as an int is used; non-numeric values are
                // skipped.
                foreach (var header in headerValues)
                {
                    int tmp;
                    if (int.TryParse(header, out tmp))
                    {
                        _statusCode = (AvailableSchedulerStatusCode)tmp;
                        break;
                    }
                }
            }

            var responseData = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            var data = responseData != null ? System.Text.Encoding.UTF8.GetString(responseData) : null;
            // Ordinal compare: only a body of exactly "1" counts as success, so "0", an empty body
            // or "1" with trailing whitespace all return false.
            return string.Equals(data, ResponseValueSuccess);
        }

        protected override bool ValidateResponseData(byte[] responseData)
        {
            // This byte-array check always reports failure; within this class only the async
            // response check above can succeed.
            return false;
        }
    }
}
