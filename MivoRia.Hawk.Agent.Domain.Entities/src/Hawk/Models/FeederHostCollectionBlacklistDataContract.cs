/*
 * Carries one blacklist entry: an id, a name, a regular-expression pattern with its flags, a
 * substitute name and a change date. Each value is stored once in a public auto-property and
 * exposed twice by explicit interface members, read-only for one interface and read-write for the
 * mutable one, so both views always agree. Nothing here compiles or tests the pattern; the class
 * only holds what it is given.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    using System;

    using Interfaces;

    using Enumerations;

    /// <inheritdoc cref="IFeederHostCollectionBlacklistDataContract" />
    /// <inheritdoc cref="IFeederHostCollectionBlacklistDataContractMutable" />
    /// <seealso cref="IFeederHostCollectionBlacklistDataContract" />
    /// <seealso cref="IFeederHostCollectionBlacklistDataContractMutable" />
    internal class FeederHostCollectionBlacklistDataContract : IFeederHostCollectionBlacklistDataContract, IFeederHostCollectionBlacklistDataContractMutable
    {
        #region Implementation of IFeederHostCollectionBlacklistDataContract

        /// <inheritdoc />
        DateTime IFeederHostCollectionBlacklistDataContract.ChangeDate => this.ChangeDate;

        /// <inheritdoc />
        DateTime IFeederHostCollectionBlacklistDataContractMutable.ChangeDate
        {
            get => this.ChangeDate;
            set => this.ChangeDate = value;
        }

        /// <inheritdoc />
        int IFeederHostCollectionBlacklistDataContract.Id => this.Id;

        /// <inheritdoc />
        int IFeederHostCollectionBlacklistDataContractMutable.Id
        {
            get => this.Id;
            set => this.Id = value;
        }

        /// <inheritdoc />
        string IFeederHostCollectionBlacklistDataContract.Name => this.Name;

        /// <inheritdoc />
        string IFeederHostCollectionBlacklistDataContractMutable.Name
        {
            get => this.Name;
            set => this.Name = value;
        }

        /// <inheritdoc />
        AvailableRegexFlag IFeederHostCollectionBlacklistDataContract.RegexFlags => this.RegexFlags;

        /// <inheritdoc />
        AvailableRegexFlag IFeederHostCollectionBlacklistDataContractMutable.RegexFlags
        {
            get => this.RegexFlags;
            set => this.RegexFlags = value;
        }

        /// <inheritdoc />
        string IFeederHostCollectionBlacklistDataContract.RegexPattern => this.RegexPattern;

        /// <inheritdoc />
        string IFeederHostCollectionBlacklistDataContractMutable.RegexPattern
        {
            get => this.RegexPattern;
            // Any string is accepted here, including null or text that is not valid
            // regular-expression syntax, because no check happens on assignment.
            set => this.RegexPattern = value;
        }

        /// <inheritdoc />
        string IFeederHostCollectionBlacklistDataContract.SubstituteName => this.SubstituteName;

        /// <inheritdoc />
        string IFeederHostCollectionBlacklistDataContractMutable.SubstituteName
        {
            get => this.SubstituteName;
            set => this.SubstituteName = value;
        }
        #endregion Implementation of IFeederHostCollectionBlacklistDataContract

        #region Implementation of IFeederHostCollectionBlacklistDataContract for auto-gen

        /// <summary>
        /// If never assigned, this is DateTime.MinValue.
        /// </summary>
        public DateTime ChangeDate { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Stored as the AvailableRegexFlag value it is given. C# does not check enum values, so a
        /// cast integer that matches no named member is kept unchanged.
        /// </summary>
        public AvailableRegexFlag RegexFlags { get; set; }

        public string RegexPattern { get; set; }

        /// <summary>
        /// Defaults to null like the other strings. It is held independently of Name and
        /// RegexPattern, with no rule linking them.
        /// </summary>
        public string SubstituteName { get; set; }

        #endregion Implementation of IFeederHostCollectionBlacklistDataContract for auto-gen
        #region Implementation of IFeederHostCollectionBlacklistDataContractMutable for auto-gen
        #endregion Implementation of IFeederHostCollectionBlacklistDataContractMutable for auto-gen
    }
}
