/*
 * Builds an ISubscribeToTestsMessage from the full map of monitor sets to request counters.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Tests;


namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng
{
    public interface ISubscribeToTestsMessageFactory
    {
        ISubscribeToTestsMessage Create(IReadOnlyDictionary<MonitorSetId, ushort> monitorSetsSubscription);
    }
}
