/*
 * Exposes the most recently harvested browser data snapshot to readers.
 */
using MivoRia.Agent.Services.CommEng.Library.Internal.Entities;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.Harvesters;

internal interface IBrowserVersionHarvester
{
    BrowserData MostRecentBrowserData { get; }
}
