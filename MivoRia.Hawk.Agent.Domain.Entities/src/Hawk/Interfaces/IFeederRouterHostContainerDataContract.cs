/*
 * Bundles router host data: hosts, host patterns, IP ranges and a host-name-to-id map, plus a
 * MaxChangeDate, in read-only and settable forms.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederRouterHostContainerDataContract
    {
        /// <summary>
        /// Keyed by string, so lookups follow the comparer of the concrete dictionary; an ordinary
        /// Dictionary&lt;string, int&gt; compares keys case-sensitively.
        /// </summary>
        IReadOnlyDictionary<string, int> DictionaryHostToRouterHostId { get; }
        IReadOnlyList<IIpRangeRouterHostIndexDataContract> ListRouterHostIpRanges { get; }
        IReadOnlyList<IFeederRouterHostPatternDataContract> ListRouterHostPatterns { get; }
        IReadOnlyList<IFeederRouterHostDataContract> ListRouterHosts { get; }
        DateTime MaxChangeDate { get; }
    }

    public interface IFeederRouterHostContainerDataContractMutable
    {
        IDictionary<string, int> DictionaryHostToRouterHostId { get; set; }
        IList<IIpRangeRouterHostIndexDataContract> ListRouterHostIpRanges { get; set; }
        IList<IFeederRouterHostPatternDataContract> ListRouterHostPatterns { get; set; }
        IList<IFeederRouterHostDataContract> ListRouterHosts { get; set; }
        DateTime MaxChangeDate { get; set; }
    }
}
