/*
 * Immutable value holding one count, TestsToRequest, which is set once through the constructor.
 */
using MivoRia.Agent.Services.Messages;

namespace MivoRia.Agent.Services.MicroserviceProcess
{
    public readonly struct CapacitySharedVariableState
    {
        public readonly int TestsToRequest;
        public CapacitySharedVariableState(int testsToRequest) => TestsToRequest = testsToRequest;
    }
}
