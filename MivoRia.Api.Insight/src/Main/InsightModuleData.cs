/*
 * Holds per-request state: the parsed request options, optional custom key/value data and the time
 * elapsed since Clear ran. The constructor calls Clear, which must have a non-null request,
 * because every property reads _requestData.
 */
using MivoRia.Api.Insight.Core;
using System;

namespace MivoRia.Api.Insight.Main
{
    public class InsightModuleData
    {
        private const double MaxHighToLowPrecisionMSecDifferenceTolerance = 25;

        private DateTime _startTimeUtc;
        private StopWatch _stopWatch = new StopWatch();
        private InsightRequestData _requestData;
        private InsightResponseCustomData _customData;
        private int? _serverProcessingTimeMSec;

        internal InsightResponseCustomData CustomData
        {
            get
            {
                var value = _customData;
                // Custom data is returned only when the request set the Custom flag; otherwise the
                // result is null.
                if (value != null && ((_requestData.RequestFlags & InsightRequestFlags.Custom) == 0))
                {
                    value = null;
                }
                return value;
            }
        }

        internal bool Encrypt
        {
            get { return _requestData.Encrypt; }
        }

        internal InsightRequestFlags RequestFlags
        {
            get { return _requestData.RequestFlags; }
        }

        internal int? ServerProcessingTimeMSec
        {
            get
            {
                if (0 < (_requestData.RequestFlags & InsightRequestFlags.ServerTime) &&
                        !_serverProcessingTimeMSec.HasValue)
                {
                    // Computed on the first read with the ServerTime flag, then cached until
                    // Clear. The stopwatch result is treated as seconds. It is replaced by the
                    // wall-clock span when negative or when it exceeds that span by more than 25
                    // ms: 0.150 against 0.100 s differs by 50 ms, so 100 ms is used. Results under
                    // 1 ms become 0.
                    double highPrecisionMSec = _stopWatch.Stop();
                    TimeSpan lowPrecisionTimeSpan = DateTime.UtcNow - _startTimeUtc;
                    if ((highPrecisionMSec < 0) ||
                        ((highPrecisionMSec * 1000.0) - lowPrecisionTimeSpan.TotalMilliseconds) >
                        MaxHighToLowPrecisionMSecDifferenceTolerance)
                    {
                        highPrecisionMSec = lowPrecisionTimeSpan.TotalSeconds;
                    }
                    _serverProcessingTimeMSec = (highPrecisionMSec < 0.001)
                        ? 0
                        : ((int)Math.Min(int.MaxValue, (highPrecisionMSec * 1000.0)));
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
            if (_customData == null)
            {
                _customData = new InsightResponseCustomData();
            }
            return _customData.Add(key, value);
        }

        internal void Clear(InsightRequestData requestData)
        {
            if (requestData == null)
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
