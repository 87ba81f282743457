/*
 * Exposes the most recent machine data the harvester holds.
 */
using MivoRia.Agent.Services.CommEng.Library.Internal.Entities;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.Harvesters;

internal interface IMachineMetricsHarvester
{
    MachineData MostRecentMachineData { get; }
}
