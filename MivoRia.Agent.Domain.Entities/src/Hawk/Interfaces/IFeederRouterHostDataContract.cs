/*
 * Exposes a router host: an id, a byte country id, and nullable state and city ids.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederRouterHostDataContract
    {
        Nullable<int> CityId { get; }
        byte CountryId { get; }
        int Id { get; }
        Nullable<short> StateId { get; }
    }
}
