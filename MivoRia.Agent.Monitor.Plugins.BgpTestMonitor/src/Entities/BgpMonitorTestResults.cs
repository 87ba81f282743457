using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Entities
{
    /// <summary>
    /// Defines the results of a Bgp session for a particular monitor.
    /// </summary>
    internal class BgpMonitorTestResults : IMonitorTestResults
    {
        /// <summary>
        /// Gets the current step.
        /// </summary>
        public BgpStepResults CurrentStep => _stepResults.Count > 0 ? _stepResults.Last() : null;

        /// <summary>
        /// Gets the service data.
        /// </summary>
        public IReadOnlyDictionary<string, object> OtherData => new Dictionary<string, object>();

        /// <summary>
        /// Gets the steps.
        /// </summary>
        public IReadOnlyList<IStepResults> StepResults => _stepResults;

        /// <summary>
        /// Adds a new step.
        /// </summary>
        public BgpStepResults AddStep()
        {
            // The new step becomes CurrentStep because CurrentStep is always the last step in the
            // list.
            BgpStepResults newDataItem = new BgpStepResults();
            _stepResults.Add(newDataItem);
            return newDataItem;
        }

        /// <summary>
        /// Removes the specified step.
        /// </summary>
        /// <param name="step">
        /// The step to remove.
        /// </param>
        public void RemoveStep(BgpStepResults step)
        {
            // Removing a step that is not in the list does nothing, and removing the last step
            // makes the previous one current again.
            _stepResults.Remove(step);
        }

        private readonly List<BgpStepResults> _stepResults = new List<BgpStepResults>();
    }
}
