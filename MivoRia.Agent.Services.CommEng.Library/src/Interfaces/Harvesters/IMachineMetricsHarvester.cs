/*
 * Exposes the most recently harvested machine data snapshot to readers.
 */
using MivoRia.Agent.Services.CommEng.Library.Internal.Entities;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.Harvesters;

internal interface IMachineMetricsHarvester
{
    MachineData MostRecentMachineData { get; }
}
