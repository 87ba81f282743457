/*
 * Holds test envelopes under string keys so one part of a workflow can put one aside for another
 * to take.
 */
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.Workflow.Library.Interfaces
{
    public interface ITestEnvelopeDataShelf
    {
        public void Put(string key, ITestEnvelope value);

        public ITestEnvelope Take(string key);
    }
}
