/*
 * Wifi operating modes numbered 0 to 8; None is 0, so a default value reads as no mode rather than
 * as AdHoc.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableWifiModeType
    {
        None                 = 0,
        AdHoc                = 1,
        Infrastructure       = 2,
        Managed              = 3,
        Master               = 4,
        Repeater             = 5,
        Secondary            = 6,
        Monitor              = 7,
        Auto                 = 8,
    }
}
