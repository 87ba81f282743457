/*
 * Chooses a waterfall-metrics builder from the results type. It holds the two item factories
 * supplied at construction and hands them, with the caller's mapper, to the builder it creates.
 */
using AutoMapper;
using System;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Builders;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Factories
{
    public class BuildersFactory : IHawkWaterfallMetricsBuilderFactory
    {
        protected ISyntheticNodeWaterfallMetricFactory SnWaterfallMetricFactory { get; }
        protected ITestWaterfallItemFactory TestWaterfallItemFactory { get; }

        /// <summary>
        /// NotNull is a JetBrains analysis hint only; no null check runs here.
        /// </summary>
        public BuildersFactory(
            [NotNull] ISyntheticNodeWaterfallMetricFactory snWaterfallMetricFactory,
            [NotNull] ITestWaterfallItemFactory testWaterfallItemFactory)
        {
            SnWaterfallMetricFactory = snWaterfallMetricFactory;
            TestWaterfallItemFactory = testWaterfallItemFactory;
        }

        /// <summary>
        /// The generic overload forwards to the Type-based one through an interface cast, since
        /// explicit implementations cannot be called on the class itself.
        /// </summary>
        IHawkWaterfallMetricsBuilder IHawkWaterfallMetricsBuilderFactory.Create<TResults>(IMapper mapper) => ((IHawkWaterfallMetricsBuilderFactory) this).Create(typeof(TResults), mapper);

        IHawkWaterfallMetricsBuilder IHawkWaterfallMetricsBuilderFactory.Create(Type resultsType, IMapper mapper)
        {
            if (resultsType == null)
                throw new ArgumentNullException(nameof(resultsType));

            // Emulated and plain synthetic-node results share the emulated builder.
            if (resultsType == typeof(SyntheticNodeEmulatedTestResultsData) ||
                resultsType == typeof(SyntheticNodeTestResultsData))

                return new EmulatedWaterfallMetricsBuilder(mapper, SnWaterfallMetricFactory, TestWaterfallItemFactory);

            // The single-object type throws NotImplementedException, and any other type throws
            // NotSupportedException, so callers can tell the two cases apart.
            if (resultsType == typeof(SyntheticNodeSingleObjectTestResultsData))
                throw new NotImplementedException("Builder for " + resultsType.Name + " not yet implemented.");

            throw new NotSupportedException("No builder exists for the results type " + resultsType.Name + ".");
        }
    }
}
