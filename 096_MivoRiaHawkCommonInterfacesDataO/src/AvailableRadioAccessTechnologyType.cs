/*
 * Radio access technology of a connection: None 0, Wifi 1, Unknown 2, then cellular technologies
 * numbered 3 to 13.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableRadioAccessTechnologyType
    {
        None = 0,
        Wifi = 1,
        Unknown = 2,

        GPRS = 3,
        Edge = 4,
        WCDMA = 5,
        HSDPA = 6,
        HSUPA = 7,
        CDMA1x = 8,
        CDMAEVDORev0 = 9,
        CDMAEVDORevA = 10,
        CDMAEVDORevB = 11,
        HRPD = 12,
        LTE = 13,
    }
}
