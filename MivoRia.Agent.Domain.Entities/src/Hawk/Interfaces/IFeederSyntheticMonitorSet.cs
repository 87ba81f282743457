/*
 * Exposes a get-only synthetic monitor set: a name, a set of flags, a long monitor-type bit field,
 * and a signed-byte group number and jobs-per-core count.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederSyntheticMonitorSet
    {
        DateTime ChangeDate { get; }
        AvailableSyntheticMonitorSetFlags Flags { get; }
        sbyte GroupNumber { get; }
        int Id { get; }
        bool IsActive { get; }
        sbyte JobsPerCore { get; }
        long MonitorTypeBitFlags { get; }
        string Name { get; }
        byte Version { get; }
    }
}
