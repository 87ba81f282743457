namespace MivoRia.Agent.Services.CommEng.Library.Internal.Workers
{
    /// <summary>
    /// Defines a factory used to create IDynamicConfigWorker implementations.
    /// </summary>
    internal interface IDynamicConfigWorkerFactory
    {
        /// <summary>
        /// Creates an implementation of the IDynamicConfigWorker interface.
        /// </summary>
        /// <returns>The newly created IDynamicConfigWorker object.</returns>
        IDynamicConfigWorker Create();
    }
}
