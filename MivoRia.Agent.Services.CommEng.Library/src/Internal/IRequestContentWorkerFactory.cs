namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// Defines a factory used to create IRequestContentWorker implementations that perform direct requests to servers.
    /// </summary>
    internal interface IRequestContentWorkerFactory
    {
        /// <summary>
        /// Creates an implementation of the IRequestContentWorker interface.
        /// </summary>
        /// <returns>The newly created IRequestContentWorker object.</returns>
        IRequestContentWorker CreateWorker();
    }
}
