/*
 * Registers the synthetic node's configuration parameters in a ConfigParameterContainer and hooks
 * each one to a handler, so a value set later updates one of the class's static settings. The
 * isFullApp and onlyScheduleServerUrl flags decide which parameters are registered. AddParameters
 * also keeps the container in a static field, and UpdateRegistry later uses it to write the
 * show-details and waterfall values back. UpdateRegistry therefore needs AddParameters to have run
 * first with onlyScheduleServerUrl false. The time helpers use a test's positive step-runtime
 * override in place of the configured maximums, and the remaining members pass their arguments
 * unchanged to SyntheticUtility.
 */
using System;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public static partial class SyntheticNodeUtility
    {
        #region Parameters

        /// <summary>
        /// Two-argument form for the complete set. It is the same as passing onlyScheduleServerUrl
        /// false, so the schedule server URL, the request-format choice and every later parameter
        /// follow the isFullApp rules of the three-argument overload.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isFullApp)
        {
            AddParameters(parameters: parameters, isFullApp: isFullApp, onlyScheduleServerUrl: false);
        }

        /// <summary>
        /// Builds each ConfigParameter, hooks its value-changed event to a handler and adds it to
        /// the container, so setting a value later updates the matching static setting. With
        /// onlyScheduleServerUrl true, only the URL and the binary-format switch are registered.
        /// With false, the monitoring limits and the snapshot and viewport sizes are added too,
        /// followed by either the non-full-app job limits or the full-app cancel timeout.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isFullApp, bool onlyScheduleServerUrl)
        {
            // Stored in a static field so UpdateRegistry can look parameters up by name later, and
            // a second call replaces it. The schedule-URL-only path also stores the container,
            // even though that path never adds the ShowDetails and ShowWaterfall entries that
            // UpdateRegistry reads.
            _parameters = parameters;
            ConfigParameter param;

            // Registered before any flag is checked, so the schedule server URL is configurable in
            // every mode.
            param = new ConfigParameter(name: ParameterScheduleServerUrl, description: ParameterScheduleServerUrlDescription, defaultValue: ParameterScheduleServerUrlDefault);
            param.OnSetValue += param_OnSetValueScheduleServerUrl;
            parameters.Add(param);

            // If onlyScheduleServerUrl is true, the binary-format switch is registered whatever
            // isFullApp is. Otherwise it is registered only when isFullApp is false. Example:
            // isFullApp true with onlyScheduleServerUrl false takes the else branch and registers
            // no switch.
            if (onlyScheduleServerUrl || isFullApp == false)
            {
                param = new ConfigParameter(name: ParameterScheduleServerRequestFormatBinary, description: ParameterScheduleServerRequestFormatBinaryDescription, defaultValue: true);
                param.OnSetValue += param_OnSetValueScheduleServerRequestFormatBinary;
                parameters.Add(param);
            }
            else
            {
                // When a full app registers the complete set, no parameter controls the request
                // format. The field is therefore set to false here rather than left at its earlier
                // value, and nothing later in this method changes it.
                _scheduleServerRequestFormatBinary = false;
            }

            // Everything below is skipped in schedule-URL-only mode. None of these settings then
            // exist in the container, and their static fields are not touched by this call.
            if (onlyScheduleServerUrl == false)
            {
                param = new ConfigParameter(name: ParameterAllowBrowserInstanceToMakeRequests, description: ParameterAllowBrowserInstanceToMakeRequestsDescription, defaultValue: false);
                param.OnSetValue += param_OnSetValueAllowBrowserInstanceToMakeRequests;
                parameters.Add(param);

                // Defaults to true, unlike the allow switches around it, which default to false.
                param = new ConfigParameter(name: ParameterAllowCaptureOnErrorDataForAllTransactionSteps, description: ParameterAllowCaptureOnErrorDataForAllTransactionStepsDescription, defaultValue: true);
                param.OnSetValue += param_OnSetValueAllowCaptureOnErrorDataForAllTransactionSteps;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterAllowChildTooManyBytesErrorToStopTest, description: ParameterAllowChildTooManyBytesErrorToStopTestDescription, defaultValue: false);
                param.OnSetValue += param_OnSetValueAllowChildTooManyBytesErrorToStopTest;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterAllowChildTooManyRedirectsErrorToStopTest, description: ParameterAllowChildTooManyRedirectsErrorToStopTestDescription, defaultValue: false);
                param.OnSetValue += param_OnSetValueAllowChildTooManyRedirectsToStopTest;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterAllowSpeedIndexCalculationsOnFilmstrip, description: ParameterAllowSpeedIndexCalculationsOnFilmstripDescription, defaultValue: false);
                // An inline handler instead of a named method. It casts the sender to
                // ConfigParameter, so raising the event with a sender of another type throws
                // InvalidCastException.
                param.OnSetValue += (sender_, e_) =>
                {
                    _allowSpeedIndexCalcsOnFilmstrip = ((ConfigParameter)sender_).ValueBool;
                };
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterLogServerUrl, description: ParameterLogServerUrlDescription, defaultValue: ParameterLogServerUrlDefault);
                param.OnSetValue += param_OnSetValueLogServerUrl;
                parameters.Add(param);

                // This and most of the numeric parameters below are built from a limits value
                // rather than a plain default, so each one's range and starting value come from
                // its matching Limits member.
                param = new ConfigParameter(name: ParameterMaxAssociatedContentZones, description: ParameterMaxAssociatedContentZonesDescription, limits: ParameterMaxAssociatedContentZonesLimits);
                param.OnSetValue += param_OnSetValueMaxAssociatedContentZones;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterMaxPageSpeedResourceIndexesToDisplay, description: ParameterMaxPageSpeedResourceIndexesToDisplayDescription, limits: ParameterMaxPageSpeedResourceIndexesToDisplayLimits);
                param.OnSetValue += param_OnSetValueMaxPageSpeedResourceIndexesToDisplay;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterMaxTestTimeSec, description: ParameterMaxTestTimeSecDescription, limits: ParameterMaxTestTimeSecLimits);
                param.OnSetValue += param_OnSetValueMaxTestTimeSec;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterMaxTestUrlTimeSec, description: ParameterMaxTestUrlTimeSecDescription, limits: ParameterMaxTestUrlTimeSecLimits);
                param.OnSetValue += param_OnSetValueMaxTestUrlTimeSec;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterMaxTestsToRequest, description: ParameterMaxTestsToRequestDescription, limits: ParameterMaxTestsToRequestLimits);
                param.OnSetValue += param_OnSetValueMaxTestsToRequest;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterMaxTransactionStepTimeSec, description: ParameterMaxTransactionStepTimeSecDescription, limits: ParameterMaxTransactionStepTimeSecLimits);
                param.OnSetValue += param_OnSetValueMaxTransactionStepTimeSec;
                parameters.Add(param);

                // Built as an IntConfigParameter with the Number input type rather than a plain
                // ConfigParameter. Its handler is still attached through the OnSetValue event, as
                // with the others.
                param = new IntConfigParameter(name: ParameterMaxUrlsPerDomain, description: ParameterMaxUrlsPerDomainDescription, defaultValue: ParameterMaxUrlsPerDomainLimits, inputTypes: ConfigParameter.InputTypes.Number);
                param.OnSetValue += param_OnSetValueMaxUrlsPerDomain;
                parameters.Add(param);

                param = new IntConfigParameter(name: ParameterMaxUrlsPerTest, description: ParameterMaxUrlsPerTestDescription, defaultValue: ParameterMaxUrlsPerTestLimits, inputTypes: ConfigParameter.InputTypes.Number);
                param.OnSetValue += param_OnSetValueMaxUrlsPerTest;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterMinRootLoadTimePctToTriggerDebugOnError, description: ParameterMinRootLoadTimePctToTriggerDebugOnErrorDescription, limits: ParameterMinRootLoadTimePctToTriggerDebugOnErrorLimits);
                param.OnSetValue += param_OnSetValueMinRootLoadTimePctToTriggerDebugOnError;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterPageSpeedScoreViaImpact, description: ParameterPageSpeedScoreViaImpactDescription, defaultValue: true);
                param.OnSetValue += param_OnSetValuePageSpeedScoreViaImpact;
                parameters.Add(param);

                // AddRegexTimeoutParameters registers this name and the zone-host timeout with the
                // same handlers. A container filled by both methods therefore receives each name
                // twice, and the outcome depends on how Add treats a repeated name.
                param = new ConfigParameter(name: ParameterRegexTimeoutMSecInsight, description: ParameterRegexTimeoutMSecInsightDescription, limits: ParameterRegexTimeoutMSecInsightLimits);
                param.OnSetValue += param_OnSetValueRegexTimeoutMSecInsight;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterRegexTimeoutMSecZoneHost, description: ParameterRegexTimeoutMSecZoneHostDescription, limits: ParameterRegexTimeoutMSecZoneHostLimits, inputType: ConfigParameter.InputTypes.Number);
                param.OnSetValue += param_OnSetValueRegexTimeoutMSecZoneHost;
                parameters.Add(param);

                // Marked with the Registry parameter type, as are the page-speed-details and
                // waterfall switches below. UpdateRegistry later writes the static values back
                // into ShowDetails and ShowWaterfall, but not into ShowPageSpeedDetails.
                param = new ConfigParameter(name: ParameterShowDetails, description: ParameterShowDetailsDescription, defaultValue: false, parameterType: ConfigParameter.ParameterType.Registry);
                param.OnSetValue += param_OnSetValueShowDetails;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterShowPageSpeedDetails, description: ParameterShowPageSpeedDetailsDescription, defaultValue: false, parameterType: ConfigParameter.ParameterType.Registry);
                param.OnSetValue += param_OnSetValueShowPageSpeedDetails;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterShowWaterfall, description: ParameterShowWaterfallDescription, defaultValue: true, parameterType: ConfigParameter.ParameterType.Registry);
                param.OnSetValue += param_OnSetValueShowWaterfall;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterShowZoneHostProcessingTime, description: ParameterShowZoneHostProcessingTimeDescription, defaultValue: true);
                param.OnSetValue += param_OnSetValueShowZoneHostProcessingTime;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterSnapshotFilmStripHeight, description: ParameterSnapshotFilmStripHeightDescription, limits: ParameterSnapshotFilmStripHeightLimits);
                param.OnSetValue += param_OnSetValueSnapshotFilmStripHeight;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterSnapshotFilmStripWidth, description: ParameterSnapshotFilmStripWidthDescription, limits: ParameterSnapshotFilmStripWidthLimits);
                param.OnSetValue += param_OnSetValueSnapshotFilmStripWidth;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterSnapshotFinalOnErrorHeight, description: ParameterSnapshotFinalOnErrorHeightDescription, limits: ParameterSnapshotFinalOnErrorHeightLimits);
                param.OnSetValue += param_OnSetValueSnapshotFinalOnErrorHeight;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterSnapshotFinalOnErrorWidth, description: ParameterSnapshotFinalOnErrorWidthDescription, limits: ParameterSnapshotFinalOnErrorWidthLimits);
                param.OnSetValue += param_OnSetValueSnapshotFinalOnErrorWidth;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterSnapshotFinalOnErrorScaleDownFactor, description: ParameterSnapshotFinalOnErrorScaleDownFactorDescription, limits: ParameterSnapshotFinalOnErrorScaleDownFactorLimits);
                param.OnSetValue += param_OnSetValueSnapshotFinalOnErrorScaleDownFactor;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterSnapshotJpegQuality, description: ParameterSnapshotJpegQualityDescription, limits: ParameterSnapshotJpegQualityLimits);
                param.OnSetValue += param_OnSetValueSnapshotJpegQuality;
                parameters.Add(param);

                // The default comes from its own Default member rather than a literal, like the
                // two server URLs.
                param = new ConfigParameter(name: ParameterSonicFeoSaveOptimizedImagesToFileSystem, description: ParameterSonicFeoSaveOptimizedImagesToFileSystemDescription, defaultValue: ParameterSonicFeoSaveOptimizedImagesToFileSystemDefault);
                param.OnSetValue += param_onSetValueSonicFeoSaveOptimizedImagesToFileSystem;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterViewPortHeight, description: ParameterViewPortHeightDescription, limits: ParameterViewPortHeightLimits);
                param.OnSetValue += param_OnSetValueViewPortHeight;
                parameters.Add(param);

                param = new ConfigParameter(name: ParameterViewPortWidth, description: ParameterViewPortWidthDescription, limits: ParameterViewPortWidthLimits);
                param.OnSetValue += param_OnSetValueViewPortWidth;
                parameters.Add(param);

                // Within the full set this branch splits by app kind. Non-full apps get the
                // cleanup frequency, four parallel-job limits and the child start offset, while
                // full apps get only the test URL cancel timeout.
                if (isFullApp == false)
                {
                    param = new ConfigParameter(name: ParameterCleanupOldBrowserTestFilesFreqSec, description: ParameterCleanupOldBrowserTestFilesFreqSecDescription, limits: ParameterCleanupOldBrowserTestFilesFreqSecLimits);
                    param.OnSetValue += param_OnSetValueCleanupOldBrowserTestFilesFreqSec;
                    parameters.Add(param);

                    // These four use the onSetValue constructor argument, whose lambda receives
                    // the int value directly, and AddTo puts the object into the container, so no
                    // local reference is kept. Each lambda stores v straight into its field with
                    // no further check.
                    new IntConfigParameter(name: ParameterMaxParallelJobsDnsTrace, description: ParameterMaxParallelJobsDnsTraceDescription, defaultValue: ParameterMaxParallelJobsDnsTraceLimits, inputTypes: ConfigParameter.InputTypes.Number, onSetValue: v => { _maxParallelJobsDnsTrace = v; }).AddTo(parameters);
                    new IntConfigParameter(name: ParameterMaxParallelJobsEmulated, description: ParameterMaxParallelJobsEmulatedDescription, defaultValue: ParameterMaxParallelJobsEmulatedLimits, inputTypes: ConfigParameter.InputTypes.Number, onSetValue: v => { _maxParallelJobsEmulated = v; }).AddTo(parameters);
                    new IntConfigParameter(name: ParameterMaxParallelJobsSingleObject, description: ParameterMaxParallelJobsSingleObjectDescription, defaultValue: ParameterMaxParallelJobsSingleObjectLimits, inputTypes: ConfigParameter.InputTypes.Number, onSetValue: v => { _maxParallelJobsSingleObject = v; }).AddTo(parameters);
                    new IntConfigParameter(name: ParameterMaxParallelJobsTraceRoute, description: ParameterMaxParallelJobsTraceRouteDescription, defaultValue: ParameterMaxParallelJobsTraceRouteLimits, inputTypes: ConfigParameter.InputTypes.Number, onSetValue: v => { _maxParallelJobsTraceRoute = v; }).AddTo(parameters);

                    param = new ConfigParameter(name: ParameterMinOffsetBetweenRootFirstByteAndChildStart, description: ParameterMinOffsetBetweenRootFirstByteAndChildStartDescription, limits: ParameterMinOffsetBetweenRootFirstByteAndChildStartLimits);
                    param.OnSetValue += param_OnSetValueMinOffsetBetweenRootFirstByteAndChildStart;
                    parameters.Add(param);
                }
                else
                {
                    // Registered only for full apps, so a non-full app never has this setting in
                    // its container.
                    param = new ConfigParameter(name: ParameterMaxTestUrlCancelTimeSec, description: ParameterMaxTestUrlCancelTimeSecDescription, limits: ParameterMaxTestUrlCancelTimeSecLimits);
                    param.OnSetValue += param_OnSetValueMaxTestUrlCancelTimeSec;
                    parameters.Add(param);
                }
            }
        }

        /// <summary>
        /// Registers only the two regex timeout parameters, with the same handlers AddParameters
        /// uses, so a host can get these without the rest. It does not set the stored container, so
        /// UpdateRegistry still depends on AddParameters.
        /// </summary>
        public static void AddRegexTimeoutParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter param;

            param = new ConfigParameter(name: ParameterRegexTimeoutMSecInsight, description: ParameterRegexTimeoutMSecInsightDescription, limits: ParameterRegexTimeoutMSecInsightLimits, inputType: ConfigParameter.InputTypes.Number);
            param.OnSetValue += param_OnSetValueRegexTimeoutMSecInsight;
            parameters.Add(param);

            param = new ConfigParameter(name: ParameterRegexTimeoutMSecZoneHost, description: ParameterRegexTimeoutMSecZoneHostDescription, limits: ParameterRegexTimeoutMSecZoneHostLimits, inputType: ConfigParameter.InputTypes.Number);
            param.OnSetValue += param_OnSetValueRegexTimeoutMSecZoneHost;
            parameters.Add(param);
        }

        /// <summary>
        /// Named handler attached in AddParameters. It casts the sender to ConfigParameter, reads
        /// its boolean through ValueBool and keeps it in the static field.
        /// </summary>
        private static void param_OnSetValuePageSpeedScoreViaImpact(object sender, EventArgs e)
        {
            _doPageSpeedScoreViaImpact = ((ConfigParameter)sender).ValueBool;
        }

        #endregion

#pragma warning disable 612, 618 // Disable Obsolete warning
        /// <summary>
        /// Differs from/supersedes SyntheticUtility.UpdateRegistry()
        /// </summary>
        public static void UpdateRegistry()
        {
            // Pushes the current static values into the stored container, the reverse direction of
            // the OnSetValue handlers. Both names must already be registered, so AddParameters
            // must have run with onlyScheduleServerUrl false.
            _parameters[ParameterShowDetails].Value = _showDetails;
            _parameters[ParameterShowWaterfall].Value = _showWaterfall;
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static double? CalculateThroughput(double bytes, double timeMSec)
        {
            // Forwards both arguments unchanged to SyntheticUtility, so the result comes from
            // there, including any null the nullable return type allows.
            return SyntheticUtility.CalculateThroughput(bytes: bytes, timeMSec: timeMSec);
        }

        /// <summary>
        /// Derives both limits from one per-step value: the test's positive override if it has one,
        /// otherwise the configured MaxTestTimeSec. The test limit is that value times the step
        /// count, converted to milliseconds, and never less than one step. Example: an override of
        /// 30 with 4 steps gives maxStepTimeSec 30 and Math.Max(30, 120) * 1000 = 120000.
        /// </summary>
        public static void CalculateMaxTransactionStepAndTestTimeSec(SyntheticNodeTest test, int countSteps, out int maxStepTimeSec, out int maxTransactionTestTimeMSec)
        {
            // A null test and an override of zero or less both become 0, which the check below
            // reads as no override.
            int maxTimeSecFromTest = ((test == null || test.MaxStepRuntimeSecOverride <= 0) ? 0 : test.MaxStepRuntimeSecOverride);
            if (maxTimeSecFromTest > 0)
            {
                maxStepTimeSec = maxTimeSecFromTest;
                // Math.Max keeps at least one step's time when countSteps is 0 or negative.
                // Example: an override of 30 with 0 steps gives Math.Max(30, 0) * 1000 = 30000.
                maxTransactionTestTimeMSec = Math.Max(maxTimeSecFromTest, maxTimeSecFromTest * countSteps) * 1000;
            }
            else
            {
                // Fallback path, used when there is no override. Example: if MaxTestTimeSec is 60
                // and countSteps is 3, maxStepTimeSec is 60 and maxTransactionTestTimeMSec is
                // Math.Max(60, 180) * 1000 = 180000.
                maxStepTimeSec = MaxTestTimeSec;
                // Multiply by 1000 (for milli) because (a) we want to surpass even the extreme max potential case for late children completion and (b) we'd want to handle the math should transaction-test limitations be introduced at a later time
                maxTransactionTestTimeMSec = Math.Max(maxStepTimeSec, (maxStepTimeSec) * countSteps) * 1000;
            }
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        public static int GetMaxTestTimeSec(SyntheticNodeTest test = null)
        {
            // Same override rule as CalculateMaxTransactionStepAndTestTimeSec: only a positive
            // override on a non-null test replaces the configured value. Calling with no argument
            // therefore returns MaxTestTimeSec, and so does an override of -5.
            if (test == null || test.MaxStepRuntimeSecOverride <= 0)
            {
                return MaxTestTimeSec;
            }
            else
            {
                return test.MaxStepRuntimeSecOverride;
            }
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        public static int GetMaxTransactionStepTimeSec(SyntheticNodeTest test = null)
        {
            // Same rule, but the fallback is MaxTransactionStepTimeSec. For a given test, this
            // getter and GetMaxTestTimeSec differ only when the test has no positive override.
            if (test == null || test.MaxStepRuntimeSecOverride <= 0)
            {
                return MaxTransactionStepTimeSec;
            }
            else
            {
                return test.MaxStepRuntimeSecOverride;
            }
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool HasMonitorType(long monitorTypeBitFlags, AvailableMonitorType monitorType)
        {
            // Passes the flags and the enum value to SyntheticUtility unchanged, so which bits
            // count as a match is decided there.
            return SyntheticUtility.HasMonitorType(monitorTypeBitFlags: monitorTypeBitFlags, monitorType: monitorType);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool HasMonitorType(long monitorTypeBitFlags, byte monitorTypeId)
        {
            // Byte-ID form of the same pass-through. The ID is handed to SyntheticUtility's byte
            // overload rather than converted to the enum here.
            return SyntheticUtility.HasMonitorType(monitorTypeBitFlags: monitorTypeBitFlags, monitorTypeId: monitorTypeId);
        }

        /// <summary>
        /// Deprecated v1.1.1 (v2.0.3)
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool HasMonitorTypeBgpOnly(long monitorTypeBitFlags)
        {
            // Adds no logic of its own, so the combination of flags that counts as the checked
            // case is defined in SyntheticUtility.
            return SyntheticUtility.HasMonitorTypeBgpOnly(monitorTypeBitFlags: monitorTypeBitFlags);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool AreAnyMonitorTypeBitFlagsTargeted(long monitorTypeBitFlagsTargeted, long monitorTypeBitFlagsPermitted)
        {
            // Forwards both masks in the same roles, targeted first and permitted second. Swapping
            // them at a call site changes the question being asked.
            return SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlagsTargeted: monitorTypeBitFlagsTargeted, monitorTypeBitFlagsPermitted: monitorTypeBitFlagsPermitted);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool HasMonitorTypeDns(long monitorTypeBitFlags)
        {
            // Like the other HasMonitorType wrappers below, this one only forwards its argument.
            // Any change to how the bit flags are read belongs in SyntheticUtility.
            return SyntheticUtility.HasMonitorTypeDns(monitorTypeBitFlags: monitorTypeBitFlags);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool HasMonitorTypeEmulatedPlus(long monitorTypeBitFlags)
        {
            return SyntheticUtility.HasMonitorTypeEmulatedPlus(monitorTypeBitFlags: monitorTypeBitFlags);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool HasMonitorTypeFeo(long monitorTypeBitFlags)
        {
            return SyntheticUtility.HasMonitorTypeFeo(monitorTypeBitFlags: monitorTypeBitFlags);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool HasMonitorTypeHttpBased(long monitorTypeBitFlags)
        {
            return SyntheticUtility.HasMonitorTypeHttpBased(monitorTypeBitFlags: monitorTypeBitFlags);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool HasMonitorTypePingOnly(long monitorTypeBitFlags)
        {
            return SyntheticUtility.HasMonitorTypePingOnly(monitorTypeBitFlags: monitorTypeBitFlags);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool HasMonitorTypePingTraceRouteOrWifiOnly(long monitorTypeBitFlags)
        {
            // The combined "only" checks are forwarded as single calls rather than built here from
            // the single-type wrappers above.
            return SyntheticUtility.HasMonitorTypePingTraceRouteOrWifiOnly(monitorTypeBitFlags: monitorTypeBitFlags);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool HasMonitorTypeTraceRouteOnly(long monitorTypeBitFlags)
        {
            return SyntheticUtility.HasMonitorTypeTraceRouteOnly(monitorTypeBitFlags: monitorTypeBitFlags);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool HasMonitorTypeTraceRouteOrPingOnly(long monitorTypeBitFlags)
        {
            return SyntheticUtility.HasMonitorTypeTraceRouteOrPingOnly(monitorTypeBitFlags: monitorTypeBitFlags);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool HasMonitorTypeTraceRouteOrWifiOnly(long monitorTypeBitFlags)
        {
            return SyntheticUtility.HasMonitorTypeTraceRouteOrWifiOnly(monitorTypeBitFlags: monitorTypeBitFlags);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool HasMonitorTypeAdditionalMonitorTypeOnly(long monitorTypeBitFlags)
        {
            return SyntheticUtility.HasMonitorTypeAdditionalMonitorTypeOnly(monitorTypeBitFlags: monitorTypeBitFlags);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static string GetMonitorTypeEfficientName(AvailableMonitorType monitorType)
        {
            // Returns whatever string SyntheticUtility produces for the enum value, with no
            // formatting or caching added here.
            return SyntheticUtility.GetMonitorTypeEfficientName(monitorType);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static string GetMonitorTypeAcronym(AvailableMonitorType monitorType)
        {
            // The acronym also comes straight from SyntheticUtility, so the efficient name and the
            // acronym stay defined in one place.
            return SyntheticUtility.GetMonitorTypeAcronym(monitorType: monitorType);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static AvailableMonitorType GetMonitorTypeQueue(AvailableMonitorType monitorType)
        {
            // Maps a monitor type to its queue type through SyntheticUtility. The byte overload
            // that follows does the same from a numeric ID.
            return SyntheticUtility.GetMonitorTypeQueue(monitorType: monitorType);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static AvailableMonitorType GetMonitorTypeQueue(byte monitorTypeId)
        {
            // Passes the raw ID through, so handling of an ID that matches no monitor type is
            // decided in SyntheticUtility.
            return SyntheticUtility.GetMonitorTypeQueue(monitorTypeId: monitorTypeId);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static long GetMonitorTypeQueueBitFlags(AvailableMonitorType monitorTypeQueue)
        {
            // Forwards a queue type to obtain its bit-flag mask, the flag form of the value that
            // GetMonitorTypeQueue returns.
            return SyntheticUtility.GetMonitorTypeQueueBitFlags(monitorTypeQueue: monitorTypeQueue);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static long ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType monitorType)
        {
            // Converts one monitor type to its flag value. The next overload takes a raw byte ID
            // instead.
            return SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(monitorType: monitorType);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static long ConvertMonitorTypeToMonitorTypeBitFlags(byte monitorTypeId)
        {
            // Byte-ID form of the conversion, forwarded without checking the ID here.
            return SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId: monitorTypeId);
        }

        /// <summary>
        /// Deprecated v1.1.1/v2.0.3
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static long ConvertMonitorTypesToMonitorTypeBitFlags(params AvailableMonitorType[] monitorTypes)
        {
            // The params array is passed on as it is. Calling with no arguments hands
            // SyntheticUtility an empty array, and the result for that case comes from there.
            return SyntheticUtility.ConvertMonitorTypesToMonitorTypeBitFlags(monitorTypes: monitorTypes);
        }
#pragma warning restore 612, 618
    }
}
