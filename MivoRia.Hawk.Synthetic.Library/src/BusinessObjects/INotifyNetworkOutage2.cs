/*
 * Extends the outage notification contract with a parameterless Notify method.
 */
namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    public interface INotifyNetworkOutage2 : INotifyNetworkOutage
    {
        void Notify();
    }
}
