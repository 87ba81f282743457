/*
 * Holds one content zone: its name, id, change date, the object it belongs to and its list of rule
 * contracts. A read-only interface and a mutable interface both forward to the public
 * auto-properties. The read-only view turns the rule list into an IReadOnlyList by a cast, not a
 * copy, so it stays the same list object the mutable view edits.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederContentZoneDataContract
        : IFeederContentZoneDataContract
        , IFeederContentZoneDataContractMutable
    {
        public FeederContentZoneDataContract()
        {            
        }

        public DateTime ChangeDate { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Starts as null after construction; a caller must assign a list before reading the rules
        /// through either view.
        /// </summary>
        public IList<IFeederContentZoneRuleDataContract> ListRules { get; set; }
        public string Name { get; set; }
        public int ObjectId { get; set; }
        public AvailableObjectType ObjectType { get; set; }

        DateTime IFeederContentZoneDataContract.ChangeDate => ChangeDate;
        DateTime IFeederContentZoneDataContractMutable.ChangeDate
        {
            get => ChangeDate;
            set => ChangeDate = value;
        }

        int IFeederContentZoneDataContract.Id => Id;
        int IFeederContentZoneDataContractMutable.Id
        {
            get => Id;
            set => Id = value;
        }

        /// <summary>
        /// A reference cast, so a null ListRules reads as null. A List&lt;T&gt; or an array passes
        /// the cast. A list type that does not implement IReadOnlyList throws InvalidCastException
        /// when this property is read. Because the cast returns the same object, later additions
        /// made through the mutable view show up here.
        /// </summary>
        IReadOnlyList<IFeederContentZoneRuleDataContract> IFeederContentZoneDataContract.ListRules => (IReadOnlyList<IFeederContentZoneRuleDataContract>)ListRules;
        IList<IFeederContentZoneRuleDataContract> IFeederContentZoneDataContractMutable.ListRules
        {
            get => ListRules;
            set => ListRules = value;
        }

        string IFeederContentZoneDataContract.Name => Name;
        string IFeederContentZoneDataContractMutable.Name
        {
            get => Name;
            set => Name = value;
        }

        int IFeederContentZoneDataContract.ObjectId => ObjectId;
        int IFeederContentZoneDataContractMutable.ObjectId
        {
            get => ObjectId;
            set => ObjectId = value;
        }

        AvailableObjectType IFeederContentZoneDataContract.ObjectType => ObjectType;
        AvailableObjectType IFeederContentZoneDataContractMutable.ObjectType
        {
            get => ObjectType;
            set => ObjectType = value;
        }
    }
}
