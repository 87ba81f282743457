namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the Continent options that can be attributed to a location.
/// </summary>
public enum AvailableContinent : byte 
{
/// <summary>
/// Stored as a byte; None 0 means no continent set.
/// </summary>
None = 0,
NorthAmerica = 1,
Europe = 2,
Asia = 3,
SouthAmerica = 4,
Africa = 5,
Oceania = 6, 
Antarctica = 7
}
}
