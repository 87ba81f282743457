/*
 * One global variable: a key and string value, create and change times in UTC, an id, a machine
 * id, a synthetic population id and an instantaneous flag.
 */
using System;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IGlobalVariableDataContract
    {
        DateTime ChangeDateUtc { get; }
        DateTime CreateDateUtc { get; }
        /// <summary>
        /// Long here, while every other Id property in these contracts is int.
        /// </summary>
        long Id { get; }
        bool IsInstantaneous { get; }
        string KeyName { get; }
        int MachineId { get; }
        short SyntheticPopulationId { get; }
        string Value { get; }
    }

    public interface IGlobalVariableDataContractMutable
    {
        DateTime ChangeDateUtc { get; set; }
        DateTime CreateDateUtc { get; set; }
        long Id { get; set; }
        bool IsInstantaneous { get; set; }
        string KeyName { get; set; }
        int MachineId { get; set; }
        short SyntheticPopulationId { get; set; }
        string Value { get; set; }
    }
}
