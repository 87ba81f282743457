namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the bgp rpki status options that can be attributed to a bgp rpki.
/// </summary>
public enum AvailableBgpRpkiStatus : byte
{
/// <summary>
/// Not found
/// </summary>
NotFound = 0,

/// <summary>
/// Valid
/// </summary>
Valid = 1,

/// <summary>
/// Invalid
/// </summary>
Invalid = 2,
        // members the BackEndDataObjects code (022/084) uses
        Unknown = 3
    }
}
