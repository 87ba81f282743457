using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{
    /// <summary>
    /// Defines the interface used to access core services offered by the test engineering model
    /// </summary>
    public interface ITestEngModel
    {
        /// <summary>
        /// Called to handle the execution of a test
        /// </summary>
        /// <param name="source">Address of the requestor</param>
        /// <param name="testEnvelope">The test information to be performed</param>
        void DoExecuteTest(MicroserviceAddress source, ITestEnvelope testEnvelope);

        /// <summary>
        /// Informs the test engineering system that tests are available
        /// </summary>
        /// <param name="source">The address of the microservice providing the test list</param>
        /// <param name="testPayload">Binary data representing the list of tests</param>
        /// <param name="context">Contextual data to pass along with this test to help identify its source</param>
        /// <param name="monitorSetId">The monitor set to which these tests belong</param>
        void DoTestsAvailable(MicroserviceAddress source,
            byte[] testPayload,
            IReadOnlyDictionary<string, string> context,
            MonitorSetId monitorSetId);

        /// <summary>
        /// Informs the test engineering system that transaction results are available
        /// </summary>
        /// <param name="status">The transaction results</param>
        /// <param name="testEnvelope">The test information</param>
        void DoTransactionResultsAvailable(string status, ITestEnvelope testEnvelope);
    }
}
