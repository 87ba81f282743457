/*
 * A named content zone tied to an object id and object type, holding a list of content-zone rules,
 * in read-only and settable forms.
 */
using System;
using System.Collections.Generic;

using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederContentZoneDataContract
    {
        DateTime ChangeDate { get; }
        int Id { get; }
        /// <summary>
        /// Rules are typed by the read-only rule interface even in the settable zone contract, so
        /// editing a rule needs a cast or a replacement object.
        /// </summary>
        IReadOnlyList<IFeederContentZoneRuleDataContract> ListRules { get; }
        string Name { get; }
        int ObjectId { get; }
        AvailableObjectType ObjectType { get; }
    }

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
