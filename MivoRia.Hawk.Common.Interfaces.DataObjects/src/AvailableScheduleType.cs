/*
 * Schedule kinds numbered Test = 0 through WptSaaS = 4 in declaration order.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableScheduleType
    {
        Test,
        Maintenance,
        CustomReport,
        Alert,
        WptSaaS,
    }
}
