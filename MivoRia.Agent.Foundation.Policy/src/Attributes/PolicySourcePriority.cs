namespace MivoRia.Agent.Foundation.Policy.Attributes
{
    /// <summary>
    /// Priority in ascending order
    /// </summary>
    public enum PolicySourcePriority
    {
        /// <summary>
        /// Lower values sit nearer the top of the chain; First is applied before every numbered
        /// priority.
        /// </summary>
        First = 0,
        Priority10 = 10,
        Priority20 = 20,
        Priority30 = 30,
        Priority40 = 40,
        Priority50 = 50,
        Priority60 = 60,
        Priority70 = 70,
        Priority80 = 80,
        /// <summary>
        /// Lies between 80 and 90 so one source can go after the per-user source without
        /// renumbering the rest.
        /// </summary>
        Priority85 = 85,
        Priority90 = 90,
        /// <summary>
        /// Command-line arguments (EngTool) override every file and environment source.
        /// </summary>
        CommandLine = 95,
        Last = 100
    }
}
