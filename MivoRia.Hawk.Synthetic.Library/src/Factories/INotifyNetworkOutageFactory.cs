/*
 * Factory contract that returns an outage notifier offering Notify as well as both outage events.
 */
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;

namespace MivoRia.Hawk.Synthetic.Library.Factories
{
    public interface INotifyNetworkOutageFactory
    {
        INotifyNetworkOutage2 Create();
    }
}
