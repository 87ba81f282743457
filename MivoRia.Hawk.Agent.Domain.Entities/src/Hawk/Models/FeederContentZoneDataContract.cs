/*
 * Describes a named content zone for an object id and object type, holding its list of rules and a
 * change date. Public properties keep the state, and a read-only interface and a mutable interface
 * are implemented explicitly over them.
 */
using System;
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederContentZoneDataContract : IFeederContentZoneDataContract, IFeederContentZoneDataContractMutable
    {

        DateTime IFeederContentZoneDataContract.ChangeDate => this.ChangeDate;
        DateTime IFeederContentZoneDataContractMutable.ChangeDate { get => this.ChangeDate; set => this.ChangeDate = value; }
        int IFeederContentZoneDataContract.Id => this.Id;
        int IFeederContentZoneDataContractMutable.Id { get => this.Id; set => this.Id = value; }
        /// <summary>
        /// The explicit cast returns the same list object, not a copy, so rules added through the
        /// mutable view appear here too. It succeeds when the stored list also implements
        /// IReadOnlyList, as List&lt;T&gt; and arrays do. It throws InvalidCastException when the
        /// list does not, and yields null when ListRules is null.
        /// </summary>
        IReadOnlyList<IFeederContentZoneRuleDataContract> IFeederContentZoneDataContract.ListRules => ((IReadOnlyList<IFeederContentZoneRuleDataContract>)this.ListRules);
        IList<IFeederContentZoneRuleDataContract> IFeederContentZoneDataContractMutable.ListRules { get => this.ListRules; set => this.ListRules = value; }
        string IFeederContentZoneDataContract.Name => this.Name;
        string IFeederContentZoneDataContractMutable.Name { get => this.Name; set => this.Name = value; }
        int IFeederContentZoneDataContract.ObjectId => this.ObjectId;
        int IFeederContentZoneDataContractMutable.ObjectId { get => this.ObjectId; set => this.ObjectId = value; }
        AvailableObjectType IFeederContentZoneDataContract.ObjectType => this.ObjectType;
        AvailableObjectType IFeederContentZoneDataContractMutable.ObjectType { get => this.ObjectType; set => this.ObjectType = value; }


        public DateTime ChangeDate { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Starts as null, so a list must be assigned before rules are added through either view;
        /// adding to the null list throws NullReferenceException.
        /// </summary>
        public IList<IFeederContentZoneRuleDataContract> ListRules { get; set; }
        public string Name { get; set; }
        public int ObjectId { get; set; }
        public AvailableObjectType ObjectType { get; set; }
    }
}
