/*
 * Checks one synthetic monitor set field by field in a fixed order, throwing
 * ArgumentOutOfRangeException at the first value outside its range. A set that returns normally
 * has passed every check.
 */
using System;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    /// <summary>
    /// Class to validate Feeder synthetic monitor set entities.
    /// </summary>
    internal class FeederSyntheticMonitorSetValidator : IValidator<IFeederSyntheticMonitorSet>
    {
        #region - Public Methods -


        public void Validate(IFeederSyntheticMonitorSet value)
        {
            // Flags is compared as its integer value, so anything above 3, meaning any bit beyond
            // the two lowest, is rejected; for example 2 | 1 = 3 passes and 4 throws.
            if ((int)value.Flags != default(int) && (int)value.Flags < 0)
            {
                throw new ArgumentOutOfRangeException("Flags < 0");
            }
            if ((int)value.Flags > 3)
            {
                throw new ArgumentOutOfRangeException("Flags > 3");
            }
            // GroupNumber must lie in 0 to 10; -1 throws here and 11 in the check below.
            if (value.GroupNumber != default(sbyte) && value.GroupNumber < 0)
            {
                throw new ArgumentOutOfRangeException("GroupNumber < 0");
            }
            if (value.GroupNumber > 10)
            {
                throw new ArgumentOutOfRangeException("GroupNumber > 10");
            }
            if (value.Id < int.MinValue)
            {
                throw new ArgumentOutOfRangeException("Id < int.min");
            }
            if (value.Id > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Id > int.max");
            }
            // The zero guard exempts an unset JobsPerCore from the minimum: 0 passes, -1 throws, 1
            // to 16 pass and 17 throws.
            if (value.JobsPerCore != default(sbyte) && value.JobsPerCore < 1)
            {
                throw new ArgumentOutOfRangeException("JobsPerCore < 1");
            }
            if (value.JobsPerCore > 16)
            {
                throw new ArgumentOutOfRangeException("JobsPerCore > 16");
            }
            if (value.MonitorTypeBitFlags != default(long) && value.MonitorTypeBitFlags < long.MinValue)
            {
                throw new ArgumentOutOfRangeException("MonitorTypeBitFlags < long.min");
            }
            if (value.MonitorTypeBitFlags > long.MaxValue)
            {
                throw new ArgumentOutOfRangeException("MonitorTypeBitFlags > long.max");
            }
            // A null Name passes because the lifted comparison is false; 128 characters pass and
            // 129 throw.
            if ((value.Name ?? null)?.Length > 128)
            {
                throw new ArgumentOutOfRangeException("Name > 128");
            }
        }


        #endregion
    }

}
