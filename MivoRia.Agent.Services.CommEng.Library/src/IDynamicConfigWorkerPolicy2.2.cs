/*
 * Extends the dynamic config worker policy with the name of a cache file.
 */
using MivoRia.Agent.Services.CommEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.CommEng.Library;

internal interface IDynamicConfigWorkerPolicy2 : IDynamicConfigWorkerPolicy
{
    string CacheFileName { get; }
}
