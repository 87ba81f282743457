namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the test configuration flag options that can be attributed to a bgp push test.
/// </summary>
[System.Flags]
public enum AvailableBgpPushTestDataFlags
{
/// <summary>
/// A flags enum whose only bit is ForceFullState; new options need new powers of two.
/// </summary>
None = 0,
ForceFullState = 1
}
}
