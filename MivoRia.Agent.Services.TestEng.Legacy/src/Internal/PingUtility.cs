/*
 * Measures whether a remote address answers, and how fast, using ICMP, TCP or UDP probes, and can
 * look up the host name for an address. AddParameters registers configuration parameters whose
 * OnSetValue handlers copy new values into static fields, so every probe shares the same attempt
 * counts, timeout, TTL and buffer settings. PingAny picks a probe by monitor type. Each
 * host-string overload resolves the name, calls its IPAddress overload and labels the result with
 * the host. ICMP and UDP probes run an external trace-route process and parse its JSON output into
 * PingData, while TCP probes open sockets directly, timing each connect or NOOP exchange, with
 * TcpPingData tracking each asynchronous connect.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Monitor;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using MivoRia.Hawk.Synthetic.Library;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
    {

    /// <summary>
    /// Holds process-wide probe settings in static fields, so a configuration change made through
    /// AddParameters affects every later call from any thread.
    /// </summary>
    internal static class PingUtility
        {

        /// <summary>
        /// Each setting is a name, a description and an integer limits object; AddParameters
        /// registers the triple, and DefaultInt of the limits object seeds the matching static
        /// field before any configured value arrives.
        /// </summary>
        private const string ParameterAttemptsFull = "PingAttemptsFull";
        private const string ParameterAttemptsFullDescription = "Specifies the default #-of-attempts when making a ping for a full client.";
        private static readonly ConfigParameterIntegerLimits ParameterAttemptsFullLimits = new ConfigParameterIntegerLimits(5, 1, 10);

        private const string ParameterAttemptsLight = "PingAttemptsLight";
        private const string ParameterAttemptsLightDescription = "Specifies the default #-of-attempts when making a ping for a light client.";
        private static readonly ConfigParameterIntegerLimits ParameterAttemptsLightLimits = new ConfigParameterIntegerLimits(3, 1, 10);

        private const string ParameterBufferSize = "PingBufferSize";
        private const string ParameterBufferSizeDescription = "Specifies the fixed buffer size used for ping data.";
        private static readonly ConfigParameterIntegerLimits ParameterBufferSizeLimits = new ConfigParameterIntegerLimits(64, 32, 1400);

        private const string ParameterBufferSizeLight = "PingBufferSizeLight";
        private const string ParameterBufferSizeLightDescription = "Specifies the fixed buffer size used for light-weight ping data (like for trace-route).";
        private static readonly ConfigParameterIntegerLimits ParameterBufferSizeLightLimits = new ConfigParameterIntegerLimits(64, 32, 1400);

        private const string ParameterBufferSizeTcpReceive = "PingBufferSizeTcpReceive";
        private const string ParameterBufferSizeTcpReceiveDescription = "Specifies the fixed buffer size used for receiving TCP-Ping data.";
        /// <summary>
        /// TcpPing allocates a receive buffer of this many bytes once per call; socket.Receive
        /// never fills more than its length.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterBufferSizeTcpReceiveLimits = new ConfigParameterIntegerLimits(16384, 8196, 16384 * 4);

        /// <summary>
        /// Has only a boolean default and no limits; the current value lives in _pingOptions rather
        /// than in a field of its own.
        /// </summary>
        private const string ParameterDontFragment = "PingDontFragment";
        private const bool ParameterDontFragmentDefault = true;
        private const string ParameterDontFragmentDescription = "If set, it\'ll prevent fragmentation of the ping data.";

        /// <summary>
        /// Selects, for the one-argument DoReverseDnsLookup overload, between the native
        /// getnameinfo call and Dns.GetHostEntry.
        /// </summary>
        private const string ParameterUseGetNameInfoForReverseDnsLookup = "PingUseGetNameInfoForReverseDnsLookup";
        private const bool ParameterUseGetNameInfoForReverseDnsLookupDefault = true;
        private const string ParameterUseGetNameInfoForReverseDnsLookupDescription = "If set, it\'ll use the \'getnameinfo\' method for doing reverse lookups as opposed to using \'gethostbyaddr\'.";

        private const string ParameterTimeoutMSec = "PingTimeoutMSec";
        private const string ParameterTimeoutMSecDescription = "Specifies the #-of-msec before timing-out of a ping.";
        /// <summary>
        /// The timeout applies to each attempt; the process-based probes multiply it by the attempt
        /// count to get their overall budget.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterTimeoutMSecLimits = new ConfigParameterIntegerLimits(2000, 500, 5000);

        private const string ParameterTimeToLive = "PingTimeToLive";
        private const string ParameterTimeToLiveDescription = "Specifies the #-of-routing nodes that can forward the ping data.";
        /// <summary>
        /// The current TTL is kept in _pingOptions.Ttl; it is sent as -ping_ttl to the external
        /// process and is used by TcpPing when its ttl argument is 0.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterTimeToLiveLimits = new ConfigParameterIntegerLimits(128, 32, 256);

        /// <summary>
        /// Binds getnameinfo from the C library by file name, so the native reverse lookup needs a
        /// system that provides that library; host and serv are caller-allocated buffers whose
        /// capacities are passed as their lengths.
        /// </summary>
        [DllImport("libc.so.6", CharSet = CharSet.Ansi)]
        internal static extern SocketError getnameinfo(
            [In]byte[] sa, [In]int salen,
            [In, Out]StringBuilder host, [In]int hostlen,
            [In, Out]StringBuilder serv, [In]int servlen, [In]int flags);

        /// <summary>
        /// Sent on every probe that does the NOOP exchange (UDP, or TCP when not connect-only);
        /// encoded once as ASCII, which gives six bytes.
        /// </summary>
        private const string TCPPING_NOOP = "NOOP\r\n";
        internal static readonly byte[] TCPPING_NOOP_BUFFER_SEND = Encoding.ASCII.GetBytes(TCPPING_NOOP);
        /// <summary>
        /// Besides being the default TCP port, UdpPing treats a port equal to this value as 0 when
        /// building its process arguments.
        /// </summary>
        public const Int32 DefaultPingTcpPort = 80;

        /// <summary>
        /// Read by the one-argument DoReverseDnsLookup on each call, so a configuration change
        /// applies to the next lookup.
        /// </summary>
        private static bool _useGetNameInfoForReverseDnsLookups = ParameterUseGetNameInfoForReverseDnsLookupDefault;

        /// <summary>
        /// The casts to Int16 are lossless for the shown default values, all well below
        /// Int16.MaxValue.
        /// </summary>
        private static Int16 _attemptsFull = (Int16)ParameterAttemptsFullLimits.DefaultInt;
        private static Int16 _attemptsLight = (Int16)ParameterAttemptsLightLimits.DefaultInt;
        private static Int16 _bufferSize = (Int16)ParameterBufferSizeLimits.DefaultInt;
        private static Int16 _bufferSizeLight = (Int16)ParameterBufferSizeLightLimits.DefaultInt;
        private static Int32 _bufferSizeTcpReceive = ParameterBufferSizeTcpReceiveLimits.DefaultInt;
        private static Int32 _timeoutMSec = ParameterTimeoutMSecLimits.DefaultInt;

        /// <summary>
        /// Static field initializers run in textual order, so _bufferSize must stay declared above
        /// this line; if it were moved below, the random string would be built with length 0.
        /// </summary>
        private static Byte[] _buffer = Encoding.ASCII.GetBytes(RandomizeUtility.RandomString(
            new EnglishStringRandomizeParameter("Buffer", RandomizeStringCase.Mixed, _bufferSize)));

        private static Byte[] _bufferLight = Encoding.ASCII.GetBytes(RandomizeUtility.RandomString(
            new EnglishStringRandomizeParameter("BufferTraceRoute", RandomizeStringCase.Mixed, _bufferSizeLight)));

        /// <summary>
        /// One shared PingOptions object holds the TTL and don't-fragment settings; the handlers
        /// mutate it in place instead of replacing it.
        /// </summary>
        private static PingOptions _pingOptions = new PingOptions(
            ParameterTimeToLiveLimits.DefaultInt, ParameterDontFragmentDefault);

        /// <summary>
        /// These read-only properties expose the current settings; the backing fields change only
        /// through the OnSetValue handlers.
        /// </summary>
        public static Int16 AttemptsFull
            {
            get
                {
                return _attemptsFull;
                }

            }

        public static Int16 AttemptsLight
            {
            get
                {
                return _attemptsLight;
                }

            }

        public static Int16 BufferSize
            {
            get
                {
                return _bufferSize;
                }

            }

        public static Int16 BufferSizeLight
            {
            get
                {
                return _bufferSizeLight;
                }

            }

        /// <summary>
        /// Reads the shared _pingOptions, so it reflects the last value applied by
        /// param_OnSetValueDontFragment.
        /// </summary>
        public static Boolean DontFragment
            {
            get
                {
                return _pingOptions.DontFragment;
                }

            }

        public static Int32 TimeoutMSec
            {
            get
                {
                return _timeoutMSec;
                }

            }

        /// <summary>
        /// Adds nine parameters to the container, each wired to a handler that copies the value
        /// into static state. Until this is called and values are set, the initializer defaults
        /// stay in effect.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
            {
            ConfigParameter param;

            param = new ConfigParameter(ParameterAttemptsFull, ParameterAttemptsFullDescription, ParameterAttemptsFullLimits);
            param.OnSetValue += new EventHandler(param_OnSetValueAttemptsFull);
            parameters.Add(param);

            param = new ConfigParameter(ParameterAttemptsLight, ParameterAttemptsLightDescription, ParameterAttemptsLightLimits);
            param.OnSetValue += new EventHandler(param_OnSetValueAttemptsLight);
            parameters.Add(param);

            param = new ConfigParameter(ParameterBufferSize, ParameterBufferSizeDescription, ParameterBufferSizeLimits);
            param.OnSetValue += new EventHandler(param_OnSetValueBufferSize);
            parameters.Add(param);

            param = new ConfigParameter(ParameterBufferSizeLight, ParameterBufferSizeLightDescription, ParameterBufferSizeLightLimits);
            param.OnSetValue += new EventHandler(param_OnSetValueBufferSizeLight);
            parameters.Add(param);

            param = new ConfigParameter(ParameterBufferSizeTcpReceive, ParameterBufferSizeTcpReceiveDescription, ParameterBufferSizeTcpReceiveLimits);
            param.OnSetValue += new EventHandler(param_OnSetValueBufferSizeTcpReceive);
            parameters.Add(param);

            param = new ConfigParameter(ParameterDontFragment, ParameterDontFragmentDescription, ParameterDontFragmentDefault);
            param.OnSetValue += new EventHandler(param_OnSetValueDontFragment);
            parameters.Add(param);

            param = new ConfigParameter(ParameterTimeoutMSec, ParameterTimeoutMSecDescription, ParameterTimeoutMSecLimits);
            param.OnSetValue += new EventHandler(param_OnSetValueTimeoutMSec);
            parameters.Add(param);

            param = new ConfigParameter(ParameterTimeToLive, ParameterTimeToLiveDescription, ParameterTimeToLiveLimits);
            param.OnSetValue += new EventHandler(param_OnSetValueTimeToLive);
            parameters.Add(param);

            param = new ConfigParameter(ParameterUseGetNameInfoForReverseDnsLookup, ParameterUseGetNameInfoForReverseDnsLookupDescription, ParameterUseGetNameInfoForReverseDnsLookupDefault);
            param.OnSetValue += new EventHandler(param_OnSetValueUseGetNameInfoForReverseDnsLookup);
            parameters.Add(param);
            }

        /// <summary>
        /// Each handler casts sender to ConfigParameter, so it relies on being raised only by the
        /// parameter it was attached to in AddParameters.
        /// </summary>
        private static void param_OnSetValueAttemptsFull(object sender, EventArgs e)
            {
            _attemptsFull = ((ConfigParameter)sender).ValueShort;
            }

        private static void param_OnSetValueAttemptsLight(object sender, EventArgs e)
            {
            _attemptsLight = ((ConfigParameter)sender).ValueShort;
            }

        /// <summary>
        /// Replaces both the size and the buffer, so the random payload is rebuilt at the new
        /// length instead of keeping the old one.
        /// </summary>
        private static void param_OnSetValueBufferSize(object sender, EventArgs e)
            {
            _bufferSize = ((ConfigParameter)sender).ValueShort;
            _buffer = Encoding.ASCII.GetBytes(RandomizeUtility.RandomString(
                new EnglishStringRandomizeParameter("Buffer", RandomizeStringCase.Mixed, _bufferSize)));
            }

        private static void param_OnSetValueBufferSizeLight(object sender, EventArgs e)
            {
            _bufferSizeLight = ((ConfigParameter)sender).ValueShort;
            _bufferLight = Encoding.ASCII.GetBytes(RandomizeUtility.RandomString(
                new EnglishStringRandomizeParameter("BufferTraceRoute", RandomizeStringCase.Mixed, _bufferSizeLight)));
            }

        /// <summary>
        /// Takes effect on the next TcpPing call, which allocates its receive buffer from this
        /// value.
        /// </summary>
        private static void param_OnSetValueBufferSizeTcpReceive(object sender, EventArgs e)
            {
            _bufferSizeTcpReceive = ((ConfigParameter)sender).ValueInt;
            }

        private static void param_OnSetValueDontFragment(object sender, EventArgs e)
            {
            // Mutates the shared PingOptions, so the DontFragment property reports the new value
            // immediately.
            _pingOptions.DontFragment = ((ConfigParameter)sender).ValueBool;
            }

        private static void param_OnSetValueTimeoutMSec(object sender, EventArgs e)
            {
            _timeoutMSec = ((ConfigParameter)sender).ValueInt;
            }

        private static void param_OnSetValueTimeToLive(object sender, EventArgs e)
            {
            // The new TTL is used by the next ICMP and UDP process arguments and by TcpPing calls
            // that pass ttl 0.
            _pingOptions.Ttl = ((ConfigParameter)sender).ValueInt;
            }

        private static void param_OnSetValueUseGetNameInfoForReverseDnsLookup(object sender, EventArgs e)
            {
            _useGetNameInfoForReverseDnsLookups = ((ConfigParameter)sender).ValueBool;
            }

        /// <summary>
        /// Uses the configured lookup method; callers that need a specific method use the
        /// three-argument overload.
        /// </summary>
        public static String DoReverseDnsLookup(IPAddress address, ILogger log)
            {
            return (DoReverseDnsLookup(address, log, _useGetNameInfoForReverseDnsLookups));
            }

        public static String DoReverseDnsLookup(IPAddress address, ILogger log, Boolean useGetNameInfo)
            {
            String hostName = null;
            String dnsName;

            if (useGetNameInfo)
                {
                // Serializes an endpoint with port 0 into raw socket-address bytes, because the
                // native call takes the address as a byte array plus its size.
                SocketAddress sa = new IPEndPoint(address, 0).Serialize();
                // The builder's capacity is passed as hostlen, which tells the native call how
                // large the host buffer is.
                StringBuilder sb = new StringBuilder(1025);

                int saSize = sa.Size;
                byte[] saBytes = new byte[saSize];

                for (int i = 0; i < saSize; i++)
                    {
                    saBytes[i] = sa[i];
                    }

                // Passes a null service buffer with length 0, so no service name is requested;
                // only the return code decides success.
                SocketError se = getnameinfo(saBytes, saSize, sb, sb.Capacity, null, 0, 0x00000004);
                if (se == SocketError.Success)
                    {
                    dnsName = sb.ToString();
                    // A name identical to the numeric address text is treated as no name and left
                    // null.
                    if (!dnsName.Equals(address.ToString()))
                        hostName = dnsName;
                    }
                else
                    {
                    log?.Allow(LoggerLevel.Debug)?.Debug($"SocketError.{se} - addr={address}");
                    }
                }
            else
                {
                try
                    {
                    // Managed path: an address with no name makes GetHostEntry throw, and the
                    // catch below turns that into a null result.
                    dnsName = Dns.GetHostEntry(address).HostName;
                    if (!dnsName.Equals(address.ToString()))
                        hostName = dnsName;
                    }
                catch (Exception ex)
                    {
                    log?.Allow(LoggerLevel.Debug)?.Debug(ex, $"addr={address}");
                    }
                }

            return (hostName);
            }

        /// <summary>
        /// Dispatches one probe. Any monitor type other than TCP or UDP falls through to ICMP. A
        /// null address sends the host string to the resolving overloads, which never
        /// reverse-resolve because the caller's name is kept. TCP probes always use the configured
        /// TTL and connect-only timing. UDP ignores doDnsLookup, isLight and bufferSizeOverride.
        /// </summary>
        public static PingData PingAny(AvailableMonitorType monitorType, IPAddress address, String host, int port, ILogger log, Int16 attempts, Boolean doDnsLookup, bool isLight, Int16 bufferSizeOverride)
            {
            PingData ret;

            switch (monitorType)
                {
                case AvailableMonitorType.ICMPPing:
                default:
                    if (address == null)
                        ret = Ping(host, log, attempts, out _, isLight, bufferSizeOverride);
                    else
                        ret = Ping(address, log, attempts, out _, doDnsLookup, isLight, bufferSizeOverride);
                    break;
                case AvailableMonitorType.TCPPing:
                    if (address == null)
                        ret = TcpPing(host, 0, port, log, attempts, false, true);
                    else
                        ret = TcpPing(address, 0, port, log, attempts, doDnsLookup, false, true);
                    break;
                case AvailableMonitorType.UDPPing:
                    if (address == null)
                        ret = UdpPing(host, port, log, attempts);
                    else
                        ret = UdpPing(address, port, log, attempts);
                    break;
                }

            return (ret);
            }

        /// <summary>
        /// This'll ping (ICMP) a host - it will really perform an address lookup.
        /// However, after the ping - we attempt to perform a reverse domain-name lookup - we avoid
        /// performing such lookup before the ping because it is slow-ish (and we want to store
        /// this in the waterfall-view metric's 'rendertimeraw' JSON property).
        /// </summary>
        public static PingData Ping(string host, ILogger log, Int16 attempts, out PingReply pingReply, bool isLight, Int16 bufferSizeOverride)
            {
            PingData pingData = null;
            pingReply = null;

            try
                {
                // host is passed by ref, so the name later stored as HostName is whatever host
                // holds after this call; a resolution exception sends control to the
                // Host_Not_Found branch.
                IPAddress address = UrlUtility.GetIPAddressFromHost(MonitorNetworkData.IsIPv6Enabled, ref host);
                // Passes doDnsLookup as false because the caller already supplied a name, so the
                // slow reverse lookup is skipped.
                pingData = Ping(address, log, attempts, out pingReply, false, isLight, bufferSizeOverride);
                }
            catch (Exception)
                {
                pingData = new PingData();
                pingData.FailureStatus = AvailablePingErrorCode.Host_Not_Found;
                log?.Allow(LoggerLevel.Debug)?.Debug($"host={host}");
                }
            finally
                {
                if (pingData.Address == null || !pingData.Address.ToString().Equals(host))
                    pingData.HostName = host;
                }

            return (pingData);
            }

        public static PingData Ping(IPAddress address, ILogger log, Int16 attempts, out PingReply pingReply, bool doDnsLookup, bool isLight, Int16 bufferSizeOverride, PingData retOverride = null, Int32 ttlOverride = 0)
            {
            pingReply = null;

            // An attempt count of 0 means use the configured full-client count.
            if (attempts == default)
                attempts = _attemptsFull;

            StopWatch sw = new StopWatch(true);

            // With retOverride the caller's PingData is filled instead of a new one; the finally
            // block only fills Address, SpanMSec and HostName when they are still empty, so values
            // already in the override are kept.
            var pingData = retOverride == null ? new PingData(address) : retOverride;
            var timeoutMSec = TimeoutMSec;

            // The overall budget for the external process, e.g. 2000 ms × 5 attempts = 10000 ms.
            var totalTimeoutMSec = timeoutMSec * attempts;

            try
                {
                var traceRouteUpdMode = TraceRouteUtility.TraceRouteUpdMode.PingIcmp;

                var ipv6Opt = MonitorNetworkData.IsIPv6Enabled ? " -6 " : String.Empty;

                // Builds the external process's command line; a ttlOverride of 0 falls back to the
                // configured TTL, and the -6 flag is appended only when IPv6 is enabled.
                string args = String.Format(CultureInfo.InvariantCulture, $"-json " +
                                                                          $"-host={address} " +
                                                                          $"-trace_mode={(int)traceRouteUpdMode} " +
                                                                          $"-ping_ttl={(ttlOverride == 0 ? _pingOptions.Ttl : ttlOverride)} " +
                                                                          $"-timeout={timeoutMSec} " +
                                                                          $"-attempts={attempts}{ipv6Opt}");

                var (payLoadRet, isPayLoad) = TraceRouteUtility.DoExecTraceRouteUdpProcess(
                                                  args,
                                                  totalTimeoutMSec,
                                                  attempts,
                                                  false,
                                                  log,
                                                  1
                                              );

                // Only a returned payload is parsed; no payload is reported as Timeout, not as a
                // general error.
                if (isPayLoad)
                    {
                    var jo = new JsonObject();
                    jo.Parse(payLoadRet, JsonObject.StringType.Dictionary);
                    // Copies the JSON dictionary into pingData, which may set fields such as
                    // SpanMSec, Address or HostName that the finally block then leaves alone.
                    pingData.ReadDictionary(jo.DictionaryObject);
                    }
                else
                    {
                    pingData.FailureStatus = AvailablePingErrorCode.Timeout;
                    }
                }
            catch (Exception ex)
                {
                // Any exception, such as a process or parse failure, replaces the status with
                // Default and is logged rather than thrown.
                pingData.FailureStatus = AvailablePingErrorCode.Default;
                log?.Allow(LoggerLevel.Debug)?.Debug(ex, $"addr=\"{address}\"");
                }
            finally
                {
                // Ensures the result always names the probed address, even after a failure.
                if (pingData.Address == null)
                    pingData.Address = address;

                // Falls back to the wall-clock time of the whole call, including process start-up,
                // when the payload did not supply a span.
                if (pingData.SpanMSec == 0)
                    pingData.SpanMSec = BaseWaterfallMetric.GetTimingMSec(sw.Stop());

                // The reverse lookup runs after the stopwatch has been read, so its slow time
                // never counts toward SpanMSec.
                if (doDnsLookup && (pingData.HostName == null || pingData.HostName == String.Empty))
                    pingData.HostName = DoReverseDnsLookup(address, log);

                }

            return (pingData);
            }

        /// <summary>
        /// This'll perform a Tcp-Ping to the [host]:[port] by making a connection and sending a "NOOP" and receiving data back.
        /// After the Tcp-Ping - we attempt to perform a reverse domain-name lookup - we avoid
        /// performing such lookup before the ping because it is slow-ish (and we want to store
        /// this in the waterfall-view metric's 'rendertimeraw' JSON property).
        /// </summary>
        public static PingData TcpPing(string host, Int32 ttl, Int32 port, ILogger log, Int16 attempts, Boolean useUdp, bool doConnectOnly)
            {
            // Same resolve, delegate and label steps as the ICMP host overload, with the log
            // message naming Tcp or Udp.
            PingData pingData = null;

            try
                {
                IPAddress address = UrlUtility.GetIPAddressFromHost(MonitorNetworkData.IsIPv6Enabled, ref host);
                // doDnsLookup is false because the caller's host name is used as the label.
                pingData = TcpPing(address, ttl, port, log, attempts, false, useUdp, doConnectOnly);
                }
            catch (Exception)
                {
                pingData = new PingData();
                pingData.FailureStatus = AvailablePingErrorCode.Host_Not_Found;
                log?.Allow(LoggerLevel.Debug)?.Debug("{0} - host={1}", (!useUdp ? "Tcp" : "Udp"), host);
                }
            finally
                {
                if (pingData.Address == null || !pingData.Address.ToString().Equals(host))
                    pingData.HostName = host;
                }

            return (pingData);
            }

        // See: http://serverfault.com/questions/233433/why-is-tcping-faster-than-regular-ping
        public static PingData TcpPing(IPAddress address, Int32 ttl, Int32 port, ILogger log, Int16 attempts, Boolean doDnsLookup, Boolean useUdp, bool doConnectOnly)
            {
            // swTotal times the whole call, including socket creation and the first-attempt DNS
            // lookup; swAttempt times only each connect or NOOP exchange, which is what goes into
            // the round-trip list.
            StopWatch swTotal = new StopWatch(true);

            StopWatch swAttempt = new StopWatch(_timeoutMSec * 2);

            PingData pingData = new PingData(address);

            Int32 timingMSec = 0;

            // Allocated once and reused by every attempt in this call.
            Byte[] receiveBuffer = new Byte[_bufferSizeTcpReceive];

            Socket socket = null;

            Double attemptMSec = 0;

            TcpPingData tpd = null;

            // Zero attempts and zero TTL fall back to the configured values.
            if (attempts == default)
                attempts = _attemptsFull;

            if (ttl == default)
                ttl = _pingOptions.Ttl;

            log?.Allow(LoggerLevel.Debug)?.Info($"Ping {(!useUdp ? "Tcp" : "Udp")} -address={address} -ping_ttl={ttl} -port={port} -attempts={attempts}");

            // Runs every attempt even after a success; each failed attempt records a null
            // round-trip time so PingData counts it as lost.
            for (Int16 i = 0; i < attempts; ++i)
                {
                try
                    {
                    // Counted before anything can throw, so PacketsSent always equals the number
                    // of attempts made; the DNS check in the finally relies on it being 1 on the
                    // first pass.
                    pingData.PacketsSent += 1;

                    if (!useUdp)
                        socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    else
                        socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);

                    // Send and receive timeouts matter only for blocking I/O; the connect-only TCP
                    // path relies on WaitForIsDone for its timeout and sends nothing.
                    if (!doConnectOnly || useUdp)
                        {
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, _timeoutMSec);
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, _timeoutMSec);
                        }

                    if (!useUdp)
                        {
                        if (doConnectOnly)
                            {
                            // One TcpPingData is reused across attempts; ResetSocket binds it to
                            // the new socket and clears its event, so a late callback from an
                            // earlier, closed socket is ignored.
                            if (tpd == null)
                                tpd = new TcpPingData(socket);
                            else
                                tpd.ResetSocket(socket);

                            swAttempt.Start();

                            try
                                {
                                // The socket is passed as the async state so ConnectCallback can
                                // tell which attempt's socket completed.
                                socket.BeginConnect(address, port, tpd.ConnectCallback, socket);

                                // WaitForIsDone returns false both when the wait expires and when
                                // the connect finished with an error.
                                if (!tpd.WaitForIsDone(_timeoutMSec))
                                    {
                                    // A failed attempt adds a null time; the failure status is set
                                    // only if none is set yet, so the first attempt's error is the
                                    // one reported. Timeout is used when the wait expired,
                                    // NoRecordsReceived for any other socket error such as a
                                    // refused connection.
                                    pingData.AddRoundTripTime(null);
                                    if (!pingData.HasError)
                                        {
                                        switch (tpd.Error)
                                            {
                                            case SocketError.TimedOut:
                                                {
                                                pingData.FailureStatus = AvailablePingErrorCode.Timeout;
                                                break;
                                                }
                                            default:
                                                {
                                                pingData.FailureStatus = AvailablePingErrorCode.NoRecordsReceived;
                                                break;
                                                }
                                            }
                                        }

                                    // continue still runs the inner finally (stopping swAttempt)
                                    // and the outer finally (closing the socket, first-attempt
                                    // DNS), but skips recording a round-trip time.
                                    continue;
                                    }
                                else
                                    {
                                    // we're ok..
                                    }
                                }
                            catch (Exception)
                                {
                                // Exceptions thrown by BeginConnect itself are handled the same
                                // way as a failed connect.
                                pingData.AddRoundTripTime(null);
                                if (!pingData.HasError)
                                    pingData.FailureStatus = AvailablePingErrorCode.NoRecordsReceived;
                                continue;
                                }
                            finally
                                {
                                // Stopping here makes attemptMSec cover only the connect wait, for
                                // both success and failure.
                                attemptMSec = swAttempt.Stop();
                                }

                            // success...
                            }
                        else
                            {
                            // this is the blocking-connect route...
                            socket.Connect(address, port);
                            }

                        // now do a NOOP...
                        }

                    // Runs for UDP, or for TCP when not connect-only; the time covers one send and
                    // the first receive.
                    if (useUdp || !doConnectOnly)
                        {
                        swAttempt.Start();

                        Int32 send = socket.Send(TCPPING_NOOP_BUFFER_SEND);

                        Int32 receive = socket.Receive(receiveBuffer);

                        attemptMSec = swAttempt.Stop();

                        // Records bytes sent plus received, e.g. the 6-byte NOOP plus a 20-byte
                        // reply gives 26.
                        pingData.BufferSize = (Int16)(send + receive);
                        }

                    // Converts the attempt time for either mode; in connect-only mode attemptMSec
                    // is the connect time stopped in the inner finally.
                    timingMSec = BaseWaterfallMetric.GetTimingMSec(attemptMSec, false);

                    pingData.AddRoundTripTime(timingMSec);
                    }
                catch (Exception ex)
                    {
                    // Catches failures in the blocking connect, send or receive, and keeps the
                    // first-failure-wins rule for the status.
                    pingData.AddRoundTripTime(null);
                    if (!pingData.HasError)
                        pingData.FailureStatus = AvailablePingErrorCode.NoRecordsReceived;
                    log?.Allow(LoggerLevel.Debug)?.Debug(ex, "{0} - addr={1}", (!useUdp ? "Tcp" : "Udp"), address);
                    }
                finally
                    {
                    // Every attempt's socket is closed, whether it succeeded or failed.
                    if (socket != null)
                        socket.Close();

                    // only perform DNS on first packet-transit as its a slow operation (and I don't want
                    // accuracy to suffer and DNS on every transit does that)...
                    if (doDnsLookup && 1 == pingData.PacketsSent)
                        pingData.HostName = DoReverseDnsLookup(address, log);
                    }
                }

            // should be offset, but should be used for title in waterfall-view only...
            pingData.SpanMSec = BaseWaterfallMetric.GetTimingMSec(swTotal.Stop());

            // Round-trip times are in the per-attempt list; SpanMSec is the whole call's time.
            return (pingData);
            }

        #region UdpPing

        /// <summary>
        /// Same resolve, delegate and label steps as the other host overloads; a resolution failure
        /// gives Host_Not_Found.
        /// </summary>
        public static PingData UdpPing(string host, Int32 port, ILogger log, Int16 attempts)
            {
            PingData pingData = null;

            try
                {
                IPAddress address = UrlUtility.GetIPAddressFromHost(MonitorNetworkData.IsIPv6Enabled, ref host);

                pingData = UdpPing(address, port, log, attempts);
                }
            catch (Exception)
                {
                pingData = new PingData();
                pingData.FailureStatus = AvailablePingErrorCode.Host_Not_Found;
                log?.Allow(LoggerLevel.Debug)?.Debug($"host={host}");
                }
            finally
                {
                if (pingData.Address == null || !pingData.Address.ToString().Equals(host))
                    pingData.HostName = host;
                }

            return (pingData);
            }

        /// <summary>
        /// Runs the external process in UDP ping mode. The result starts without an address and,
        /// unlike the ICMP overload, no Address or reverse-DNS fill-in happens here, so those come
        /// only from the JSON payload.
        /// </summary>
        public static PingData UdpPing(IPAddress address, Int32 port, ILogger log, Int16 pingAttempts)
            {
            StopWatch sw = new StopWatch(true);

            PingData pingData = new PingData();

            // An attempt count of 0 falls back to the configured full-client count.
            if (pingAttempts == default)
                pingAttempts = _attemptsFull;

            var timeoutMSec = TimeoutMSec;

            var totalTimeoutMSec = timeoutMSec * pingAttempts;

            try
                {
                var ipv6Opt = MonitorNetworkData.IsIPv6Enabled ? " -6" : String.Empty;

                // Each run gets a fresh run id, the host argument is quoted, and a port equal to
                // DefaultPingTcpPort is sent as 0: port 53 is sent as 53, but port 80 becomes 0.
                string args = String.Format(CultureInfo.InvariantCulture, $" -run_id={TraceRouteUtility.NextTraceRouteUdpExeRunId(false)} " +
                                                                          $" -json \"-host={address}\" " +
                                                                          $" -trace_mode={(int)TraceRouteUtility.TraceRouteUpdMode.PingUdp} " +
                                                                          $" -ping_ttl={_pingOptions.Ttl} " +
                                                                          $" -port={(port != DefaultPingTcpPort ? port : 0)} " +
                                                                          $" -timeout={timeoutMSec} " +
                                                                          $" -attempts={pingAttempts}{ipv6Opt}");

                var (payLoadRet, isPayLoad) = TraceRouteUtility.DoExecTraceRouteUdpProcess(args,
                                                          totalTimeoutMSec,
                                                          pingAttempts,
                                                          false,
                                                          log,
                                                          1);

                // As in the ICMP probe, a missing payload is reported as Timeout and a parsed
                // payload fills the result.
                if (isPayLoad)
                    {
                    var jo = new JsonObject();
                    jo.Parse(payLoadRet, JsonObject.StringType.Dictionary);
                    pingData.ReadDictionary(jo.DictionaryObject);
                    }
                else
                    {
                    pingData.FailureStatus = AvailablePingErrorCode.Timeout;
                    }
                }
            catch (Exception ex)
                {
                // Any exception while starting the process or parsing its output sets Default and
                // is logged, not thrown.
                pingData.FailureStatus = AvailablePingErrorCode.Default;
                log?.Allow(LoggerLevel.Debug)?.Debug(ex, $"addr=\"{address}\"");
                }
            finally
                {
                // Uses the call's wall-clock time only when the payload gave no span.
                if (pingData.SpanMSec == 0)
                    pingData.SpanMSec = BaseWaterfallMetric.GetTimingMSec(sw.Stop());
                }

            return (pingData);
            }

        /// <summary>
        /// Tracks the outcome of an asynchronous socket connect for a Tcp-Ping attempt.
        /// </summary>
        internal class TcpPingData : IDisposable
        {
            #region IDisposable

            /// <summary>
            /// Marks that Dispose has run, so the event is closed only once even if Dispose is
            /// called again.
            /// </summary>
            bool _isDisposed;

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Closing the wait event releases its handle; later waits or Set calls on this
            /// instance would then fail, so it should be disposed only after the last attempt.
            /// </summary>
            protected void Dispose(bool disposing)
            {
                if (!_isDisposed)
                {
                    if (disposing)
                    {
                        _isDoneEvent.Close();
                    }

                    _isDisposed = true;
                }
            }

            #endregion

            /// <summary>
            /// The socket of the current attempt; ConnectCallback compares against it to drop
            /// completions from earlier sockets.
            /// </summary>
            Socket _socket;

            /// <summary>
            /// Written by the callback thread and by WaitForIsDone after a timeout, so every access
            /// goes through _lockObject.
            /// </summary>
            SocketError _error;
            public SocketError Error
                {
                get
                    {
                    lock (_lockObject)
                        {
                        return _error;
                        }
                    }
                }

            /// <summary>
            /// Starts unsignaled; it is set by ConnectCallback for the current socket or by
            /// WaitForIsDone on timeout, and cleared by ResetSocket.
            /// </summary>
            ManualResetEvent _isDoneEvent = new ManualResetEvent(false);

            object _lockObject = new object();

            public TcpPingData(Socket s)
            {
                _socket = s;
            }

            /// <summary>
            /// Swaps the socket and resets the event under one lock, so a callback cannot signal
            /// for the old socket between the two steps.
            /// </summary>
            public void ResetSocket(Socket s)
                {
                lock (_lockObject)
                    {
                    _socket = s;
                    _isDoneEvent.Reset();
                    }
                }

            /// <summary>
            /// Returns true only when the event was signaled and the recorded error is Success. On
            /// timeout it records TimedOut and sets the event itself, so the state reads as
            /// finished until the next ResetSocket.
            /// </summary>
            public bool WaitForIsDone(int timeoutMSec)
                {
                bool ret = true;

                if (!_isDoneEvent.WaitOne(timeoutMSec, false))
                    {
                    lock (_lockObject)
                        {
                        _error = SocketError.TimedOut;
                        _isDoneEvent.Set();
                        }

                    ret = false;
                    }
                else
                    {
                    // SocketError is set in ConnectCallback() (the only place that kicks _isDoneEvent and calls Set()...
                    lock (_lockObject)
                        {
                        // Reads the error under the lock that ConnectCallback held while writing
                        // it and setting the event.
                        ret = _error == SocketError.Success;
                        }
                    }

                return (ret);
                }

            /// <summary>
            /// Runs when BeginConnect completes. It finishes the connect, turns any exception into
            /// a SocketError (generic SocketError for non-socket exceptions), and records the
            /// outcome only if the socket still matches the current attempt.
            /// </summary>
            public void ConnectCallback(IAsyncResult ar)
            {
                SocketError error = SocketError.Success;
                // Uses the socket passed as async state, falling back to the current socket if the
                // state is not a Socket.
                Socket socket = ar.AsyncState as Socket ?? _socket;

                try
                    {
                    socket.EndConnect(ar);
                    }
                catch (SocketException ex)
                    {
                    error = ex.SocketErrorCode;
                    }
                catch (Exception)
                    {
                    error = SocketError.SocketError;
                    }
                finally
                    {
                    lock (_lockObject)
                        {
                        // A completion from a socket replaced by ResetSocket is dropped, so it
                        // cannot overwrite the error or signal the wait for a later attempt.
                        if (ReferenceEquals(socket, _socket))
                            {
                            _error = error;
                            _isDoneEvent.Set();
                            }
                        }
                    }
            }
        }
        #endregion
        }
    }
