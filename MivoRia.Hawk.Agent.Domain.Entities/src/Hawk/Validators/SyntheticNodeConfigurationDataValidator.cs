/*
 * Validates a synthetic node's configuration in one pass that mixes field checks with calls to
 * three injected child validators. Fields and collections are examined in a fixed order, and the
 * first failure throws. So a bad monitor set is reported before MonitorTypeBitFlags or any later
 * URL length is looked at. The children handle the dictionary values, the application version list
 * and the monitor sets, and a null collection is skipped. The constructor rejects null children,
 * so Validate can call them without checks.
 */
using System;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    /// <summary>
    /// Class to validate Synthetic node configuration data entities.
    /// </summary>
    internal class SyntheticNodeConfigurationDataValidator : IValidator<ISyntheticNodeConfigurationData>
    {
        #region - Private Properties -


        /// <summary>
        /// Receives only the values of the application type versions dictionary, never its keys.
        /// </summary>
        private IValidator<ISyntheticNodeConfigurationApplicationTypeVersionsData> _SyntheticNodeConfigurationApplicationTypeVersionsDataValidator { get; set; }

        private IValidator<IFeederAssociatedApplicationVersion> _FeederAssociatedApplicationVersionValidator { get; set; }

        /// <summary>
        /// Applies the monitor set rules, such as JobsPerCore in 1 to 16 with 0 allowed, to each
        /// entry of MonitorSets.
        /// </summary>
        private IValidator<IFeederSyntheticMonitorSet> _FeederSyntheticMonitorSetValidator { get; set; }


        #endregion

        #region - Public Methods -


        public void Validate(ISyntheticNodeConfigurationData value)
        {
            if (value.AsnValue != default(int) && value.AsnValue < int.MinValue)
            {
                throw new ArgumentOutOfRangeException("AsnValue < int.min");
            }
            if (value.AsnValue != default(int) && value.AsnValue > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("AsnValue > int.max");
            }
            // CaptureServerUrl, IspName, LogServerUrl and ScheduleServerUrl are each capped at 255
            // characters; null passes because the lifted comparison is false.
            if ((value.CaptureServerUrl ?? null)?.Length > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("CaptureServerUrl > byte.max");
            }
            if (value.CoresPerMachine != default(byte) && value.CoresPerMachine < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException("CoresPerMachine < 0");
            }
            if (value.CoresPerMachine > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("CoresPerMachine > byte.max");
            }
            // Iterating the dictionary yields key/value pairs, and only item.Value is validated;
            // keys get no check here.
            if (value.DictionaryApplicationTypeVersionsConfig != null)
            {
                foreach (var item in value.DictionaryApplicationTypeVersionsConfig)
                {
                    _SyntheticNodeConfigurationApplicationTypeVersionsDataValidator
                        .Validate(item.Value);
                }
            }
            // Both index overrides are bounded like CoresPerMachine, with a zero value skipping
            // the lower check.
            if (value.IndexLogServerUrlOverride != default(byte) && value.IndexLogServerUrlOverride < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException("IndexLogServerUrlOverride < 0");
            }
            if (value.IndexLogServerUrlOverride > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("IndexLogServerUrlOverride > byte.max");
            }
            if (value.IndexScheduleServerUrlOverride != default(byte) && value.IndexScheduleServerUrlOverride < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException("IndexScheduleServerUrlOverride < 0");
            }
            if (value.IndexScheduleServerUrlOverride > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("IndexScheduleServerUrlOverride > byte.max");
            }
            if ((value.IspName ?? null)?.Length > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("IspName > byte.max");
            }
            // The cast truncates Latitude toward zero, so any value strictly between -1 and 1,
            // such as 0.7, becomes 0 and skips both checks; 45.9 is compared as 45.
            if ((long)value.Latitude != default(long) && (long)value.Latitude < float.MinValue)
            {
                throw new ArgumentOutOfRangeException("Latitude < float.min");
            }
            if ((long)value.Latitude != default(long) && (long)value.Latitude > float.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Latitude > float.max");
            }
            // Elements of the version list go to the injected validator one by one, and a null
            // element is passed through unchanged.
            if (value.ListApplicationVersions != null)
            {
                foreach (var item in value.ListApplicationVersions)
                {
                    _FeederAssociatedApplicationVersionValidator
                        .Validate(item);
                }
            }
            if ((value.LogServerUrl ?? null)?.Length > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("LogServerUrl > byte.max");
            }
            // Longitude is truncated the same way as Latitude: -12.4 becomes -12.
            if ((long)value.Longitude != default(long) && (long)value.Longitude < float.MinValue)
            {
                throw new ArgumentOutOfRangeException("Longitude < float.min");
            }
            if ((long)value.Longitude != default(long) && (long)value.Longitude > float.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Longitude > float.max");
            }
            // Each monitor set is validated before the node's own MonitorTypeBitFlags. A set with
            // Flags of 4 throws from the child, and this method's remaining checks are skipped.
            if (value.MonitorSets != null)
            {
                foreach (var item in value.MonitorSets)
                {
                    _FeederSyntheticMonitorSetValidator
                        .Validate(item);
                }
            }
            if (value.MonitorTypeBitFlags != default(long) && value.MonitorTypeBitFlags < long.MinValue)
            {
                throw new ArgumentOutOfRangeException("MonitorTypeBitFlags < long.min");
            }
            if (value.MonitorTypeBitFlags > long.MaxValue)
            {
                throw new ArgumentOutOfRangeException("MonitorTypeBitFlags > long.max");
            }
            if ((value.ScheduleServerUrl ?? null)?.Length > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("ScheduleServerUrl > byte.max");
            }
            // Location bit flags are compared as an integer. 4095 is the largest value made of the
            // twelve lowest bits, so 4095 passes and 4096 throws.
            if ((int)value.SyntheticLocationBitFlags != default(int) && (int)value.SyntheticLocationBitFlags < 0)
            {
                throw new ArgumentOutOfRangeException("SyntheticLocationBitFlags < 0");
            }
            if ((int)value.SyntheticLocationBitFlags > 4095)
            {
                throw new ArgumentOutOfRangeException("SyntheticLocationBitFlags > 4095");
            }
            // Unlike most numeric fields here, SyntheticLocationId has no zero guard, though zero
            // lies inside the range anyway.
            if (value.SyntheticLocationId < short.MinValue)
            {
                throw new ArgumentOutOfRangeException("SyntheticLocationId < short.min");
            }
            if (value.SyntheticLocationId > short.MaxValue)
            {
                throw new ArgumentOutOfRangeException("SyntheticLocationId > short.max");
            }
            // The location name allows up to 128 characters, and 129 throw.
            if ((value.SyntheticLocationName ?? null)?.Length > 128)
            {
                throw new ArgumentOutOfRangeException("SyntheticLocationName > 128");
            }
            // Network type, read as an integer, must be 0 to 6, and 7 throws. As the last check,
            // it is reached only when everything above passed.
            if ((int)value.SyntheticNetworkType != default(int) && (int)value.SyntheticNetworkType < 0)
            {
                throw new ArgumentOutOfRangeException("SyntheticNetworkType < 0");
            }
            if ((int)value.SyntheticNetworkType > 6)
            {
                throw new ArgumentOutOfRangeException("SyntheticNetworkType > 6");
            }
        }


        #endregion

        #region - Dependency Injection -


        /// <summary>
        /// A null argument throws ArgumentNullException with that parameter's name before the
        /// remaining fields are set.
        /// </summary>
        public SyntheticNodeConfigurationDataValidator(IValidator<ISyntheticNodeConfigurationApplicationTypeVersionsData> syntheticNodeConfigurationApplicationTypeVersionsDataValidator, IValidator<IFeederAssociatedApplicationVersion> feederAssociatedApplicationVersionValidator, IValidator<IFeederSyntheticMonitorSet> feederSyntheticMonitorSetValidator)
        {
            _SyntheticNodeConfigurationApplicationTypeVersionsDataValidator = syntheticNodeConfigurationApplicationTypeVersionsDataValidator ?? throw new ArgumentNullException(nameof(syntheticNodeConfigurationApplicationTypeVersionsDataValidator));
            _FeederAssociatedApplicationVersionValidator = feederAssociatedApplicationVersionValidator ?? throw new ArgumentNullException(nameof(feederAssociatedApplicationVersionValidator));
            _FeederSyntheticMonitorSetValidator = feederSyntheticMonitorSetValidator ?? throw new ArgumentNullException(nameof(feederSyntheticMonitorSetValidator));
        }


        #endregion
    }

}
