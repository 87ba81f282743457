/*
 * Maps one test envelope to a list of debug-on-error test envelopes, so a single test can yield
 * zero or more of them.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces {
    internal interface IDebugOnErrorProcessor {

        IList<ITestEnvelope> GetDebugOnErrorTests(ITestEnvelope testEnvelope);
    }
}
