namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the bgp peer resend status options that can be attributed to a bgp peer.
/// </summary>
public enum AvailableBgpPeerResendStatus : byte
{
/// <summary>
/// No explicit values, so FullStateSpecific is 0 and FullStateTotal is 1; inserting a member above
/// shifts the stored numbers.
/// </summary>
FullStateSpecific,
FullStateTotal,
        // members the BackEndDataObjects code (022/084) uses
        AckResend = 2,
        NeedsResend = 3,
        None = 4
    }
}
