/*
 * Bundles host-to-router-host lookup data: a dictionary of string keys to int ids, a list of IP
 * range entries with router host ids, a list of pattern entries, the router host records and a
 * maximum change date. Each collection is stored once under its mutable interface type. The
 * read-only interface casts that same object instead of copying it, so filling the container
 * through the mutable view changes what read-only consumers see. The supplied collection types
 * must also implement the matching read-only interfaces.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    using System;
    using System.Collections.Generic;

    using Interfaces;

    /// <inheritdoc cref="IFeederRouterHostContainerDataContract" />
    /// <inheritdoc cref="IFeederRouterHostContainerDataContractMutable" />
    /// <seealso cref="IFeederRouterHostContainerDataContract" />
    /// <seealso cref="IFeederRouterHostContainerDataContractMutable" />
    internal class FeederRouterHostContainerDataContract : IFeederRouterHostContainerDataContract, IFeederRouterHostContainerDataContractMutable
    {
        #region Implementation of IFeederRouterHostContainerDataContract

        /// <inheritdoc />
        IReadOnlyDictionary<string, int> IFeederRouterHostContainerDataContract.DictionaryHostToRouterHostId =>
            (IReadOnlyDictionary<string, int>) this.DictionaryHostToRouterHostId;

        /// <inheritdoc />
        IDictionary<string, int> IFeederRouterHostContainerDataContractMutable.DictionaryHostToRouterHostId
        {
            // Dictionary<string, int> passes the read-only cast above. An IDictionary
            // implementation that lacks IReadOnlyDictionary<string, int> makes the read-only
            // getter throw InvalidCastException, while null is returned as null.
            get => this.DictionaryHostToRouterHostId;
            set => this.DictionaryHostToRouterHostId = value;
        }

        /// <inheritdoc />
        IReadOnlyList<IIpRangeRouterHostIndexDataContract> IFeederRouterHostContainerDataContract.
            ListRouterHostIpRanges =>
            (IReadOnlyList<IIpRangeRouterHostIndexDataContract>) this.ListRouterHostIpRanges;

        /// <inheritdoc />
        IList<IIpRangeRouterHostIndexDataContract> IFeederRouterHostContainerDataContractMutable.
            ListRouterHostIpRanges
        {
            get => this.ListRouterHostIpRanges;
            // List<T> and arrays pass the cast to IReadOnlyList used by the read-only getter, and
            // the same rule holds for the other two lists.
            set => this.ListRouterHostIpRanges = value;
        }

        /// <inheritdoc />
        IReadOnlyList<IFeederRouterHostPatternDataContract> IFeederRouterHostContainerDataContract.
            ListRouterHostPatterns =>
            (IReadOnlyList<IFeederRouterHostPatternDataContract>) this.ListRouterHostPatterns;

        /// <inheritdoc />
        IList<IFeederRouterHostPatternDataContract> IFeederRouterHostContainerDataContractMutable.
            ListRouterHostPatterns
        {
            get => this.ListRouterHostPatterns;
            set => this.ListRouterHostPatterns = value;
        }

        /// <inheritdoc />
        IReadOnlyList<IFeederRouterHostDataContract> IFeederRouterHostContainerDataContract.ListRouterHosts =>
            (IReadOnlyList<IFeederRouterHostDataContract>) this.ListRouterHosts;

        /// <inheritdoc />
        IList<IFeederRouterHostDataContract> IFeederRouterHostContainerDataContractMutable.ListRouterHosts
        {
            get => this.ListRouterHosts;
            set => this.ListRouterHosts = value;
        }

        /// <inheritdoc />
        DateTime IFeederRouterHostContainerDataContract.MaxChangeDate => this.MaxChangeDate;

        /// <inheritdoc />
        DateTime IFeederRouterHostContainerDataContractMutable.MaxChangeDate
        {
            get => this.MaxChangeDate;
            // Stored as assigned. Nothing here derives it from the collections or updates it when
            // they change.
            set => this.MaxChangeDate = value;
        }

        #endregion Implementation of IFeederRouterHostContainerDataContract

        #region Implementation of IFeederRouterHostContainerDataContract for auto-gen

        /// <summary>
        /// All four collections are null until assigned, so a reader of a fresh instance sees null
        /// rather than empty collections.
        /// </summary>
        public IDictionary<string, int> DictionaryHostToRouterHostId { get; set; }

        public IList<IIpRangeRouterHostIndexDataContract> ListRouterHostIpRanges { get; set; }

        public IList<IFeederRouterHostPatternDataContract> ListRouterHostPatterns { get; set; }

        public IList<IFeederRouterHostDataContract> ListRouterHosts { get; set; }

        public DateTime MaxChangeDate { get; set; }

        #endregion Implementation of IFeederRouterHostContainerDataContract for auto-gen

        #region Implementation of IFeederRouterHostContainerDataContractMutable for auto-gen

        #endregion Implementation of IFeederRouterHostContainerDataContractMutable for auto-gen
    }
}
