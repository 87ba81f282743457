/*
 * Byte-sized push status: None is 0, then the six BGP session states Idle through Established take
 * 1–6.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableBgpPeerPushStatus : byte
    {
        None,
        Idle,
        Connect,
        Active,
        OpenSent,
        OpenConfirm,
        Established,
    }
}
