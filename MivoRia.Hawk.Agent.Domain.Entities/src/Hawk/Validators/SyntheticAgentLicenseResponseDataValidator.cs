/*
 * Checks a license response: the hashed license text is capped at 255 characters, and both status
 * codes, read as integers, must fall in 0 to 255.
 */
using System;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    /// <summary>
    /// Class to validate Synthetic agent license response data entities.
    /// </summary>
    internal class SyntheticAgentLicenseResponseDataValidator : IValidator<ISyntheticAgentLicenseResponseData>
    {
        #region - Public Methods -


        public void Validate(ISyntheticAgentLicenseResponseData value)
        {
            if ((value.AcceptedLicenseDataHashed ?? null)?.Length > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("AcceptedLicenseDataHashed > byte.max");
            }
            // Casting to int lets the status be compared as a number: -1 throws here, 256 throws
            // in the next check, and 0 skips the lower check.
            if ((int)value.LicenseStatusCode != default(int) && (int)value.LicenseStatusCode < 0)
            {
                throw new ArgumentOutOfRangeException("LicenseStatusCode < 0");
            }
            if ((int)value.LicenseStatusCode > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("LicenseStatusCode > 255");
            }
            // The scheduler status has the same range and is checked only after the license fields
            // pass.
            if ((int)value.SchedulerStatusCode != default(int) && (int)value.SchedulerStatusCode < 0)
            {
                throw new ArgumentOutOfRangeException("SchedulerStatusCode < 0");
            }
            if ((int)value.SchedulerStatusCode > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("SchedulerStatusCode > 255");
            }
        }


        #endregion
    }

}
