using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{

    /// <summary>
    /// Used to Break down NodeToNode and MultiBrowserTest to SingleUrl Tests
    /// </summary>
    internal interface INodeToNodeTestProcessor
    {
        /// <summary>
        /// Breaks down toString of NodeToNode or MultiBrowser to SingleUrlTest.
        /// </summary>
        /// <param name="testEnvelope"></param>
        /// <param name="multiTest"></param>
        /// <returns></returns>
        ITestEnvelope BreakdownNodeToNodeTestToSingleUrlTest(ITestEnvelope testEnvelope,
            IMultiTestType multiTest);
    }
}
