/*
 * Builds the two shapes of ITestsAvailableMessage, both addressed to a destination. One is an
 * error reply holding only a status message. The other is a test batch with context, monitor set,
 * raw bytes and receipt time.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;


namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng
{
    public interface ITestsAvailableMessageFactory
    {
        ITestsAvailableMessage CreateErrorMessage(MicroserviceAddress destination, string statusMessage);
        ITestsAvailableMessage CreateMessage(MicroserviceAddress destination, IReadOnlyDictionary<string, string> context, MonitorSetId monitorSet, byte[] rawTestsData, Timestamp testsReceived);
    }
}
