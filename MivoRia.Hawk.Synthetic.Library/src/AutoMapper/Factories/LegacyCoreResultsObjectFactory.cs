/*
 * Implements both factory interfaces by creating a new object on each call, so one instance can
 * serve as both factory arguments to BuildersFactory. Each TestWaterfallItem is built around the
 * metric passed in.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Interfaces;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Factories
{
    public class LegacyCoreResultsObjectFactory : ISyntheticNodeWaterfallMetricFactory, ITestWaterfallItemFactory
    {
        SyntheticNodeWaterfallMetric ISyntheticNodeWaterfallMetricFactory.Create()
        {
            return new SyntheticNodeWaterfallMetric();
        }

        TestWaterfallItem ITestWaterfallItemFactory.Create(SyntheticNodeWaterfallMetric metric)
        {
            return new TestWaterfallItem(metric);
        }
    }
}
