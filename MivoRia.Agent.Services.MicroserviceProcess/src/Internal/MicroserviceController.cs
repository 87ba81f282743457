/*
 * Tracks the microservice's lifecycle state and ties stopping or resetting to cancellation.
 * DoReset and DoStop set State and then cancel the shared token provider, while DoStart only sets
 * Running and does not renew the token. Policy updates go straight to the injected synchronizer.
 */
using System.Collections.Generic;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
    internal class MicroserviceController : IMicroserviceController
    {
        private CancellationTokenProvider _CancellationTokenProvider { get; set; }
        protected IPolicySynchronizer PolicySynchronizer { get; }

        public System.Threading.CancellationToken Token => _CancellationTokenProvider.Token;

        public MicroserviceStates State { get; set; }

        public void DoStart()
        {
            State = MicroserviceStates.Running;
        }

        public void DoReset()
        {
            State = MicroserviceStates.Reset;

            // Reset and stop both signal the same provider, so anything watching Token sees a
            // cancellation for either one.
            Cancel();
        }

        public void DoStop()
        {
            State = MicroserviceStates.Stopped;

            Cancel();
        }

		public void DoUpdatePolicies(IReadOnlyDictionary<string, string> policyEntries)
        {
            PolicySynchronizer.SynchronizePolicies(policyEntries);
        }

		public MicroserviceController(CancellationTokenProvider cancellationTokenProvider, IPolicySynchronizer policySynchronizer)
        {
            _CancellationTokenProvider = cancellationTokenProvider;
            PolicySynchronizer = policySynchronizer;
            // A new controller starts out Stopped until DoStart runs.
            State = MicroserviceStates.Stopped;
        }

		public void Cancel()
        {
            _CancellationTokenProvider.Cancel();
        }
    }
}
