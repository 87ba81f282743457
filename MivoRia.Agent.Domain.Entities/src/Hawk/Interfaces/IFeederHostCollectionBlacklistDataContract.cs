/*
 * Exposes a get-only host blacklist entry: a name, a regex pattern with nullable flags, and a
 * substitute name string.
 */
using System;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederHostCollectionBlacklistDataContract
    {
        DateTime ChangeDate { get; }
        int Id { get; }
        string Name { get; }
        AvailableRegexFlag? RegexFlags { get; }
        string RegexPattern { get; }
        string SubstituteName { get; }
    }
}
