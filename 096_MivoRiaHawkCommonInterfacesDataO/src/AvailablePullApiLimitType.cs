/*
 * Rate-limit window units numbered 1 to 4; an uninitialised 0 matches no member.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePullApiLimitType
    {
        Second = 1,
        Minute = 2,
        Hour = 3,
        Day = 4,
    }
}
