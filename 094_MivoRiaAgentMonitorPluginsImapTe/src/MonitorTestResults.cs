/*
 * Keeps the ordered list of steps for one monitor run. AddStep appends a new step, and CurrentStep
 * returns the latest one, or null before any step is added.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
    internal class MonitorTestResults : IMonitorTestResults
    {
        private List<StepResults> _stepResults = new List<StepResults>();

        public StepResults CurrentStep
        {
            get
            {
                if (_stepResults.Count <= 0) return null;

                return _stepResults.Last();
            }
        }

        /// <summary>
        /// No extra data is reported at this level.
        /// </summary>
        public IReadOnlyDictionary<string, object> OtherData => null;

        public IReadOnlyList<IStepResults> StepResults => _stepResults;

        public StepResults AddStep()
        {
            StepResults stepResults = new StepResults();
            _stepResults.Add(stepResults);

            return stepResults;
        }
    }
}
