/*
 * Resolves a host name string from metric data, trying a Uri stored under the key first and
 * falling back to a plain string.
 */
using System;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.ValueResolver
{
    internal class HostNameResolver : IMemberValueResolver<IMetricItem, object, string, string>
    {
        private const string CpPrefix = "cp-";

        public string Resolve(IMetricItem source, object destination, string key, string destMember, ResolutionContext context)
        {
            if (source?.MetricData != null && source.MetricData.TryGetValue(key, out Uri uri))
            {
                // The Uri is stored in its absolute form, with the first three characters removed
                // when that form starts with cp-; otherwise the absolute form is kept whole.
                destMember = !uri.AbsoluteUri.StartsWith(CpPrefix) ? uri?.AbsoluteUri : uri.AbsoluteUri.Remove(0, CpPrefix.Length);

            }
            else if (source?.MetricData != null && source.MetricData.TryGetValue(key, out string value))
                destMember = value;
            return destMember;
        }
    }
}
