namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// The states a worker can be in.
    /// </summary>
    internal enum WorkerState
    {
        /// <summary>
        /// The worker is not running.
        /// </summary>
        NotRunning = 0,

        /// <summary>
        /// The worker is starting.
        /// </summary>
        Starting = 1,

        /// <summary>
        /// The worker is running.
        /// </summary>
        Running = 2,

        /// <summary>
        /// The worker is paused.
        /// </summary>
        Paused = 3,

        /// <summary>
        /// The worker was cancelled.
        /// </summary>
        Cancelled = 4,

        /// <summary>
        /// The worker has completed.
        /// </summary>
        Completed = 5,
    }
}
