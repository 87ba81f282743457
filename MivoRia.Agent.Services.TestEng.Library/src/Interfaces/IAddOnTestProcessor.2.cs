/*
 * Contract that expands one test envelope into a list of add-on test envelopes.
 */
using System.Collections.Generic;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{
    internal interface IAddOnTestProcessor
    {
        IList<ITestEnvelope> GetAddonTests(ITestEnvelope testEnvelope);
    }
}
