/*
 * Factory contract whose parameterless Create returns a new SyntheticNodeWaterfallMetric.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Interfaces
{
    public interface ISyntheticNodeWaterfallMetricFactory
    {
        SyntheticNodeWaterfallMetric Create();
    }
}
