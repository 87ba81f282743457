using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Entities
{
    /// <summary>
    /// Defines a step in an BGP session.
    /// </summary>
    internal class BgpStepResults : IStepResults
    {
        /// <summary>
        /// Gets additional params for the step.
        /// </summary>
        public IReadOnlyDictionary<string, object> OtherData
        {
            get
            {
                // The dictionary is built once, so ErrorCode, Prefix or StepTiming set after the
                // first read are not reflected.
                if (_otherData == null)
                {
                    // The step timing is always included, even when it was never set.
                    _otherData = new Dictionary<string, object>
                    {
                        ["common.results.metrics.timeframe.step"] = StepTiming
                    };

                    // A whitespace-only error code or prefix is left out.
                    if (!string.IsNullOrWhiteSpace(ErrorCode))
                    {
                        _otherData["common.results.error-code"] = ErrorCode;
                    }

                    if (!string.IsNullOrWhiteSpace(Prefix))
                    {
                        _otherData["cp-bgp.results.prefix"] = Prefix;
                    }
                }

                return _otherData;
            }
        }

        /// <summary>
        /// Gets the metrics.
        /// </summary>
        public IReadOnlyList<IMetricItem> Metrics => _metrics;

        /// <summary>
        /// Gets or sets the step timing.
        /// </summary>
        public TimeFrame StepTiming { get; set; }

        /// <summary>
        /// Gets the page error.
        /// </summary>
        public IPageResult PageResult => null;

        /// <summary>
        /// Gets or sets the BGP error code.
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the IP Prefix.
        /// </summary>
        public string Prefix { get; set; }

        /// <summary>
        /// Add a Metric to the Step Results.
        /// </summary>
        /// <param name="metricItem">
        /// The metric to add
        /// </param>
        public void AddMetric(BgpMetrics metricItem)
        {
            // Items are kept in the order they are added; duplicates are not checked.
            _metrics.Add(metricItem);
        }

        private readonly List<BgpMetrics> _metrics = new List<BgpMetrics>();

        private Dictionary<string, object> _otherData;
    }
}
