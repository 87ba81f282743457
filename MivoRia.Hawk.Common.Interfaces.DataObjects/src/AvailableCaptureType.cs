namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the capture options that can be attributed to a test.
/// </summary>
public enum AvailableCaptureType
{
/// <summary>
/// Never is 0, so a missing capture setting means nothing is captured; the values climb with how
/// much gets captured, up to Always at 3.
/// </summary>
Never = 0,

/// <summary>
/// Captures waterfalls, screenshots and videos when the test fails as well as the 
/// immediate test before and after for context.
/// </summary>
OnTestFailure = 1,

/// <summary>
/// Captures waterfalls, screenshots and videos when the test fails as well as the 
/// immediate test before and after for context as well as tries to capture data before and after 
/// a bad content condition on a retry.
/// </summary>
OnContentFailure = 2,

/// <summary>
/// Captures waterfalls, screenshots and videos for every test run.
/// </summary>
Always = 3
}
}
