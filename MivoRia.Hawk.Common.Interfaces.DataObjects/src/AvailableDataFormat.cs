namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the data formats that can be requested from a user or client side control.
/// </summary>
public enum AvailableDataFormat
{
/// <summary>
/// Starts at 1, so 0 is not a valid format.
/// </summary>
Json = 1,
Csv,
Tsv
}
}
