namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// Factory interface for <see cref="IRequestContentWorker"/> objects.
    /// </summary>
    internal interface IRequestContentWorkerFactory
    {
        /// <summary>
        /// Creates a new <see cref="IRequestContentWorker"/> object.
        /// </summary>
        /// <returns>The newly created <see cref="IRequestContentWorker"/> object.</returns>
        IRequestContentWorker CreateWorker();
    }
}
