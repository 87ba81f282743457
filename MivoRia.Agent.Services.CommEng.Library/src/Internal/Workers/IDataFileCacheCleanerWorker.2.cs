namespace MivoRia.Agent.Services.CommEng.Library.Internal.Workers
{
    /// <summary>
    /// Garbage cleaner that deletes expired cached data files (Ex. Monitor Script Files, JS Lib Files)
    /// that were not updated in a recent amount of time that it was was thought to no longer be available.
    /// </summary>
    internal interface IDataFileCacheCleanerWorker : IWorker
    {
        /// <summary>
        /// Launches the data file cleanup
        /// </summary>
        void Start();
    }
}
