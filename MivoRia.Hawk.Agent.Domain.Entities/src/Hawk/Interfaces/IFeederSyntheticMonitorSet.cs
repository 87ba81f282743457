/*
 * A named monitor set with an active flag, flags, a group number, a jobs-per-core count and
 * monitor-type bits, in read-only and settable forms.
 */
using System;

using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederSyntheticMonitorSet
    {
        DateTime ChangeDate { get; }
        AvailableSyntheticMonitorSetFlags Flags { get; }
        /// <summary>
        /// GroupNumber and JobsPerCore are sbyte, so each ranges from -128 to 127.
        /// </summary>
        sbyte GroupNumber { get; }
        int Id { get; }
        bool IsActive { get; }
        sbyte JobsPerCore { get; }
        /// <summary>
        /// A raw long here, while IFeederAlertGroupItem uses the AvailableMonitorTypeFlags enum for
        /// a member of the same name.
        /// </summary>
        long MonitorTypeBitFlags { get; }
        string Name { get; }
    }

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
    }
}
