/*
 * Holds one record that ties an application's type, build, configuration and version string to an
 * object, identified by an object id and object type, along with an active flag and a change date.
 * Each value lives in a single public auto-property. Two interfaces are implemented explicitly
 * over those same properties: one exposes getters only, the other getters and setters. No copy is
 * kept, so a value written through the mutable interface or the class itself shows up at once
 * through the read-only interface.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using System;
using System.Net.Http.Headers;
using System.Runtime.InteropServices.ComTypes;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederAssociatedApplicationVersion : IFeederAssociatedApplicationVersion, IFeederAssociatedApplicationVersionMutable
    {
        /// <summary>
        /// Explicit implementations can be reached only through a reference typed as that
        /// interface. Each pair forwards to the same public property, so both views stay in step.
        /// </summary>
        AvailableApplicationBuildType IFeederAssociatedApplicationVersion.ApplicationBuildTypeId => this.ApplicationBuildTypeId;
        AvailableApplicationBuildType IFeederAssociatedApplicationVersionMutable.ApplicationBuildTypeId { get => this.ApplicationBuildTypeId; set => this.ApplicationBuildTypeId = value; }
        AvailableApplicationConfigurationType IFeederAssociatedApplicationVersion.ApplicationConfigurationTypeId => this.ApplicationConfigurationTypeId;
        AvailableApplicationConfigurationType IFeederAssociatedApplicationVersionMutable.ApplicationConfigurationTypeId { get => this.ApplicationConfigurationTypeId; set => this.ApplicationConfigurationTypeId = value; }
        AvailableApplicationType IFeederAssociatedApplicationVersion.ApplicationTypeId => this.ApplicationTypeId;
        AvailableApplicationType IFeederAssociatedApplicationVersionMutable.ApplicationTypeId { get => this.ApplicationTypeId; set => this.ApplicationTypeId = value; }
        string IFeederAssociatedApplicationVersion.ApplicationVersion => this.ApplicationVersion;
        string IFeederAssociatedApplicationVersionMutable.ApplicationVersion { get => this.ApplicationVersion; set => this.ApplicationVersion = value; }
        DateTime IFeederAssociatedApplicationVersion.ChangeDate => this.ChangeDate;
        DateTime IFeederAssociatedApplicationVersionMutable.ChangeDate { get => this.ChangeDate; set => this.ChangeDate = value; }
        int IFeederAssociatedApplicationVersion.Id => this.Id;
        int IFeederAssociatedApplicationVersionMutable.Id { get => this.Id; set => this.Id = value; }
        bool IFeederAssociatedApplicationVersion.IsActive => this.IsActive;
        bool IFeederAssociatedApplicationVersionMutable.IsActive { get => this.IsActive; set => this.IsActive = value; }
        long IFeederAssociatedApplicationVersion.ObjectId => this.ObjectId;
        long IFeederAssociatedApplicationVersionMutable.ObjectId { get => this.ObjectId; set => this.ObjectId = value; }
        AvailableObjectType IFeederAssociatedApplicationVersion.ObjectTypeId => this.ObjectTypeId;
        AvailableObjectType IFeederAssociatedApplicationVersionMutable.ObjectTypeId { get => this.ObjectTypeId; set => this.ObjectTypeId = value; }


        /// <summary>
        /// Nothing here initializes these properties. A new instance therefore starts with its enum
        /// values at zero, ApplicationVersion null, ChangeDate at DateTime.MinValue, Id and
        /// ObjectId at zero, and IsActive false.
        /// </summary>
        public AvailableApplicationBuildType ApplicationBuildTypeId { get; set; }
        public AvailableApplicationConfigurationType ApplicationConfigurationTypeId { get; set; }
        public AvailableApplicationType ApplicationTypeId { get; set; }
        /// <summary>
        /// Stored as given, with no parsing or format check, so any string, including empty or
        /// null, is accepted.
        /// </summary>
        public string ApplicationVersion { get; set; }
        public DateTime ChangeDate { get; set; }
        public int Id { get; set; }
        public bool IsActive { get; set; }
        public long ObjectId { get; set; }
        public AvailableObjectType ObjectTypeId { get; set; }
    }
}
