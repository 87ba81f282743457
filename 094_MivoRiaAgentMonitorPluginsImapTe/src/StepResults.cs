/*
 * Holds one step of a test: its timing and the list of IMAP metric sets recorded during it.
 * AddMetric appends a new ImapMetrics, and CurrentMetric returns the newest one, or null when none
 * exist.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
    internal class StepResults : IStepResults
    {
        private List<ImapMetrics> _metrics = new List<ImapMetrics>();

        public ImapMetrics CurrentMetric
        {
            get
            {
                if (_metrics.Count <= 0) return null;

                return _metrics.Last();
            }
        }

        #region IStepResult implementation

        public TimeFrame StepTiming { get; set; }

        public IReadOnlyDictionary<string, object> OtherData
        {
            get
            {
                // Built on first read and cached, so StepTiming must be set before OtherData is
                // first read, or the stored timing will not change.
                if (_otherData == null)
                {
                    _otherData = new Dictionary<string, object>
                    {
                        ["common.results.metrics.timeframe.step"] = StepTiming
                    };
                }

                return _otherData;
            }
        }

        private Dictionary<string, object> _otherData;

        public IReadOnlyList<IMetricItem> Metrics => _metrics;
        /// <summary>
        /// No page result applies to an IMAP step.
        /// </summary>
        public IPageResult PageResult => null;

        #endregion IStepResult implementation

        public ImapMetrics AddMetric()
        {
            ImapMetrics metric = new ImapMetrics();
            _metrics.Add(metric);

            return metric;
        }
    }
}
