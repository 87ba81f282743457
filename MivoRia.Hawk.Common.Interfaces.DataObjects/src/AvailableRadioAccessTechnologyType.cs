/*
 * Network technology kinds numbered None = 0 through LTE = 13 in declaration order, with Unknown
 * at 2 rather than 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableRadioAccessTechnologyType
    {
        None,
        Wifi,
        Unknown,
        GPRS,
        Edge,
        WCDMA,
        HSDPA,
        HSUPA,
        CDMA1x,
        CDMAEVDORev0,
        CDMAEVDORevA,
        CDMAEVDORevB,
        HRPD,
        LTE,
    }
}
