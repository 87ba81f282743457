/*
 * Bounds a file reference. The checksum, file name, file type and reference name are limited by
 * length, with null counted as 0, and both DivisionId and Id must be 1 through int.MaxValue. The
 * first failure throws ArgumentOutOfRangeException.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    using System;
    using Domain.Entities.Hawk.Interfaces;

    internal class FeederFileReferenceValidator : IValidator<IFeederFileReference>
    {
        public void Validate(IFeederFileReference value)
        {
            if ((value.Checksum?.Length ?? 0) > 32)
                throw new ArgumentOutOfRangeException("Checksum > 32");

            // A DivisionId of 0 fails here, unlike in the division global-variable validator,
            // where 0 passes.
            if (value.DivisionId < 1)
                throw new ArgumentOutOfRangeException("DivisionId < 1");

            if (value.DivisionId > int.MaxValue)
                throw new ArgumentOutOfRangeException("DivisionId > int.max");

            // A 255-character file name passes; 256 throws.
            if ((value.FileName?.Length ?? 0) > 255)
                throw new ArgumentOutOfRangeException("FileName > byte.max");

            if ((value.FileType?.Length ?? 0) > 32)
                throw new ArgumentOutOfRangeException("FileType > 32");

            if (value.Id < 1)
                throw new ArgumentOutOfRangeException("Id < 1");

            if (value.Id > int.MaxValue)
                throw new ArgumentOutOfRangeException("Id > int.max");

            if ((value.ReferenceName?.Length ?? 0) > 128)
                throw new ArgumentOutOfRangeException("ReferenceName > 128");
        }
    }
}
