using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng
{
    /// <summary>
    /// Factory interface for creating IAcknowledgeTestRunResponseMessage instances.
    /// </summary>
    public interface IAcknowledgeTestRunResponseMessageFactory
    {
        /// <summary>
        /// Creates a new IAcknowledgeTestRunResponseMessage instance with the specified member field values.
        /// </summary>
        /// <param name="destination">
        /// The microservice address to where any response is to be directed.
        /// </param>
        /// <param name="senderId">
        /// Gets the ID of the original message being responded to.
        /// </param>
        /// <param name="testId">
        /// The mode (scheduled or instant) and id of the test to acknowledge from the
        /// <see cref="ITestsAvailableMessage" /> handling of the CommEng. This must not be <see cref="TestId.Invalid" />.
        /// </param>
        /// <param name="status">
        /// The status of the request and any auxiliary information as to what can be done by
        /// the recipient to remedy an error.
        /// </param>
        /// <returns>
        /// A new instance of the <see cref="IAcknowledgeTestRunResponseMessage" /> message
        /// type.
        /// </returns>
        IAcknowledgeTestRunResponseMessage Create(MicroserviceAddress destination,
            UniqueMessageId senderId,
            TestId testId,
            AcknowledgeTestRunStatus status);
    }
}
