/*
 * Tracks one network change at a time. BeginTransaction claims it by setting a new GUID change id
 * when none is set, and EndTransaction or Clear releases it, disposes the timer and drops the next
 * and last configurations. Only the change id is guarded by the lock. The configuration and timer
 * properties are plain properties.
 */
using System.Timers;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class NetworkTransactionSharedState
    {
        private object _transactionLock = new object();
        private string _changeId;

        public string ChangeId
        {
            get
            {
                lock (_transactionLock)
                {
                    return _changeId;
                }
            }
            set
            {
                lock (_transactionLock)
                {
                    _changeId = value;
                }
            }
        }

        public NetworkConfig NextNetworkConfig { get; set; }

        public NetworkConfig LastNetworkConfig { get; set; }

        public Timer TransactionTimer { get; set; }

        /// <summary>
        /// Returns true only to a caller that finds no active change id. The check and the set
        /// happen under one lock, so two concurrent callers cannot both succeed, and a later call
        /// before Clear returns false and keeps the existing id.
        /// </summary>
        public bool BeginTransaction()
        {
            var result = false;

            lock (_transactionLock)
            {
                if (_changeId == null)
                {
                    _changeId = System.Guid.NewGuid().ToString();
                    result = true;
                }
            }

            return result;
        }

        public void EndTransaction()
        {
            Clear();
        }

        public void Clear()
        {
            // Goes through the property, so the reset takes the same lock as BeginTransaction.
            ChangeId = null;
            if (TransactionTimer != null) 
            { 
                TransactionTimer.Dispose();
                TransactionTimer = null; 
            }

            NextNetworkConfig = null;
            LastNetworkConfig = null;
        }
    }
}
