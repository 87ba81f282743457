using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces {
    /// <summary>
    /// This is the central business logic object that directs the activity of the components of the Test Engineering microservice.
    ///
    /// Note: All public methods are exposed to be called from within the Microservice States.  All possible public methods will be called only one microservice state at a time.
    /// </summary>
    public interface ITestEngModel {

        /// <summary>
        /// This will execute the test based on the supplied definition.
        /// </summary>
        void DoExecuteTest(MicroserviceAddress source, ITestEnvelope testEnvelope);

        /// <summary>
        /// This method is called when we know certain tests are now available for test execution.
        /// </summary>
        /// <param name="context">Any context data to be associated with the tests.</param>
        void DoTestsAvailable(MicroserviceAddress source, byte[] testPayload, IReadOnlyDictionary<string, string> context, MonitorSetId monitorSetId);

        /// <summary>
        /// This event will notify TestEngModel that the results for the specified test are available.
        /// </summary>
        void DoTransactionResultsAvailable(string status, ITestEnvelope testEnvelope);

        /// <summary>
        /// This event will notify TestEngModel that the results for the specified test are available.
        /// </summary>
        /// <param name="testExecutionCpuTicks"> If the capability is supported by OS.</param>
        void DoTransactionResultsAvailable(string status, ITestEnvelope testEnvelope, long? testExecutionCpuTicks);
    }
}
