/*
 * Contract that turns one test envelope into a list of debug-on-error test envelopes.
 */
using System.Collections.Generic;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{
    internal interface IDebugOnErrorProcessor
    {
       IList<ITestEnvelope> GetDebugOnErrorTests(ITestEnvelope testEnvelope);
    }
}
