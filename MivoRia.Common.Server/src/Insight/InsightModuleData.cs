/*
 * Holds per-request insight state: the parsed request options, optional custom key/value pairs and
 * a timer started when the object is created or cleared. Clear resets every field so the object
 * can be reused for a new request. The getters filter by the request flags and return custom data
 * or a processing time only when the matching flag was requested.
 */
using System;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Utility;

#pragma warning disable CP1000 // do not use nameof()

namespace MivoRia.Common.Server.Insight
    {
    public class InsightModuleData
        {
        // add custom data:
        public bool AddCustomData(string key,string value)
            {
            // exceptions:  ArgumentNullException

            if(_customData == null)
                _customData=new InsightResponseCustomData();
            // Returns false when the key is new and the limit of distinct keys is reached; the
            // data is kept even without the Custom flag, but CustomData hides it then.
            return(_customData.Add(key,value));
            }

        internal InsightResponseCustomData CustomData
            {
            get
                {
                var customData=_customData;
                if(customData != null)
                    if((_requestData.RequestFlags&InsightRequestFlags.Custom) == 0)
                        customData=null;
                return(customData);
                }
            }
        internal bool Encrypt
            {
            get{ return(_requestData.Encrypt); }
            }
        internal InsightRequestFlags RequestFlags
            {
            get{ return(_requestData.RequestFlags); }
            }
        internal int? ServerProcessingTimeMSec
            {
            get
                {
                if((_requestData.RequestFlags&InsightRequestFlags.ServerProcessingTime) != 0)
                    {
                    // The value is cached, so it measures from Clear to the first read, and later
                    // reads return the same number until the next Clear.
                    if(!_serverProcessingTimeMSec.HasValue)
                        {
                        // The stopwatch reading is used as seconds and checked against the
                        // wall-clock span. If it is negative or exceeds the wall clock by more
                        // than 25 ms, the wall-clock value wins: 0.6 s against 510 ms differs by
                        // 90 ms, so 510 is returned. Anything under 1 ms becomes 0.
                        var time1=_stopWatch.Stop(false);
                        var time2=DateTime.UtcNow-_startTimeUtc;

                        if((time1 < 0) || ((((time1*1000d)-time2.TotalMilliseconds) > MaxHighToLowPrecisionMSecDifferenceTolerance)))
                            time1=time2.TotalSeconds;
                        _serverProcessingTimeMSec=((time1 >= .001) ? (int)Math.Min(int.MaxValue,time1*1000d) : 0);
                        }
                    }
                return(_serverProcessingTimeMSec);
                }
            }

        public InsightModuleData(InsightRequestData requestData)
            { Clear(requestData); }

        internal void Clear(InsightRequestData requestData)
            {
            if(requestData == null)
                throw new ArgumentNullException("requestData");

            _stopWatch.Start();
            _startTimeUtc=DateTime.UtcNow;
            _requestData=requestData;
            _serverProcessingTimeMSec=default(int?);
            _customData=null;
            }

        private StopWatch _stopWatch=new StopWatch();
        private DateTime _startTimeUtc;
        private InsightRequestData _requestData;
        private InsightResponseCustomData _customData;
        private int? _serverProcessingTimeMSec;
        private const double MaxHighToLowPrecisionMSecDifferenceTolerance=25.0;
        }
    }
