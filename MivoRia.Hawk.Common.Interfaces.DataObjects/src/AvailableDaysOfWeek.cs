namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Stores the flags that can be attributed to a Days Of Week options
/// bit 0 represent's  Sunday
/// bit 1 represent's  Monday and et al. 
/// </summary>
[System.Flags]
public enum AvailableDaysOfWeek
{
/// <summary>
/// Bit n is day n counted from Sunday 0, matching DayOfWeek; weekdays Monday to Friday make 62.
/// </summary>
None = 0,
Sunday = 1,
Monday = 2,
Tuesday = 4,
Wednesday = 8,
Thursday = 16,
Friday = 32,
Saturday = 64
}
}
