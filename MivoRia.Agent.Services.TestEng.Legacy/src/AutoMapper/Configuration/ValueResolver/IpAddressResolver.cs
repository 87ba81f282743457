/*
 * Fetches an IPAddress stored in MetricData under the given key. If the item, its data or the key
 * is absent, the destination's existing address, possibly null, is returned.
 */
using System.Net;
using System.Net.Sockets;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.ValueResolver
{
    internal class IpAddressResolver : IMemberValueResolver<IMetricItem, object, string, IPAddress>
    {
        public IPAddress Resolve(IMetricItem source, object destination, string key, IPAddress destMember, ResolutionContext context)
        {
            if (source?.MetricData != null && source.MetricData.TryGetValue(key, out IPAddress value))
            {
                destMember = value;
            }

            return destMember;
        }
    }
}
