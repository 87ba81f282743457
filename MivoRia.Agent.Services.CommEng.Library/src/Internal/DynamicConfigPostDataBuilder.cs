using System.Net;
using System.Text;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Harvesters;
using Newtonsoft.Json;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// The form data posted with each dynamic config request: the agent version and the test run
    /// statistics gathered since the previous request (TestMonitorStatsJsonConverter format).
    /// </summary>
    internal class DynamicConfigPostDataBuilder : IDynamicConfigPostDataBuilder
    {
        protected ITestMonitorStatsHarvester Harvester { get; }

        public DynamicConfigPostDataBuilder(ITestMonitorStatsHarvester harvester)
        {
            Harvester = harvester ?? throw new ArgumentNullException(nameof(harvester));
        }

        public IReadOnlyList<byte> EncodedPostData
        {
            get
            {
                var stats = JsonConvert.SerializeObject(Harvester.GetCurrentStatsAndReset, new TestMonitorStatsJsonConverter());
                var version = typeof(DynamicConfigPostDataBuilder).Assembly.GetName().Version?.ToString() ?? string.Empty;
                return Encoding.UTF8.GetBytes($"v={WebUtility.UrlEncode(version)}&s={WebUtility.UrlEncode(stats)}");
            }
        }
    }
}
