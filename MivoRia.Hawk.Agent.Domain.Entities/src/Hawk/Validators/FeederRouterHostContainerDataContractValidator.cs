/*
 * Validates a container of router-host data by walking its three optional lists and passing each
 * element to the matching element validator supplied through the constructor. The lists are
 * checked in a fixed order: IP ranges, then patterns, then hosts. The first element validator that
 * throws ends the whole pass, so later lists are left unchecked. A null list is skipped, and an
 * empty list does nothing.
 */
using System;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    /// <summary>
    /// Class to validate Feeder router host container data contract entities.
    /// </summary>
    internal class FeederRouterHostContainerDataContractValidator : IValidator<IFeederRouterHostContainerDataContract>
    {
        #region - Private Properties -


        /// <summary>
        /// Element validator for the IP range entries; set once by the constructor and never null
        /// afterwards.
        /// </summary>
        private IValidator<IIpRangeRouterHostIndexDataContract> _IpRangeRouterHostIndexDataContractValidator { get; set; }

        private IValidator<IFeederRouterHostPatternDataContract> _FeederRouterHostPatternDataContractValidator { get; set; }

        private IValidator<IFeederRouterHostDataContract> _FeederRouterHostDataContractValidator { get; set; }


        #endregion

        #region - Public Methods -


        /// <summary>
        /// Returns normally when every element passes; otherwise the exception from the first
        /// failing element propagates. A null value throws on its first property read.
        /// </summary>
        public void Validate(IFeederRouterHostContainerDataContract value)
        {
            // A missing list is accepted, but a present list's elements are passed on as they are,
            // null ones included.
            if (value.ListRouterHostIpRanges != null)
            {
                foreach (var item in value.ListRouterHostIpRanges)
                {
                    _IpRangeRouterHostIndexDataContractValidator
                        .Validate(item);
                }
            }
            if (value.ListRouterHostPatterns != null)
            {
                foreach (var item in value.ListRouterHostPatterns)
                {
                    _FeederRouterHostPatternDataContractValidator
                        .Validate(item);
                }
            }
            if (value.ListRouterHosts != null)
            {
                foreach (var item in value.ListRouterHosts)
                {
                    _FeederRouterHostDataContractValidator
                        .Validate(item);
                }
            }
        }


        #endregion

        #region - Dependency Injection -


        /// <summary>
        /// Each dependency is checked for null up front so Validate never has to; a null argument
        /// throws ArgumentNullException naming that parameter.
        /// </summary>
        public FeederRouterHostContainerDataContractValidator(IValidator<IIpRangeRouterHostIndexDataContract> ipRangeRouterHostIndexDataContractValidator, IValidator<IFeederRouterHostPatternDataContract> feederRouterHostPatternDataContractValidator, IValidator<IFeederRouterHostDataContract> feederRouterHostDataContractValidator)
        {
            _IpRangeRouterHostIndexDataContractValidator = ipRangeRouterHostIndexDataContractValidator ?? throw new ArgumentNullException(nameof(ipRangeRouterHostIndexDataContractValidator));
            _FeederRouterHostPatternDataContractValidator = feederRouterHostPatternDataContractValidator ?? throw new ArgumentNullException(nameof(feederRouterHostPatternDataContractValidator));
            _FeederRouterHostDataContractValidator = feederRouterHostDataContractValidator ?? throw new ArgumentNullException(nameof(feederRouterHostDataContractValidator));
        }


        #endregion
    }

}
