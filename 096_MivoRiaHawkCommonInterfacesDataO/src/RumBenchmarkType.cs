/*
 * Lists benchmark scopes; AllPages at zero is the unset default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum RumBenchmarkType
    {
        AllPages = 0,
        PageGroup = 1,
        Variation = 2,
        PageGroupAndVariation = 3,
    }
}
