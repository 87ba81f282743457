/*
 * Contract that raises one event when a network outage is detected and another when the outage
 * back-off time expires.
 */
using System;

namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    public interface INotifyNetworkOutage
    {
        event EventHandler NetworkOutageBackoffTimeExpired;

        event EventHandler NetworkOutageDetected;
    }
}
