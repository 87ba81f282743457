/*
 * Kinds of synthetic network. Any at 6 follows the concrete kinds, and Backbone is zero.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableSyntheticNetworkType
    {
        Backbone = 0,
        LastMile = 1,
        Wireless = 2,
        Private = 3,
        Enterprise = 4,
        PublicCloud = 5,

        Any = 6
    }
}
