/*
 * Results of one test step: metric items, an optional page result and extra data. Host name and
 * step timing are set through SetHost and SetStepTiming. Reading OtherData first writes those two
 * values into the dictionary under fixed keys, so they appear in the output only if they were set
 * before it is read.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities
{
  internal class GmStepResults : IGmStepResults
  {
    [JsonProperty]
    public IReadOnlyList<IMetricItem> Metrics
    {
      get
      {
        return _metrics;
      }
      private set
      {
        _metrics = value;
      }
    }

    [JsonProperty]
    public IReadOnlyDictionary<string, object> OtherData
    {
      get
      {
        // Entries are written into the backing dictionary and stay there. Setting Host to empty
        // later does not remove a host entry written by an earlier read.
        if (!string.IsNullOrEmpty(Host))
        {
          _otherData["common.results.host.name"] = Host;
        }

        // The timing is added only when the TimeFrame reports itself valid.
        if (!StepTiming.IsInvalid)
        {
          _otherData["common.results.metrics.timeframe.step"] = StepTiming;
        }

        return _otherData;
      }
      private set
      {
        // The cast requires a concrete Dictionary<string, object>; other implementations throw
        // InvalidCastException.
        _otherData = (Dictionary<string, object>)value;
      }
    }

    [JsonProperty]
    public IPageResult PageResult
    {
      get
      {
        return _pageResult;
      }
      private set
      {
        _pageResult = value;
      }
    }

    public string Host { get; private set; }

    public TimeFrame StepTiming { get; private set; }

    public void SetHost(string host)
    {
      Host = host;
    }

    public void SetStepTiming(TimeFrame stepTime)
    {
      StepTiming = stepTime;
    }

    private IReadOnlyList<IMetricItem> _metrics = new List<IMetricItem>();

    private Dictionary<string, object> _otherData = new Dictionary<string, object>();

    private IPageResult _pageResult;
  }
}
