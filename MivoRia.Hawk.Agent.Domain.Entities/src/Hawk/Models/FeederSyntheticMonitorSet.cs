/*
 * Describes a set of synthetic monitors: id, name, active flag, group number, jobs per core, an
 * enum flags value, a raw 64-bit monitor type value and a change date. Each value lives in one
 * public auto-property. Explicit members give a read-only view and a mutable view over that same
 * storage. No value is checked or derived here, so ranges and combinations are only what callers
 * supply.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    using System;

    using Interfaces;

    using Enumerations;

    /// <summary>
    ///     Represents the <see cref="IFeederSyntheticMonitorSet" /> in a concrete class model.
    /// </summary>
    /// <inheritdoc cref="IFeederSyntheticMonitorSet" />
    /// <inheritdoc cref="IFeederSyntheticMonitorSetMutable" />
    /// <seealso cref="IFeederSyntheticMonitorSet" />
    /// <seealso cref="IFeederSyntheticMonitorSetMutable" />
    internal class FeederSyntheticMonitorSet : IFeederSyntheticMonitorSet, IFeederSyntheticMonitorSetMutable
    {
        #region Implementation of IFeederSyntheticMonitorSet

        /// <inheritdoc />
        DateTime IFeederSyntheticMonitorSet.ChangeDate => this.ChangeDate;

        /// <inheritdoc />
        DateTime IFeederSyntheticMonitorSetMutable.ChangeDate
        {
            get => this.ChangeDate;
            set => this.ChangeDate = value;
        }

        /// <inheritdoc />
        AvailableSyntheticMonitorSetFlags IFeederSyntheticMonitorSet.Flags => this.Flags;

        /// <inheritdoc />
        AvailableSyntheticMonitorSetFlags IFeederSyntheticMonitorSetMutable.Flags
        {
            get => this.Flags;
            set => this.Flags = value;
        }

        /// <inheritdoc />
        sbyte IFeederSyntheticMonitorSet.GroupNumber => this.GroupNumber;

        /// <inheritdoc />
        sbyte IFeederSyntheticMonitorSetMutable.GroupNumber
        {
            get => this.GroupNumber;
            set => this.GroupNumber = value;
        }

        /// <inheritdoc />
        int IFeederSyntheticMonitorSet.Id => this.Id;

        /// <inheritdoc />
        int IFeederSyntheticMonitorSetMutable.Id
        {
            get => this.Id;
            set => this.Id = value;
        }

        /// <inheritdoc />
        bool IFeederSyntheticMonitorSet.IsActive => this.IsActive;

        /// <inheritdoc />
        bool IFeederSyntheticMonitorSetMutable.IsActive
        {
            get => this.IsActive;
            set => this.IsActive = value;
        }

        /// <inheritdoc />
        sbyte IFeederSyntheticMonitorSet.JobsPerCore => this.JobsPerCore;

        /// <inheritdoc />
        sbyte IFeederSyntheticMonitorSetMutable.JobsPerCore
        {
            get => this.JobsPerCore;
            set => this.JobsPerCore = value;
        }

        /// <inheritdoc />
        long IFeederSyntheticMonitorSet.MonitorTypeBitFlags => this.MonitorTypeBitFlags;

        /// <inheritdoc />
        long IFeederSyntheticMonitorSetMutable.MonitorTypeBitFlags
        {
            get => this.MonitorTypeBitFlags;
            set => this.MonitorTypeBitFlags = value;
        }

        /// <inheritdoc />
        string IFeederSyntheticMonitorSet.Name => this.Name;

        /// <inheritdoc />
        string IFeederSyntheticMonitorSetMutable.Name
        {
            get => this.Name;
            set => this.Name = value;
        }

        #endregion

        #region Implementation of IFeederSyntheticMonitorSet for auto-gen

        /// <summary>
        /// If never assigned, this is DateTime.MinValue.
        /// </summary>
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Any value of the enum's underlying type can be stored, including combinations or numbers
        /// with no named member, because C# enums are not checked on assignment.
        /// </summary>
        public AvailableSyntheticMonitorSetFlags Flags { get; set; }

        /// <summary>
        /// GroupNumber and JobsPerCore are sbyte, holding -128 to 127. Negative values are
        /// accepted, and an int of 200 cast in unchecked code becomes -56.
        /// </summary>
        public sbyte GroupNumber { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// False by default, so an instance is inactive until set.
        /// </summary>
        public bool IsActive { get; set; }

        public sbyte JobsPerCore { get; set; }

        /// <summary>
        /// Kept as a long rather than an enum, so all 64 bits are available and none is interpreted
        /// or validated here.
        /// </summary>
        public long MonitorTypeBitFlags { get; set; }

        public string Name { get; set; }

        #endregion Implementation of IFeederSyntheticMonitorSet for auto-gen
        #region Implementation of IFeederSyntheticMonitorSetMutable for auto-gen
        #endregion Implementation of IFeederSyntheticMonitorSetMutable for auto-gen
    }
}
