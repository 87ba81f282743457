/*
 * Population kinds Synthetic 0, Bgp 1 and RouteViewRAI 2, in declaration order.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableSyntheticPopulationType
    {
        Synthetic,
        Bgp,
        RouteViewRAI,
    }
}
