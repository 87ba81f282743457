/*
 * Accepts a label whose LabelKeyName is null or at most 128 characters; 129 characters throw
 * ArgumentOutOfRangeException.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    using System;
    using Domain.Entities.Hawk.Interfaces;

    internal class FeederLabelValidator : IValidator<IFeederLabel>
    {
        public void Validate(IFeederLabel value)
        {
            if ((value.LabelKeyName?.Length ?? 0) > 128)
                throw new ArgumentOutOfRangeException("LabelKeyName > 128");
        }
    }
}
