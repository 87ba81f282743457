/*
 * Byte-sized service categories: None is 0, then InternetNetworkProvider through
 * StackMapCustomService take 1–6 in order.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableInternetServiceCategory : byte
    {
        None = 0,
        InternetNetworkProvider = 1,
        WebApps,
        InfrastructureProvider,
        WebService,
        BusinessServices,
        StackMapCustomService,
    }
}
