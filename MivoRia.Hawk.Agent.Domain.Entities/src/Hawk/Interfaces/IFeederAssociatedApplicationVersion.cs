/*
 * An application version attached to an object by id and object type, with build, configuration
 * and application type codes, an active flag and a change date, in read-only and settable forms.
 */
using System;

using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederAssociatedApplicationVersion
    {
        AvailableApplicationBuildType ApplicationBuildTypeId { get; }
        AvailableApplicationConfigurationType ApplicationConfigurationTypeId { get; }
        AvailableApplicationType ApplicationTypeId { get; }
        /// <summary>
        /// Held as a string rather than a parsed version, so ordinal comparison would place "10.0"
        /// before "9.0".
        /// </summary>
        string ApplicationVersion { get; }
        DateTime ChangeDate { get; }
        int Id { get; }
        bool IsActive { get; }
        /// <summary>
        /// A long here, while IFeederContentZoneDataContract holds its ObjectId as int.
        /// </summary>
        long ObjectId { get; }
        AvailableObjectType ObjectTypeId { get; }
    }

    public interface IFeederAssociatedApplicationVersionMutable
    {
        AvailableApplicationBuildType ApplicationBuildTypeId { get; set; }
        AvailableApplicationConfigurationType ApplicationConfigurationTypeId { get; set; }
        AvailableApplicationType ApplicationTypeId { get; set; }
        string ApplicationVersion { get; set; }
        DateTime ChangeDate { get; set; }
        int Id { get; set; }
        bool IsActive { get; set; }
        long ObjectId { get; set; }
        AvailableObjectType ObjectTypeId { get; set; }
    }
}
