/*
 * Range-checks a content zone rule: its rule type, Id, regex flags, pattern length and rule flags.
 * ArgumentOutOfRangeException is thrown at the first field that is out of range.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    using System;
    using Domain.Entities.Hawk.Interfaces;

    internal class FeederContentZoneRuleDataContractValidator : IValidator<IFeederContentZoneRuleDataContract>
    {
        public void Validate(IFeederContentZoneRuleDataContract value)
        {
            if ((int)value.ContentZoneRuleType != 0 && (int)value.ContentZoneRuleType < 0)
                throw new ArgumentOutOfRangeException("ContentZoneRuleType < 0");

            if ((int)value.ContentZoneRuleType > 4)
                throw new ArgumentOutOfRangeException("ContentZoneRuleType > 4");

            // No lower limit of 1 applies to this Id, so a rule with Id 0 passes.
            if (value.Id != 0 && value.Id < int.MinValue)
                throw new ArgumentOutOfRangeException("Id < int.min");

            if (value.Id != 0 && value.Id > int.MaxValue)
                throw new ArgumentOutOfRangeException("Id > int.max");

            // 31 is 2^5 − 1, so any combination of the lowest five flag bits passes, and 32
            // throws.
            if ((int)value.RegexFlags != 0 && (int)value.RegexFlags < 0)
                throw new ArgumentOutOfRangeException("RegexFlags < 0");

            if ((int)value.RegexFlags > 31)
                throw new ArgumentOutOfRangeException("RegexFlags > 31");

            // Patterns of up to 1024 characters pass; null counts as length 0.
            if ((value.RegexPattern?.Length ?? 0) > 1024)
                throw new ArgumentOutOfRangeException("RegexPattern > 1024");

            if ((int)value.RuleFlags != 0 && (int)value.RuleFlags < 0)
                throw new ArgumentOutOfRangeException("RuleFlags < 0");

            // RuleFlags accepts 0 to 3, the values that fit in the lowest two bits.
            if ((int)value.RuleFlags > 3)
                throw new ArgumentOutOfRangeException("RuleFlags > 3");
        }
    }
}
