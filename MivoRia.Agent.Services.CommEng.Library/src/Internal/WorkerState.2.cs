namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// Enumerates the possible running states of a worker object.
    /// </summary>
    internal enum WorkerState
    {
        /// <summary>Indicates the worker is not running.</summary>
        NotRunning,

        /// <summary>Indicates the worker is starting.</summary>
        Starting,

        /// <summary>Indicates the worker is running.</summary>
        Running,

        /// <summary>Indicates the worker is paused.</summary>
        Paused,

        /// <summary>Indicates the worker is cancelled.</summary>
        Cancelled,

        /// <summary>Indicates the worker is completed.</summary>
        Completed
    }
}
