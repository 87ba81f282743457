/*
 * Metric item whose data is a string-keyed dictionary. It starts empty, and Json.NET can replace
 * it through the private setter marked with JsonProperty.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities
{
  internal class GmMetrics : IMetricItem
  {
    [JsonProperty]
    public IReadOnlyDictionary<string, object> MetricData
    {
      get;
      private set;
    } = new Dictionary<string, object>();
  }
}
