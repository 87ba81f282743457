namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the Connection Bandwidth options that can be assigned to a test or location.
/// </summary>
public enum AvailableConnectionType
{
/// <summary>
/// None is 0; Fios at 5 is the highest number.
/// </summary>
None = 0,
Modem = 1,
Dsl = 2,
T1 = 3,
T3 = 4,
Fios = 5
}
}
