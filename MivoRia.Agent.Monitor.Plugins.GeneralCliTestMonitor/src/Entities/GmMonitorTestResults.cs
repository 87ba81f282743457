/*
 * Holds one monitor's results: an ordered list of step results plus free-form extra data, both
 * exposed read-only. CurrentStep returns the most recently added step.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities
{
  internal class GmMonitorTestResults : IGmMonitorTestResults
  {
    [JsonProperty]
    public IReadOnlyList<IStepResults> StepResults
    {
      get
      {
        return _stepResults;
      }
    }

    [JsonProperty]
    public IReadOnlyDictionary<string, object> OtherData
    {
      get
      {
        return _otherData;
      }
      private set
      {
        // The cast requires a concrete Dictionary<string, object>; any other IReadOnlyDictionary
        // implementation makes it throw InvalidCastException.
        _otherData = (Dictionary<string, object>)value;
      }
    }

    public IGmStepResults CurrentStep
    {
      get
      {
        // An empty list throws rather than returning null, so callers must make sure at least one
        // step exists first.
        if (_stepResults.Count == 0)
        {
          throw new InvalidOperationException("The step results collection is empty.");
        }

        return _stepResults.Last();
      }
    }

    private List<IGmStepResults> _stepResults = new List<IGmStepResults>();

    private Dictionary<string, object> _otherData = new Dictionary<string, object>();
  }
}
