/*
 * Holds one content zone rule: its rule type, id, rule flags, a regex pattern and optional regex
 * flags. A read-only interface and a mutable interface both forward to the public auto-properties,
 * so one value serves every view. The pattern string is stored as given; nothing here compiles or
 * checks it.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederContentZoneRuleDataContract
        : IFeederContentZoneRuleDataContract
        , IFeederContentZoneRuleDataContractMutable
    {
        /// <summary>
        /// Leaves RegexPattern and RegexFlags null, Id at 0, and ContentZoneRuleType and RuleFlags
        /// at their zero enum values.
        /// </summary>
        public FeederContentZoneRuleDataContract()
        {
        }

        public AvailableContentZoneRuleType ContentZoneRuleType { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Nullable, so a rule can carry no regex flags at all, unlike RuleFlags, which always
        /// holds an enum value and defaults to zero.
        /// </summary>
        public AvailableRegexFlag? RegexFlags { get; set; }
        public string RegexPattern { get; set; }
        public AvailableContentZoneRuleFlags RuleFlags { get; set; }

        AvailableContentZoneRuleType IFeederContentZoneRuleDataContract.ContentZoneRuleType => ContentZoneRuleType;
        AvailableContentZoneRuleType IFeederContentZoneRuleDataContractMutable.ContentZoneRuleType
        {
            get => ContentZoneRuleType;
            set => ContentZoneRuleType = value;
        }

        int IFeederContentZoneRuleDataContract.Id => Id;
        int IFeederContentZoneRuleDataContractMutable.Id
        {
            get => Id;
            set => Id = value;
        }

        AvailableRegexFlag? IFeederContentZoneRuleDataContract.RegexFlags => RegexFlags;
        AvailableRegexFlag? IFeederContentZoneRuleDataContractMutable.RegexFlags
        {
            get => RegexFlags;
            set => RegexFlags = value;
        }

        string IFeederContentZoneRuleDataContract.RegexPattern => RegexPattern;
        string IFeederContentZoneRuleDataContractMutable.RegexPattern
        {
            get => RegexPattern;
            set => RegexPattern = value;
        }

        AvailableContentZoneRuleFlags IFeederContentZoneRuleDataContract.RuleFlags => RuleFlags;
        AvailableContentZoneRuleFlags IFeederContentZoneRuleDataContractMutable.RuleFlags
        {
            get => RuleFlags;
            set => RuleFlags =  value;
        }
    }
}
