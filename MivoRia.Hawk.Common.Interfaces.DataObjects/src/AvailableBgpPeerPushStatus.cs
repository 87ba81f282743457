namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the bgp peer push status options that can be attributed to a bgp peer.
/// </summary>
public enum AvailableBgpPeerPushStatus : byte
{
/// <summary>
/// Values run from 1 in the order Idle to Established, so code that compares states by number
/// relies on this order; None at 0 is the default for an unset peer.
/// </summary>
None = 0,
Idle = 1,
Connect = 2,
Active = 3,
OpenSent = 4,
OpenConfirm = 5,
Established = 6
}
}
