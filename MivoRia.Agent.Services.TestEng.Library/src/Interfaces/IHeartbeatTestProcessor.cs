/*
 * Schedules a heartbeat test from a given envelope and returns nothing.
 */
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces {
    internal interface IHeartbeatTestProcessor {

        void ScheduleHeartbeatTest(ITestEnvelope testEnvelope);
    }
}
