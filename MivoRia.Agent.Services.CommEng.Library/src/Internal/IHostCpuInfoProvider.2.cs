/*
 * Returns the host processor count as a nullable int, so callers must handle a null result.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal interface IHostCpuInfoProvider
{
    int? GetTotalHostProcessorCount();
}
