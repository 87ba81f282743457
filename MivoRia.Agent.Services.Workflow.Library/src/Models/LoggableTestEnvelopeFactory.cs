/*
 * Builds LoggableTestEnvelope instances after checking both arguments for null. The constructor
 * repeats those checks and throws InvalidCastException for envelopes that are not mutable.
 */
using System;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;

namespace MivoRia.Agent.Services.Workflow.Library.Models
{
    public sealed class LoggableTestEnvelopeFactory : ILoggableTestEnvelopeFactory
    {
        public ILoggableTestEnvelope Create(ITestEnvelope testEnvelope, IAgentLogger logger)
        {
            ArgumentNullException.ThrowIfNull(testEnvelope);
            ArgumentNullException.ThrowIfNull(logger);

            return new LoggableTestEnvelope(testEnvelope, logger);
        }
    }
}
