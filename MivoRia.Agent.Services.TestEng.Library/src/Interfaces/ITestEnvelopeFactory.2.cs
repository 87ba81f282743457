using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{
    /// <summary>
    /// Interface to allow for the creation of processable tests
    /// </summary>
    internal interface ITestEnvelopeFactory
    {
        /// <summary>
        /// Creates a list of processable TestEnvelopes
        /// </summary>
        /// <param name="listTests">The list of tests present in the BaseTest list response</param>
        /// <param name="context">Contextual information used to route the test responses to the proper place</param>
        /// <returns>Returns a list of TestEnvelopes</returns>
        IList<ITestEnvelope> Create(IList<IBaseTest> listTests,
            IReadOnlyDictionary<string, string> context);

        /// <summary>
        /// Creates a list of processable TestEnvelopes
        /// </summary>
        /// <param name="listTestsWithEx">The list of tests present in the Tuple list response</param>
        /// <param name="context">Contextual information used to route the test responses to the proper place</param>
        /// <returns>Returns a list of TestEnvelopes/returns>
        IList<ITestEnvelope> Create(IList<Tuple<IBaseTest, Exception>> listTestsWithEx,
           IReadOnlyDictionary<string, string> context);

        /// <summary>
        /// Creates a processable TestEnvelopes
        /// </summary>
        /// <param name="context">Contextual information used to route the test responses to the proper place</param>
        /// <returns>Returns a TestEnvelope with the passed details/returns>
        ITestEnvelope Create(IBaseTest baseTest, IReadOnlyDictionary<string, string> context);
    }
}
