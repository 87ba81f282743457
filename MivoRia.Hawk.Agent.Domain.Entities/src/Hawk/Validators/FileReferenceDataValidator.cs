/*
 * Limits a file reference's Checksum to 64 characters and compares its DivisionId and Id against
 * int bounds, stopping at the first failure.
 */
using System;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    /// <summary>
    /// Class to validate File reference data entities.
    /// </summary>
    internal class FileReferenceDataValidator : IValidator<IFileReferenceData>
    {
        #region - Public Methods -


        public void Validate(IFileReferenceData value)
        {
            // This runs first, so an oversized Checksum is reported before any numeric field is
            // read; null passes and 65 characters throw.
            if ((value.Checksum ?? null)?.Length > 64)
            {
                throw new ArgumentOutOfRangeException("Checksum > 64");
            }
            // A zero value skips both comparisons, for DivisionId here and for Id below.
            if (value.DivisionId != default(int) && value.DivisionId < int.MinValue)
            {
                throw new ArgumentOutOfRangeException("DivisionId < int.min");
            }
            if (value.DivisionId != default(int) && value.DivisionId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("DivisionId > int.max");
            }
            if (value.Id != default(int) && value.Id < int.MinValue)
            {
                throw new ArgumentOutOfRangeException("Id < int.min");
            }
            if (value.Id != default(int) && value.Id > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Id > int.max");
            }
        }


        #endregion
    }

}
