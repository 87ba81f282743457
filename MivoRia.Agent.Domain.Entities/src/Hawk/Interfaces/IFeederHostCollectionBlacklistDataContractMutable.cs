/*
 * Settable twin of the host blacklist entry, keeping the name, the regex pattern, the nullable
 * regex flags and the substitute name string.
 */
using System;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederHostCollectionBlacklistDataContractMutable
    {
        DateTime ChangeDate { get; set; }
        int Id { get; set; }
        string Name { get; set; }
        AvailableRegexFlag? RegexFlags { get; set; }
        string RegexPattern { get; set; }
        string SubstituteName { get; set; }
    }
}
