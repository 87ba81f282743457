/*
 * Settable twin of the get-only associated application version record; the object id and object
 * type stay nullable, so each can be set to null independently.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederAssociatedApplicationVersionMutable
    {
        AvailableApplicationBuildType ApplicationBuildTypeId { get; set; }
        AvailableApplicationConfigurationType ApplicationConfigurationTypeId { get; set; }
        AvailableApplicationType ApplicationTypeId { get; set; }
        /// <summary>
        /// A string, separate from the byte Version member at the end.
        /// </summary>
        string ApplicationVersion { get; set; }
        DateTime ChangeDate { get; set; }
        int Id { get; set; }
        bool IsActive { get; set; }
        long? ObjectId { get; set; }
        AvailableObjectType? ObjectTypeId { get; set; }
        byte Version { get; set; }
    }
}
