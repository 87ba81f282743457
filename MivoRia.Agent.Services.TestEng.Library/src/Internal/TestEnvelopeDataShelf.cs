/*
 * Parks test envelopes by string key in a concurrent dictionary, so one caller can store an
 * envelope and another can collect it later. Put refuses a second envelope under a key that is
 * still held and keeps the first one. Take removes and returns the envelope in one atomic step, so
 * of two concurrent takers only one gets it. A missing key raises KeyNotFoundException, which
 * callers that retry a Take can catch.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal
{
  internal class TestEnvelopeDataShelf : ITestEnvelopeDataShelf
  {
    #region Properties

    private ConcurrentDictionary<string, ITestEnvelope> PrimaryTestResults { get; }

    #endregion Properties

    public TestEnvelopeDataShelf()
    {
      PrimaryTestResults = new ConcurrentDictionary<string, ITestEnvelope>();
    }

    #region Methods

    public void Put(string key, ITestEnvelope value)
    {
      if (!PrimaryTestResults.TryAdd(key, value))
      {
        throw new NotSupportedException($"INTERNAL INTEGRITY FAILURE!{Environment.NewLine}" +
                                        $"An item with key '{key}' already exists in {nameof(TestEnvelopeDataShelf)} dictionary.");
      }
    }

    public ITestEnvelope Take(string key)
    {
      if (PrimaryTestResults.TryRemove(key, out var result))
      {
        return result;
      }

      throw new KeyNotFoundException("The KeyID: " + key + " is not found in the data-shelf.");
    }

    #endregion Methods
  }
}
