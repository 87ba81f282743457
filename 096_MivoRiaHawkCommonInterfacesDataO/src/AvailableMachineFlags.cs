/*
 * Machine state bits. Paused is bit 1, and None has no bits set.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    [Flags()]
    public enum AvailableMachineFlags {
        None = 0,
        Paused = 1
    }
}
