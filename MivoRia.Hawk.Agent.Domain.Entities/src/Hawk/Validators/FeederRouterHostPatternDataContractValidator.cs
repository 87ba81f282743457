/*
 * Limits a router-host pattern to at most 255 characters.
 */
using System;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    /// <summary>
    /// Class to validate Feeder router host pattern data contract entities.
    /// </summary>
    internal class FeederRouterHostPatternDataContractValidator : IValidator<IFeederRouterHostPatternDataContract>
    {
        #region - Public Methods -


        public void Validate(IFeederRouterHostPatternDataContract value)
        {
            // A null Pattern gives a null length, and comparing null with > is false, so null
            // passes; 255 characters pass, 256 throw.
            if ((value.Pattern ?? null)?.Length > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Pattern > byte.max");
            }
        }


        #endregion
    }

}
