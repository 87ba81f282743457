/*
 * Holds one monitor set's execution capacity as a mutable value type.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects;

internal struct MonitorSetCapacityAttributes
{
    public int ExecutionCapacity { get; set; }
}
