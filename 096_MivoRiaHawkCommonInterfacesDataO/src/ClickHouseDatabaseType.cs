/*
 * Lists ClickHouse databases numbered one to six, so a zero value matches no member.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum ClickHouseDatabaseType
    {
        RumWeb=1,
        RumMobile=2,
        InternetPulse=3,
        Sonar=4,
        Tracing=5,      
        Synthetic=6
    }
}
