/*
 * Factory contract that builds one TestWaterfallItem from one synthetic node waterfall metric.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Interfaces
{
    public interface ITestWaterfallItemFactory
    {
        TestWaterfallItem Create(SyntheticNodeWaterfallMetric metric);
    }
}
