/*
 * Ranks report priority so that a lower number means higher priority, with High at 0.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableReportPriority : int
    {
        High = 0,

        Medium = 1,

        Low = 2
    }
}
