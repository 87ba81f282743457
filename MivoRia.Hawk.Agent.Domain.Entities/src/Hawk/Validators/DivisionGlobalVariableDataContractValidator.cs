/*
 * Checks a division's global-variable contract: DivisionId is compared against the int bounds,
 * then each entry of GlobalVariables is handed to the injected per-item validator. The first
 * failure, whether here or in an item, ends validation with an exception.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    using System;
    using Domain.Entities.Hawk.Interfaces;

    internal class DivisionGlobalVariableDataContractValidator : IValidator<IDivisionGlobalVariableDataContract>
    {
        /// <summary>
        /// Per-item validator supplied at construction; only the constructor assigns it.
        /// </summary>
        private IValidator<IGlobalVariableDataContract> _GlobalVariableDataContractValidator { get; set; }

        public DivisionGlobalVariableDataContractValidator(IValidator<IGlobalVariableDataContract> globalVariableDataContractValidator)
        {
            _GlobalVariableDataContractValidator = globalVariableDataContractValidator
                ?? throw new ArgumentNullException(nameof(globalVariableDataContractValidator));
        }

        #region IValidator<IDivisionGlobalVariableDataContract> Members

        public void Validate(IDivisionGlobalVariableDataContract value)
        {
            if (value.DivisionId != 0 && value.DivisionId < int.MinValue)
                throw new ArgumentOutOfRangeException("DivisionId < int.min");

            if (value.DivisionId != 0 && value.DivisionId > int.MaxValue)
                throw new ArgumentOutOfRangeException("DivisionId > int.max");

            if (value.GlobalVariables != null)
            {
                // A null GlobalVariables list is skipped. Items are checked in enumeration order,
                // and any exception from the inner validator propagates unchanged, so later items
                // are not examined.
                foreach (var item in value.GlobalVariables)
                    _GlobalVariableDataContractValidator.Validate(item);
            }
        }
        #endregion
    }
}
