/*
 * Describes one synthetic monitor set: id, name, group number, jobs per core, a bit mask of
 * monitor types, set flags, an active flag, a change date and a version. The class implements a
 * read-only and a mutable interface explicitly, and every interface member forwards to the
 * matching public auto-property. All three access paths therefore read and write the same values.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederSyntheticMonitorSet : IFeederSyntheticMonitorSet, IFeederSyntheticMonitorSetMutable
    {
        public DateTime ChangeDate { get; set; }

        DateTime IFeederSyntheticMonitorSet.ChangeDate => ChangeDate;

        DateTime IFeederSyntheticMonitorSetMutable.ChangeDate { get => ChangeDate; set => ChangeDate = value; }

        public AvailableSyntheticMonitorSetFlags Flags { get; set; }

        AvailableSyntheticMonitorSetFlags IFeederSyntheticMonitorSet.Flags => Flags;

        AvailableSyntheticMonitorSetFlags IFeederSyntheticMonitorSetMutable.Flags { get => Flags; set => Flags = value; }

        /// <summary>
        /// GroupNumber and JobsPerCore are sbyte, so their values range from -128 to 127. Nothing
        /// here rejects zero or negative values.
        /// </summary>
        public sbyte GroupNumber { get; set; }

        sbyte IFeederSyntheticMonitorSet.GroupNumber => GroupNumber;

        sbyte IFeederSyntheticMonitorSetMutable.GroupNumber { get => GroupNumber; set => GroupNumber = value; }

        public int Id { get; set; }

        int IFeederSyntheticMonitorSet.Id => Id;

        int IFeederSyntheticMonitorSetMutable.Id { get => Id; set => Id = value; }

        public bool IsActive { get; set; }

        bool IFeederSyntheticMonitorSet.IsActive => IsActive;

        bool IFeederSyntheticMonitorSetMutable.IsActive { get => IsActive; set => IsActive = value; }

        public sbyte JobsPerCore { get; set; }

        sbyte IFeederSyntheticMonitorSet.JobsPerCore => JobsPerCore;

        sbyte IFeederSyntheticMonitorSetMutable.JobsPerCore { get => JobsPerCore; set => JobsPerCore = value; }

        /// <summary>
        /// A long gives 64 bit positions. This class assigns no meaning to any of them; it only
        /// stores and returns the mask as given.
        /// </summary>
        public long MonitorTypeBitFlags { get; set; }

        long IFeederSyntheticMonitorSet.MonitorTypeBitFlags => MonitorTypeBitFlags;

        long IFeederSyntheticMonitorSetMutable.MonitorTypeBitFlags { get => MonitorTypeBitFlags; set => MonitorTypeBitFlags = value; }

        public string Name { get; set; }

        string IFeederSyntheticMonitorSet.Name => Name;

        string IFeederSyntheticMonitorSetMutable.Name { get => Name; set => Name = value; }

        public byte Version { get; set; }
        byte IFeederSyntheticMonitorSet.Version => Version;

        byte IFeederSyntheticMonitorSetMutable.Version { get => Version; set => Version = value; }
    }
}
