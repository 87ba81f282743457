/*
 * Returns the long stored under the key in the metric data; when the source, its data or the key
 * is missing, the incoming destination value is returned unchanged.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.FtpMapper.ValueResolvers
{
    public class LongValueResolver : IMemberValueResolver<IMetricItem, FtpData, string, long>
    {
        public long Resolve(IMetricItem source, FtpData destination, string key, long destMember, ResolutionContext context)
        {
            if (source?.MetricData != null && source.MetricData.TryGetValue(key, out long num))
            {
                destMember = num;
            }
            return destMember;
        }
    }
}
