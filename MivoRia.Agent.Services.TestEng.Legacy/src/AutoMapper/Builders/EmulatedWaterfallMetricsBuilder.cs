/*
 * Turns one step's metric items into waterfall data on an emulated synthetic-node results object.
 * BuildWaterfallMetrics checks its input, maps the metrics through AutoMapper with the step timing
 * passed as mapping items, then runs fixed passes over the converted list. Item 0 becomes the page
 * metric, and the other items get their indexes and their initiator, parent and redirect links.
 * Metrics that are not redirects become waterfall items, which are added until the first one
 * reports an error, and then the total time is recomputed. Results must be set before building,
 * because every pass writes into that shared object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Builders
{
    public class EmulatedWaterfallMetricsBuilder : IHawkWaterfallMetricsBuilder
    {
        /// <summary>
        /// Index 0 is the root (page) metric, so linking, item building and index checks all start
        /// at 1 and never treat the root as a child.
        /// </summary>
        private const int ChildMetricsStartIndex = 1;

        protected IMapper Mapper { get; }

        protected ISyntheticNodeWaterfallMetricFactory SnWaterfallMetricFactory { get; }

        protected ITestWaterfallItemFactory TestWaterfallItemFactory { get; }

        protected SyntheticNodeEmulatedTestResultsData SneResults { get; private set; } = null!;

        public EmulatedWaterfallMetricsBuilder(IMapper mapper, ISyntheticNodeWaterfallMetricFactory snWaterfallMetricFactory, ITestWaterfallItemFactory testWaterfallItemFactory)
        {
            Mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            SnWaterfallMetricFactory = snWaterfallMetricFactory ?? throw new ArgumentNullException(nameof(snWaterfallMetricFactory));
            TestWaterfallItemFactory = testWaterfallItemFactory ?? throw new ArgumentNullException(nameof(testWaterfallItemFactory));
        }

        /// <summary>
        /// The setter rejects null and casts to the emulated results type, so passing any other
        /// subtype throws InvalidCastException.
        /// </summary>
        public BaseSyntheticNodeTestResultsData Results
        {
            get => SneResults;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("set_Results");
                }

                SneResults = (SyntheticNodeEmulatedTestResultsData)value;
            }
        }

        /// <summary>
        /// The order matters. Linkages must run before item building because IsRedirectMetric reads
        /// the RedirectLevel they set, and total time is updated only after the items are added.
        /// </summary>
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

            var snMetrics = ConvertMetrics(stepResults);

            BuildRootMetric(snMetrics);
            BuildMetricsLinkages(snMetrics);
            BuildWaterfallItems(snMetrics);
            BuildTotalTime();
        }

        /// <summary>
        /// Reduces the add outcome to one error code: 0 when Add returns true or reports no error,
        /// otherwise the code Add wrote through the ref argument. For example, Add returning false
        /// with code 7 yields 7, which ends BuildWaterfallItems.
        /// </summary>
        protected ushort AddToResults(TestWaterfallItem waterfallItem)
        {
            var firstErrorEncountered = default(ushort);

            return SneResults.Add(waterfallItem, false, ref firstErrorEncountered) || firstErrorEncountered <= 0 ? (ushort)0 : firstErrorEncountered;
        }

        /// <summary>
        /// Each child gets its list position as WaterfallIndex and a reference to the initiator it
        /// names. A parent index of ushort.MaxValue means no parent, and such a metric takes its
        /// initiator as parent. Any other parent index makes the metric a redirect target: the
        /// parent's MetricRedirect points to it, and its level is the parent's plus one. For
        /// example, metric 2 with parent 1 (level 0) gets level 1, and metric 3 with parent 2 then
        /// gets level 2, which relies on lower indexes being visited first.
        /// </summary>
        protected void BuildMetricsLinkages(IReadOnlyList<SyntheticNodeWaterfallMetric> snMetrics)
        {
            EnumerateChildMetrics(snMetrics, (currMetric_, idx_) =>
            {
                currMetric_.WaterfallIndex = (ushort)idx_;

                if (currMetric_.WaterfallIndexInitiator.HasValue)
                {
                    currMetric_.MetricInitiator = snMetrics[currMetric_.WaterfallIndexInitiator.Value];
                }

                if (currMetric_.WaterfallIndexParent == ushort.MaxValue) // Root MetricItem
                {
                    // Warning! Convention is that parent(when no parents are defined) is the initiated - the observer phenomenon!
                    if (currMetric_.MetricInitiator != null)
                    {
                        currMetric_.MetricParent = currMetric_.MetricInitiator;
                    }

                    return true;
                }

                // Redirect MetricItem 
                var redirectMetric = snMetrics[currMetric_.WaterfallIndexParent];

                redirectMetric.MetricRedirect = currMetric_;
                currMetric_.RedirectLevel = (byte)(redirectMetric.RedirectLevel + 1);

                return true;
            });
        }

        protected void BuildRootMetric(IReadOnlyList<SyntheticNodeWaterfallMetric> snMetrics)
        {
            // An empty list still gets a page metric, a new one from the factory.
            SneResults.PageMetric = snMetrics.Any() ?
                snMetrics.First() :
                SnWaterfallMetricFactory.Create();
        }

        protected void BuildTotalTime()
        {
            SneResults.UpdateTotalTime();
        }

        protected void BuildWaterfallItems(IReadOnlyList<SyntheticNodeWaterfallMetric> snMetrics)
        {
            // Redirect metrics (level above 0) get no item. The walk stops at the first add that
            // reports an error, and that code is copied to the page metric, so later metrics are
            // not added.
            EnumerateChildMetrics(snMetrics, (currMetric_, idx_) =>
            {
                if (IsRedirectMetric(currMetric_))
                {
                    return true;
                }

                var waterfallItem = TestWaterfallItemFactory.Create(currMetric_);

                var firstErrorDetected = AddToResults(waterfallItem);

                if (firstErrorDetected > 0)
                {
                    SneResults.PageMetric.ErrorCode = firstErrorDetected;

                    return false;
                }

                return true;
            });
        }

        protected IReadOnlyList<SyntheticNodeWaterfallMetric> ConvertMetrics(IStepResults stepResults)
        {
            //Validations
            // ReSharper disable once PossibleNullReferenceException
            if (stepResults.Metrics == null) { throw new ArgumentNullException(nameof(stepResults.Metrics)); }

            // ReSharper disable once PossibleNullReferenceException
            if (stepResults.OtherData == null) { throw new ArgumentNullException(nameof(stepResults.OtherData)); }

            if (stepResults.Metrics.Count > ChildMetricsStartIndex)
            {
                VerifyValidChildMetricIndexValues(stepResults.Metrics);
            }

            var metrics = stepResults.Metrics;

            var conv = Mapper.Map<IReadOnlyList<IMetricItem>, IReadOnlyList<SyntheticNodeWaterfallMetric>>(metrics, opt_ =>
            {
                // An empty list needs no timing and maps to an empty result. Otherwise the first
                // usable entry wins: a step TimeFrame that is not Invalid, then the epoch-seconds
                // value of any type, then step Milliseconds that are not Invalid. With none of
                // these, the conversion throws.
                if (stepResults.Metrics.Any())
                {
                    if (stepResults.OtherData.TryGetValue("common.results.metrics.timeframe.step", out TimeFrame metricsTimeFrame) && metricsTimeFrame != TimeFrame.Invalid)
                    {
                        opt_.Items["common.results.metrics.timeframe.step"] = metricsTimeFrame;
                    }
                    else if (stepResults.OtherData.TryGetValue("common.results.metrics.step-actual-runtime.epoch-seconds", out object? epoch_seconds))
                    {
                        opt_.Items["common.results.metrics.step-actual-runtime.epoch-seconds"] = epoch_seconds;
                    }
                    else if (stepResults.OtherData.TryGetValue("common.results.metrics.step.ms", out Milliseconds metricsStepTime) && metricsStepTime != Milliseconds.Invalid)
                    {
                        opt_.Items["common.results.metrics.step.ms"] = metricsStepTime;
                    }
                    else
                    {
                        throw new InvalidOperationException("Cannot convert waterfall metrics without valid step timing value entry(common.results.metrics.timeframe.step or common.results.metrics.step.ms)");
                    }
                }
            });
            return conv;
        }

        protected bool IsRedirectMetric(SyntheticNodeWaterfallMetric snMetric) => snMetric.RedirectLevel != 0;

        /// <summary>
        /// The callback returns false to end the walk early. Lists of zero or one item cause no
        /// calls.
        /// </summary>
        protected void EnumerateChildMetrics(IReadOnlyList<SyntheticNodeWaterfallMetric> snMetrics, Func<SyntheticNodeWaterfallMetric, /* Child metric item */ int /* Current child metric item Index */, bool> callbackFn)
        {
            for (int i = ChildMetricsStartIndex; i < snMetrics.Count; i++)
            {
                if (!callbackFn(snMetrics[i], i)) { return; }
            }
        }

        protected void VerifyValidChildMetricIndexValues(IReadOnlyList<IMetricItem> metrics)
        {
            // The list is created only when the first bad index is found, so IsValueCreated tells
            // whether there were any.
            var aggrEx = new Lazy<List<ArgumentOutOfRangeException>>();

            // ReSharper disable once LoopCanBeConvertedToQuery
            for (int i = ChildMetricsStartIndex; i < metrics.Count; i++)
            {
                var metric = metrics[i];
                var metricData = metric.MetricData;

                ArgumentOutOfRangeException? ex = null;

                // An index must address an existing item: with 5 metrics, 0 to 4 pass and 5 is
                // rejected. Missing or null entries are not checked.
                if (metricData.TryGetValue("common.results.waterfall.initiator-index.number", out ushort? waterfallInitiatorIndexNum) &&
                    waterfallInitiatorIndexNum.HasValue &&
                    waterfallInitiatorIndexNum.Value >= metrics.Count)
                {
                    ex = ArgumentOutOfRangeExceptionFactory(i, "common.results.waterfall.initiator-index.number", "initiator", waterfallInitiatorIndexNum.Value);
                }

                // When both indexes are out of range, this exception replaces the initiator one,
                // so at most one is collected per metric.
                if (metricData.TryGetValue("common.results.waterfall.parent-index.number", out ushort? waterfallParentIndexNum) &&
                    waterfallParentIndexNum.HasValue &&
                    waterfallParentIndexNum.Value >= metrics.Count)
                {
                    ex = ArgumentOutOfRangeExceptionFactory(i, "common.results.waterfall.parent-index.number", "parent", waterfallParentIndexNum.Value);
                }

                if (ex != null)
                {
                    aggrEx.Value.Add(ex);
                }
            }

            if (aggrEx.IsValueCreated)
            {
                throw new AggregateException("One or more metric item initiator or parent index values are out " +
                                             "of range. See the inner exceptions for details.",
                    aggrEx.Value);
            }
        }

        /// <summary>
        /// The metric data key becomes ParamName and the bad index becomes ActualValue, with the
        /// item's position given in the message.
        /// </summary>
        internal static ArgumentOutOfRangeException ArgumentOutOfRangeExceptionFactory(int metricIdx, string paramName, string indexName, ushort actualValue) =>
            new ArgumentOutOfRangeException(paramName, actualValue,
                $"{indexName} metric item index is out-of-range for the metric item at index {metricIdx}. The " +
                "ActualValue property contains the out-of-range value.");
    }
}
