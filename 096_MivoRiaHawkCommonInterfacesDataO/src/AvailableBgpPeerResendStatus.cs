/*
 * Byte-sized choice between two full-state resend modes, valued 0 and 1.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableBgpPeerResendStatus : byte
    {
        FullStateSpecific,
        FullStateTotal,
    }
}
