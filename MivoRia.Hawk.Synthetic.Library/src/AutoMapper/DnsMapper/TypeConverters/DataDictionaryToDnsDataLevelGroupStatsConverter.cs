/*
 * Copies one name server's DNS statistics from a string-keyed dictionary of result values into a
 * DnsTraceDataLevelGroupStats, as an AutoMapper type converter. Each key is read with a typed
 * TryGetValue, and a field is set only when that key is present and converts to the expected type.
 * Keys that are absent leave whatever the destination already held. A null source gives null, and
 * a null destination is replaced by a new instance that is then filled.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Agent.Monitor.Domain.DataTypes.Wifi;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using System.Collections.Generic;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System.Net;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.DnsMapper.TypeConverters
{
    internal class DataDictionaryToDnsDataLevelGroupStatsConverter : ITypeConverter<IReadOnlyDictionary<string, object>, DnsTraceDataLevelGroupStats>
    {
        
        public DnsTraceDataLevelGroupStats Convert(IReadOnlyDictionary<string, object> source, DnsTraceDataLevelGroupStats destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            if (destination == null)
            {
                destination = new DnsTraceDataLevelGroupStats();
            }

            if (source.TryGetValue<IPAddress>("cp-dns.results.server.address", out IPAddress serverAddress))
            {
                // The address is stored in its text form, separate from the name the server was
                // given as, which is read from "cp-dns.results.server.name" below.
                destination.ServerAddress = serverAddress.ToString();
            }
            if (source.TryGetValue<InternetPort>("cp-dns.results.server.port", out InternetPort serverPort))
            {
                destination.ServerPort = (ushort)serverPort;
            }
            if (source.TryGetValue<Milliseconds>("cp-dns.results.duration.ms", out Milliseconds milliseconds))
            {
                destination.LookupTimeMSec = (int)milliseconds;
            }
            if (source.TryGetValue<Milliseconds>("cp-dns.results.dnssec-duration.ms", out Milliseconds dnssecLookupTimeMillis))
            {
                destination.DnssecTimeMSec = (int)dnssecLookupTimeMillis; 
            }
            if (source.TryGetValue<ReceivedBytes>("cp-dns.results.received-bytes", out ReceivedBytes receivedBytesCount))
            {
                ulong countBytes = (ulong)receivedBytesCount;
                // The byte count is unsigned and 64-bit while the field is an int, so values above
                // int.MaxValue become -1: 3,000,000,000 gives -1, and 512 stays 512.
                destination.CountBytes = countBytes > int.MaxValue ? -1 : (int)countBytes;
            }
            // The status text must match a key in DnsReturnCodesTable; an unknown status leaves
            // ReturnCode unchanged instead of failing.
            if (source.TryGetValue<string>("cp-dns.results.status", out string status) &&
                DnsMapperConstants.DnsReturnCodesTable.TryGetValue(status,
                    out AvailableDnsTraceRCode returnCode))
            {
                destination.ReturnCode = returnCode;
            }
            if (source.TryGetValue<string>("cp-dns.results.nsid", out string nameServerId))
            {
                destination.NameServerId = nameServerId;
            }
            if (source.TryGetValue<string>("cp-dns.results.hostname-bind", out string serverHostNameBind))
            {
                destination.ServerHostNameBind = serverHostNameBind;
            }
            if (source.TryGetValue<string>("common.results.error-details", out string errorMessage))
            {
                destination.ErrorMessage = errorMessage;
            }
            if (source.TryGetValue<string>("cp-dns.results.server.name", out string serverAddressInput))
            {
                destination.ServerAddressInput = serverAddressInput;
            }
            return destination;
        }
    }
}
