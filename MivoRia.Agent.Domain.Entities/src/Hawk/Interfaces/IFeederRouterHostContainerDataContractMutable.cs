/*
 * Settable twin of the router host container, swapping each read-only dictionary and list for
 * IDictionary and IList so entries can be added or removed in place.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederRouterHostContainerDataContractMutable
    {
        IDictionary<string, int> DictionaryHostToRouterHostId { get; set; }
        IList<IIpRangeRouterHostIndexDataContract> ListRouterHostIpRanges { get; set; }
        IList<IFeederRouterHostPatternDataContract> ListRouterHostPatterns { get; set; }
        IList<IFeederRouterHostDataContract> ListRouterHosts { get; set; }
        DateTime MaxChangeDate { get; set; }
    }
}
