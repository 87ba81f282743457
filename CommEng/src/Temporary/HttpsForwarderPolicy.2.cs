/*
 * Holds the settings for forwarding HTTPS requests: which request and response headers pass
 * through, the read buffer size, timeouts, machine info age-out, delays before the first dynamic
 * config request, and a forwarding mode. Every property starts from a value in the nested Default
 * class. The constructor only hands the system policy and policy dictionary to the Policy base
 * class and adds no logic of its own.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using Microsoft.Extensions.Configuration;

namespace MivoRia.Agent.Services.CommEng.Internal.Temporary
{
    internal class HttpsForwarderPolicy : Policy, IHttpsForwarderPolicy2
    {
        /// <summary>
        /// Each property initializer below reads one of these values, so changing a default here
        /// changes the starting value of the matching property.
        /// </summary>
        private static class Default
        {
            /// <summary>
            /// Header names are kept as one comma-separated string and are not split in this class.
            /// </summary>
            public const string ForwardedRequestHeaders = "CPM,CPID";
            public const string ForwardedResponseHeaders = "CPS,CPT,build,config,timestamp,version,checksum,Content-Disposition";

            public const int ReadBufferSize = 65536;
            /// <summary>
            /// 900000 ms is 15 minutes, and the stream read/write timeout below uses the same
            /// figure.
            /// </summary>
            public const int ResponseTimeoutMsec = 900000;
            public const int StreamReadWriteTimeoutMsec = 900000;

            /// <summary>
            /// 300000 ms is five minutes, while the 15000 and 1000 below are 15 seconds and one
            /// second.
            /// </summary>
            public static readonly Milliseconds HarvestedMachineInfoAgeOut = new Milliseconds(300000);
            public static readonly Milliseconds InitialDynamicConfigRequestDelayForDynamicConfigWorkerResponseInterval = new Milliseconds(15000);
            public static readonly Milliseconds InitialDynamicConfigRequestDelayCheckInterval = new Milliseconds(1000);
            public static readonly TempLegacyTestRequestForwardingMode TempLegacyTestRequestForwardingMode = TempLegacyTestRequestForwardingMode.BrowserMonitorSetOnly;
        }

        /// <summary>
        /// Protected setters mean only this class or a derived one can replace a default once the
        /// object exists.
        /// </summary>
        public string ForwardedRequestHeaders { get; protected set; } = Default.ForwardedRequestHeaders;
        public string ForwardedResponseHeaders { get; protected set; } = Default.ForwardedResponseHeaders;
        public int ReadBufferSize { get; protected set; } = Default.ReadBufferSize;
        public int ResponseTimeoutMsec { get; protected set; } = Default.ResponseTimeoutMsec;
        public int StreamReadWriteTimeoutMsec { get; protected set; } = Default.StreamReadWriteTimeoutMsec;
        public Milliseconds HarvestedMachineInfoAgeOut { get; protected set; } = Default.HarvestedMachineInfoAgeOut;
        public Milliseconds InitialDynamicConfigRequestDelayForDynamicConfigWorkerResponseInterval { get; protected set; } = Default.InitialDynamicConfigRequestDelayForDynamicConfigWorkerResponseInterval;
        public Milliseconds InitialDynamicConfigRequestDelayCheckInterval { get; protected set; } = Default.InitialDynamicConfigRequestDelayCheckInterval;
        public TempLegacyTestRequestForwardingMode TempLegacyTestRequestForwardingMode { get; protected set; } = Default.TempLegacyTestRequestForwardingMode;

        /// <summary>
        /// Passes null as the third argument of the base constructor.
        /// </summary>
        public HttpsForwarderPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) :
            base(systemPolicy, policyDictionary, null)
        {
        }
    }
}
