namespace MivoRia.Hawk.Synthetic.Library
{
    using MivoRia.Common.Interfaces.Core;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using WebSocketSharp;

    /// <summary>
    /// Does in one Chrome process, over the DevTools protocol (a web socket, WebSocketSharp), what the
    /// node's Chrome extension does: loads the test's page, records its requests and hands back the
    /// extension's payload for <see cref="BrowserResultsData"/>: a HAR line (one log per step), the
    /// screenshots line and the response content line. Entry errors use Chrome's net::ERR_* texts, and
    /// "timeout_test" for what the test time cut off, as the HAR readers map them to error codes.
    /// </summary>
    internal sealed class ChromeDevToolsSession
    {
        /// <summary>
        /// Any id other than this one is treated as the answer to a setup command, so the setup ids
        /// must stay apart from it.
        /// </summary>
        private const int NavigateId = 100;

        private readonly object _lock = new object();
        /// <summary>
        /// Stays set once the load is done; _reply below resets after each wait and so releases one
        /// command at a time.
        /// </summary>
        private readonly ManualResetEventSlim _done = new ManualResetEventSlim(false);
        private readonly AutoResetEvent _reply = new AutoResetEvent(false);
        private readonly List<Entry> _entries = new List<Entry>();
        /// <summary>
        /// Keyed by DevTools requestId; a redirect reuses the id, so the key always points at the
        /// newest hop.
        /// </summary>
        private readonly Dictionary<string, Entry> _current = new Dictionary<string, Entry>();
        private readonly string _url;
        /// <summary>
        /// DevTools monotonic seconds; 0 means the event has not fired.
        /// </summary>
        private double _domContentTimestamp;
        private double _loadTimestamp;
        private string _navigateError;

        private ChromeDevToolsSession(string url)
        {
            _url = url;
        }

        private sealed class Entry
        {
            public string Url, Method, Initiator, Error;
            public JObject RequestHeaders, Response;
            public double WallTime, Timestamp, EndTimestamp;
            public long DataLength, EncodedDataLength;
            public bool IsRoot, IsFinished;
        }

        /// <summary>
        /// Runs the page load of url in the Chrome that writes its DevTools port to
        /// userDataDirectory/DevToolsActivePort, and returns the payload; also when Chrome does not
        /// answer, with the error in the root entry.
        /// </summary>
        public static string Run(string userDataDirectory, string url, int maxTestTimeMSec, ILogger log)
        {
            var session = new ChromeDevToolsSession(url);
            DateTime utcStart = DateTime.UtcNow;
            // Used for the root entry only when nothing was requested; an exception replaces it
            // with "error_unknown", and a navigation error takes precedence over both.
            string error = "timeout_test";
            try
            {
                using (WebSocket webSocket = new WebSocket(GetPageWebSocketUrl(userDataDirectory)))
                {
                    webSocket.OnMessage += (sender, e) => session.OnMessage(e.Data);
                    webSocket.Connect();
                    // Chrome has applied a command once it answers it: the page is loaded only after
                    // the network and page events are on.
                    foreach (string command in new[] { "{\"id\":1,\"method\":\"Network.enable\"}", "{\"id\":2,\"method\":\"Page.enable\"}",
                                                       "{\"id\":3,\"method\":\"Network.setCacheDisabled\",\"params\":{\"cacheDisabled\":true}}" })
                    {
                        webSocket.Send(command);
                        // Each command may use the full test time, so the setup and the page load
                        // can together take up to four times maxTestTimeMSec.
                        if (!session._reply.WaitOne(maxTestTimeMSec))
                        {
                            throw new TimeoutException("Chrome did not answer " + command);
                        }
                    }
                    webSocket.Send(new JObject { ["id"] = NavigateId, ["method"] = "Page.navigate", ["params"] = new JObject { ["url"] = url } }.ToString(Formatting.None));
                    // On time-out the open entries are closed as "timeout_test"; the socket is
                    // closed when the using block ends.
                    if (!session._done.Wait(maxTestTimeMSec))
                    {
                        session.TimeOut();
                    }
                }
            }
            catch (Exception ex)
            {
                log?.Warn("ChromeDevToolsSession.Run - url={0}, message=\"{1}\"", url, ex.Message);
                error = "error_unknown";
            }

            // Taken because messages are handled on the socket's thread.
            lock (session._lock)
            {
                // Nothing was requested: the root entry carries why.
                if (0 == session._entries.Count)
                {
                    // Seconds since the Unix epoch, the unit of DevTools wallTime. Timestamp stays
                    // 0, which makes ToHar report this entry with time 0 and no timings.
                    session._entries.Add(new Entry { Url = url, Method = "GET", WallTime = (utcStart - DateTime.UnixEpoch).TotalSeconds, IsRoot = true, IsFinished = true, Error = session._navigateError ?? error });
                }

                // Three lines: the HAR, an empty screenshots array and an empty content object.
                return session.ToHar().ToString(Formatting.None) + "\n[]\n{}";
            }
        }

        private static string GetPageWebSocketUrl(string userDataDirectory)
        {
            string portFile = Path.Combine(userDataDirectory, "DevToolsActivePort");
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
            {
                // Up to 150 attempts 100 ms apart, about 15 s plus the request times. The sleep
                // runs only after an attempt that did not return.
                for (int attempt = 0; attempt < 150; attempt++, Thread.Sleep(100))
                {
                    try
                    {
                        string port = File.ReadAllLines(portFile)[0].Trim();
                        // A JSON parse error is not among the caught types and leaves at once to
                        // Run.
                        JArray targets = JArray.Parse(client.GetStringAsync("http://127.0.0.1:" + port + "/json/list").Result);
                        // Null until Chrome lists a target of type page, which causes another
                        // attempt.
                        string webSocketUrl = (string)targets.FirstOrDefault(t => (string)t["type"] == "page")?["webSocketDebuggerUrl"];
                        if (webSocketUrl != null)
                        {
                            return webSocketUrl;
                        }
                    }
                    catch (Exception ex) when (ex is IOException || ex is AggregateException || ex is UnauthorizedAccessException || ex is IndexOutOfRangeException)
                    {
                        // Chrome has not written its port yet, or does not answer yet.
                    }
                }
            }

            throw new TimeoutException("Chrome did not open its DevTools port.");
        }

        private void OnMessage(string data)
        {
            JObject message = JObject.Parse(data);
            JObject p = message["params"] as JObject;
            lock (_lock)
            {
                Entry entry = null;
                // Page events and command replies carry no requestId and leave entry null.
                string requestId = (string)p?["requestId"];
                if (requestId != null)
                {
                    _current.TryGetValue(requestId, out entry);
                }

                switch ((string)message["method"])
                {
                    case "Network.requestWillBeSent":
                        // A redirect comes as a new request under the same requestId: the previous
                        // hop gets the redirect response and ends now, with no error.
                        if (entry != null && p["redirectResponse"] is JObject redirectResponse)
                        {
                            entry.Response = redirectResponse;
                            entry.EncodedDataLength = (long?)redirectResponse["encodedDataLength"] ?? 0;
                            Finish(entry, (double)p["timestamp"], null);
                        }
                        var request = (JObject)p["request"];
                        entry = new Entry
                        {
                            Url = (string)request["url"],
                            Method = (string)request["method"],
                            RequestHeaders = request["headers"] as JObject,
                            Initiator = (string)p["initiator"]?["url"] ?? (string)p["documentURL"],
                            WallTime = (double)p["wallTime"],
                            Timestamp = (double)p["timestamp"],
                            IsRoot = 0 == _entries.Count,
                        };
                        _entries.Add(entry);
                        _current[requestId] = entry;
                        break;
                    case "Network.responseReceived":
                        if (entry != null)
                        {
                            entry.Response = (JObject)p["response"];
                        }
                        break;
                    case "Network.dataReceived":
                        if (entry != null)
                        {
                            // Decoded bytes, summed over the chunks.
                            entry.DataLength += (long)p["dataLength"];
                        }
                        break;
                    case "Network.loadingFinished":
                        if (entry != null)
                        {
                            // The encoded total of the request, headers included, and read as a
                            // double because DevTools sends it as a number that may carry a
                            // fraction.
                            entry.EncodedDataLength = (long)(double)p["encodedDataLength"];
                            Finish(entry, (double)p["timestamp"], null);
                        }
                        break;
                    case "Network.loadingFailed":
                        if (entry != null)
                        {
                            // A canceled request is always reported as net::ERR_ABORTED, whatever
                            // its errorText.
                            Finish(entry, (double)p["timestamp"], (bool?)p["canceled"] == true ? "net::ERR_ABORTED" : (string)p["errorText"]);
                        }
                        break;
                    case "Page.domContentEventFired":
                        _domContentTimestamp = (double)p["timestamp"];
                        break;
                    case "Page.loadEventFired":
                        _loadTimestamp = (double)p["timestamp"];
                        break;
                    // No method: a reply to a command.
                    case null:
                        if ((int?)message["id"] == NavigateId)
                        {
                            // errorText is a failed navigation, and error.message a rejected
                            // command; either one ends the load.
                            _navigateError = (string)message["result"]?["errorText"] ?? (string)message["error"]?["message"];
                        }
                        else
                        {
                            _reply.Set();
                        }
                        break;
                }

                // Done once the page loaded, or its navigation failed, and no request is open.
                bool isRootFinished = 0 < _entries.Count && _entries[0].IsFinished;
                // All() is true on an empty list, so a failed navigation with no request ends at
                // once.
                if (((0 < _loadTimestamp && isRootFinished) || (_navigateError != null && (isRootFinished || 0 == _entries.Count)))
                    && _entries.All(e => e.IsFinished))
                {
                    _done.Set();
                }
            }
        }

        /// <summary>
        /// Overwrites any earlier error, so a later event decides an entry's outcome.
        /// </summary>
        private void Finish(Entry entry, double timestamp, string error)
        {
            entry.EndTimestamp = timestamp;
            entry.Error = error;
            entry.IsFinished = true;
        }

        private void TimeOut()
        {
            lock (_lock)
            {
                double now = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
                foreach (Entry entry in _entries.Where(e => !e.IsFinished))
                {
                    // Moves the wall-clock now onto the monotonic clock: started at wallTime
                    // 1000.0 with timestamp 50.0, a now of 1003.5 gives the end 53.5.
                    Finish(entry, entry.Timestamp + now - entry.WallTime, "timeout_test");
                }
            }
        }

        private static int MSec(double value)
        {
            // Rounds half to even and clips negatives: 5.5 gives 6, 2.5 gives 2, -0.4 gives 0.
            return Math.Max(0, (int)Math.Round(value));
        }

        private static int Span(JObject timing, string start, string end)
        {
            double s = (double)timing[start], e = (double)timing[end];
            // DevTools puts -1 on unused phases; such a span, or a reversed one, counts as 0 ms.
            // The values are ms after requestTime.
            return 0 <= s && s <= e ? MSec(e - s) : 0;
        }

        private static JArray ToHarHeaders(JObject headers)
        {
            return new JArray((headers?.Properties() ?? Enumerable.Empty<JProperty>()).Select(h => new JObject { ["name"] = h.Name, ["value"] = (string)h.Value }));
        }

        private static string ToIso(double wallTime)
        {
            // Seconds to ticks; the epoch is UTC, so "o" yields "1970-01-01T00:00:01.5000000Z" for
            // 1.5.
            return DateTime.UnixEpoch.AddTicks((long)(wallTime * TimeSpan.TicksPerSecond)).ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The HAR line: one log for the page load, its http(s) requests as entries with the
        /// DevTools timings (ms), sizes, addresses and errors.
        /// </summary>
        private JArray ToHar()
        {
            var entries = new JArray();
            // Only http and https entries remain; data: and other schemes are dropped.
            List<Entry> list = _entries.Where(e => e.Url != null && e.Url.StartsWith("http", StringComparison.OrdinalIgnoreCase)).ToList();
            double startTimestamp = list.Count != 0 ? list[0].Timestamp : 0;
            // onStop is the later of the load event and the last entry's end.
            double stopTimestamp = Math.Max(_loadTimestamp, list.Count != 0 ? list.Max(e => e.EndTimestamp) : 0);

            foreach (Entry entry in list)
            {
                JObject response = entry.Response;
                JObject timing = response?["timing"] as JObject;
                var timings = new JObject();
                // Without DevTools timing the whole span from start to end is the entry time.
                int time = entry.Timestamp == 0 ? 0 : MSec((entry.EndTimestamp - entry.Timestamp) * 1000);
                if (timing != null)
                {
                    double requestTime = (double)timing["requestTime"];
                    // The first phase used; 0 when none is. Sent at 10.000 with requestTime 10.004
                    // and dnsStart 1.5, blocked is 4 + 1.5 = 5.5, giving 6 ms.
                    double firstStart = new[] { "dnsStart", "connectStart", "sendStart" }.Select(k => (double)timing[k]).FirstOrDefault(v => 0 <= v);
                    bool hasSsl = 0 <= (double)timing["sslStart"];
                    timings["blocked"] = MSec((requestTime - entry.Timestamp) * 1000 + firstStart);
                    timings["dns"] = Span(timing, "dnsStart", "dnsEnd");
                    // With TLS the connect phase ends where TLS starts, so connect and ssl do not
                    // overlap.
                    timings["connect"] = Span(timing, "connectStart", hasSsl ? "sslStart" : "connectEnd");
                    timings["ssl"] = Span(timing, "sslStart", "sslEnd");
                    timings["send"] = Span(timing, "sendStart", "sendEnd");
                    timings["wait"] = Span(timing, "sendEnd", "receiveHeadersEnd");
                    timings["receive"] = MSec((entry.EndTimestamp - requestTime) * 1000 - (double)timing["receiveHeadersEnd"]);
                    // The entry time is the sum of its phases, so both always agree.
                    time = timings.Properties().Sum(t => (int)t.Value);
                }

                var harEntry = new JObject
                {
                    ["pageref"] = "page_1",
                    ["startedDateTime"] = ToIso(entry.WallTime),
                    ["time"] = time,
                    ["request"] = new JObject
                    {
                        ["method"] = entry.Method,
                        ["url"] = entry.Url,
                        ["headers"] = ToHarHeaders(entry.RequestHeaders),
                    },
                    ["timings"] = timings,
                };
                if (entry.IsRoot)
                {
                    harEntry["root"] = 1;
                }
                else if (entry.Initiator != null)
                {
                    harEntry["request"]["initiator"] = entry.Initiator;
                }
                if (entry.Error != null)
                {
                    harEntry["error"] = entry.Error;
                }
                if (response != null)
                {
                    // The response's encodedDataLength counts as the header size and the rest of
                    // the encoded total as the body: 15300 total with 300 of headers gives a body
                    // of 15000, and 40000 decoded bytes then give a compression of 25000.
                    long headersSize = (long?)response["encodedDataLength"] ?? 0;
                    long bodySize = Math.Max(0, entry.EncodedDataLength - headersSize);
                    string protocol = (string)response["protocol"];
                    harEntry["serverIPAddress"] = (string)response["remoteIPAddress"];
                    harEntry["connection"] = (string)response["connectionId"];
                    harEntry["response"] = new JObject
                    {
                        ["status"] = (int)response["status"],
                        ["statusText"] = (string)response["statusText"],
                        ["httpVersion"] = protocol == "h2" ? "http/2" : protocol,
                        ["headers"] = ToHarHeaders(response["headers"] as JObject),
                        ["headersSize"] = headersSize,
                        ["bodySize"] = bodySize,
                        ["content"] = new JObject
                        {
                            ["size"] = entry.DataLength,
                            ["compression"] = Math.Max(0, entry.DataLength - bodySize),
                            ["mimeType"] = (string)response["mimeType"],
                        },
                    };
                }

                entries.Add(harEntry);
            }

            var pageTimings = new JObject
            {
                ["onContentLoad"] = 0 < _domContentTimestamp ? MSec((_domContentTimestamp - startTimestamp) * 1000) : -1,
                ["onLoad"] = 0 < _loadTimestamp ? MSec((_loadTimestamp - startTimestamp) * 1000) : -1,
                ["onStop"] = 0 < startTimestamp ? MSec((stopTimestamp - startTimestamp) * 1000) : 0,
            };
            var log = new JObject
            {
                ["version"] = "1.2",
                ["creator"] = new JObject { ["name"] = "MivoRia", ["version"] = "1.0" },
                ["pages"] = new JArray(new JObject
                {
                    ["startedDateTime"] = ToIso(list.Count != 0 ? list[0].WallTime : (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds),
                    ["id"] = "page_1",
                    ["title"] = _url,
                    ["pageTimings"] = new JArray(pageTimings),
                }),
                ["entries"] = entries,
            };
            return new JArray(new JObject { ["log"] = log });
        }
    }
}
