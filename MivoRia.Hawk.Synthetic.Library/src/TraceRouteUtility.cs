/*
 * Runs network traces and a DNS exchange for synthetic monitoring, either in-process with
 * TTL-limited pings or by launching the external TraceRouteUdp executable and reading its JSON
 * output. AddParameters hooks configuration parameters whose setters write the static fields that
 * the trace paths read: hop limits, failure limit, total timeout, source-port range, parallel mode
 * and Paris mode. TraceAny and the two Trace overloads pick a path, and when Paris mode is on,
 * ICMP traces are also handed to the executable. Each executable run borrows source ports from a
 * shared pool and returns them after a delay. Each trace run also gets a fresh run ID, and
 * WithHostContentionPrevention lets callers keep concurrent runs against one host apart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Monitor;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Static state is shared by all callers in the process, so configuration changes made through
    /// the parameter handlers affect every trace that starts afterwards.
    /// </summary>
    public static class TraceRouteUtility
    {
        #region Constants
        /// <summary>
        /// File name joined to a configured or Program Files directory when searching for the
        /// executable; the fallback default path below uses a name without this extension.
        /// </summary>
        public const string FileNameTraceRouteUdp = "TraceRouteUdp.exe";
        /// <summary>
        /// Marks "no port": GetHostPortFromHost returns it for ICMP modes or hosts without a port,
        /// DoExecTraceRouteUdp then omits -port, and WithHostContentionPrevention skips locking.
        /// </summary>
        public const int UnsetTraceRoutePort = -1;
        /// <summary>
        /// Used both as the one-second sleep between retries (host contention, port pool) and as
        /// the seconds-to-milliseconds multiplier for the trace timeout, so changing it changes
        /// both.
        /// </summary>
        public const int ContentionDelayMilliseconds = 1000;

        /// <summary>
        /// Default bounds of the source-port pool; with these values PortReuseManager holds 1100
        /// ports, 48000 through 49099.
        /// </summary>
        public const ushort DefaultMinTruPort = 48000;
        public const ushort DefaultMaxTruPort = 49100;

        /// <summary>
        /// With a limit of 1, an intermediate address may appear in two hops; a third appearance
        /// ends the sequential trace with a Loop error.
        /// </summary>
        internal const int MaxRepeatedAddresses = 1;

        /// <summary>
        /// Added to the total trace timeout when waiting on the child process, so the wait outlasts
        /// the -timeout_total given to the executable; e.g. 60000 ms total gives a 63000 ms wait.
        /// </summary>
        private const int ProcessExtraWaitTime = 3000;
        /// <summary>
        /// How long ports stay out of the pool after a run; the longer value below is chosen only
        /// when the caller passes isD2109WorkAroundForIPv6TCP.
        /// </summary>
        private const int NormalDelayedReleaseMilliseconds = 30000;
        private const int D2109WorkAroundDelayedReleaseMilliseconds = 120000;
        /// <summary>
        /// Each limits object supplies the DefaultInt read by the static fields below and is handed
        /// to the matching ConfigParameter in AddParameters.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxHopsLimits = new ConfigParameterIntegerLimits(30, 10, 128);
        private const string ParameterMaxHops = "TraceRouteMaxHops";
        private const string ParameterMaxHopsDescription = "Specifies the max-#-of-hops to perform in a Trace-Route.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxHopFailuresLimits = new ConfigParameterIntegerLimits(4, 3, 10);
        private const string ParameterMaxHopFailures = "TraceRouteMaxHopFailures";
        private const string ParameterMaxHopFailuresDescription = "Specifies the max-#-of-hop failures before halting a Trace-Route.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxHopsInParallelLimits = new ConfigParameterIntegerLimits(4, 2, 10);
        private const string ParameterMaxHopsInParallel = "TraceRouteMaxHopsInParallel";
        private const string ParameterMaxHopsInParallelDescription = "Specifies the max-#-of-threads to run in parallel for the ICMP Trace-Route, while running the setting 'TraceRouteRunHopsInParallel' is on.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxPortLimits = new ConfigParameterIntegerLimits(DefaultMaxTruPort, 8192, 50000);
        private const string ParameterMaxPort = "TraceRouteMaxPort";
        private const string ParameterMaxPortDescription = "Specifies the maximum port value to use when running Trace-Route tests.";
        private static readonly ConfigParameterIntegerLimits ParameterMinPortLimits = new ConfigParameterIntegerLimits(DefaultMinTruPort, 8192, 50000);
        private const string ParameterMinPort = "TraceRouteMinPort";
        private const string ParameterMinPortDescription = "Specifies the minimum port value to use when running Trace-Route tests.";
        private const string ParameterRunHopsInParallel = "TraceRouteRunHopsInParallel";
        private const string ParameterRunHopsInParallelDescription = "If true, it'll run the ICMP Trace-Route hops in parallel, which will help boost the overall performance of the Trace-Route.";
        private const bool ParameterRunHopsInParallelDefault = true;
        private static readonly ConfigParameterIntegerLimits ParameterTimeoutSecLimits = new ConfigParameterIntegerLimits(60, 15, 120);
        private const string ParameterTimeoutSec = "TraceRouteTimeoutSec";
        private const string ParameterTimeoutSecDescription = "Specifies the max-#-of-seconds to perform a Trace-Route before timing out.";
        private const string ParameterTraceRouteUdpPath = "TraceRouteUdpPath";
        private const string ParameterTraceRouteUdpPathDescription = "Specifies the path where the 'TraceRouteUdp' executable resides.\r\nIf none is specified, or if the path is invalid, then the SN-Service's 'Program Files' directory will be used.";
        private const string ParameterUseParis = "TraceRouteUseParis";
        private const string ParameterUseParisDescription = "If true, it means we should use the 'Paris Traceroute' when doing traceroutes.";
        private const bool ParameterUseParisDefault = true;

        /// <summary>
        /// These hold their defaults until the container sets a value through the matching
        /// OnSetValue handler registered in AddParameters.
        /// </summary>
        private static bool _runHopsInParallel = ParameterRunHopsInParallelDefault;
        private static bool _useParis = ParameterUseParisDefault;

        private static int _maxHops = ParameterMaxHopsLimits.DefaultInt;
        private static int _maxHopFailures = ParameterMaxHopFailuresLimits.DefaultInt;
        private static int _maxHopsInParallel = ParameterMaxHopsInParallelLimits.DefaultInt;
        private static ushort _maxPort = (ushort)ParameterMaxPortLimits.DefaultInt;
        private static ushort _minPort = (ushort)ParameterMinPortLimits.DefaultInt;
        /// <summary>
        /// Stored in milliseconds: the configured seconds times 1000, so the default of 60 seconds
        /// becomes 60000.
        /// </summary>
        private static int _timeoutMSec = ContentionDelayMilliseconds * ParameterTimeoutSecLimits.DefaultInt;

        // OVerride Port Count
        private static readonly bool ParameterOverridePortCountDefault = false;
        /// <summary>
        /// When set, each executable run reserves pingAttempts × maxHops source ports instead of
        /// pingAttempts.
        /// </summary>
        private static bool _overridePortCount = ParameterOverridePortCountDefault;
        private const string ParameterOverridePortCount = "TraceRouteOverridePortCount";
        private const string ParameterOverridePortCountDescription = "If true, it allows agent to send multiple ports to TRU based on pings per hop and max hops";
        #endregion

        #region Members
        /// <summary>
        /// Read-only views of the configured values; only the OnSetValue handlers change the
        /// backing fields.
        /// </summary>
        public static int MaxHopFailures { get => _maxHopFailures; }

        public static int MaxHops { get => _maxHops; }

        public static int MaxHopsInParallel { get => _maxHopsInParallel; }

        public static ushort MaxPort { get => _maxPort; }

        public static ushort MinPort { get => _minPort; }

        public static bool RunHopsInParallel { get => _runHopsInParallel; }

        public static int TimeoutMSec { get => _timeoutMSec; }

        public static bool UseParis { get => _useParis; }
        #endregion

        #region Static Methods
        /// <summary>
        /// Pool of source ports handed to TraceRouteUdp, so concurrent runs draw disjoint ports. It
        /// is a LIFO stack, so a just-released port is the next one handed out.
        /// </summary>
        internal static class PortReuseManager
        {
            #region Members

            /// <summary>
            /// A port taken by TryRequest or TryRequestRange is absent from the stack until
            /// Release, ReleaseRange or a delayed release pushes it back.
            /// </summary>
            static System.Collections.Concurrent.ConcurrentStack<ushort> availablePorts;

            #endregion

            #region Constructors

            /// <summary>
            /// Runs once, on first use of the class, so the range is fixed from MinPort and MaxPort
            /// as they stand at that moment; later configuration changes don't resize the pool.
            /// </summary>
            static PortReuseManager()
            {
                availablePorts = new System.Collections.Concurrent.ConcurrentStack<ushort>();

                // Define range
                ushort min = Math.Min(MinPort, MaxPort);
                ushort max = Math.Max(MinPort, MaxPort);

                // The Min/Max swap tolerates a reversed configuration. Enumerable.Range(min, max -
                // min) yields min through max - 1: with 48000 and 49100 that is 1100 ports ending
                // at 49099; equal bounds give an empty pool, and every range request then returns
                // 0.
                availablePorts.PushRange(Enumerable.Range(min, max - min).Select(x => (ushort)x).ToArray());
            }
            #endregion

            #region Static services members

            /// <summary>
            /// Returns false with port set to 0 when the pool is empty; never blocks.
            /// </summary>
            internal static bool TryRequest(out ushort port)
            {
                return availablePorts.TryPop(out port);
            }

            /// <summary>
            /// Pops up to ports.Length items into the array from index 0 and returns how many it
            /// took, 0 if the pool is empty; entries past that count keep their old values.
            /// </summary>
            internal static int TryRequestRange(ushort[] ports)
            {
                return availablePorts.TryPopRange(ports);
            }

            /// <summary>
            /// Pushes without checking range or duplicates, so the caller must return only ports it
            /// took.
            /// </summary>
            internal static void Release(ushort port)
            {
                availablePorts.Push(port);
            }

            /// <summary>
            /// Fire-and-forget: the call returns at once and the push happens on a continuation
            /// when the delay ends, so the port stays unavailable for delayMs.
            /// </summary>
            internal static void DelayedRelease(ushort port, int delayMs = 30000)
            {
                // Delay returning the port for 30 seconds, to avoid exceptionally-odd issues/stack-traces seen with TCP handshake
                System.Threading.Tasks.Task.Delay(delayMs).ContinueWith(_ => Release(port));
            }

            /// <summary>
            /// PushRange pushes the whole array, so callers must pass only the filled part of an
            /// array that TryRequestRange partly filled.
            /// </summary>
            internal static void ReleaseRange(ushort[] ports)
            {
                availablePorts.PushRange(ports);
            }

            /// <summary>
            /// The array is captured by the continuation and pushed as a whole after the delay, so
            /// the caller must not reuse or change it in between.
            /// </summary>
            internal static void DelayedReleaseRange(ushort[] ports, int delayMs = 30000)
            {
                // Delay returning the port for 30 seconds, to avoid exceptionally-odd issues/stack-traces seen with TCP handshake
                System.Threading.Tasks.Task.Delay(delayMs).ContinueWith(_ => ReleaseRange(ports));
            }

            #endregion
        }

        /// <summary>
        /// Registers the trace settings on the container, each with an OnSetValue handler that
        /// copies the parsed value into the matching static field. Values take effect only for
        /// traces begun after a handler runs; the port pool, once built, and an already resolved
        /// executable path ignore later changes.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter param = new ConfigParameter(ParameterMaxHops, ParameterMaxHopsDescription, ParameterMaxHopsLimits, ConfigParameter.InputTypes.Numeric);
            param.OnSetValue += param_OnSetValueMaxHops;
            parameters.Add(param);

            param = new ConfigParameter(ParameterMaxHopFailures, ParameterMaxHopFailuresDescription, ParameterMaxHopFailuresLimits, ConfigParameter.InputTypes.Numeric);
            param.OnSetValue += param_OnSetValueMaxHopFailures;
            parameters.Add(param);

            param = new ConfigParameter(ParameterMaxPort, ParameterMaxPortDescription, ParameterMaxPortLimits, ConfigParameter.InputTypes.Numeric);
            // These inline handlers write the port bounds straight into the fields that
            // PortReuseManager reads when it is first built.
            param.OnSetValue += (sender_, e_) => { _maxPort = (ushort)((ConfigParameter)sender_).ValueInt; };
            parameters.Add(param);

            param = new ConfigParameter(ParameterMinPort, ParameterMinPortDescription, ParameterMinPortLimits, ConfigParameter.InputTypes.Numeric);
            param.OnSetValue += (sender_, e_) => { _minPort = (ushort)((ConfigParameter)sender_).ValueInt; };
            parameters.Add(param);

            param = new ConfigParameter(ParameterTimeoutSec, ParameterTimeoutSecDescription, ParameterTimeoutSecLimits);
            param.OnSetValue += param_OnSetValueTimeoutSec;
            parameters.Add(param);

            // No default directory: _traceRouteUdpPath stays null until set, and
            // GetTraceRouteUdpPathName reads it only while no executable has been found.
            param = new ConfigParameter(ParameterTraceRouteUdpPath, ParameterTraceRouteUdpPathDescription, (string)null);
            param.OnSetValue += param_OnSetValueTraceRouteUdpPath;
            parameters.Add(param);

            param = new ConfigParameter(ParameterRunHopsInParallel, ParameterRunHopsInParallelDescription, ParameterRunHopsInParallelDefault);
            param.OnSetValue += param_OnSetValueRunHopsInParallel;
            parameters.Add(param);

            param = new ConfigParameter(ParameterMaxHopsInParallel, ParameterMaxHopsInParallelDescription, ParameterMaxHopsInParallelLimits);
            param.OnSetValue += param_OnSetValueMaxHopsInParallel;
            parameters.Add(param);

            param = new ConfigParameter(ParameterUseParis, ParameterUseParisDescription, ParameterUseParisDefault);
            param.OnSetValue += param_OnSetValueUseParis;
            parameters.Add(param);

            // The port-count switch is built as a BoolConfigParameter; its handler reads ValueBool
            // into _overridePortCount.
            param = new BoolConfigParameter(ParameterOverridePortCount, ParameterOverridePortCountDescription, ParameterOverridePortCountDefault, ConfigParameter.InputTypes.Numeric);
            param.OnSetValue += param_OnSetValueOverridePortCount;
            parameters.Add(param);
        }
        #endregion

        #region TraceRouteUdp.exe
        /// <summary>
        /// _traceRouteUdpPath holds the configured directory, set by its parameter handler;
        /// _traceRouteUdpPathName caches the resolved executable path and is read and written only
        /// inside GetTraceRouteUdpPathName under the lock.
        /// </summary>
        private static string _traceRouteUdpPath = null;
        private static string _traceRouteUdpPathName = null;
        /// <summary>
        /// Returned whenever neither lookup finds the executable; it is not cached, so each later
        /// call searches again.
        /// </summary>
        private const string DefaultTraceRouteUdpPathName = @"/opt/mivoria/bin/TraceRouteUdp";
        private static object _lockTraceRouteUdp = new object();

        /// <summary>
        /// Numeric values are sent as -trace_mode, so they must keep the numbers the executable
        /// expects; DoExecDNS uses TcpAny and UdpAny, and the trace methods use Icmp, Udp and Tcp.
        /// </summary>
        public enum TraceRouteUpdMode
        {
            PingIcmp = 1,
            PingUdp = 2,
            Udp = 3,
            Icmp = 4,
            Tcp = 5,
            TcpAny = 6,
            UdpAny = 7,
        }

        /// <summary>
        /// Guards _activeTraceRouteHosts. Entries are removed when a run finishes rather than set
        /// to false, so a present key means a run is in progress.
        /// </summary>
        private static object _lockSameHostPortMonitorContention = new object();
        private static Dictionary<string, bool> _activeTraceRouteHosts = new Dictionary<string, bool>();

        /// <summary>
        /// Shared counter behind NextTraceRouteUdpExeRunId, guarded by _lockRunId so concurrent
        /// runs get distinct values until the ushort wraps.
        /// </summary>
        private static ushort _runIdForIcmpIdentifierCollisionAvoidance = 0;
        private static object _lockRunId = new object();

        /// <summary>
        /// Paris runs advance the counter by this step instead of 1.
        /// </summary>
        private const ushort RunIdParisModeIncrement = 256;

        /// <summary>
        /// Returns the counter after advancing it. Example: from 0 a Paris call returns 256, and a
        /// following plain call returns 257; ushort arithmetic wraps past 65535 in an unchecked
        /// context, so IDs repeat after enough runs.
        /// </summary>
        public static ushort NextTraceRouteUdpExeRunId(bool isParis = false)
        {
            lock (_lockRunId)
            {
                _runIdForIcmpIdentifierCollisionAvoidance += (ushort)(isParis ? RunIdParisModeIncrement : 1);
                return _runIdForIcmpIdentifierCollisionAvoidance;
            }
        }

        /// <summary>
        /// Chooses a trace path by monitor type: UDP and TCP nodes go straight to the executable
        /// and ignore bufferSizeOverride and both job arguments, while SENode and any other type
        /// take Trace(string ...).
        /// </summary>
        public static TraceRouteData TraceAny(AvailableMonitorType monitorType, string host, Logger log, short pingAttempts, short bufferSizeOverride, ReverseIPAddressLookupJob reverseIPAddressLookupJob = null, TraceRouteAsyncJob traceRouteAsyncJob = null, bool disableParis = false)
        {
            switch (monitorType)
            {
                case AvailableMonitorType.SENode:
                    return Trace(host, log, pingAttempts, bufferSizeOverride, reverseIPAddressLookupJob, traceRouteAsyncJob, disableParis);
                case AvailableMonitorType.SynUdpNode:
                    return UdpTrace(host, log, pingAttempts, disableParis);
                case AvailableMonitorType.SynTcpNode:
                    return TcpTrace(host, log, pingAttempts, disableParis);
            }

            // Unlisted monitor types end here, with the same behavior as SENode.
            return Trace(host, log, pingAttempts, bufferSizeOverride, reverseIPAddressLookupJob, traceRouteAsyncJob, disableParis);
        }

        /// <summary>
        /// Resolves the host, then either hands it to the executable when Paris mode is on or runs
        /// the in-process trace on the address. On the non-Paris path, resolution failures and
        /// trace exceptions yield a BadHost result instead of throwing, and Host and SpanMSec are
        /// always filled.
        /// </summary>
        public static TraceRouteData Trace(string host, Logger log, short pingAttempts, short bufferSizeOverride, ReverseIPAddressLookupJob reverseIPAddressLookupJob = null, TraceRouteAsyncJob traceRouteAsyncJob = null, bool disableParis = false)
        {
            IPAddress address = null;
            Exception ex = null;

            try
            {
                // May rewrite host through ref, so later logging and the Host field use the value
                // the resolver leaves there.
                address = UrlUtility.GetIPAddressFromHost(MonitorNetworkData.IsIPv6Enabled, ref host);

                // An exception from resolution skips this check and leaves address null, with the
                // exception kept in ex for the second block.
                if (_useParis)
                {
                    return IcmpTrace(host, log, pingAttempts, disableParis);
                }
            }
            catch (Exception exc)
            {
                ex = exc;
            }

            // Timing starts after resolution, so the SpanMSec written below covers only the trace.
            var sw = new StopWatch(true);

            TraceRouteData traceRouteData = null;
            try
            {
                // A null address means resolution failed; rethrowing the saved exception routes
                // that case into the same BadHost handling as a failing trace.
                if (address != null)
                {
                    traceRouteData = Trace(address, log, pingAttempts, bufferSizeOverride, reverseIPAddressLookupJob, traceRouteAsyncJob, false);
                }
                else
                {
                    throw ex;
                }
            }
            catch (Exception exc)
            {
                // Any exception, including one from the trace itself, replaces partial results
                // with a fresh BadHost record carrying whatever address was resolved.
                traceRouteData = new TraceRouteData()
                {
                    TimestampUtc = DateTime.UtcNow,
                    ErrorCode = AvailableTraceRouteErrorCode.BadHost,
                    Address = address
                };
                log?.Allow(LoggerLevel.Debug)?.Debug(exc, $"host=\"{host}\"");
            }
            finally
            {
                // Runs after both success and failure and overwrites any SpanMSec the trace
                // recorded with the time measured here.
                traceRouteData.Host = host;
                traceRouteData.SpanMSec = MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec(sw.Stop());
            }

            return traceRouteData;
        }

        /// <summary>
        /// Traces to an address in-process, unless Paris mode sends it to the executable. Loopback
        /// gets a single ping entry; otherwise hops run in parallel through a TraceRouteAsyncJob or
        /// one TTL at a time in the loop below. ErrorCode reports why a sequential trace stopped
        /// early; Host is left for the caller to set.
        /// </summary>
        public static TraceRouteData Trace(IPAddress destination, Logger log, short pingAttempts, short bufferSizeOverride, ReverseIPAddressLookupJob reverseIPAddressLookupJob = null, TraceRouteAsyncJob traceRouteAsyncJob = null, bool disableParis = false)
        {
            // disableParis is passed on rather than checked here, so with Paris mode on this
            // always goes to the executable, which then decides whether to add -paris.
            if (_useParis)
            {
                return IcmpTrace(destination.ToString(), log, pingAttempts, disableParis);
            }

            StopWatch sw = new StopWatch(true);
            DateTime timestampUtc = DateTime.UtcNow;

            TraceRouteData data = new TraceRouteData();

            int hopFailures = 0; // keeping track of how many failed hops
            int repeatedAddressHits = 0;
            int hopNumber = 1; // Used to originate and perfectly match each TTL and its respective hop
            Dictionary<IPAddress, int> repeatedAddress = new Dictionary<IPAddress, int>(1 + _maxHops);

            data.Address = destination;
            data.TimestampUtc = timestampUtc;

            // Loopback has no intermediate hops, so one multi-attempt ping stands in for the whole
            // route.
            if (IPAddress.IsLoopback(destination))    //use ping for singularity
            {
                PingData p = PingUtility.Ping(destination, log, pingAttempts, out PingReply pr, modeIcmpMandatory: false, bufferSizeOverride: bufferSizeOverride);
                data.Add(p);
                data.SpanMSec = MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec(sw.Stop());
            }
            else
            {
                // Parallel mode ignores reverseIPAddressLookupJob; a supplied TraceRouteAsyncJob
                // is reused, otherwise a new one runs, and the call blocks until the whole job is
                // done.
                if (RunHopsInParallel)
                {
                    var trip = traceRouteAsyncJob ?? new TraceRouteAsyncJob();
                    trip.Run(data, pingAttempts, bufferSizeOverride);
                    trip.WaitForDoneTotal();

                    // A job failure becomes a generic Error only when no more specific code was
                    // recorded.
                    if (trip.HasFailed && data != null && data.ErrorCode == AvailableTraceRouteErrorCode.NoError)
                    {
                        data.ErrorCode = AvailableTraceRouteErrorCode.Error;
                    }
                }
                else
                {
                    // Resumed before the first hop, so reverse lookups can run while later hops
                    // are still being pinged; it is awaited after the loop.
                    if (reverseIPAddressLookupJob != null)
                    {
                        reverseIPAddressLookupJob.Resume();
                    }

                    // One entry is added per iteration, so at most MaxHops hops are recorded; the
                    // checks at the bottom of the loop set the reason for stopping.
                    while (MaxHops > data.CountPingReplyData)
                    {
                        // One probe per hop first; hopNumber is post-incremented, so the first
                        // iteration probes hop 1, the next hop 2, and so on.
                        PingData pTmp = PingUtility.Ping(destination, log, 1, out PingReply pResult,
                                                         modeIcmpMandatory: false, bufferSizeOverride: bufferSizeOverride, hopNumber: hopNumber++);

                        // Address of the router that answered, or null when nothing replied.
                        IPAddress address = pResult?.Address;

                        PingData ping = new PingData(address);

                        if (reverseIPAddressLookupJob != null && address != null) reverseIPAddressLookupJob.Enqueue(ping);

                        // TtlExpired is the answer from an intermediate router and Success from
                        // the destination; both count as a reached hop, while any other status is
                        // stored as the hop's failure code.
                        if (pResult.Status == IPStatus.Success || pResult.Status == IPStatus.TtlExpired)
                        {
                            if (0 < pTmp.ListRoundTripTimes.Count)
                            {
                                ping.AddRoundTripTime(pTmp.ListRoundTripTimes[0]);			//     the first-of-n pings, n being pingAttempts
                            }

                            // The remaining pingAttempts - 1 probes go to the same hop (hopNumber
                            // - 1 undoes the increment above) and add their times to the same
                            // PingData. ICMP is made mandatory only when there is no
                            // reverse-lookup job and, since the current hop isn't added yet, from
                            // the second hop on.
                            if (1 < pingAttempts)
                            {
                                PingUtility.Ping(destination, log, (short)(pingAttempts - 1), out pResult, modeIcmpMandatory: ((reverseIPAddressLookupJob == null) && (0 < data.CountPingReplyData)), bufferSizeOverride: bufferSizeOverride, existingPingData: ping, hopNumber: hopNumber - 1);
                            }
                        }
                        else
                        {
                            // The IPStatus value is kept by its number as an
                            // AvailablePingErrorCode.
                            ping.FailureStatus = (AvailablePingErrorCode)pResult.Status;
                        }

                        data.Add(ping);
                        // Updated every hop so the timeout check below sees elapsed time; sw keeps
                        // running.
                        data.SpanMSec = BaseWaterfallMetric.GetTimingMSec(sw.Span);

                        // Look for the same address in a row, which may reflect "array hits", and for round-robbin redundant routers.
                        if (address != null)
                        {
                            // Reaching the destination ends the trace without setting an error
                            // code.
                            if (address.Equals(destination))
                            {
                                break;
                            }
                            else
                            {
                                // Note: We use a "max count of 1" because we're tolerant of it, but not a repeated route for the same address in a trace route.
                                if (!repeatedAddress.TryGetValue(address, out repeatedAddressHits) || repeatedAddressHits <= MaxRepeatedAddresses)
                                {
                                    // Worked case: the first sighting of an address stores 1, the
                                    // second stores 2, and on the third the stored 2 exceeds
                                    // MaxRepeatedAddresses, so the trace stops with Loop.
                                    repeatedAddress[address] = ++repeatedAddressHits;     //     Set/Increment repeated-address per destination count.
                                }
                                else
                                {
                                    data.ErrorCode = AvailableTraceRouteErrorCode.Loop;
                                    break;
                                }
                            }
                        }

                        // Only hops with no responding address count, and the count is cumulative,
                        // not consecutive: with the default of 4, the fourth silent hop anywhere
                        // in the trace stops it with TooManyFailures.
                        if (ping.HasError && ping.Address == null)
                        {
                            if (++hopFailures >= _maxHopFailures)
                            {
                                data.ErrorCode = AvailableTraceRouteErrorCode.TooManyFailures;
                                break;
                            }
                        }

                        // Reaching the hop limit without the destination is reported as
                        // CouldNotGetToLocation; this is checked after the failure test, so
                        // TooManyFailures wins when both apply on the same hop.
                        if (MaxHops == data.CountPingReplyData)
                        {
                            data.ErrorCode = AvailableTraceRouteErrorCode.CouldNotGetToLocation;
                            break;
                        }

                        // Checked only between hops, so a trace can overshoot _timeoutMSec by up
                        // to one hop's pings.
                        if (data.SpanMSec > _timeoutMSec)
                        {
                            data.ErrorCode = AvailableTraceRouteErrorCode.Timeout; // Observed timeout
                            break;
                        }
                    }


                    // Blocks until the queued reverse lookups have finished before data is
                    // returned.
                    if (reverseIPAddressLookupJob != null)
                    {
                        reverseIPAddressLookupJob.WaitForIsDone();
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// The three wrappers differ only in trace mode; UDP and TCP also pick up a port from the
        /// host string inside DoExecTraceRouteUdp.
        /// </summary>
        public static TraceRouteData IcmpTrace(string host, Logger log, short pingAttempts, bool disableParis)
        {
            return DoExecTraceRouteUdp(host, TraceRouteUpdMode.Icmp, log, pingAttempts, disableParis);
        }

        public static TraceRouteData UdpTrace(string host, Logger log, short pingAttempts, bool disableParis)
        {
            return DoExecTraceRouteUdp(host, TraceRouteUpdMode.Udp, log, pingAttempts, disableParis);
        }

        public static TraceRouteData TcpTrace(string host, Logger log, short pingAttempts, bool disableParis)
        {
            return DoExecTraceRouteUdp(host, TraceRouteUpdMode.Tcp, log, pingAttempts, disableParis);
        }

        /// <summary>
        /// Sends one DNS payload to port 53 of host through the executable, over TCP or UDP, and
        /// returns the response bytes. Returns null when the executable prints nothing or the
        /// output isn't a JSON object; throws SocketException(-1) for an error code, an undecodable
        /// response, or neither a response nor socket errors. socketErrorStrings and latencyMSec
        /// are written only when output parses.
        /// </summary>
        public static byte[] DoExecDNS(string host, byte[] input, bool isTcp, ref string[] socketErrorStrings, ref int latencyMSec, int timeout = 1500, int retries = 0, int? maxOutput = null)
        {
            Logger log = LoggerSingleton.Log;
            DateTime timestampUtc = DateTime.UtcNow;

            // Handle URLs passed in.
            if (UrlUtility.UriTryCreate(host, UriKind.Absolute, out Uri uri))
            {
                // An absolute URL is reduced to its host name; other strings are used as given.
                host = uri.Host;
            }

            // The request payload travels on the command line as hex text.
            var inputHex = StringUtility.ConvertByteArrayToHexString(input);
            var maxOutputStr = maxOutput != null ? $"-max_output={maxOutput.Value} " : String.Empty;
            // Adds -6 when MonitorNetworkData reports IPv6 enabled, as the trace path does.
            var useIPv6 = MonitorNetworkData.IsIPv6Enabled ? $" -6" : String.Empty;

            // Worked example: a UDP query with defaults gives "-json -host=<host> -input=<hex>
            // -port=53 -trace_mode=7 -timeout=1500 -retries=0 -dns", with "-max_output=N "
            // inserted after the input when maxOutput is given.
            var strArgs = string.Format(CultureInfo.InvariantCulture, "-json -host={0} -input={1} " + maxOutputStr +
                                                                      "-port={2} -trace_mode={3} -timeout={4} -retries={5}" +
                                                                      "{6} -dns",
                                                                      SanitizeHostArgument(host), inputHex, 53, (int)(isTcp ? TraceRouteUpdMode.TcpAny : TraceRouteUpdMode.UdpAny), timeout, retries, useIPv6);
            byte[] result = new byte[0];
            // The process wait is retries × timeout plus the fixed extra wait, so with retries 0
            // it is just 3000 ms. Passing 0 attempts means no source ports are reserved for DNS
            // runs, with or without the port-count override.
            var (outstr, hasExited) = DoExecTraceRouteUdpProcess(strArgs, retries * timeout, 0, false, log);

            // Empty output, including from a run killed before printing anything, yields null
            // rather than an exception.
            if (String.IsNullOrEmpty(outstr))
            {
                result = null;
            }
            else
            {
                log?.Allow(LoggerLevel.Debug)?.Debug("TraceRouteUdp results JSON:" + Environment.NewLine + outstr);

                JsonObject jsonObject = new JsonObject();
                // Parses the joined output lines as one JSON document; only keys of the top-level
                // object are read.
                jsonObject.Parse(outstr);

                IDictionary<string, JsonObject> jsonDictionary = jsonObject.DictionaryObject;

                if (jsonDictionary == null)
                {
                    return null;
                }

                JsonObject valueObj;
                int errorCode = 0;
                string resp = null;

                if (jsonDictionary.TryGetValue("Response", out valueObj))
                {
                    resp = valueObj.StringObject;
                }

                // Reset first, so a caller's previous value never survives a parsed run.
                socketErrorStrings = null;

                if (jsonDictionary.TryGetValue("SocketErrorCodes", out valueObj))
                {
                    string errorCodesStr = valueObj.StringObject;
                    // The executable reports socket errors as one comma-separated string, so each
                    // code becomes one entry.
                    socketErrorStrings = Regex.Split(errorCodesStr, ",");
                }
                else if (jsonDictionary.TryGetValue("ErrorCode", out valueObj))
                {
                    // ErrorCode is looked at only when SocketErrorCodes is absent, and it aborts
                    // the call with the same SocketException(-1) used for other failures.
                    errorCode = (int)valueObj.IntegerObject;
                    throw new SocketException(-1); // TIMEOUT
                }

                // -1 signals that the executable gave no duration.
                if (jsonDictionary.TryGetValue("Duration", out valueObj))
                {
                    latencyMSec = (int)valueObj.IntegerObject;
                }
                else
                {
                    latencyMSec = -1;
                }

                // A hex response is decoded into result; with no response but socket errors
                // present, result stays the empty array it started as, which sets it apart from
                // the null returned for no output.
                if (!string.IsNullOrEmpty(resp))
                {
                    try
                    {
                        result = StringUtility.ConvertHexStringToByteArray(resp);
                    }
                    catch
                    {
                        throw new SocketException(-1); // TIMEOUT
                    }
                }
                else if (socketErrorStrings == null)
                {
                    // Neither a response nor socket errors counts as a failure.
                    throw new SocketException(-1);
                }
            }

            return result;
        }
        #endregion

        #region Reflection
        /// <summary>
        /// Only UDP and TCP node types get their own mode; every other monitor type maps to Icmp.
        /// </summary>
        public static TraceRouteUpdMode GetTraceRouteModeFromMonitorType(AvailableMonitorType monitorType)
        {
            TraceRouteUpdMode mode = TraceRouteUpdMode.Icmp;

            switch (monitorType)
            {
                case AvailableMonitorType.SynUdpNode:
                    mode = TraceRouteUpdMode.Udp;
                    break;
                case AvailableMonitorType.SynTcpNode:
                    mode = TraceRouteUpdMode.Tcp;
                    break;
            }

            return mode;
        }

        public static Tuple<string, int> GetHostPortFromHost(string host, TraceRouteUpdMode mode)
        {
            int hostPort = TraceRouteUtility.UnsetTraceRoutePort;
            // Get host and port from the host string in case it's a URL.
            bool hasPort = (mode == TraceRouteUpdMode.Udp || mode == TraceRouteUpdMode.Tcp);
            if (UrlUtility.UriTryCreate(host, UriKind.Absolute, out Uri uri))
            {
                host = uri.Host;
                if (hasPort)
                {
                    hostPort = uri.Port;
                }
            }
            else if (host.IndexOf(':') != -1)
            {
                // NO URI at this point, but potentially includes a port.
                string uriHost = string.Format(CultureInfo.InvariantCulture, "http://{0}", host);
                if (UrlUtility.UriTryCreate(uriHost, UriKind.Absolute, out uri))
                {
                    host = uri.Host;
                    if (hasPort)
                    {
                        hostPort = uri.Port;
                    }
                }
            }

            return Tuple.Create(host, hostPort);
        }
        #endregion

        #region Thread-Contention for Same Host+Port+Monitor-Type
        /// <summary>
        /// Runs fnYield, and for UDP or TCP monitors whose host string carries a port, first waits
        /// until no other caller holds the same host and monitor type. The wait polls once a second
        /// with no limit, and the claim is dropped in finally even if fnYield throws. Other monitor
        /// types and hosts without a port run at once with no locking.
        /// </summary>
        public static bool WithHostContentionPrevention(string host, AvailableMonitorType monitorType, Func<bool> fnYield)
        {
            TraceRouteUpdMode mode = GetTraceRouteModeFromMonitorType(monitorType);

            string key = null;
            bool result = true;
            if (mode == TraceRouteUpdMode.Udp || mode == TraceRouteUpdMode.Tcp)
            {
                var hostPortTuple = GetHostPortFromHost(host, mode);
                int port = hostPortTuple.Item2;
                if (port != TraceRouteUtility.UnsetTraceRoutePort)
                {
                    key = $"{host}::{monitorType}";
                    while (true)
                    {
                        lock (_lockSameHostPortMonitorContention)
                        {
                            // Test and claim happen under one lock, so exactly one waiting caller
                            // wins when the key is freed while the others keep sleeping.
                            if (!_activeTraceRouteHosts.TryGetValue(key, out bool hasContention) || !hasContention)
                            {
                                _activeTraceRouteHosts[key] = true;
                                break;
                            }
                        }
                        // The sleep happens outside the lock so the holder can release its key
                        // meanwhile.
                        Thread.Sleep(ContentionDelayMilliseconds);
                    }
                }
            }

            try
            {
                result = fnYield();
            }
            finally
            {
                // key is non-null only when a claim was made, so callers that skipped locking
                // never remove another caller's entry.
                if (key != null)
                {
                    lock (_lockSameHostPortMonitorContention)
                    {
                        _activeTraceRouteHosts.Remove(key);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The resolved path is cached once found. A configured directory is tried first, then the
        /// service's Program Files folder, and the file must exist in either place. Until a path
        /// is found, the lookup runs again on each call and the fixed default path is used.
        /// </summary>
        internal static string GetTraceRouteUdpPathName()
        {
            // Serializes lookups, so concurrent callers share one cached path once it is found.
            lock (_lockTraceRouteUdp)
            {
                if (_traceRouteUdpPathName == null)
                {
                    // Read once, so a concurrent change from the parameter handler can't alter the
                    // directory midway through this lookup.
                    string traceRouteUdpPath = _traceRouteUdpPath;

                    string path = null;
                    if (!String.IsNullOrEmpty(traceRouteUdpPath))
                    {
                        path = FileUtility.ConcatenateDirectoryAndFile(traceRouteUdpPath, FileNameTraceRouteUdp);
                        if (File.Exists(path))
                        {
                            _traceRouteUdpPathName = path;
                        }
                    }

                    if (_traceRouteUdpPathName == null)
                    {
                        traceRouteUdpPath = FileUtility.GetProgramFilesSubDirectory("meldaLor", "Hawk", "SyntheticNode", "Service");
                        if (!String.IsNullOrEmpty(traceRouteUdpPath))
                        {
                            path = FileUtility.ConcatenateDirectoryAndFile(traceRouteUdpPath, FileNameTraceRouteUdp);
                            if (File.Exists(path))
                            {
                                _traceRouteUdpPathName = path;
                            }
                        }
                    }
                }
                return _traceRouteUdpPathName ?? DefaultTraceRouteUdpPathName;
            }
        }

        private static void param_OnSetValueMaxHops(object sender, EventArgs e)
        {
            _maxHops = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxHopFailures(object sender, EventArgs e)
        {
            _maxHopFailures = ((ConfigParameter)sender).ValueInt;
        }

        /// <summary>
        /// Seconds from configuration become milliseconds, e.g. 90 becomes 90000.
        /// </summary>
        private static void param_OnSetValueTimeoutSec(object sender, EventArgs e)
        {
            _timeoutMSec = ContentionDelayMilliseconds * ((ConfigParameter)sender).ValueInt;
        }

        /// <summary>
        /// Matters only until a path is cached; after that GetTraceRouteUdpPathName no longer reads
        /// it.
        /// </summary>
        private static void param_OnSetValueTraceRouteUdpPath(object sender, EventArgs e)
        {
            _traceRouteUdpPath = ((ConfigParameter)sender).ValueString;
        }

        private static void param_OnSetValueMaxHopsInParallel(object sender, EventArgs e)
        {
            _maxHopsInParallel = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueRunHopsInParallel(object sender, EventArgs e)
        {
            _runHopsInParallel = ((ConfigParameter)sender).ValueBool;
        }

        private static void param_OnSetValueUseParis(object sender, EventArgs e)
        {
            _useParis = ((ConfigParameter)sender).ValueBool;
        }
        private static void param_OnSetValueOverridePortCount(object sender, EventArgs e)
        {
            _overridePortCount = ((ConfigParameter)sender).ValueBool;
        }

        /// <summary>
        /// Null or empty input comes back as is; otherwise whitespace and double quotes are
        /// removed, e.g. "my host" becomes "myhost".
        /// </summary>
        private static string SanitizeHostArgument(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return host;
            }

            // A host never holds whitespace or quotes; dropping them keeps it a single command-line argument.
            return new string(host.Where(c => !char.IsWhiteSpace(c) && c != '"').ToArray());
        }

        /// <summary>
        /// Runs TraceRouteUdp for one host in the given mode and turns its JSON into
        /// TraceRouteData. A run that outlives the timeout is marked Timeout, and any exception
        /// becomes Error. TimestampUtc is always the start time, while Host and SpanMSec are filled
        /// in only when the JSON didn't supply them.
        /// </summary>
        private static TraceRouteData DoExecTraceRouteUdp(string host, TraceRouteUpdMode mode, Logger log, short pingAttempts, bool disableParis)
        {
            StopWatch sw = new StopWatch(true);
            TraceRouteData data = new TraceRouteData();

            DateTime timestampUtc = DateTime.UtcNow;

            int port = UnsetTraceRoutePort;

            // Passed to the process helper to choose the port-release delay; here it is false, so
            // ports return after the normal 30-second delay.
            bool isD2109WorkAroundForIPv6TCP = false;
            try
            {
                // For URLs and host:port strings, host is replaced by the bare name before it goes
                // into -host.
                var hostPortTuple = GetHostPortFromHost(host, mode);
                (host, port) = hostPortTuple;

                // eg: -run_id=9 -resolve -json -host=172.217.6.36 -trace_mode=3 -port=123 -timeout=1000 -attempts=3 -timeout_total=60000 -hops=10 -failures=4

                string portParam = String.Empty;
                // Only UDP and TCP traces whose host string named a port produce -port.
                if (port >= 0)
                {
                    portParam = string.Format(CultureInfo.InvariantCulture, $" -port={(ushort)port} ");
                }
                string useIPv6 = MonitorNetworkData.IsIPv6Enabled ? $" -6" : String.Empty;
                // Paris is used only when the global setting is on and the caller didn't disable
                // it; the same flag selects the larger run-ID step.
                bool useParisOfOr = _useParis && !disableParis;
                string trOptions = useParisOfOr ? " -paris" : String.Empty;

                var strArgs = string.Format(CultureInfo.InvariantCulture, $"-run_id={NextTraceRouteUdpExeRunId(isParis: useParisOfOr)} " +
                                                                          "-resolve -json -host=" + SanitizeHostArgument(host) + " " +
                                                                          $"-trace_mode={(int)mode} " +
                                                                          $"-timeout={PingUtility.TimeoutMSec} " +
                                                                          $"-attempts={pingAttempts} " +
                                                                          $"-timeout_total={_timeoutMSec} " +
                                                                          $"-hops={_maxHops} " +
                                                                          $"-failures={_maxHopFailures}" +
                                                                          trOptions +
                                                                          portParam +
                                                                          $"{useIPv6}");
                // maxHops is passed so that, with the port-count override on, source ports are
                // reserved for every hop.
                var (outstr, hasExited) = DoExecTraceRouteUdpProcess(strArgs, _timeoutMSec, pingAttempts, isD2109WorkAroundForIPv6TCP, log, MaxHops);

                // Output is parsed only after a clean exit; a killed run's partial output is
                // dropped and reported as Timeout.
                if (hasExited)
                {
                    JsonObject jsonObject = new JsonObject();
                    jsonObject.Parse(outstr);

                    data.ReadDictionary(jsonObject.DictionaryObject);
                }
                else
                {
                    data.ErrorCode = AvailableTraceRouteErrorCode.Timeout;
                }
            }
            catch (Exception exc)
            {
                // Covers bad JSON, process start failures and other exceptions alike; whatever
                // fields ReadDictionary already set are kept.
                data.ErrorCode = AvailableTraceRouteErrorCode.Error;
                log?.Allow(LoggerLevel.Debug)?.Debug(exc, $"mode={mode}, host=\"{host}\"");
            }
            finally
            {
                // These fill-ins run after success and failure alike; Host and SpanMSec read from
                // the JSON take precedence.
                data.TimestampUtc = timestampUtc;

                if (string.IsNullOrEmpty(data.Host))
                {
                    data.Host = host;
                }

                // Zero is taken to mean the executable gave no duration.
                if (data.SpanMSec == 0)
                {
                    data.SpanMSec = MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec(sw.Stop());
                }
            }

            return data;
        }

        /// <summary>
        /// Starts the executable with the given arguments plus reserved source ports, collects its
        /// standard output, and returns it with a flag saying whether it exited within
        /// timeoutMSecTotal plus three seconds. A run that doesn't exit in time is force-killed.
        /// Reserved ports go back to the pool only after a delay, even if starting the process
        /// throws.
        /// </summary>
        public static (string Output, bool ExitedProperly) DoExecTraceRouteUdpProcess(string arguments, int timeoutMSecTotal, int pingAttempts, bool isD2109WorkAroundForIPv6TCP, ILogger log, int maxHops = 1)
        {
            bool hasExitedBeforeTimeout = false;

            string exePath = GetTraceRouteUdpPathName();
            StringBuilder outstr = new StringBuilder();

            // Example: 3 attempts and 30 hops reserve 90 ports with the override on and 3 with it
            // off; zero attempts reserve none and the wait loop is skipped.
            int portsNumberToUse = _overridePortCount ? pingAttempts * maxHops : pingAttempts;
            int portsRequested = portsNumberToUse;
            ushort[] ports = new ushort[portsRequested];

            // Waits until the pool can supply all requested ports at once: a partial grab is
            // returned right away and retried after a second, with no time limit. portsRequested
            // doesn't change, so only the break leaves the loop.
            while (portsRequested > 0)
            {
                portsNumberToUse = TraceRouteUtility.PortReuseManager.TryRequestRange(ports);

                if (portsNumberToUse == portsRequested)
                {
                    break;
                }

                log?.From().Info($"Only able to get {portsNumberToUse} ports, retrying shortly");

                // Partial ports are pushed back immediately, not delayed, since no process has
                // used them.
                if (portsNumberToUse > 0)
                {
                    TraceRouteUtility.PortReuseManager.ReleaseRange(ports.Take(portsNumberToUse).ToArray());
                }

                Thread.Sleep(ContentionDelayMilliseconds);
            }

            // After the loop portsNumberToUse equals the full request, so every reserved port is
            // passed as -source_ports=p1,p2,…; with none reserved the argument is omitted.
            String portArguments = portsNumberToUse > 0 ? " -source_ports=" + String.Join(",", ports.Take(portsNumberToUse)) + " " : "";

            try
            {
                using (Process p = new Process())
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo(exePath, $"{arguments}{portArguments}");
                    p.EnableRaisingEvents = true;
                    p.StartInfo = startInfo;
                    startInfo.CreateNoWindow = true;
                    startInfo.UseShellExecute = false;
                    startInfo.RedirectStandardOutput = true;

                    log?.From().Info($"cmd: {startInfo.FileName} {startInfo.Arguments}");

                    // The handler runs once per line off the calling thread; lines are appended
                    // without separators, so the output is one joined string.
                    p.OutputDataReceived += (sender, line) =>
                    {
                        if (line.Data != null) outstr.Append(line.Data);
                    };

                    // BeginOutputReadLine must follow Start; reading asynchronously keeps a full
                    // stdout pipe from stalling the child while this thread waits.
                    p.Start();
                    p.BeginOutputReadLine();

                    // Sometimes way-too-long processes, due to TCP behavior after an 'unexpected packet' response.
                    hasExitedBeforeTimeout = p.WaitForExit(timeoutMSecTotal + ProcessExtraWaitTime);

                    // After the timed wait succeeds, the parameterless WaitForExit also waits for
                    // the asynchronous output handlers to finish, so outstr holds every line
                    // before it is read.
                    if (hasExitedBeforeTimeout)
                    {
                        p.WaitForExit();
                    }
                    else
                    {
                        // Force killing not immediate, as process is stuck maybe
                        if (!ProcessUtility.ForceKillRebootUnkillable(p))
                        {
                            log?.From().Info("Killing TraceRouteUdp process wasn't immediate. ProcessUtility will confirm process ended or retry in a few seconds.");
                        }
                        else
                        {
                            log?.From().Info("Force killed stuck TraceRouteUdp process successfully");
                        }
                    }
                }
            }
            finally
            {
                // Runs even if the process fails to start, so reserved ports always return to the
                // pool, after 120 seconds in the workaround case and 30 seconds otherwise.
                if (portsNumberToUse > 0)
                {
                    TraceRouteUtility.PortReuseManager.DelayedReleaseRange(ports, isD2109WorkAroundForIPv6TCP ? D2109WorkAroundDelayedReleaseMilliseconds : NormalDelayedReleaseMilliseconds);
                }
            }
            // On timeout the output may be partial; callers decide whether to use it by the second
            // value.
            return (outstr.ToString(), hasExitedBeforeTimeout);
        }
        #endregion
    }
}
