/*
 * Byte-sized severities with explicit values, from Unknown at 0 up to Critical at 4.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableOutageSeverity : byte
    {
        Unknown = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        Critical = 4,
    }
}
