/*
 * Backs both factory interfaces with plain constructors: each call creates a fresh metric, or a
 * TestWaterfallItem wrapping the metric passed in.
 */
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Factories
{
    public class LegacyCoreResultsObjectFactory : ISyntheticNodeWaterfallMetricFactory, ITestWaterfallItemFactory
    {
        SyntheticNodeWaterfallMetric ISyntheticNodeWaterfallMetricFactory.Create() =>
            new SyntheticNodeWaterfallMetric();

        TestWaterfallItem ITestWaterfallItemFactory.Create(SyntheticNodeWaterfallMetric metric) =>
            new TestWaterfallItem(metric);
    }
}
