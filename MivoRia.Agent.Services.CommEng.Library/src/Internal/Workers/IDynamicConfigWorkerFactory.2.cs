namespace MivoRia.Agent.Services.CommEng.Library.Internal.Workers
{
    /// <summary>
    /// Factory interface for <see cref="IDynamicConfigWorker"/> objects.
    /// </summary>
    internal interface IDynamicConfigWorkerFactory
    {
        /// <summary>
        /// Create a new <see cref="IDynamicConfigWorker"/> object.
        /// </summary>
        /// <returns>The created <see cref="IDynamicConfigWorker"/> object.</returns>
        IDynamicConfigWorker Create();
    }
}
