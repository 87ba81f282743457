/*
 * A status summary of one test: its id and type, plus counts of running and completed tests.
 */
namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface ITestStatus
    {
        string TestId { get; set; }
        string TestType { get; set; }
        int RunningTests { get; set; }
        int CompletedTests { get; set; }
    }
}
