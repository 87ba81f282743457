namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the Content Types that can be assigned to a APM Custom Test Connected Data.
/// </summary>
public enum AvailableCustomTestContentType
{
/// <summary>
/// A ContentType that is a number that should not be summarized. i.e. 17 Load Failures.
/// </summary>
Number = 0,
/// <summary>
/// A ContentType that is a Counter that should be summarized. i.e. 17 Load Failures in 30 minutes = 2 / minute.
/// </summary>
Counter = 2,
/// <summary>
/// A ContentType whose value should be treated as a timing in seconds.
/// </summary>
Second = 4,
/// <summary>
/// A ContentType whose value should be treated as a timing in microseconds.
/// </summary>
MicroSecond = 5
}
}
