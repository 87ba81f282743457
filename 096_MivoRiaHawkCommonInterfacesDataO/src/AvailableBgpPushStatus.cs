/*
 * Byte-sized push mode; Default is 0, so an unset value reads as Default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableBgpPushStatus : byte
    {
        Default,
        FullStateOnly,
    }
}
