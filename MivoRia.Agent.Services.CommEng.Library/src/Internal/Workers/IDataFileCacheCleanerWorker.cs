namespace MivoRia.Agent.Services.CommEng.Library.Internal.Workers
{
    /// <summary>
    /// Defines a worker that periodically cleans and purges old and/or unused data file cache to free up disk space.
    /// </summary>
    internal interface IDataFileCacheCleanerWorker : IWorker
    {
        /// <summary>
        /// Starts the worker.
        /// </summary>
        void Start();
    }
}
