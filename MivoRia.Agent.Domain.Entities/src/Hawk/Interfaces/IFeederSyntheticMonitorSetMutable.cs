/*
 * Settable twin of the synthetic monitor set; GroupNumber and JobsPerCore are sbyte, so each holds
 * −128 to 127, and MonitorTypeBitFlags is a raw long rather than an enumeration.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederSyntheticMonitorSetMutable
    {
        DateTime ChangeDate { get; set; }
        AvailableSyntheticMonitorSetFlags Flags { get; set; }
        sbyte GroupNumber { get; set; }
        int Id { get; set; }
        bool IsActive { get; set; }
        sbyte JobsPerCore { get; set; }
        long MonitorTypeBitFlags { get; set; }
        string Name { get; set; }
        byte Version { get; set; }
    }
}
