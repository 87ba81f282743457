/*
 * Wraps tests into test envelopes and attaches a context dictionary to each. The overloads accept
 * a list of base tests, a list that pairs each test with an Exception, a single base test, or an
 * existing envelope that is re-created with a given context.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces {
    internal interface ITestEnvelopeFactory {
        IList<ITestEnvelope> Create(IList<IBaseTest> listTests, IReadOnlyDictionary<string, string> context);

        IList<ITestEnvelope> Create(IList<Tuple<IBaseTest, Exception>> listTestsWithEx, IReadOnlyDictionary<string, string> context);

        ITestEnvelope Create(IBaseTest baseTest, IReadOnlyDictionary<string, string> context);

        ITestEnvelope Create(ITestEnvelope envelope, IReadOnlyDictionary<string, string> context);
    }
}
