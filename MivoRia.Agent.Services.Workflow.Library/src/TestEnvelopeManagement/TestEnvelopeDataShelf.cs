/*
 * Holds test envelopes in a concurrent dictionary keyed by string, so one thread can park an
 * envelope and another can claim it later. Put stores an envelope under a new key. Take removes
 * the envelope and returns it, so each stored envelope is handed out once only.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement
{
    public class TestEnvelopeDataShelf: ITestEnvelopeDataShelf
    {
        public TestEnvelopeDataShelf() =>
            PrimaryTestResults = new ConcurrentDictionary<string, ITestEnvelope>();

        ConcurrentDictionary<string, ITestEnvelope> PrimaryTestResults { get; }

        public void Put(string key, ITestEnvelope value)
        {
            // A duplicate key is an integrity failure and does not overwrite the earlier envelope.
            if (!PrimaryTestResults.TryAdd(key, value))
            {
                throw new NotSupportedException(
                    $"INTERNAL INTEGRITY FAILURE!{Environment.NewLine}" +
                    $"An item with key '{key}' already exists in {nameof(TestEnvelopeDataShelf)} dictionary.");
            }
        }

        public ITestEnvelope Take(string key)
        {
            // TryRemove makes the take atomic: when two callers race for one key, one gets the
            // envelope and the other gets KeyNotFoundException.
            if (PrimaryTestResults.TryRemove(key, out var primaryTest))
            {
                return primaryTest;
            }
            else
                throw new KeyNotFoundException("The KeyID: " + key + " is not found in the data-shelf.");
        }
    }
}
