/*
 * Factory contract that makes a waterfall metrics builder for a results type from a supplied
 * mapper. The type is given either as a generic argument or as a Type.
 */
using AutoMapper;
using System;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Interfaces
{
    public interface IHawkWaterfallMetricsBuilderFactory
    {
        IHawkWaterfallMetricsBuilder Create<TResults>(IMapper mapper);
        IHawkWaterfallMetricsBuilder Create(Type resultsType, IMapper mapper);
    }
}
