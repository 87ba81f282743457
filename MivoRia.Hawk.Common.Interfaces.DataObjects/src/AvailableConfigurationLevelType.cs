namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Contains the options for configuration levels.
/// </summary>
public enum AvailableConfigurationLevelType
{
/// <summary>
/// Numbers are fixed and not ordered by level; they must not be renumbered to follow the hierarchy.
/// </summary>
Test = 32,
TestFolder = 30,
Product = 28,
Client = 17,
Division = 18,
System = 5 
}
}
