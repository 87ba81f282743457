/*
 * Caps the license, MAC address and machine name strings of a license request at 255 characters
 * each, checked in that order.
 */
using System;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    /// <summary>
    /// Class to validate Synthetic agent license request data entities.
    /// </summary>
    internal class SyntheticAgentLicenseRequestDataValidator : IValidator<ISyntheticAgentLicenseRequestData>
    {
        #region - Public Methods -


        public void Validate(ISyntheticAgentLicenseRequestData value)
        {
            // A null string passes, since the null-conditional gives a null length and the
            // comparison is then false; 256 characters throw.
            if ((value.License ?? null)?.Length > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("License > byte.max");
            }
            if ((value.MACAddress ?? null)?.Length > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("MACAddress > byte.max");
            }
            if ((value.MachineName ?? null)?.Length > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("MachineName > byte.max");
            }
        }


        #endregion
    }

}
