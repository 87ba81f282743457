/*
 * Declares a global variable record in two forms. The read-only contract extends ISerializable.
 * The settable twin has the same members but no base interface. Neither form carries serialization
 * attributes, although the attribute namespace is imported.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System;

    using MivoRia.Agent.Foundation.Container.Attributes;
    using MivoRia.Agent.Foundation.Object.Interfaces;

    public interface IGlobalVariableDataContract : ISerializable
    {
        DateTime? ChangeDateUtc { get; }

        DateTime? CreateDateUtc { get; }

        long Id { get; }

        bool IsInstantaneous { get; }

        string KeyName { get; }

        int? MachineId { get; }

        short? SyntheticPopulationId { get; }

        string Value { get; }
    }

    public interface IGlobalVariableDataContractMutable
    {
        DateTime? ChangeDateUtc { get; set; }

        DateTime? CreateDateUtc { get; set; }

        long Id { get; set; }

        bool IsInstantaneous { get; set; }

        string KeyName { get; set; }

        int? MachineId { get; set; }

        short? SyntheticPopulationId { get; set; }

        string Value { get; set; }
    }
}
