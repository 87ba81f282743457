/*
 * Independent single-bit states for a partition replica set, bits 0 to 4; for example Paused plus
 * InMaintenance combine to 0x14 (20).
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailablePartitionReplicaSetFlags
    {
        Default = 0,
        PullApiUsage = 0x00000001,
        InTransition = 0x00000002,
        Paused = 0x00000004,
        TransitionFinalizing = 0x00000008,
        InMaintenance = 0x00000010,
    }
}
