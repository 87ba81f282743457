/*
 * Settable twin of the router host; state and city ids stay nullable, while the byte country id
 * always holds a value.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederRouterHostDataContractMutable
    {
        Nullable<int> CityId { get; set; }
        byte CountryId { get; set; }
        int Id { get; set; }
        Nullable<short> StateId { get; set; }
    }
}
