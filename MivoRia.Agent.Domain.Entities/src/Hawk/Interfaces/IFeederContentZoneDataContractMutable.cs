/*
 * Settable twin of the content zone record; its rule list is an IList of the get-only rule
 * interface, so rules can be added or removed but not edited through it.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederContentZoneDataContractMutable
    {
        DateTime ChangeDate { get; set; }
        int Id { get; set; }
        IList<IFeederContentZoneRuleDataContract> ListRules { get; set; }
        string Name { get; set; }
        int ObjectId { get; set; }
        AvailableObjectType ObjectType { get; set; }
    }
}
