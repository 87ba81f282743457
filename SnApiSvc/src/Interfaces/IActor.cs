/*
 * Contract for an object that runs one test: Initialize sets the bearer token, test and mockup
 * flag, ValidateParameters checks them, and a test runs via Execute, ExecuteAsync or ExecuteSync;
 * Initialize and Execute return the actor for chaining.
 */
using MivoRia.Hawk.Agent.Service.Api.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface IActor
    {
        ITest Test { get; }

        bool WantMockupData { get; }

        string CommandLine { get; set; }
        string AdditionalCommandLineOptions { get; set; }

        IActor Initialize(string bearerToken, Test test, bool wantMockupData);

        bool ValidateParameters();

        IActor Execute(int testInstance = 0, string commandLine = "");
        void ExecuteAsync(int testInstance, string commandLine = "");
        bool ExecuteSync(int testInstance, string commandLine);
    }
}
