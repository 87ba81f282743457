/*
 * Chooses a waterfall metrics builder for a given test-results type. The generic Create forwards
 * to the Type overload, which returns an EmulatedWaterfallMetricsBuilder for emulated or plain
 * synthetic node results and throws for any other type. The two factories given to the constructor
 * are stored and passed to each builder it creates, together with the mapper from the call.
 */
using AutoMapper;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Interfaces;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Builders;
using System;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Factories
{
    public class BuildersFactory : IHawkWaterfallMetricsBuilderFactory
    {
        protected ISyntheticNodeWaterfallMetricFactory SnWaterfallMetricFactory { get; }

        protected ITestWaterfallItemFactory TestWaterfallItemFactory { get; }

        /// <summary>
        /// The factories are stored without a null check, so a null only shows up once a builder
        /// uses it.
        /// </summary>
        public BuildersFactory(ISyntheticNodeWaterfallMetricFactory snWaterfallMetricFactory, ITestWaterfallItemFactory testWaterfallItemFactory)
        {
            this.SnWaterfallMetricFactory = snWaterfallMetricFactory;
            this.TestWaterfallItemFactory = testWaterfallItemFactory;
        }

        /// <summary>
        /// As an explicit interface implementation, this is reachable only through an
        /// IHawkWaterfallMetricsBuilderFactory reference, which is why the body casts this before
        /// calling the Type overload.
        /// </summary>
        IHawkWaterfallMetricsBuilder IHawkWaterfallMetricsBuilderFactory.Create<TResults>(IMapper mapper)
        {
            return ((IHawkWaterfallMetricsBuilderFactory)this).Create(typeof(TResults), mapper);
        }

        IHawkWaterfallMetricsBuilder IHawkWaterfallMetricsBuilderFactory.Create(Type resultsType, IMapper mapper)
        {
            if (resultsType == null)
            {
                throw new ArgumentNullException("resultsType");
            }

            // The comparison is exact type equality, so a subclass of either type does not match
            // and falls through to NotSupportedException.
            if (resultsType == typeof(SyntheticNodeEmulatedTestResultsData) ||
                resultsType == typeof(SyntheticNodeTestResultsData))
            {
                return new EmulatedWaterfallMetricsBuilder(mapper, this.SnWaterfallMetricFactory, this.TestWaterfallItemFactory);
            }

            // Single-object results throw NotImplementedException, which callers can tell apart
            // from the NotSupportedException thrown for unknown types.
            if (resultsType == typeof(SyntheticNodeSingleObjectTestResultsData))
            {
                throw new NotImplementedException("Builder for " + resultsType.Name + " not yet implemented.");
            }

            throw new NotSupportedException("No builder exists for the results type " + resultsType.Name + ".");
        }
    }
}
