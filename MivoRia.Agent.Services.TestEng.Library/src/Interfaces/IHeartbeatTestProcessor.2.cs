/*
 * Contract that schedules a heartbeat test from a given test envelope.
 */
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{
    internal interface IHeartbeatTestProcessor
    {
        void ScheduleHeartbeatTest(ITestEnvelope testEnvelope);
    }
}
