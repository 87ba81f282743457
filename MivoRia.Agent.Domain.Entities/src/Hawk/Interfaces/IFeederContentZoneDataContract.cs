/*
 * Exposes a get-only content zone: its name, the object and object type it belongs to, and the
 * list of rules it holds.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederContentZoneDataContract
    {
        DateTime ChangeDate { get; }
        int Id { get; }
        IReadOnlyList<IFeederContentZoneRuleDataContract> ListRules { get; }
        string Name { get; }
        int ObjectId { get; }
        AvailableObjectType ObjectType { get; }
    }
}
