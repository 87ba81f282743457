/*
 * Collects the per-step results of one test run in the order they are added, with the newest step
 * as the current one.
 */
using System.Collections.Generic;
using System.Linq;

using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
    internal class MonitorTestResults : IMonitorTestResults
    {
        /// <summary>
        /// Starts empty, and nothing in this class adds to it.
        /// </summary>
        IReadOnlyDictionary<string, object> _otherData = new Dictionary<string, object>();
        List<IStepResults> _stepResults = new List<IStepResults>();

        #region IMonitorTestResults

        /// <summary>
        /// Null until AddStep has been called; after that, it is the last step added.
        /// </summary>
        public IStepResults CurrentStep => (0 < _stepResults.Count) ? _stepResults.Last() : null;

        public IReadOnlyDictionary<string, object> OtherData => _otherData;

        public IReadOnlyList<IStepResults> StepResults => _stepResults;
        #endregion

        /// <summary>
        /// The new step is appended, so it becomes CurrentStep.
        /// </summary>
        public IStepResults AddStep()
        {
            IStepResults step = new StepResults();
            _stepResults.Add(step);
            return step;
        }}
}
