/*
 * Collects a monitor run's port step results in the order they were added. The newest is exposed
 * as the current step, and the full list is exposed read-only.
 */
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities
{
    internal class PortMonitorTestResults : IMonitorTestResults
    {
        private readonly List<PortStepResults> _stepResults = new List<PortStepResults>();

        /// <summary>
        /// Null until the first step is added.
        /// </summary>
        public PortStepResults CurrentStep => _stepResults.Count > 0 ? _stepResults.Last() : null;

        /// <summary>
        /// Every read builds a new empty dictionary.
        /// </summary>
        public IReadOnlyDictionary<string, object> OtherData => new Dictionary<string, object>();

        public IReadOnlyList<IStepResults> StepResults => _stepResults;

        public void AddStep(PortStepResults stepResults) => _stepResults.Add(stepResults);
    }
}
