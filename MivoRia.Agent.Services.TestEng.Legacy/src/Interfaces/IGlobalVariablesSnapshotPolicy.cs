using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Legacy.Interfaces
{
    /// <summary>
    /// Settings controlling diagnostic snapshot logging for division global variables.
    /// </summary>
    [PolicyDescription("Settings controlling diagnostic snapshot logging for division global variables.")]
    public interface IGlobalVariablesSnapshotPolicy
    {
        /// <summary>
        /// If true, enables disk-backed diagnostic snapshots for division global variables.
        /// </summary>
        [PolicyDescription("If true, enables disk-backed diagnostic snapshots for division global variables.")]
        bool EnableSnapshotLogging { get; }

        /// <summary>
        /// Maximum retained size in megabytes for division global-variable snapshot files.
        /// </summary>
        [PolicyDescription("Maximum retained size in megabytes for division global-variable snapshot files.")]
        uint MaxRetentionMegaBytes { get; }

        /// <summary>
        /// Directory where compressed division global-variable snapshot files are written.
        /// </summary>
        [PolicyDescription("Directory where compressed division global-variable snapshot files are written.")]
        string Location { get; }
    }
}
