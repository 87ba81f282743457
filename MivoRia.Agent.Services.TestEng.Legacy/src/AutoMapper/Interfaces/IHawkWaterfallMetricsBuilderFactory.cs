/*
 * Contracts for filling a results object with waterfall data: set Results, then call
 * BuildWaterfallMetrics. The factory returns a builder for a results type, given either as a
 * generic argument or as a Type.
 */
using System;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Interfaces
{
    public interface IHawkWaterfallMetricsBuilder
    {
        BaseSyntheticNodeTestResultsData Results { get; set; }

        /// <summary>
        /// Reads the step's metrics and writes the waterfall into the object held in Results.
        /// </summary>
        void BuildWaterfallMetrics(IStepResults stepResults);
    }

    public interface IHawkWaterfallMetricsBuilderFactory
    {
        IHawkWaterfallMetricsBuilder Create<TResults>(IMapper mapper);
        IHawkWaterfallMetricsBuilder Create(Type resultsType, IMapper mapper);
    }
}
