/*
 * Serves the "echo" monitor query. A GET returns the request's parameters as plain-text key=value
 * pairs. A POST is first checked by a per-second request counter shared across callers and guarded
 * by a SemaphoreSlim; throttled requests get status 429. Otherwise the request body, up to a
 * configured byte limit, is copied into a memory stream and returned. Init creates and registers
 * the single instance. AddParameters links two configuration values to the static limits used by
 * the throttle and the body copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Monitor
{
    public class MonitorEchoSingleton : IMonitorQuery, IMonitorQueryPostAsync
    {
        public const string
            MonitorNameStatic = "echo",
            ClassName = "MonitorEchoSingleton";

        /// <summary>
        /// Names and descriptions of the two configuration entries registered in AddParameters.
        /// </summary>
        private const string
            ParameterMaxRequestsPerSec = "EchoPostMaxRequestPerSec",
            ParameterMaxRequestsPerSecDescription = "Specifies the maximum number of echo post requests that can be served per second.",
            ParameterMaxBodySize = "EchoPostMaxBodySize",
            ParameterMaxBodySizeDescription = "Specifies the maximum size in bytes of echo post requests.";

        /// <summary>
        /// Each limit supplies the default read into the static fields below and the range its
        /// configuration parameter accepts.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits
            ParameterMaxRequestsPerSecLimits = new ConfigParameterIntegerLimits(1, 1, 100),
            ParameterMaxBodySizeLimits = new ConfigParameterIntegerLimits(64 * 1024 * 1024, 1024, 128 * 1024 * 1024);

        #region Storage

        private static object _lockMonitor = new object();

        private static MonitorEchoSingleton _instance;

        /// <summary>
        /// Start at each limit's default and are overwritten by the setter callbacks in
        /// AddParameters when configuration is applied.
        /// </summary>
        private static int
            _maxRequestsPerSec = ParameterMaxRequestsPerSecLimits.DefaultInt,
            _maxBodySize = ParameterMaxBodySizeLimits.DefaultInt;

        /// <summary>
        /// Second-truncated time of the last POST checked; it starts at DateTime.MinValue, so the
        /// first request always counts as a new second.
        /// </summary>
        private DateTime _lastRequestTime;
        private int _countRequestsThisSec;

        #endregion // Storage

        #region Properties

        /// <summary>
        /// Static public reference to '_instance'.
        /// </summary>
        public static MonitorEchoSingleton Instance
        {
            get
            {
                return _instance;
            }
        }
        #endregion // Properties



        #region Public IMonitorQuery Interface Improvements (Instance / Methods)
        #region Construct / Destructors / Initialize

        /// <summary>
        /// This curtails default / accidental intializations of this class without 'Init'.
        /// </summary>
        protected MonitorEchoSingleton()
        { }

        /// <remarks>
        /// This methods auto-registers this instance in the 'IMonitorQuery' container (or your class pointing to it).
        /// </remarks>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public static MonitorEchoSingleton Init()
        {
            // Creates and registers the instance under the lock; a second call throws instead of
            // returning the existing instance.
            lock (_lockMonitor)
            {
                if (_instance == null)
                {
                    _instance = new MonitorEchoSingleton();
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }
        #endregion

        /// <summary>
        /// Acts as an async mutex with a single slot, serializing updates to _lastRequestTime and
        /// _countRequestsThisSec.
        /// </summary>
        private SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // The lambdas write the static fields, so a new configuration value applies to later
            // requests without restarting.
            parameters.Add(new IntConfigParameter(ParameterMaxRequestsPerSec, ParameterMaxRequestsPerSecDescription, ParameterMaxRequestsPerSecLimits, v => _maxRequestsPerSec = v));
            parameters.Add(new IntConfigParameter(ParameterMaxBodySize, ParameterMaxBodySizeDescription, ParameterMaxBodySizeLimits, v => _maxBodySize = v));
        }

        #endregion Public IMonitorQuery Interface Improvements (Instance / Methods)



        #region IMonitorQuery Interface Methods (PROPERTIES ONLY)

        /// <summary>
        /// This MUST match (case-insensitive) the name used to invoke monitor results in the URL string.<br />
        /// This value is automatically verified for uniqueness upon component registration.
        /// </summary>
        public string MonitorName
        {
            get
            {
                return MonitorNameStatic;
            }
        }

        public string MonitorDescription
        {
            get
            {
                return "This is used for making an HTTP 'echo' request, which will return whatever key-value pairs sent via the GET query-string's 'parameter' value back to the client. For POST requests, the request body is echoed back in the response.<br/>This is useful for network/application responsiveness.";
            }
        }

        #endregion IMonitorQuery Interface Methods (PROPERTIES ONLY)



        #region IMonitorQuery Interface Methods (METHODS ONLY)

        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            var ret = new StringBuilder();
            // Null parameters give an empty body; pairs are joined with '&' in dictionary order,
            // and keys and values are written without escaping.
            if (parameters != null)
            {
                foreach (var keyValue in parameters)
                {
                    if (0 < ret.Length) ret.Append('&');
                    ret.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", keyValue.Key, keyValue.Value);
                }
            }

            // Marks the response as plain UTF-8 text and tells browsers not to guess another
            // content type.
            responseContext?.SetHeader("X-Content-Type-Options", "nosniff");
            responseContext?.SetContentType("text/plain", "utf-8");
            return ret.ToString();
        }

        public async Task<Stream> PostMonitorQueryAsync(IDictionary<string, string> parameters, Stream bodyStream, IMonitorQueryResponseContext responseContext)
        {
            // The check runs before any of the body is read, so a throttled request never touches
            // bodyStream.
            if (await IsRequestThrottledAsync())
            {
                responseContext?.SetHeader("Retry-After", "1");
                responseContext?.SetContentType("text/plain", "utf-8");
                responseContext?.SetStatusCode(429); // Too Many Requests
                return new MemoryStream(Encoding.UTF8.GetBytes("Too Many Requests"));
            }

            var responseStream = new MemoryStream();
            var buffer = new byte[4096];
            // Caps the number of body bytes copied; any bytes beyond the cap stay unread and are
            // left out of the response.
            var countRemaining = _maxBodySize;

            while (0 < countRemaining)
            {
                // Reads in 4096-byte chunks, with the last chunk trimmed to the remaining
                // allowance; a cap of 10000 reads 4096, 4096, then 1808 bytes.
                var countToRead = Math.Min(countRemaining, 4096);
                var countRead = await bodyStream.ReadAsync(buffer, 0, countToRead);
                // A read of zero bytes means the body ended before the cap was reached.
                if (countRead == 0)
                {
                    break;
                }

                await responseStream.WriteAsync(buffer, 0, countRead);
                countRemaining -= countRead;
            }

          // Rewinds the stream so the caller reads the echoed bytes from the start.
          responseStream.Position = 0;
          responseContext?.SetContentType("application/octet-stream", "utf-8");
          return responseStream;
        }

        /// <summary>
        /// Asynchronously determines whether the current request should be throttled based on the maximum number of
        /// requests allowed per second.
        /// </summary>
        /// <remarks>
        /// The method is thread-safe and ensures that only the configured number of requests are allowed per second.
        /// </remarks>
        /// <returns>
        /// A task that represents the asynchronous operation. The task result is true if the request should be throttled
        /// due to exceeding the maximum number of requests per second; otherwise, false.
        /// </returns>
        private async Task<bool> IsRequestThrottledAsync()
        {
            // Waits asynchronously for the semaphore, and the finally block always releases it,
            // even on the early return.
            await _semaphore.WaitAsync();
            try
            {
            // Truncating to the whole second means all requests within the same calendar second
            // share one counter.
            var utcNow = DateTimeUtility.TruncateToSecond(DateTime.UtcNow);
            var elapsed = utcNow - _lastRequestTime;
            // Updated on every call, including throttled ones.
            _lastRequestTime = utcNow;
            // With the default limit of 1, a request at second 0.3 resets the count to 1 and
            // passes, one at 0.8 raises it to 2 and is throttled, and one at 1.1 starts a new
            // second.
            if (1 <= elapsed.TotalSeconds)
            {
                _countRequestsThisSec = 1;
            }
            else
            {
                if (++_countRequestsThisSec > _maxRequestsPerSec)
                {
                    return true;
                }
            }
            return false;
            }
            finally
            {
              _semaphore.Release();
            }
        }
        #endregion IMonitorQuery Interface Methods (METHODS ONLY)
    }
}
