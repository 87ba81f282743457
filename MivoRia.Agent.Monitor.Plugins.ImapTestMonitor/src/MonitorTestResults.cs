/*
 * Per-test results made of an ordered list of steps. The newest step is the current one. OtherData
 * is never assigned after construction, so it stays an empty dictionary.
 */
using System.Collections.Generic;
using System.Linq;

using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
	class MonitorTestResults : IMonitorTestResults
	{
		IReadOnlyDictionary<string, object> _otherData = new Dictionary<string, object>();
		List<IStepResults> _stepResults = new List<IStepResults>();

		public IStepResults CurrentStep
		{
			get
			{
				// With no steps added yet, CurrentStep is null rather than throwing.
				if (_stepResults.Count > 0)
				{
					return _stepResults.Last();
				}
				return null;
			}
		}

		public IReadOnlyDictionary<string, object> OtherData { get { return _otherData; } }

		public IReadOnlyList<IStepResults> StepResults { get { return _stepResults; } }

		/// <summary>
		/// Each call appends a new empty step, which becomes the CurrentStep.
		/// </summary>
		public IStepResults AddStep()
		{
			var step = new StepResults();
			_stepResults.Add(step);
			return step;
		}
	}
}
