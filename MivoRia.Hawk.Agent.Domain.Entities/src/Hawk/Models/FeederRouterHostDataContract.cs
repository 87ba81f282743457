/*
 * Holds one router host record: its id plus city, state and country ids. Each value is stored once
 * and exposed read-only and read-write through the two interfaces.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    using Interfaces;

    /// <inheritdoc cref="IFeederRouterHostDataContract" />
    /// <inheritdoc cref="IFeederRouterHostDataContractMutable" />
    /// <seealso cref="IFeederRouterHostDataContract" />
    /// <seealso cref="IFeederRouterHostDataContractMutable" />
    internal class FeederRouterHostDataContract : IFeederRouterHostDataContract, IFeederRouterHostDataContractMutable
    {
        #region Implementation of IFeederRouterHostDataContract

        /// <inheritdoc />
        int IFeederRouterHostDataContract.CityId => this.CityId;

        /// <inheritdoc />
        int IFeederRouterHostDataContractMutable.CityId
        {
            get => this.CityId;
            set => this.CityId = value;
        }

        /// <inheritdoc />
        byte IFeederRouterHostDataContract.CountryId => this.CountryId;

        /// <inheritdoc />
        byte IFeederRouterHostDataContractMutable.CountryId
        {
            get => this.CountryId;
            set => this.CountryId = value;
        }

        /// <inheritdoc />
        int IFeederRouterHostDataContract.Id => this.Id;

        /// <inheritdoc />
        int IFeederRouterHostDataContractMutable.Id
        {
            get => this.Id;
            set => this.Id = value;
        }

        /// <inheritdoc />
        short IFeederRouterHostDataContract.StateId => this.StateId;

        /// <inheritdoc />
        short IFeederRouterHostDataContractMutable.StateId
        {
            get => this.StateId;
            set => this.StateId = value;
        }
        #endregion Implementation of IFeederRouterHostDataContract

        #region Implementation of IFeederRouterHostDataContract for auto-gen

        /// <summary>
        /// All ids default to 0 when not assigned. The class does not check that any of them refers
        /// to an existing record.
        /// </summary>
        public int CityId { get; set; }

        /// <summary>
        /// CountryId is a byte, so only 0 to 255 fit. A wider value cast in unchecked code wraps;
        /// for example, (byte)300 gives 44.
        /// </summary>
        public byte CountryId { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// StateId is a short with range -32768 to 32767, narrower than the int used for CityId and
        /// Id. Values converted from int must stay within that range.
        /// </summary>
        public short StateId { get; set; }

        #endregion Implementation of IFeederRouterHostDataContract for auto-gen
        #region Implementation of IFeederRouterHostDataContractMutable for auto-gen
        #endregion Implementation of IFeederRouterHostDataContractMutable for auto-gen
    }
}
