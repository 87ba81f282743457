/*
 * Turns one step's metric items into a linked waterfall on an emulated test results object.
 * Results must be set before BuildWaterfallMetrics runs. BuildWaterfallMetrics validates the child
 * index values and maps the raw items through AutoMapper, passing the step timing in the mapping
 * context. It then walks the mapped list in a fixed order: item 0 becomes the page root, items
 * from 1 onward are numbered and linked to their initiator and parent, non-redirect items become
 * waterfall items, and the total time is updated last. The mapped list and SneResults are the
 * state that every stage shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Interfaces;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Builders
{
    public class EmulatedWaterfallMetricsBuilder : IHawkWaterfallMetricsBuilder
    {
        /// <summary>
        /// Index of metrics where child metrics are located.
        /// </summary>
        private const int ChildMetricsStartIndex = 1;

        #region Properties

        protected IMapper Mapper { get; }
        protected ISyntheticNodeWaterfallMetricFactory SnWaterfallMetricFactory { get; }
        protected ITestWaterfallItemFactory TestWaterfallItemFactory { get; }
        /// <summary>
        /// Set only through Results and null until then, which BuildWaterfallMetrics rejects with
        /// InvalidDataException.
        /// </summary>
        protected SyntheticNodeEmulatedTestResultsData SneResults { get; private set; }

        #endregion //Properties

        public EmulatedWaterfallMetricsBuilder(
            IMapper mapper,
            ISyntheticNodeWaterfallMetricFactory snWaterfallMetricFactory,
            ITestWaterfallItemFactory testWaterfallItemFactory)
        {
            Mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            SnWaterfallMetricFactory = snWaterfallMetricFactory ?? throw new ArgumentNullException(nameof(snWaterfallMetricFactory));
            TestWaterfallItemFactory = testWaterfallItemFactory ?? throw new ArgumentNullException(nameof(testWaterfallItemFactory));
        }

        #region IHawkWaterfallMetricsBuilder Memebers

        public BaseSyntheticNodeTestResultsData Results
        {
            get
            {
                return SneResults;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("set_Results");
                }
                // The cast throws InvalidCastException for any other results type, so this builder
                // accepts only emulated results.
                SneResults = (SyntheticNodeEmulatedTestResultsData)value;
            }
        }

        /// <summary>
        /// Builds Waterfall metrics from the given step results.
        /// </summary>
        /// <param name="stepResults"></param>
        public void BuildWaterfallMetrics(IStepResults stepResults)
        {
            if (stepResults == null)
            {
                throw new ArgumentNullException(nameof(stepResults));
            }

            if (SneResults == null)
            {
                throw new InvalidDataException($"{nameof(SneResults)} property is not initialized with a valid {nameof(SyntheticNodeEmulatedTestResultsData)} object");
            }

            // Can throw before anything is written to SneResults: on null metrics or other data,
            // on out-of-range child indices, or on missing step timing.
            var snMetrics = ConvertMetrics(stepResults);

            //Order of oeprations is important since some items depend on earlier items:
            BuildRootMetric(snMetrics);
            // Must come before BuildWaterfallItems, which skips metrics by the RedirectLevel set
            // here.
            BuildMetricsLinkages(snMetrics);
            // Needs the root from BuildRootMetric, because an overflow error code is written to
            // PageMetric.
            BuildWaterfallItems(snMetrics);
            // Runs after every waterfall item that this call adds has been added.
            BuildTotalTime();
        }

        /// <summary>
        /// Base implementation of AddToResults - convenience wrapper around <see cref="BaseSyntheticNodeTestResultsData.Add(TestWaterfallItem, bool, ref ushort)"/>
        /// </summary>
        /// <param name="waterfallItem"></param>
        /// <returns></returns>
        protected ushort AddToResults(TestWaterfallItem waterfallItem)
        {
            ushort overFlowCount = 0;
            // Returns the overflow count only when Add reports failure and counts at least one
            // overflow. A failure with a zero count and every success both give 0, so callers
            // treat any nonzero result as an error code.
            return !SneResults.Add(waterfallItem, false, ref overFlowCount) && overFlowCount > 0
                ? overFlowCount
                : (ushort)0;
        }

        /// <summary>
        /// Builds linkages between each Metric Item to set up a Metric Object tree network.
        /// </summary>
        /// <param name="snMetrics"></param>
        protected void BuildMetricsLinkages(IReadOnlyList<SyntheticNodeWaterfallMetric> snMetrics)
        {
            // Index 0 is the root and is not visited. Each child gets WaterfallIndex equal to its
            // list position, and the ushort cast truncates positions past 65535.
            EnumerateChildMetrics(snMetrics, (currMetric_, idx_) =>
            {
                //Gotta set the ws index:
                currMetric_.WaterfallIndex = (ushort)idx_;

                if (currMetric_.WaterfallIndexInitiator.HasValue)
                {
                    var initIdx = currMetric_.WaterfallIndexInitiator.Value;
                    // An initiator index at or past the list end leaves MetricInitiator unset
                    // instead of throwing.
                    if (initIdx < snMetrics.Count)
                    {
                        currMetric_.MetricInitiator = snMetrics[initIdx];
                    }
                }

                // ushort.MaxValue marks no parent: the metric keeps the RedirectLevel it had after
                // mapping, and the walk continues with the next metric.
                if (currMetric_.WaterfallIndexParent == ushort.MaxValue)
                {
                    //NOTE:  extremely unlikely for this to ever happen
                    return true;
                }

                //Parent is not null - link the parent metric to this one:

                var parentIdx = currMetric_.WaterfallIndexParent;
                if (parentIdx < snMetrics.Count)
                {
                    var parentMetric = snMetrics[currMetric_.WaterfallIndexParent];
                    // When several metrics name the same parent, the parent keeps only the last
                    // one linked as its MetricRedirect.
                    parentMetric.MetricRedirect = currMetric_;
                    // Levels build up along a chain. The loop runs in index order, so a parent at
                    // a lower index already has its level. For example, with the root at level 0,
                    // metric 2 with parent 0 gets level 1 and metric 3 with parent 2 gets level 2.
                    // The byte cast wraps past 255.
                    currMetric_.RedirectLevel = (byte)(parentMetric.RedirectLevel + 1);
                }

                return true;
            });
        }

        /// <summary>
        /// Builds the Root Metric Item (from the first metric item, if given).
        /// </summary>
        /// <param name="snMetrics"></param>
        protected void BuildRootMetric(IReadOnlyList<SyntheticNodeWaterfallMetric> snMetrics)
        {
            //First item - if it is, will be Root item:
            SneResults.PageMetric = snMetrics.Any()
                ? snMetrics.First()
                : SnWaterfallMetricFactory.Create();
        }

        protected void BuildTotalTime()
        {
            //Page Timing
            SneResults.UpdateTotalTime();
        }

        /// <summary>
        /// Builds the Waterfall Items from the WaterfallMetrics that have been setup.
        /// </summary>
        protected void BuildWaterfallItems(IReadOnlyList<SyntheticNodeWaterfallMetric> snMetrics)
        {
            //Start with 1!! 0 is parent node/item placeholder
            EnumerateChildMetrics(snMetrics, (currMetric_, idx_) =>
            {
                // A metric linked under a parent has a nonzero RedirectLevel and gets no waterfall
                // item of its own.
                if (IsRedirectMetric(currMetric_))
                {
                    return true;
                }

                TestWaterfallItem waterfallItem = TestWaterfallItemFactory.Create(currMetric_);
                var errCode = AddToResults(waterfallItem);

                // The first nonzero overflow count is stored on the root metric and ends the walk,
                // so later metrics are never added.
                if (errCode > 0)
                {
                    SneResults.PageMetric.ErrorCode = errCode;
                    return false;
                }

                return true;
            });
        }

        protected IReadOnlyList<SyntheticNodeWaterfallMetric> ConvertMetrics(IStepResults stepResults)
        {
            if (stepResults.Metrics == null) throw new ArgumentNullException(nameof(stepResults.Metrics));
            if (stepResults.OtherData == null) throw new ArgumentNullException(nameof(stepResults.OtherData));

            // A list of zero or one item has no child metrics, so index validation is skipped.
            if (stepResults.Metrics.Count > 1)
            {
                VerifyValidChildMetricIndexValues(stepResults.Metrics);
            }

            // The options callback runs during Map, and the values placed in opt_.Items reach the
            // resolvers through the mapping context.
            var snMetrics = Mapper.Map<IReadOnlyList<IMetricItem>, IReadOnlyList<SyntheticNodeWaterfallMetric>>(
                stepResults.Metrics,
                opt_ =>
                {
                    // An empty metric list maps without step timing, and BuildRootMetric then
                    // falls back to a root made by the factory.
                    if (stepResults.Metrics.Any())
                    {
                        // The timeframe entry wins over the millisecond duration when both are
                        // valid. The IReadOnlyDictionary cast selects the typed TryGetValue
                        // extension, which returns false when the stored value has another type.
                        if (((IReadOnlyDictionary<string, object>)stepResults.OtherData).TryGetValue("common.results.metrics.timeframe.step", out TimeFrame timeFrame)
                            && timeFrame != TimeFrame.Invalid)
                        {
                            opt_.Items["common.results.metrics.timeframe.step"] = timeFrame;
                        }
                        else if (((IReadOnlyDictionary<string, object>)stepResults.OtherData).TryGetValue("common.results.metrics.step.ms", out Milliseconds stepDuration)
                            && stepDuration != Milliseconds.Invalid)
                        {
                            opt_.Items["common.results.metrics.step.ms"] = stepDuration;
                        }
                        else
                        {
                            throw new InvalidOperationException(
                                "Cannot convert waterfall metrics without valid step timing value entry" +
                                "(common.results.metrics.timeframe.step or common.results.metrics.step.ms)");
                        }
                    }
                });

            return snMetrics;
        }

        //NOTE:  AKA: Virtual metric create or: Dummy metric create
        protected bool IsRedirectMetric(SyntheticNodeWaterfallMetric snMetric)
        {
            // Nonzero levels come from BuildMetricsLinkages attaching the metric to a parent.
            if (snMetric.RedirectLevel != 0)
            {
                return true;
            }

            return false;
        }

        protected void EnumerateChildMetrics(IReadOnlyList<SyntheticNodeWaterfallMetric> snMetrics, Func<SyntheticNodeWaterfallMetric, int, bool> callbackFn)
        {
            // Starts at 1 so the root is never visited. A list of zero or one item triggers no
            // callbacks, and a false return from the callback ends the walk.
            for (int idx = ChildMetricsStartIndex; idx < snMetrics.Count; ++idx)
            {
                if (!callbackFn(snMetrics[idx], idx))
                {
                    break;
                }
            }
        }

        protected void VerifyValidChildMetricIndexValues(IReadOnlyList<IMetricItem> metrics)
        {
            ArgumentOutOfRangeException LocalCreateOutOfRangeEx(int metricIdx, string paramName, string indexName, ushort actualValue)
            {
                return new ArgumentOutOfRangeException(
                                paramName,
                                actualValue,
                                $"{indexName} metric item index is out-of-range for the metric item at index {metricIdx}. The " +
                                $"{nameof(ArgumentOutOfRangeException.ActualValue)} property contains the out-of-range value.");
            }

            // Lazy defers creating the list until the first out-of-range metric, so IsValueCreated
            // below shows whether any were found.
            var argMetricOutOfRangeList = new Lazy<List<ArgumentOutOfRangeException>>();

            // The root at index 0 is not checked. An index equal to or beyond Count is out of
            // range: with 3 metrics, a parent index of 3 fails while 2 passes.
            for (int metricIdx = ChildMetricsStartIndex; metricIdx < metrics.Count; ++metricIdx)
            {
                var metric = metrics[metricIdx];
                var metricData = metric.MetricData;
                ArgumentOutOfRangeException argMetricOutOfRange = null;

                // Only values stored as ushort? are checked; a missing key or a value of another
                // type skips the check.
                if (metricData.TryGetValue("common.results.waterfall.initiator-index.number", out ushort? initIndexUO)
                    && initIndexUO.HasValue && (initIndexUO.Value >= metrics.Count)
                )
                {
                    argMetricOutOfRange = LocalCreateOutOfRangeEx(metricIdx, "common.results.waterfall.initiator-index.number", "initiator", initIndexUO.Value);
                }

                if (metricData.TryGetValue("common.results.waterfall.parent-index.number", out ushort? parentIndexUO)
                    && parentIndexUO.HasValue && (parentIndexUO.Value >= metrics.Count)
                )
                {
                    // Each metric contributes at most one exception, and it is the parent one when
                    // both indices fail.
                    argMetricOutOfRange = LocalCreateOutOfRangeEx(metricIdx, "common.results.waterfall.parent-index.number", "parent", parentIndexUO.Value);
                }

                if (argMetricOutOfRange != null)
                {
                    argMetricOutOfRangeList.Value.Add(argMetricOutOfRange);
                }
            }

            if (argMetricOutOfRangeList.IsValueCreated)
            {
                // All failures are reported together instead of stopping at the first one.
                throw new AggregateException(
                    "One or more metric item initiator or parent index values are out of range. See the inner exceptions for details.",
                    argMetricOutOfRangeList.Value);
            }
        }

        #endregion //IHawkWaterfallMetricsBuilder Memebers
    }
}
