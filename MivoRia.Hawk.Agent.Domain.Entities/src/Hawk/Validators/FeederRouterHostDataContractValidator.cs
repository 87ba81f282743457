/*
 * Checks the numeric fields of one router-host record against fixed bounds, throwing
 * ArgumentOutOfRangeException at the first field that fails.
 */
using System;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    /// <summary>
    /// Class to validate Feeder router host data contract entities.
    /// </summary>
    internal class FeederRouterHostDataContractValidator : IValidator<IFeederRouterHostDataContract>
    {
        #region - Public Methods -


        public void Validate(IFeederRouterHostDataContract value)
        {
            // Each paired check is skipped when the value is zero, so an unset CityId, Id or
            // StateId passes without comparison. The text given to the exception becomes its
            // parameter name, since that is what the single-string constructor takes.
            if (value.CityId != default(int) && value.CityId < int.MinValue)
            {
                throw new ArgumentOutOfRangeException("CityId < int.min");
            }
            if (value.CityId != default(int) && value.CityId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("CityId > int.max");
            }
            if (value.CountryId != default(byte) && value.CountryId < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException("CountryId < 0");
            }
            // Unlike the lower bound above, this upper check has no zero guard; a CountryId above
            // 255 throws.
            if (value.CountryId > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("CountryId > byte.max");
            }
            if (value.Id != default(int) && value.Id < int.MinValue)
            {
                throw new ArgumentOutOfRangeException("Id < int.min");
            }
            if (value.Id != default(int) && value.Id > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Id > int.max");
            }
            if (value.StateId != default(short) && value.StateId < short.MinValue)
            {
                throw new ArgumentOutOfRangeException("StateId < short.min");
            }
            // A StateId above 32767 throws; as with CountryId, this upper bound is tested even
            // when the value is zero.
            if (value.StateId > short.MaxValue)
            {
                throw new ArgumentOutOfRangeException("StateId > short.max");
            }
        }


        #endregion
    }

}
