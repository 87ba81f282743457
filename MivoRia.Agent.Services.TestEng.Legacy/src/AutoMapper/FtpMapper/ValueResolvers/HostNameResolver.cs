/*
 * Reads a Uri stored under the given key and returns its AbsoluteUri with a leading "cp-" prefix
 * removed; if the key is missing, the incoming destination value is returned unchanged.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.FtpMapper.ValueResolvers
{
    internal class HostNameResolver : IMemberValueResolver<IMetricItem, FtpData, string, string>
    {
        private const string CpPrefix = "cp-";
        public string Resolve(IMetricItem source, FtpData destination, string key, string destMember, ResolutionContext context)
        {
            if (source?.MetricData != null && source.MetricData.TryGetValue(key, out Uri? uri))
            {
                destMember = uri!.AbsoluteUri.StartsWith(CpPrefix) ? uri.AbsoluteUri.Remove(0, 3) : uri?.AbsoluteUri;
            }
            return destMember;
        }
    }
}
