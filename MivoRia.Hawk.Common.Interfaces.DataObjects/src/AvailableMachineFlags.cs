using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Advanced flags for testpoint machines.
    /// </summary>
    [Flags]
    public enum AvailableMachineFlags
    {
        /// <summary>
        /// Default flag.
        /// </summary>
        None=0,

        /// <summary>
        /// Paused flag, used for optimizations (e.g. processing only live data/applied
        /// at the testpoint agent when paused for a period of time).
        /// </summary>
        Paused=1,

        /// <summary>
        /// Allow this node to apply restricted cloud data.
        /// </summary>
        AllowCloudRestrictedData=2,
        // members the BackEndDataObjects code (022/084) uses
        AuthorizedSecureProcessing = 4
    }
}
