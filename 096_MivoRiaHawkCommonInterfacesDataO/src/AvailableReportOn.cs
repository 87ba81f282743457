/*
 * Report subjects with gaps in their numbering: 0 to 2, then ErrorList at 6, then 20 to 22.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableReportOn
    {
        Test = 0,
        HostCollection = 1,
        ContentZone = 2,
        ErrorList = 6,
        HostList = 20,
        SLA = 21,
        Overview = 22,
    }
}
