namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the bgp push status options that can be attributed to a bgp eventual push.
/// </summary>
public enum AvailableBgpPushStatus : byte
{
/// <summary>
/// Stored as a byte; FullStateOnly must stay 1 wherever the value is persisted or exchanged.
/// </summary>
Default = 0,
FullStateOnly = 1,
        // members the BackEndDataObjects code (022/084) uses
        OutlyingData = 2,
        ProvidingCompleteStateOnly = 3,
        Unknown = 4,
        WithdrawalMoreSpecificFromLessSpecific = 5
    }
}
