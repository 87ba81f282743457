/*
 * Reads the value stored under the key, formats it as a string and parses it as an
 * invariant-culture integer; a missing key keeps the incoming destination value.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System.Globalization;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.FtpMapper.ValueResolvers
{
    public class IntValueResolver : IMemberValueResolver<IMetricItem, FtpData, string, int>
    {
        public int Resolve(IMetricItem source, FtpData destination, string key, int destMember, ResolutionContext context)
        {
            if (source?.MetricData != null && source.MetricData.TryGetValue(key, out object? obj))
            {
                // A value that is present but not an integer gives 0, not the previous value: "42"
                // gives 42, while "12.5" or "abc" give 0.
                destMember = int.TryParse($"{obj}", NumberStyles.Integer, CultureInfo.InvariantCulture, out int num) ? num : default;
            }
            return destMember;
        }
    }
}
