/*
 * Exposes a get-only record that ties an application version string, with its build, configuration
 * and application types, to an object that may be absent, since both ObjectId and ObjectTypeId are
 * nullable.
 */
using System;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederAssociatedApplicationVersion
    {
        AvailableApplicationBuildType ApplicationBuildTypeId { get; }
        AvailableApplicationConfigurationType ApplicationConfigurationTypeId { get; }
        AvailableApplicationType ApplicationTypeId { get; }
        string ApplicationVersion { get; }
        DateTime ChangeDate { get; }
        int Id { get; }
        bool IsActive { get; }
        long? ObjectId { get; }
        AvailableObjectType? ObjectTypeId { get; }
        byte Version { get; }
    }
}
