/*
 * Adds a cache file name to the dynamic config worker policy settings.
 */
using MivoRia.Agent.Services.CommEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.CommEng.Library;

internal interface IDynamicConfigWorkerPolicy2 : IDynamicConfigWorkerPolicy
{
    string CacheFileName { get; }
}
