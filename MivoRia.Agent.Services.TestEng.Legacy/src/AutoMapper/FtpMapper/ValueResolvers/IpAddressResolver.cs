/*
 * Returns the IPAddress stored under the given key in the metric data, keeping the incoming
 * destination value when the source, its metric data or the key is absent.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System.Net;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.FtpMapper.ValueResolvers
{
    internal class IpAddressResolver : IMemberValueResolver<IMetricItem, FtpData, string, IPAddress>
    {
        public IPAddress Resolve(IMetricItem source, FtpData destination, string key, IPAddress destMember, ResolutionContext context)
        {
            if (source?.MetricData != null && source.MetricData.TryGetValue<IPAddress>(key, out IPAddress? value))
            {
                destMember = value;
            }
            return destMember;
        }
    }
}
