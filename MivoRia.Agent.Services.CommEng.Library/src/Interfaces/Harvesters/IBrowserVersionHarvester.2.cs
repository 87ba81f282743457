/*
 * Exposes the most recent browser data the harvester holds.
 */
using MivoRia.Agent.Services.CommEng.Library.Internal.Entities;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.Harvesters;

internal interface IBrowserVersionHarvester
{
    BrowserData MostRecentBrowserData { get; }
}
