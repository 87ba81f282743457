/*
 * Pull API limit periods numbered Second = 1 to Day = 4; 0 has no name.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePullApiLimitType
    {
        Second = 1,
        Minute,
        Hour,
        Day
    }
}
