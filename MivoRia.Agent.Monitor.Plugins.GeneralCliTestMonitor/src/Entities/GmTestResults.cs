/*
 * Top-level results of a test run: a list of per-monitor results, extra data, the overall test
 * timing and a file name. Reading OtherData first stores a valid TestTiming under a fixed key, so
 * the timing must be set before that read for it to appear. CurrentMonitorResult returns the last
 * monitor result and throws when there are none.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.ValueTypes.Time;


namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities
{
  internal class GmTestResults : IGmTestResults2
  {
    [JsonProperty]
    public IReadOnlyList<IMonitorTestResults> MonitorResults
    {
      get
      {
        return _monitorResults;
      }
    }

    [JsonProperty]
    public IReadOnlyDictionary<string, object> OtherData
    {
      get
      {
        // An invalid timing adds nothing, but a timing stored by an earlier read stays in the
        // dictionary.
        if (!TestTiming.IsInvalid)
        {
          _otherData["common.results.metrics.timeframe.test"] = TestTiming;
        }

        return _otherData;
      }
    }

    public IGmMonitorTestResults CurrentMonitorResult
    {
      get
      {
        if (_monitorResults.Count == 0)
        {
          throw new InvalidOperationException("the test monitor results collection is empty");
        }

        // The last entry is treated as the one in progress, so results must be appended in run
        // order.
        return _monitorResults.Last();
      }
    }

    public TimeFrame TestTiming { get; private set; }

    public void SetTestTiming(TimeFrame testTiming)
    {
      TestTiming = testTiming;
    }

    public string FileName { get; set;}

    private List<IGmMonitorTestResults> _monitorResults = new List<IGmMonitorTestResults>();

    private Dictionary<string, object> _otherData = new Dictionary<string, object>();
  }
}
