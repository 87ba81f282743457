/*
 * A named regex entry with flags and a SubstituteName, plus id and change date, in read-only and
 * settable forms.
 */
using System;

using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederHostCollectionBlacklistDataContract
    {
        DateTime ChangeDate { get; }
        int Id { get; }
        string Name { get; }
        AvailableRegexFlag RegexFlags { get; }
        string RegexPattern { get; }
        /// <summary>
        /// Held beside the pattern; the contract itself performs no matching or substitution.
        /// </summary>
        string SubstituteName { get; }
    }

    public interface IFeederHostCollectionBlacklistDataContractMutable
    {
        DateTime ChangeDate { get; set; }
        int Id { get; set; }
        string Name { get; set; }
        AvailableRegexFlag RegexFlags { get; set; }
        string RegexPattern { get; set; }
        string SubstituteName { get; set; }
    }
}
