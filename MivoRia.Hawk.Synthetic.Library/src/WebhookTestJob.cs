/*
 * A queue job for webhook tests: it is built with the MainWinHttp time-interval key, needs the
 * webhook test pool singleton to exist before it can initialize, and reports no further web
 * requests.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// This is just a wrapper for the Webhook test job.
    /// </summary>
    public class WebhookTestJob : BaseServerWebRequestJob
    {
        private WebhookTestQueueJobPool _webhookTestQueueJobPool = null;
        
        public WebhookTestJob() : base(AvailableSyntheticNodeTimeIntervalKey.MainWinHttp.ToString(), null)
        {
        }

        #region Protected method overrides

        /// <summary>
        /// The pool is looked up before base.Initialize, so a job created before
        /// WebhookTestQueueJobPool.Init fails with InvalidOperationException before any base setup
        /// runs.
        /// </summary>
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
        #endregion Protected method overrides
    }
}
