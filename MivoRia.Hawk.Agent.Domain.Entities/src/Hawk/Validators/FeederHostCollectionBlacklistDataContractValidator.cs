/*
 * Checks a host collection blacklist entry. Id must be within int bounds, RegexFlags within 0 to
 * 31, and Name, RegexPattern and SubstituteName within their character limits, with null counted
 * as 0. Validation stops at the first ArgumentOutOfRangeException.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    using System;
    using Domain.Entities.Hawk.Interfaces;

    internal class FeederHostCollectionBlacklistDataContractValidator : IValidator<IFeederHostCollectionBlacklistDataContract>
    {
        public void Validate(IFeederHostCollectionBlacklistDataContract value)
        {
            // No lower limit of 1 applies to this Id, so 0 passes.
            if (value.Id != 0 && value.Id < int.MinValue)
                throw new ArgumentOutOfRangeException("Id < int.min");

            if (value.Id != 0 && value.Id > int.MaxValue)
                throw new ArgumentOutOfRangeException("Id > int.max");

            if ((value.Name?.Length ?? 0) > 128)
                throw new ArgumentOutOfRangeException("Name > 128");

            if ((int)value.RegexFlags != 0 && (int)value.RegexFlags < 0)
                throw new ArgumentOutOfRangeException("RegexFlags < 0");

            if ((int)value.RegexFlags > 31)
                throw new ArgumentOutOfRangeException("RegexFlags > 31");

            // The pattern limit here is 64 characters, much tighter than the 1024 allowed for
            // content zone rule patterns.
            if ((value.RegexPattern?.Length ?? 0) > 64)
                throw new ArgumentOutOfRangeException("RegexPattern > 64");

            if ((value.SubstituteName?.Length ?? 0) > 64)
                throw new ArgumentOutOfRangeException("SubstituteName > 64");
        }
    }
}
