/*
 * Validates one global variable by bounding its numeric identifiers and capping the length of its
 * key and value text. The first violation is thrown as ArgumentOutOfRangeException.
 */
using System;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    /// <summary>
    /// Class to validate Global variable data contract entities.
    /// </summary>
    internal class GlobalVariableDataContractValidator : IValidator<IGlobalVariableDataContract>
    {
        #region - Public Methods -


        public void Validate(IGlobalVariableDataContract value)
        {
            if (value.Id != default(long) && value.Id < long.MinValue)
            {
                throw new ArgumentOutOfRangeException("Id < long.min");
            }
            if (value.Id > long.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Id > long.max");
            }
            // KeyName allows up to 32 characters and 33 throw; null passes because the lifted
            // comparison yields false.
            if ((value.KeyName ?? null)?.Length > 32)
            {
                throw new ArgumentOutOfRangeException("KeyName > 32");
            }
            if (value.MachineId != default(int) && value.MachineId < int.MinValue)
            {
                throw new ArgumentOutOfRangeException("MachineId < int.min");
            }
            if (value.MachineId != default(int) && value.MachineId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("MachineId > int.max");
            }
            // SyntheticPopulationId is bounded by the 16-bit range, and the zero guard applies to
            // the lower check only.
            if (value.SyntheticPopulationId != default(short) && value.SyntheticPopulationId < short.MinValue)
            {
                throw new ArgumentOutOfRangeException("SyntheticPopulationId < short.min");
            }
            if (value.SyntheticPopulationId > short.MaxValue)
            {
                throw new ArgumentOutOfRangeException("SyntheticPopulationId > short.max");
            }
            // This is checked last, so a Value over 1024 characters is reported only when every
            // earlier field passed; 1024 passes and 1025 throws.
            if ((value.Value ?? null)?.Length > 1024)
            {
                throw new ArgumentOutOfRangeException("Value > 1024");
            }
        }


        #endregion
    }

}
