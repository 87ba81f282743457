/*
 * Extends IStepResults with a Host and a StepTiming TimeFrame, both read-only properties that are
 * changed through SetHost and SetStepTiming.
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
