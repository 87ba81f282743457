/*
 * Turns one test envelope into a list of add-on test envelopes that come from it.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces {
    internal interface IAddOnTestProcessor {

        IList<ITestEnvelope> GetAddonTests(ITestEnvelope testEnvelope);
    }
}
