/*
 * Lists test update outcomes; Completed at zero is the unset default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableWptTestUpdateCode
    {
        Completed = 0,
        Cancelled = 1,
        Error = 2
    }
}
