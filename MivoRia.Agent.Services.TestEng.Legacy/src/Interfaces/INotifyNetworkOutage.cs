using System;

namespace MivoRia.Agent.Services.TestEng.Legacy.Interfaces
{
    /// <summary>
    /// Interface to notify about the global network outage like network is down or network is back.
    /// </summary>
    public interface INotifyNetworkOutage
    {
        /// <summary>
        /// An event that is fired when network outage is detected.
        /// </summary>
        event EventHandler NetworkOutageDetected;

        /// <summary>
        /// An event that is fired when network outage was detected and back off time is over.
        /// </summary>
        event EventHandler NetworkOutageBackoffTimeExpired;
    }

    /// <summary>
    /// Extends the outage notifier with a way to trigger notification directly; the factory always
    /// returns this richer type.
    /// </summary>
    public interface INotifyNetworkOutage2 : INotifyNetworkOutage
    {
        /// <summary>
        /// Raises the outage notification so subscribers to the inherited events are told of the
        /// outage.
        /// </summary>
        void Notify();
    }
}
