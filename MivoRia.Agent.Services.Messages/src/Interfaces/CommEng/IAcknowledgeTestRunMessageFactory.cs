using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng
{
    /// <summary>
    /// Factory interface for creating IAcknowledgeTestRunMessage instances.
    /// </summary>
    public interface IAcknowledgeTestRunMessageFactory
    {
        /// <summary>
        /// Creates a new IAcknowledgeTestRunMessage instance with the specified member field values.
        /// </summary>
        /// <param name="testId">
        /// Gets or sets the mode and id of the test to acknowledge from the <see cref="ITestsAvailableMessage" />
        /// handling of the CommEng. This must not be <see cref="TestId.Invalid" />.
        /// </param>
        /// <param name="monitorSet">
        /// Gets or sets the monitor set containing the test invocation to acknowledge.
        /// This must not be <see cref="MonitorSetId.Invalid" />.
        /// </param>
        /// <param name="utcReportTime">
        /// Gets or sets the UTC time of when the tests were published to the TestEng. Whenever
        /// this value is null, it leaves the CommEng to handle the tests retrieved in 
        /// accordance with the <see cref="ReportImmediately" /> property and the <see cref="CommEngSettings.RunImmediateTestsASAP" />
        /// option.
        /// </param>
        /// <param name="globalVariables">
        /// Gets or sets any variable data for the test invocation from any source. This includes
        /// any key-value pairs that represent variables data, original row, and template set
        /// variables. This is a nullable property.
        /// </param>
        /// <returns>
        /// A new instance of the <see cref="IAcknowledgeTestRunMessage" /> type.
        /// </returns>
        IAcknowledgeTestRunMessage Create(TestId testId, MonitorSetId monitorSet, DateTime utcReportTime, GlobalVariables globalVariables);
    }
}
