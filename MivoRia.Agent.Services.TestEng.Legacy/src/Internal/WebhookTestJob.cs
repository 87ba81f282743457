// TestEng's WebhookTestJob for the Legacy.Internal job pool of the same name, after the Hawk node's
// (MivoRia.Hawk.Synthetic.Library.WebhookTestJob); the pool it serves is TestEng's own.
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    internal class WebhookTestJob : MivoRia.Hawk.Synthetic.Library.BaseServerWebRequestJob
    {
        private WebhookTestQueueJobPool _webhookTestQueueJobPool = null;
        
        public WebhookTestJob() : base(AvailableSyntheticNodeTimeIntervalKey.MainWinHttp.ToString(), null)
        {
        }

        protected override void Initialize()
        {
            _webhookTestQueueJobPool = WebhookTestQueueJobPool.Instance;
            if (_webhookTestQueueJobPool == null)
                throw new InvalidOperationException("The '" + nameof(WebhookTestQueueJobPool) + "' has not been instantiated.");

            base.Initialize();
        }
        
        protected override bool HasMoreWebRequests()
        {
            return false;
        }
    }
}
