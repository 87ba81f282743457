/*
 * Identifies one router host by id, with its country id, an optional state id and an optional city
 * id. It is readable and writable through two interfaces over the same properties.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederRouterHostDataContract : IFeederRouterHostDataContract, IFeederRouterHostDataContractMutable
    {
        public int? CityId { get; set; }

        int? IFeederRouterHostDataContract.CityId => CityId;

        int? IFeederRouterHostDataContractMutable.CityId { get => CityId; set => CityId = value; }

        /// <summary>
        /// A non-nullable byte, so the country cannot be absent, defaults to 0 and holds 0 to 255.
        /// StateId and CityId use null to mean absent.
        /// </summary>
        public byte CountryId { get; set; }

        byte IFeederRouterHostDataContract.CountryId => CountryId;

        byte IFeederRouterHostDataContractMutable.CountryId { get => CountryId; set => CountryId = value; }

        public int Id { get; set; }

        int IFeederRouterHostDataContract.Id => Id;

        int IFeederRouterHostDataContractMutable.Id { get => Id; set => Id = value; }

        public short? StateId { get; set; }

        short? IFeederRouterHostDataContract.StateId => StateId;

        short? IFeederRouterHostDataContractMutable.StateId { get => StateId; set => StateId = value; }
    }
}
