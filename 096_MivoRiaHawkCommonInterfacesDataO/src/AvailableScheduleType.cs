/*
 * Schedule kinds: Test 0 (the default), Maintenance 1, CustomReport 2 and Alert 3.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableScheduleType
    {
        Test = 0,
        Maintenance = 1,
        CustomReport = 2,
        Alert = 3,
    }
}
