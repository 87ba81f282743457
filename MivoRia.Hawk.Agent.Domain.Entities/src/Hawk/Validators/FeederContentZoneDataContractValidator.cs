/*
 * Validates a content zone and, through the injected rule validator, each of its rules. Checks run
 * in source order: the Id bounds, then every rule in ListRules, then Name length, ObjectId and
 * ObjectType. A failing rule therefore throws before Name is examined.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    using System;
    using Domain.Entities.Hawk.Interfaces;

    internal class FeederContentZoneDataContractValidator : IValidator<IFeederContentZoneDataContract>
    {
        /// <summary>
        /// Rule validator supplied to the constructor, which rejects null with
        /// ArgumentNullException; nothing else in this class assigns it.
        /// </summary>
        private IValidator<IFeederContentZoneRuleDataContract> _FeederContentZoneRuleDataContractValidator { get; set; }

        public FeederContentZoneDataContractValidator(IValidator<IFeederContentZoneRuleDataContract> feederContentZoneRuleDataContractValidator)
        {
            _FeederContentZoneRuleDataContractValidator = feederContentZoneRuleDataContractValidator
                ?? throw new ArgumentNullException(nameof(feederContentZoneRuleDataContractValidator));
        }

        #region IValidator<IFeederContentZoneDataContract> Members

        public void Validate(IFeederContentZoneDataContract value)
        {
            if (value.Id != 0 && value.Id < int.MinValue)
                throw new ArgumentOutOfRangeException("Id < int.min");

            if (value.Id != 0 && value.Id > int.MaxValue)
                throw new ArgumentOutOfRangeException("Id > int.max");

            // A null ListRules is skipped rather than treated as an error. An exception from any
            // rule propagates out and ends validation of the zone.
            if (value.ListRules != null)
            {
                foreach (var item in value.ListRules)
                    _FeederContentZoneRuleDataContractValidator.Validate(item);
            }

            if ((value.Name?.Length ?? 0) > 64)
                throw new ArgumentOutOfRangeException("Name > 64");

            if (value.ObjectId != 0 && value.ObjectId < int.MinValue)
                throw new ArgumentOutOfRangeException("ObjectId < int.min");

            if (value.ObjectId != 0 && value.ObjectId > int.MaxValue)
                throw new ArgumentOutOfRangeException("ObjectId > int.max");

            // ObjectType accepts 0 through 160.
            if ((int)value.ObjectType != 0 && (int)value.ObjectType < 0)
                throw new ArgumentOutOfRangeException("ObjectType < 0");

            if ((int)value.ObjectType > 160)
                throw new ArgumentOutOfRangeException("ObjectType > 160");
        }
        #endregion
    }
}
