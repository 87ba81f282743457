/*
 * Contract for an object that builds waterfall metrics from a test's step results, with the
 * results object it works on exposed as a settable property.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Interfaces
{
    public interface IHawkWaterfallMetricsBuilder
    {
        BaseSyntheticNodeTestResultsData Results { get; set; }
        void BuildWaterfallMetrics(IStepResults stepResults);
    }
}
