using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng
{
    /// <summary>
    /// Factory interface for creating ISubscribeToTestsMessage instances.
    /// </summary>
    public interface ISubscribeToTestsMessageFactory
    {
        /// <summary>
        /// Creates a new ISubscribeToTestsMessage instance with the specified member field values.
        /// </summary>
        /// <param name="monitorSetsSubscription">
        /// The set of test monitor sets and their corresponding per-batch test request quantities.
        /// </param>
        /// <returns>
        /// A new ISubscribeToTestsMessage instance.
        /// </returns>
        ISubscribeToTestsMessage Create(IReadOnlyDictionary<MonitorSetId, ushort> monitorSetsSubscription);
    }
}
