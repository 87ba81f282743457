/*
 * Bundles router host data: the list of router hosts, a dictionary from host string to router host
 * id, lists of IP ranges and host patterns, and a MaxChangeDate value. Each collection is exposed
 * to readers as a read-only type and to writers as a mutable type, and both views reach the same
 * stored objects.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederRouterHostContainerDataContract : IFeederRouterHostContainerDataContract, IFeederRouterHostContainerDataContractMutable
    {
        /// <summary>
        /// The dictionary is cast to IReadOnlyDictionary, not copied. A Dictionary&lt;string,
        /// int&gt; passes, but a type that implements only IDictionary makes the read-only getter
        /// throw InvalidCastException. Key comparison, including case, follows whatever comparer
        /// the assigned dictionary was built with.
        /// </summary>
        public IDictionary<string, int> DictionaryHostToRouterHostId { get; set; }

        IReadOnlyDictionary<string, int> IFeederRouterHostContainerDataContract.DictionaryHostToRouterHostId => (IReadOnlyDictionary<string, int>)DictionaryHostToRouterHostId;

        IDictionary<string, int> IFeederRouterHostContainerDataContractMutable.DictionaryHostToRouterHostId { get => DictionaryHostToRouterHostId; set => DictionaryHostToRouterHostId = value; }

        /// <summary>
        /// The three lists follow the same rule. They are handed out through a cast, so they must
        /// implement IReadOnlyList&lt;T&gt;, and a null list stays null through either view.
        /// </summary>
        public IList<IIpRangeRouterHostIndexDataContract> ListRouterHostIpRanges { get; set; }

        IReadOnlyList<IIpRangeRouterHostIndexDataContract> IFeederRouterHostContainerDataContract.ListRouterHostIpRanges => (IReadOnlyList<IIpRangeRouterHostIndexDataContract>)ListRouterHostIpRanges;

        IList<IIpRangeRouterHostIndexDataContract> IFeederRouterHostContainerDataContractMutable.ListRouterHostIpRanges { get => ListRouterHostIpRanges; set => ListRouterHostIpRanges = value; }

        public IList<IFeederRouterHostPatternDataContract> ListRouterHostPatterns { get; set; }

        IReadOnlyList<IFeederRouterHostPatternDataContract> IFeederRouterHostContainerDataContract.ListRouterHostPatterns => (IReadOnlyList<IFeederRouterHostPatternDataContract>)ListRouterHostPatterns;

        IList<IFeederRouterHostPatternDataContract> IFeederRouterHostContainerDataContractMutable.ListRouterHostPatterns { get => ListRouterHostPatterns; set => ListRouterHostPatterns = value; }

        public IList<IFeederRouterHostDataContract> ListRouterHosts { get; set; }

        IReadOnlyList<IFeederRouterHostDataContract> IFeederRouterHostContainerDataContract.ListRouterHosts => (IReadOnlyList<IFeederRouterHostDataContract>)ListRouterHosts;

        IList<IFeederRouterHostDataContract> IFeederRouterHostContainerDataContractMutable.ListRouterHosts { get => ListRouterHosts; set => ListRouterHosts = value; }

        public DateTime MaxChangeDate { get; set; }

        DateTime IFeederRouterHostContainerDataContract.MaxChangeDate => MaxChangeDate;

        DateTime IFeederRouterHostContainerDataContractMutable.MaxChangeDate { get => MaxChangeDate; set => MaxChangeDate = value; }
    }
}
