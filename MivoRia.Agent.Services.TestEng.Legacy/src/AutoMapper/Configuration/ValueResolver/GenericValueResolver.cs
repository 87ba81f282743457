/*
 * Reads a typed value from an IMetricItem's MetricData under the configured key. If the item, its
 * data or the key is missing, the destination member's current value is returned unchanged.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.ValueResolver
{
    internal class GenericValueResolver<T> : IMemberValueResolver<IMetricItem, object, string, T>
    {
        public T Resolve(IMetricItem source, object destination, string key, T destMember, ResolutionContext context)
        {
            if (source?.MetricData != null && source.MetricData.TryGetValue(key, out T value))
                destMember = value;

            return destMember;
        }
    }
}
