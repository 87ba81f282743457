/*
 * Report priority, where a lower number means a higher priority; High is the default.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableReportPriority
    {
        High = 0,
        Medium = 1,
        Low = 2
    }
}
