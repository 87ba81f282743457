/*
 * Validates a mini HAR log by bounding its ErrorCode and then running the injected entry validator
 * over each entry in order. The first entry that fails stops the loop, so later entries stay
 * unchecked.
 */
using System;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    /// <summary>
    /// Class to validate Mini HAR log entities.
    /// </summary>
    internal class MiniHarLogValidator : IValidator<IMiniHarLog>
    {
        #region - Private Properties -


        /// <summary>
        /// Set only by the constructor, which rejects null.
        /// </summary>
        private IValidator<IMiniHarEntry> _MiniHarEntryValidator { get; set; }


        #endregion

        #region - Public Methods -


        public void Validate(IMiniHarLog value)
        {
            // ErrorCode is checked before the entries, so a failure here is raised without
            // visiting any entry.
            if (value.ErrorCode != default(int) && value.ErrorCode < int.MinValue)
            {
                throw new ArgumentOutOfRangeException("ErrorCode < int.min");
            }
            if (value.ErrorCode != default(int) && value.ErrorCode > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("ErrorCode > int.max");
            }
            // A null entry list is accepted, while a null element inside the list is passed to the
            // entry validator as it is.
            if (value.ListEntries != null)
            {
                foreach (var item in value.ListEntries)
                {
                    _MiniHarEntryValidator
                        .Validate(item);
                }
            }
        }


        #endregion

        #region - Dependency Injection -


        public MiniHarLogValidator(IValidator<IMiniHarEntry> miniHarEntryValidator)
        {
            _MiniHarEntryValidator = miniHarEntryValidator ?? throw new ArgumentNullException(nameof(miniHarEntryValidator));
        }


        #endregion
    }

}
