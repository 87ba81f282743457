/*
 * Builds a DnsTraceDataLevelGroupStats from a flat dictionary of DNS test results keyed by dotted
 * names. Each field is copied only when its key is present with the expected value type, so
 * missing keys leave the destination's existing values alone. The ping sub-object is mapped from
 * the same dictionary through the context's mapper, seeded with the server address read first.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.DataTypes.Wifi;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Net;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.DnsMapper.DnsMapper;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.DnsMapper.TypeConverters
{
    internal class DataDictionaryToDnsDataLevelGroupStatsConverter : ITypeConverter<IReadOnlyDictionary<string, object>, DnsTraceDataLevelGroupStats>
    {
        public DnsTraceDataLevelGroupStats Convert(
            IReadOnlyDictionary<string, object> source,
            DnsTraceDataLevelGroupStats destination,
            ResolutionContext context)
        {
            // A null source gives null rather than an empty object; a destination passed in is
            // filled in place.
            if (source == null)
                return null;

            if (destination == null)
                destination = new DnsTraceDataLevelGroupStats();

            // serverAddress is reused for the PingData seed below, so this lookup must stay ahead
            // of the ping mapping.
            if (source.TryGetValue("cp-dns.results.server.address", out IPAddress serverAddress))
                destination.ServerAddress = serverAddress.ToString();

            if (source.TryGetValue("cp-dns.results.server.port", out InternetPort serverPort))
                destination.ServerPort = (ushort)serverPort;

            if (source.TryGetValue("cp-dns.results.duration.ms", out Milliseconds lookupTime))
                destination.LookupTimeMSec = (int)lookupTime;

            if (source.TryGetValue("cp-dns.results.dnssec-duration.ms", out Milliseconds dnssecTime))
            {
                destination.DnssecTimeMSec = (int)dnssecTime;
            }

            if (source.TryGetValue("cp-dns.results.received-bytes", out ReceivedBytes countBytes))
                destination.CountBytes = (ulong)countBytes > int.MaxValue ? -1 : (int)(ulong)countBytes;

            if (source.TryGetValue("cp-dns.results.status", out string status))
            {
                // A status string missing from the table leaves ReturnCode unchanged.
                if (DnsMapperConstants.DnsReturnCodesTable.TryGetValue(status, out AvailableDnsTraceRCode rcode))
                    destination.ReturnCode = rcode;
            }

            if (source.TryGetValue("cp-dns.results.nsid", out string nsid))
                destination.NameServerId = nsid;

            if (source.TryGetValue("cp-dns.results.hostname-bind", out string hostName))
                destination.ServerHostNameBind = hostName;

            if (source.TryGetValue("common.results.error-details", out string errorMessage))
                destination.ErrorMessage = errorMessage;

            if (source.TryGetValue("cp-dns.results.server.name", out string serverAddressInput))
                destination.ServerAddressInput = serverAddressInput;

            // The round-trip-times key only gates the ping mapping; the whole source dictionary is
            // passed so that mapping can read its own keys.
            if (source.ContainsKey("cp-dns.results.server.ping.round-trip-times"))
            {
                destination.Ping = context.Mapper.Map<IReadOnlyDictionary<string, object>, PingData>(
                    source, 
                    new PingData(serverAddress));
            }

            return destination;
        }
    }
}
