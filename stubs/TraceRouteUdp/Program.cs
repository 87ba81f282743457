// Replaces MivoRia's native TraceRouteUdp tool (not in the tree, not served): the Hawk node starts it
// with "-json -host=... -trace_mode=N ..." and reads one JSON object from its output, in the keys of
// PingData.ReadDictionary (pings) and TraceRouteData.ReadDictionary (traces). Probes are ICMP echoes
// through System.Net.NetworkInformation.Ping; a trace sends them with rising TTLs, also for the UDP
// and TCP trace modes (the hops answer the same way on the paths the tests use).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.Json;

namespace TraceRouteUdp
{
    public static class Program
    {
        // TraceRouteUtility.TraceRouteUpdMode
        private const int PingIcmp = 1, Udp = 3, Icmp = 4, Tcp = 5;
        // "V": the data versions the node reads (PingData.CurrentVersionValue, TraceRouteData.CurrentVersionValue)
        private const int PingDataVersion = 15, TraceRouteDataVersion = 11;

        public static int Main(string[] args)
        {
            var options = args.Where(a => a.StartsWith("-")).Select(a => a.Substring(1).Split('=', 2))
                .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.Last().Length > 1 ? g.Last()[1] : string.Empty);
            int Int(string name, int value) => options.TryGetValue(name, out string s) && int.TryParse(s, out int v) ? v : value;
            if (!options.TryGetValue("host", out string host) || string.IsNullOrEmpty(host))
            {
                Console.Error.WriteLine("TraceRouteUdp: -host= is missing");
                return 2;
            }
            int mode = Int("trace_mode", PingIcmp);
            int timeout = Int("timeout", 2000), attempts = Math.Max(1, Int("attempts", 3));
            var watch = Stopwatch.StartNew();
            IPAddress address = IPAddress.TryParse(host, out IPAddress parsed) ? parsed
                : Dns.GetHostAddresses(host).FirstOrDefault(a => options.ContainsKey("6") || a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            Dictionary<string, object> result;
            if (mode == Udp || mode == Icmp || mode == Tcp)
            {
                result = Trace(address, host, timeout, attempts, Int("hops", 30), Int("failures", 4), Int("timeout_total", 60000));
            }
            else
            {
                result = Probe(address, timeout, attempts, Int("ping_ttl", 128), out _);
                result["Host"] = host;
            }
            result["Duration"] = (int)watch.ElapsedMilliseconds;
            Console.WriteLine(JsonSerializer.Serialize(result));
            return 0;
        }

        /// <summary>One hop's or one ping's PingData: the replying address, one round trip (or null) per attempt, the last failure.</summary>
        private static Dictionary<string, object> Probe(IPAddress address, int timeout, int attempts, int ttl, out IPStatus status)
        {
            var data = new Dictionary<string, object> { ["V"] = PingDataVersion };
            var times = new List<int?>();
            status = IPStatus.Unknown;
            byte[] buffer = new byte[32];
            using var ping = new Ping();
            for (int i = 0; i < attempts && address != null; i++)
            {
                PingReply reply = ping.Send(address, timeout, buffer, new PingOptions(ttl, true));
                bool answered = reply.Status == IPStatus.Success || reply.Status == IPStatus.TtlExpired;
                if (answered && reply.Address != null) data["Address"] = reply.Address.ToString();
                times.Add(answered ? (int)reply.RoundtripTime : null);
                if (status != IPStatus.Success) status = reply.Status;
            }
            data["BufferSize"] = buffer.Length;
            data["RoundTripTimes"] = times;
            if (times.All(t => t == null)) data["FailureStatus"] = (int)(address == null ? IPStatus.DestinationHostUnreachable : status);
            return data;
        }

        private static Dictionary<string, object> Trace(IPAddress address, string host, int timeout, int attempts, int maxHops, int maxFailures, int timeoutTotal)
        {
            var trace = new Dictionary<string, object> { ["V"] = TraceRouteDataVersion, ["Host"] = host };
            var hops = new List<Dictionary<string, object>>();
            var watch = Stopwatch.StartNew();
            int failures = 0;
            bool reached = false;
            if (address != null) trace["Address"] = address.ToString();
            for (int ttl = 1; address != null && ttl <= maxHops && failures < maxFailures && watch.ElapsedMilliseconds < timeoutTotal; ttl++)
            {
                Dictionary<string, object> hop = Probe(address, timeout, attempts, ttl, out IPStatus status);
                hops.Add(hop);
                failures = hop.ContainsKey("Address") ? 0 : failures + 1;
                if (status == IPStatus.Success) { reached = true; break; }
            }
            trace["Hops"] = hops;
            // AvailableTraceRouteErrorCode: 0 reached, 1 timeout, 2 too many hops
            if (!reached) trace["ErrorCode"] = address == null || failures >= maxFailures ? 1 : 2;
            return trace;
        }
    }
}
