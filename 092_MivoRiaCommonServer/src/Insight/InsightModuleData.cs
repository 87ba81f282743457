/*
 * Holds per-request insight state: the parsed request flags, optional custom key/value data, and a
 * timer started when the object is created. The server processing time is computed from that timer
 * on the first read and cached for later reads.
 */
using System;
using System.Web;

using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Server.Insight
{
    public class InsightModuleData
    {
        private const double MaxHighToLowPrecisionMSecDifferenceTolerance = 25; // 25 msec tolerance should be acceptable

        private StopWatch _stopWatch = new StopWatch();
        private DateTime _startTimeUtc;
        private InsightRequestData _requestData;
        private InsightResponseCustomData _customData;
        private int? _serverProcessingTimeMSec;

        internal InsightResponseCustomData CustomData
        {
            get
            {
                InsightResponseCustomData customData = _customData;
                // Custom data is returned only when the request asked for the Custom flag, even if
                // values were added.
                if ((null != customData) && (0 >= (_requestData.RequestFlags & InsightRequestFlags.Custom)))
                {
                    customData = null;
                }

                return customData;
            }
        }
        internal bool Encrypt { get { return _requestData.Encrypt; } }
        internal InsightRequestFlags RequestFlags { get { return _requestData.RequestFlags; } }
        internal int? ServerProcessingTimeMSec
        {
            get
            {
                // Computed only on the first read after Clear and cached afterwards. Stays null
                // when the flag was not requested.
                if ((0 < (_requestData.RequestFlags & InsightRequestFlags.ServerProcessingTime)) &&
                    !_serverProcessingTimeMSec.HasValue)
                {
                    double totalSeconds = _stopWatch.Stop(false);
                    TimeSpan UtcOffset = DateTime.UtcNow - _startTimeUtc;
                    // The high-precision timer is checked against the wall clock. For example,
                    // 0.120 s against 90 ms is 30 ms apart, which exceeds 25, so 0.090 s is used.
                    // A negative reading also falls back to the wall clock.
                    if ((totalSeconds < 0) || (((totalSeconds * 1000) - UtcOffset.TotalMilliseconds) >
                        MaxHighToLowPrecisionMSecDifferenceTolerance))
                    {
                        totalSeconds = UtcOffset.TotalSeconds;
                    }
                    // Values under 1 ms become 0, and the total is capped at Int32.MaxValue
                    // milliseconds.
                    _serverProcessingTimeMSec = (int)((totalSeconds >= 0.001) ? Math.Min(Int32.MaxValue, totalSeconds * 1000) : 0);
                }
                return _serverProcessingTimeMSec;
            }
        }

        public InsightModuleData(InsightRequestData requestData)
        {
            Clear(requestData);
        }

        public bool AddCustomData(string key, string value)
        {
            if (null == _customData)
            {
                _customData = new InsightResponseCustomData();
            }
            return _customData.Add(key, value);
        }

        /// <summary>
        /// Restarts timing and drops any custom data and cached time, so the object can be reused
        /// for a new request.
        /// </summary>
        internal void Clear(InsightRequestData requestData)
        {
            if (null == requestData)
            {
                throw new ArgumentNullException("requestData");
            }

            _stopWatch.Start();
            _startTimeUtc = DateTime.UtcNow;
            _requestData = requestData;
            _serverProcessingTimeMSec = null;
            _customData = null;
        }
    }
}
