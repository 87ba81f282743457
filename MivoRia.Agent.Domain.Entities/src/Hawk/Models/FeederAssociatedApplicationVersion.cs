/*
 * Holds one application version record as a plain data object that is passed around under two
 * interface views. The read-only view exposes only getters, and the mutable view exposes getters
 * and setters. Every explicit interface member forwards to the matching public auto-property, so a
 * value set through the class or the mutable view reads back the same through all three. No member
 * validates or converts what it stores.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    /// <summary>
    /// Internal, so code outside this assembly reaches instances only through the two interfaces. A
    /// holder of the read-only view can still cast it back to the mutable view, because both are
    /// the same object.
    /// </summary>
    internal class FeederAssociatedApplicationVersion
        : IFeederAssociatedApplicationVersion
        , IFeederAssociatedApplicationVersionMutable
    {
        /// <summary>
        /// Leaves every property at its default: ApplicationVersion is null, Id and Version are 0,
        /// IsActive is false and ChangeDate is DateTime.MinValue. Each enum starts at its zero
        /// value, and ObjectId and ObjectTypeId start as null until a caller sets them.
        /// </summary>
        public FeederAssociatedApplicationVersion()
        {
        }

        public AvailableApplicationBuildType ApplicationBuildTypeId { get; set; }
        public AvailableApplicationConfigurationType ApplicationConfigurationTypeId { get; set; }
        public AvailableApplicationType ApplicationTypeId { get; set; }
        public string ApplicationVersion { get; set; }
        public DateTime ChangeDate { get; set; }
        public int Id { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// ObjectId and ObjectTypeId are nullable here, so a record may carry no object link at
        /// all, and readers of either view must handle null.
        /// </summary>
        public long? ObjectId { get; set; }
        public AvailableObjectType? ObjectTypeId { get; set; }
        /// <summary>
        /// A byte, so it holds 0 through 255; in an unchecked context an explicit cast of a larger
        /// int wraps, for example (byte)256 gives 0.
        /// </summary>
        public byte Version { get; set; }

        AvailableApplicationBuildType IFeederAssociatedApplicationVersion.ApplicationBuildTypeId => ApplicationBuildTypeId;

        /// <summary>
        /// Each mutable member reads and writes the public property rather than a field of its own,
        /// so the read-only and mutable views can never disagree on a value.
        /// </summary>
        AvailableApplicationBuildType IFeederAssociatedApplicationVersionMutable.ApplicationBuildTypeId
        {
            get => ApplicationBuildTypeId;
            set => ApplicationBuildTypeId = value;
        }

        AvailableApplicationConfigurationType IFeederAssociatedApplicationVersion.ApplicationConfigurationTypeId => ApplicationConfigurationTypeId;
        AvailableApplicationConfigurationType IFeederAssociatedApplicationVersionMutable.ApplicationConfigurationTypeId
        {
            get => ApplicationConfigurationTypeId;
            set => ApplicationConfigurationTypeId = value;
        }

        AvailableApplicationType IFeederAssociatedApplicationVersion.ApplicationTypeId => ApplicationTypeId;
        AvailableApplicationType IFeederAssociatedApplicationVersionMutable.ApplicationTypeId
        {
            get => ApplicationTypeId;
            set => ApplicationTypeId = value;
        }

        string IFeederAssociatedApplicationVersion.ApplicationVersion => ApplicationVersion;
        string IFeederAssociatedApplicationVersionMutable.ApplicationVersion
        {
            get => ApplicationVersion;
            set => ApplicationVersion = value;
        }

        DateTime IFeederAssociatedApplicationVersion.ChangeDate => ChangeDate;
        DateTime IFeederAssociatedApplicationVersionMutable.ChangeDate
        {
            get => ChangeDate;
            set => ChangeDate = value;
        }

        int IFeederAssociatedApplicationVersion.Id => Id;
        int IFeederAssociatedApplicationVersionMutable.Id
        {
            get => Id;
            set => Id = value;
        }

        bool IFeederAssociatedApplicationVersion.IsActive => IsActive;
        bool IFeederAssociatedApplicationVersionMutable.IsActive
        {
            get => IsActive;
            set => IsActive = value;
        }

        long? IFeederAssociatedApplicationVersion.ObjectId => ObjectId;
        long? IFeederAssociatedApplicationVersionMutable.ObjectId
        {
            get => ObjectId;
            set => ObjectId = value;
        }

        AvailableObjectType? IFeederAssociatedApplicationVersion.ObjectTypeId => ObjectTypeId;
        AvailableObjectType? IFeederAssociatedApplicationVersionMutable.ObjectTypeId
        {
            get => ObjectTypeId;
            set => ObjectTypeId = value;
        }

        byte IFeederAssociatedApplicationVersion.Version => Version;
        byte IFeederAssociatedApplicationVersionMutable.Version
        {
            get => Version;
            set => Version = value;
        }
    }
}
