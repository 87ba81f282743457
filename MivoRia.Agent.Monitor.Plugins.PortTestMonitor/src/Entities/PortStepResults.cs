/*
 * Holds the TCP metrics and timing of one test step, and instances come only from Create. Metrics
 * are appended either as new empty objects for the caller to fill or as already-built ones.
 */
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities
{
    internal class PortStepResults : IStepResults
    {
        private readonly List<PortTcpMetrics> _metrics = new List<PortTcpMetrics>();
        private Dictionary<string, object> _otherData;

        private PortStepResults()
        {
        }

        public MivoRia.Agent.Domain.ValueTypes.Time.TimeFrame StepTiming { get; set; }

        public IReadOnlyDictionary<string, object> OtherData
        {
            get
            {
                if (_otherData == null)
                {
                    _otherData = new Dictionary<string, object>();
                }

                // Rewritten on every read, so the entry follows StepTiming even if it changed
                // after the dictionary was first built.
                _otherData["common.results.metrics.timeframe.step"] = StepTiming;

                return _otherData;
            }
        }

        public IReadOnlyList<IMetricItem> Metrics => _metrics;

        public IPageResult PageResult => null;

        public static PortStepResults Create() => new PortStepResults();

        public PortTcpMetrics AddMetric()
        {
            // Stored before being returned, so the caller fills the same instance the list holds.
            var metric = new PortTcpMetrics();
            _metrics.Add(metric);
            return metric;
        }

        public void AddMetric(PortTcpMetrics metric)
        {
            _metrics.Add(metric);
        }
    }
}
