/*
 * Exposes a get-only set of router host lookups: a dictionary from host string to router host id,
 * IP range and pattern lists, the router host records, and the latest change date.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederRouterHostContainerDataContract
    {
        IReadOnlyDictionary<string, int> DictionaryHostToRouterHostId { get; }
        IReadOnlyList<IIpRangeRouterHostIndexDataContract> ListRouterHostIpRanges { get; }
        IReadOnlyList<IFeederRouterHostPatternDataContract> ListRouterHostPatterns { get; }
        IReadOnlyList<IFeederRouterHostDataContract> ListRouterHosts { get; }
        DateTime MaxChangeDate { get; }
    }
}
