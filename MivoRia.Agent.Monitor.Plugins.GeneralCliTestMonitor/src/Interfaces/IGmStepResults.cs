/*
 * Extends IStepResults with a host and a step TimeFrame, each read through a property and written
 * only through its Set method.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmStepResults : IStepResults
    {
        string Host { get; }
        TimeFrame StepTiming { get; }

        void SetHost(string host);

        void SetStepTiming(TimeFrame stepTime);
    }
}
