/*
 * Page result whose metrics are a string-keyed dictionary. It starts empty, and Json.NET can
 * replace it through the private setter marked with JsonProperty.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities
{
  internal class GmPageResult : IPageResult
  {
    [JsonProperty]
    public IReadOnlyDictionary<string, object> PageMetrics
    {
      get;
      private set;
    } = new Dictionary<string, object>();
  }
}
