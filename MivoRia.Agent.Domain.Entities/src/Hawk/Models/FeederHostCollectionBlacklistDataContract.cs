/*
 * Carries one blacklist entry: an id, a change date, a name with an optional substitute name, and
 * a regex pattern with optional flags. It is readable through a read-only interface and writable
 * through a mutable one. Each interface member forwards to the same public auto-property, so the
 * two views never hold separate copies.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederHostCollectionBlacklistDataContract : IFeederHostCollectionBlacklistDataContract, IFeederHostCollectionBlacklistDataContractMutable
    {
        /// <summary>
        /// A non-nullable DateTime, so an entry that is never assigned a change date reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ChangeDate { get; set; }

        DateTime IFeederHostCollectionBlacklistDataContract.ChangeDate => ChangeDate;

        DateTime IFeederHostCollectionBlacklistDataContractMutable.ChangeDate { get => ChangeDate; set => ChangeDate = value; }

        public int Id { get; set; }

        int IFeederHostCollectionBlacklistDataContract.Id => Id;

        int IFeederHostCollectionBlacklistDataContractMutable.Id { get => Id; set => Id = value; }

        public string? Name { get; set; }

        string? IFeederHostCollectionBlacklistDataContract.Name => Name;

        string? IFeederHostCollectionBlacklistDataContractMutable.Name { get => Name; set => Name = value; }

        /// <summary>
        /// Nullable, so null here is distinct from any defined flag value, including zero. Readers
        /// must handle the case where no flags were supplied.
        /// </summary>
        public AvailableRegexFlag? RegexFlags { get; set; }

        AvailableRegexFlag? IFeederHostCollectionBlacklistDataContract.RegexFlags => RegexFlags;

        AvailableRegexFlag? IFeederHostCollectionBlacklistDataContractMutable.RegexFlags { get => RegexFlags; set => RegexFlags = value; }

        public string? RegexPattern { get; set; }

        string? IFeederHostCollectionBlacklistDataContract.RegexPattern => RegexPattern;

        string? IFeederHostCollectionBlacklistDataContractMutable.RegexPattern { get => RegexPattern; set => RegexPattern = value; }

        public string? SubstituteName { get; set; }

        string? IFeederHostCollectionBlacklistDataContract.SubstituteName => SubstituteName;

        string? IFeederHostCollectionBlacklistDataContractMutable.SubstituteName { get => SubstituteName; set => SubstituteName = value; }
    }
}
