/*
 * Turns a node-to-node test envelope and its multi-test description into a single-URL test
 * envelope.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces {

    internal interface INodeToNodeTestProcessor {

        /// <summary>
        /// One envelope goes in and one comes out.
        /// </summary>
        ITestEnvelope BreakdownNodeToNodeTestToSingleUrlTest(ITestEnvelope testEnvelope, IMultiTestType multiTest);
    }
}
