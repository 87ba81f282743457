/*
 * Holds one settable Enabled switch for subscription workers, starting true.
 */
using MivoRia.Agent.Services.CommEng.Library.Interfaces;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    internal class TestsSubscriptionWorkerGateway : ITestsSubscriptionWorkerGateway
    {
        public bool Enabled { get; set; } = true;
    }
}
