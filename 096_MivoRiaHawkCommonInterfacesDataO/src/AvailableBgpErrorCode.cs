/*
 * Byte-sized BGP connection errors numbered 0–6 in declaration order, with Unknown pinned at 255.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableBgpErrorCode : byte
    {
        None,
        InvalidUrl,
        UnresolvedHost,
        ConnectionFailure,
        CommandTimeOut,
        ConnectionTimeout,
        AuthenticationFailure,
        Unknown = 255
    }
}
