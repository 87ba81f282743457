/*
 * Report subjects; the first three take 0 to 2, then values jump to 6 and to 20 through 23.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableReportOn
    {
        Test,
        HostCollection,
        ContentZone,
        ErrorList = 6,
        HostList = 20,
        SLA = 21,
        Overview = 22,
        SLAAllRuns = 23,
    }
}
