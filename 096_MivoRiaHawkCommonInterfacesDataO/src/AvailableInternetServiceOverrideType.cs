/*
 * Byte-sized override modes: None is 0, then Replace, Add and Subtract are 1–3.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableInternetServiceOverrideType : byte
    {
        None = 0,
        Replace,
        Add,
        Subtract,
    }
}
