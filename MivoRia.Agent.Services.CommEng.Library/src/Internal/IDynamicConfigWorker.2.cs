/*
 * A dynamic config worker that is started through Start.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal interface IDynamicConfigWorker : IWorker
{
    void Start();
}
