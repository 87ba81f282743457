/*
 * Plain status record for one test: its id and type as strings, plus running and completed counts.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using Newtonsoft.Json;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class TestStatus : ITestStatus
    {
        public string TestId { get; set; }

        public string TestType { get; set; }

        public int RunningTests { get; set; }

        public int CompletedTests { get; set; }
    }
}
