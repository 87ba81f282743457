/*
 * Turns one monitored URL into per-peer BGP metrics. It validates the session policy and asks the
 * BGP client for a JSON reply. It then reads the peer array under "Bgps" and "P", converts each
 * peer object into a BgpDataItem and finally each item into a BgpMetrics. Client errors and
 * cancellation pass through unchanged because the client call sits outside the parsing try block.
 * A parsing error in any peer discards the whole reply and surfaces as a single
 * BgpInternalException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Authentication;
using System.Threading;

using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

using Newtonsoft.Json.Linq;


namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Helpers
{
    internal class BgpUrlProcessor : IUrlProcessor<BgpMetrics, BgpMonitorTestSessionPolicy>
    {
        /// <summary>
        /// Expected reply shape: {"Bgps": {"P": [ {peer}, ... ]}}; "P" names both the peer array
        /// and, inside each peer object, the peer address.
        /// </summary>
        private const string BgpsKey = "Bgps";
        private const string PeersKey = "P";
        private const string StatusKey = "S";
        private const string PrefixKey = "X";
        private const string NextHopKey = "H";
        private const string AsPathKey = "A";
        private const string OriginKey = "O";
        private const string LastModifiedKey = "M";
        private const string AnnouncementsKey = "N";
        private const string WithdrawalsKey = "W";

        /// <summary>
        /// Compared exactly, case included; any other status leaves ErrorCode null.
        /// </summary>
        private const string NoPathStatus = "No path";
        private const string NoChangesStatus = "No changes";

        private const string InternalOriginString = "i";
        private const string ExternalOriginString = "e";

        /// <summary>
        /// Stored in BgpDataItem.Origin; a peer without an "O" field keeps the byte default 0, the
        /// same as internal.
        /// </summary>
        private const int InternalOrigin = 0;
        private const int ExternalOrigin = 1;
        private const int UnknownOrigin = 2;

        private readonly IBgpClient _bgpClient;
        private readonly ILog _logger;

        public BgpUrlProcessor(ILog logger, IBgpClient bgpClient)
        {
            _bgpClient = bgpClient;
            _logger = logger;
        }

        public IReadOnlyList<BgpMetrics> Process(Uri url, BgpMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken)
        {
            // Both checks run before any network traffic, so a misconfigured test fails fast with
            // invalid-url-failure.
            if (sessionPolicy.TestId.IdType == TestIdType.Empty)
            {
                throw new BgpInvalidUrlException("Invalid test id");
            }

            if (sessionPolicy.SourceUrl == null)
            {
                throw new BgpInvalidUrlException("Invalid BGP source url");
            }

            List<BgpMetrics> metrics = new();

            // A token already cancelled stops here without opening a connection.
            cancellationToken.ThrowIfCancellationRequested();

            // Outside the try below, so BgpConnectionErrorException and OperationCanceledException
            // from the client reach the session's own handlers instead of being rewrapped.
            string clientResponse = _bgpClient.Get(sessionPolicy, url, cancellationToken);

            _logger.Debug("Got response from client: " + clientResponse);

            try
            {
                JToken bgpsJson = JObject.Parse(clientResponse)[BgpsKey];
                if (bgpsJson == null)
                {
                    throw new BgpInternalException("Invalid response received from Bgp source: " + clientResponse);
                }

                IEnumerable<JToken> peersJson = bgpsJson[PeersKey];
                if (peersJson == null)
                {
                    throw new BgpInternalException("Invalid response received from Bgp source: " + clientResponse);
                }

                List<BgpDataItem> bgpDataItems = new();

                // Extract the hostname and path from the URL
                string path = url.AbsolutePath == "/" ? string.Empty : url.AbsolutePath;
                string prefix = url.Host + path;  // Calculate prefix from URL if not provided in response

                foreach (JToken peerJson in peersJson)
                {
                    BgpDataItem bgpDataItem = new();

                    JToken jToken = peerJson[StatusKey];
                    if (jToken != null)
                    {
                        string statusString = (string)jToken;
                        if (statusString == NoPathStatus)
                        {
                            bgpDataItem.ErrorCode = "cp-bgp.results.error.no-path-failure";
                        }
                        else if (statusString == NoChangesStatus)
                        {
                            bgpDataItem.ErrorCode = "cp-bgp.results.error.no-change-failure";
                        }
                    }

                    if (peerJson[PeersKey] != null)
                    {
                        // IPAddress.Parse throws on text that is not an address, which fails the
                        // whole reply through the catch below.
                        bgpDataItem.Peer = IPAddress.Parse((string)peerJson[PeersKey]);
                    }

                    if (peerJson[PrefixKey] != null)
                    {
                        bgpDataItem.Prefix = (string)peerJson[PrefixKey];
                    }
                    else
                    {
                        bgpDataItem.Prefix = prefix;
                    }

                    if (peerJson[NextHopKey] != null)
                    {
                        bgpDataItem.NextHop = IPAddress.Parse((string)peerJson[NextHopKey]);
                    }

                    if (peerJson[AsPathKey] != null)
                    {
                        bgpDataItem.AsPath = (string)peerJson[AsPathKey];
                    }

                    jToken = peerJson[OriginKey];
                    if (jToken != null)
                    {
                        string originString = (string)jToken;
                        // Matching is case-insensitive: "I" gives 0, "E" gives 1, and anything
                        // else, such as "?", gives 2.
                        if (originString.ToLower() == InternalOriginString)
                        {
                            bgpDataItem.Origin = InternalOrigin;
                        }
                        else if (originString.ToLower() == ExternalOriginString)
                        {
                            bgpDataItem.Origin = ExternalOrigin;
                        }
                        else
                        {
                            bgpDataItem.Origin = UnknownOrigin;
                        }
                    }

                    if (peerJson[LastModifiedKey] != null)
                    {
                        // DateTime.Parse uses the current culture's formats; an unparsable value
                        // fails the whole reply.
                        bgpDataItem.LastModified = DateTime.Parse((string)peerJson[LastModifiedKey]);
                    }

                    if (peerJson[WithdrawalsKey] != null)
                    {
                        // Counts must fit a ushort: "70000" overflows ushort.Parse and fails the
                        // whole reply.
                        bgpDataItem.Withdrawals = ushort.Parse((string)peerJson[WithdrawalsKey]);
                    }

                    if (peerJson[AnnouncementsKey] != null)
                    {
                        bgpDataItem.Announcements = ushort.Parse((string)peerJson[AnnouncementsKey]);
                    }

                    bgpDataItems.Add(bgpDataItem);
                }

                // Conversion starts only after every peer has parsed, so a failure in a late peer
                // leaves no partial metrics.
                foreach (BgpDataItem dataItem in bgpDataItems)
                {
                    BgpMetrics metric = new();

                    metric.Accept(dataItem);
                    metrics.Add(metric);
                }
            }
            catch (Exception ex)
            {
                // Also catches the BgpInternalException thrown above for a missing "Bgps" or "P",
                // wrapping it again with the URL, the raw reply and the original exception text.
                string message = $"Unable to process {url}: {clientResponse} ({ex}";
                _logger.Error(message);
                throw new BgpInternalException(message);
            }

            return metrics;
        }
    }
}
