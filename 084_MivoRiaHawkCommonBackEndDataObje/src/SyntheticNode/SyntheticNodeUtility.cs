/*
 * Registers this part of SyntheticNodeUtility's settings into a ConfigParameterContainer and
 * provides helpers that work out per-step and whole-test time limits. Each parameter is wired to
 * an OnSetValue handler or to a setter callback, and the ones whose code appears here copy the new
 * value into a static field of the class. AddParameters also keeps the container in _parameters,
 * and UpdateRegistry later writes back into it, so AddParameters has to run before UpdateRegistry.
 * The members marked Obsolete hold no logic of their own; each passes its arguments straight on to
 * Interfaces.DataObjects.SyntheticUtility.
 */
using System;
using System.Linq;
using Config = MivoRia.Common.Core.Configuration.ConfigParameter;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.ObjectModel;


namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  public static partial class SyntheticNodeUtility {

    /// <summary>
    /// Shortcut for full registration. It passes onlyScheduleServerUrl as false, so the set of
    /// parameters added depends only on isFullApp.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters, bool isFullApp) {
      AddParameters(parameters, isFullApp, false);
    }

    /// <summary>
    /// The two flags decide which parameters are added. The schedule server URL is added every
    /// time. The binary request format is added when onlyScheduleServerUrl is set or the caller is
    /// not a full app. Everything else is added only when onlyScheduleServerUrl is false, and the
    /// last part differs by app kind: a non-full app gets the cleanup frequency, four parallel-job
    /// limits and the minimum root/child offset, while a full app gets MaxTestUrlCancelTimeSec. For
    /// example, isFullApp true with onlyScheduleServerUrl true adds just the URL and binary-format
    /// parameters.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters, bool isFullApp, bool onlyScheduleServerUrl) {
      // The container is stored before any parameter is added, so UpdateRegistry can write back to
      // it later. Calling this method again replaces the stored container with the new one.
      _parameters = parameters;

      // Added under every combination of flags, and always first. The default comes from
      // ParameterScheduleServerUrlDefault.
      var param = new Config(ParameterScheduleServerUrl, ParameterScheduleServerUrlDescription,
                             ParameterScheduleServerUrlDefault);
      param.OnSetValue += param_OnSetValueScheduleServerUrl;
      parameters.Add(param);

      // The binary request format becomes configurable, with a default of true, whenever the
      // caller is not a full app or asked only for the schedule server URL.
      if (onlyScheduleServerUrl || !isFullApp) {
        param = new Config(ParameterScheduleServerRequestFormatBinary,
                           ParameterScheduleServerRequestFormatBinaryDescription, true);
        param.OnSetValue += param_OnSetValueScheduleServerRequestFormatBinary;
        parameters.Add(param);
      }
      else {
        // A full app doing full registration gets no parameter for this setting. The field is set
        // to false directly, so it does not keep a value left over from an earlier call.
        _scheduleServerRequestFormatBinary = false;
      }

      // Everything from here to the end of the method is skipped when only the schedule server URL
      // is wanted.
      if (!onlyScheduleServerUrl) {
        param = new Config(ParameterAllowBrowserInstanceToMakeRequests,
                           ParameterAllowBrowserInstanceToMakeRequestsDescription, false);
        param.OnSetValue += param_OnSetValueAllowBrowserInstanceToMakeRequests;
        parameters.Add(param);

        param = new Config(
          ParameterAllowCaptureOnErrorDataForAllTransactionSteps, ParameterAllowCaptureOnErrorDataForAllTransactionStepsDescription,
          true);
        param.OnSetValue += param_OnSetValueAllowCaptureOnErrorDataForAllTransactionSteps;
        parameters.Add(param);

        param = new Config(
          ParameterAllowChildTooManyBytesErrorToStopTest, ParameterAllowChildTooManyBytesErrorToStopTestDescription,
          false);
        param.OnSetValue += param_OnSetValueAllowChildTooManyBytesErrorToStopTest;
        parameters.Add(param);

        param = new Config(
          ParameterAllowChildTooManyRedirectsErrorToStopTest, ParameterAllowChildTooManyRedirectsErrorToStopTestDescription,
          false);
        param.OnSetValue += param_OnSetValueAllowChildTooManyRedirectsToStopTest;
        parameters.Add(param);

        param = new Config(
          ParameterAllowSpeedIndexCalculationsOnFilmstrip, ParameterAllowSpeedIndexCalculationsOnFilmstripDescription,
          false);
        // This handler is written inline instead of as a named method. It casts the sender to
        // Config and reads ValueBool, so it depends on being raised by the parameter it was
        // attached to.
        param.OnSetValue += (sender_, e_) => {
          _allowSpeedIndexCalcsOnFilmstrip = ((Config)sender_).ValueBool;
        };
        parameters.Add(param);

        param = new Config(ParameterLogServerUrl, ParameterLogServerUrlDescription, ParameterLogServerUrlDefault);
        param.OnSetValue += param_OnSetValueLogServerUrl;
        parameters.Add(param);

        param = new Config(ParameterMaxAssociatedContentZones, ParameterMaxAssociatedContentZonesDescription,
                           ParameterMaxAssociatedContentZonesLimits);
        param.OnSetValue += param_OnSetValueMaxAssociatedContentZones;
        parameters.Add(param);

        param = new Config(
          ParameterMaxPageSpeedResourceIndexesToDisplay, ParameterMaxPageSpeedResourceIndexesToDisplayDescription,
          ParameterMaxPageSpeedResourceIndexesToDisplayLimits);
        param.OnSetValue += param_OnSetValueMaxPageSpeedResourceIndexesToDisplay;
        parameters.Add(param);

        param = new Config(ParameterMaxTestTimeSec, ParameterMaxTestTimeSecDescription, ParameterMaxTestTimeSecLimits);
        param.OnSetValue += param_OnSetValueMaxTestTimeSec;
        parameters.Add(param);

        param = new Config(ParameterMaxTestUrlTimeSec, ParameterMaxTestUrlTimeSecDescription,
                           ParameterMaxTestUrlTimeSecLimits);
        param.OnSetValue += param_OnSetValueMaxTestUrlTimeSec;
        parameters.Add(param);

        param = new Config(ParameterMaxTestsToRequest, ParameterMaxTestsToRequestDescription,
                           ParameterMaxTestsToRequestLimits);
        param.OnSetValue += param_OnSetValueMaxTestsToRequest;
        parameters.Add(param);

        param = new Config(
          ParameterMaxTransactionStepTimeSec, ParameterMaxTransactionStepTimeSecDescription,
          ParameterMaxTransactionStepTimeSecLimits);
        param.OnSetValue += param_OnSetValueMaxTransactionStepTimeSec;
        parameters.Add(param);

        // IntConfigParameter is used here with InputTypes.NumericLimits, yet it is still wired
        // through OnSetValue and parameters.Add. The parallel-job limits further down use a
        // constructor callback instead.
        var intp = new IntConfigParameter(
          ParameterMaxUrlsPerDomain, ParameterMaxUrlsPerDomainDescription, ParameterMaxUrlsPerDomainLimits,
          Config.InputTypes.NumericLimits);
        intp.OnSetValue += param_OnSetValueMaxUrlsPerDomain;
        parameters.Add(intp);

        intp = new IntConfigParameter(ParameterMaxUrlsPerTest, ParameterMaxUrlsPerTestDescription,
                                      ParameterMaxUrlsPerTestLimits, Config.InputTypes.NumericLimits);
        intp.OnSetValue += param_OnSetValueMaxUrlsPerTest;
        parameters.Add(intp);

        param = new Config(
          ParameterMinRootLoadTimePctToTriggerDebugOnError, ParameterMinRootLoadTimePctToTriggerDebugOnErrorDescription,
          ParameterMinRootLoadTimePctToTriggerDebugOnErrorLimits);
        param.OnSetValue += param_OnSetValueMinRootLoadTimePctToTriggerDebugOnError;
        parameters.Add(param);

        param = new Config(
          ParameterPageSpeedScoreViaImpact, ParameterPageSpeedScoreViaImpactDescription, true);
        param.OnSetValue += param_OnSetValuePageSpeedScoreViaImpact;
        parameters.Add(param);

        param = new Config(ParameterRegexTimeoutMSecInsight, ParameterRegexTimeoutMSecInsightDescription,
                           ParameterRegexTimeoutMSecInsightLimits);
        param.OnSetValue += param_OnSetValueRegexTimeoutMSecInsight;
        parameters.Add(param);

        param = new Config(
          ParameterRegexTimeoutMSecZoneHost, ParameterRegexTimeoutMSecZoneHostDescription,
          ParameterRegexTimeoutMSecZoneHostLimits, Config.InputTypes.NumericLimits);
        param.OnSetValue += param_OnSetValueRegexTimeoutMSecZoneHost;
        parameters.Add(param);

        // These three display settings are built with ParameterType.Flags, unlike the plain bool
        // parameters around them. ShowDetails and ShowWaterfall are the two values that
        // UpdateRegistry writes back into the container.
        param = new Config(
          ParameterShowDetails, ParameterShowDetailsDescription, false, Config.ParameterType.Flags);
        param.OnSetValue += param_OnSetValueShowDetails;
        parameters.Add(param);

        param = new Config(
          ParameterShowPageSpeedDetails, ParameterShowPageSpeedDetailsDescription, false, Config.ParameterType.Flags);
        param.OnSetValue += param_OnSetValueShowPageSpeedDetails;
        parameters.Add(param);

        param = new Config(
          ParameterShowWaterfall, ParameterShowWaterfallDescription, true, Config.ParameterType.Flags);
        param.OnSetValue += param_OnSetValueShowWaterfall;
        parameters.Add(param);

        param = new Config(
          ParameterShowZoneHostProcessingTime, ParameterShowZoneHostProcessingTimeDescription, true);
        param.OnSetValue += param_OnSetValueShowZoneHostProcessingTime;
        parameters.Add(param);

        param = new Config(
          ParameterSnapshotFilmStripHeight, ParameterSnapshotFilmStripHeightDescription,
          ParameterSnapshotFilmStripHeightLimits);
        param.OnSetValue += param_OnSetValueSnapshotFilmStripHeight;
        parameters.Add(param);

        param = new Config(
          ParameterSnapshotFilmStripWidth, ParameterSnapshotFilmStripWidthDescription,
          ParameterSnapshotFilmStripWidthLimits);
        param.OnSetValue += param_OnSetValueSnapshotFilmStripWidth;
        parameters.Add(param);

        param = new Config(
          ParameterSnapshotFinalOnErrorHeight, ParameterSnapshotFinalOnErrorHeightDescription,
          ParameterSnapshotFinalOnErrorHeightLimits);
        param.OnSetValue += param_OnSetValueSnapshotFinalOnErrorHeight;
        parameters.Add(param);

        param = new Config(
          ParameterSnapshotFinalOnErrorWidth, ParameterSnapshotFinalOnErrorWidthDescription,
          ParameterSnapshotFinalOnErrorWidthLimits);
        param.OnSetValue += param_OnSetValueSnapshotFinalOnErrorWidth;
        parameters.Add(param);

        param = new Config(
          ParameterSnapshotFinalOnErrorScaleDownFactor, ParameterSnapshotFinalOnErrorScaleDownFactorDescription,
          ParameterSnapshotFinalOnErrorScaleDownFactorLimits);
        param.OnSetValue += param_OnSetValueSnapshotFinalOnErrorScaleDownFactor;
        parameters.Add(param);

        param = new Config(
          ParameterSnapshotJpegQuality, ParameterSnapshotJpegQualityDescription, ParameterSnapshotJpegQualityLimits);
        param.OnSetValue += param_OnSetValueSnapshotJpegQuality;
        parameters.Add(param);

        param = new Config(
          ParameterSonicFeoSaveOptimizedImagesToFileSystem, ParameterSonicFeoSaveOptimizedImagesToFileSystemDescription,
          ParameterSonicFeoSaveOptimizedImagesToFileSystemDefault);
        param.OnSetValue += param_onSetValueSonicFeoSaveOptimizedImagesToFileSystem;
        parameters.Add(param);

        param = new Config(
          ParameterViewPortHeight, ParameterViewPortHeightDescription, ParameterViewPortHeightLimits);
        param.OnSetValue += param_OnSetValueViewPortHeight;
        parameters.Add(param);

        param = new Config(
          ParameterViewPortWidth, ParameterViewPortWidthDescription, ParameterViewPortWidthLimits);
        param.OnSetValue += param_OnSetValueViewPortWidth;
        parameters.Add(param);

        // This check sits inside the full-registration branch, so it only takes effect when
        // onlyScheduleServerUrl is false.
        if (!isFullApp) {
          param = new Config(
            ParameterCleanupOldBrowserTestFilesFreqSec, ParameterCleanupOldBrowserTestFilesFreqSecDescription,
            ParameterCleanupOldBrowserTestFilesFreqSecLimits);
          param.OnSetValue += param_OnSetValueCleanupOldBrowserTestFilesFreqSec;
          parameters.Add(param);

          // Each of the four parallel-job limits passes a lambda setter into its constructor and
          // attaches itself with AddTo. For that reason no named OnSetValue handler is involved,
          // and the param variable is not reused for them.
          new IntConfigParameter(
            ParameterMaxParallelJobsDnsTrace, ParameterMaxParallelJobsDnsTraceDescription,
            ParameterMaxParallelJobsDnsTraceLimits, Config.InputTypes.NumericLimits,
            v => _maxParallelJobsDnsTrace = v).AddTo(parameters);

          new IntConfigParameter(
            ParameterMaxParallelJobsEmulated, ParameterMaxParallelJobsEmulatedDescription,
            ParameterMaxParallelJobsEmulatedLimits, Config.InputTypes.NumericLimits,
            v => _maxParallelJobsEmulated = v).AddTo(parameters);

          new IntConfigParameter(
            ParameterMaxParallelJobsSingleObject, ParameterMaxParallelJobsSingleObjectDescription,
            ParameterMaxParallelJobsSingleObjectLimits, Config.InputTypes.NumericLimits,
            v => _maxParallelJobsSingleObject = v).AddTo(parameters);

          new IntConfigParameter(
            ParameterMaxParallelJobsTraceRoute, ParameterMaxParallelJobsTraceRouteDescription,
            ParameterMaxParallelJobsTraceRouteLimits, Config.InputTypes.NumericLimits,
            v => _maxParallelJobsTraceRoute = v).AddTo(parameters);

          // This parameter returns to the usual pattern: it is built with limits, wired to a named
          // handler and added with parameters.Add.
          param = new Config(
            ParameterMinOffsetBetweenRootFirstByteAndChildStart,
            ParameterMinOffsetBetweenRootFirstByteAndChildStartDescription,
            ParameterMinOffsetBetweenRootFirstByteAndChildStartLimits);
          param.OnSetValue += param_OnSetValueMinOffsetBetweenRootFirstByteAndChildStart;
          parameters.Add(param);
        } else {
          // Full apps get the per-URL cancel timeout instead of the non-full-app group above.
          param = new Config(ParameterMaxTestUrlCancelTimeSec, ParameterMaxTestUrlCancelTimeSecDescription,
                             ParameterMaxTestUrlCancelTimeSecLimits);
          param.OnSetValue += param_OnSetValueMaxTestUrlCancelTimeSec;
          parameters.Add(param);
        }
      }
    }


    /// <summary>
    /// Registers only the two regex timeout parameters, using the same names and handlers as the
    /// full AddParameters path. It does not set _parameters, so UpdateRegistry still needs an
    /// earlier AddParameters call.
    /// </summary>
    public static void AddRegexTimeoutParameters(ConfigParameterContainer parameters) {
      var param = new Config(ParameterRegexTimeoutMSecInsight, ParameterRegexTimeoutMSecInsightDescription,
                             ParameterRegexTimeoutMSecInsightLimits, Config.InputTypes.NumericLimits);
      param.OnSetValue += param_OnSetValueRegexTimeoutMSecInsight;
      parameters.Add(param);

      param = new Config(
        ParameterRegexTimeoutMSecZoneHost, ParameterRegexTimeoutMSecZoneHostDescription,
        ParameterRegexTimeoutMSecZoneHostLimits, Config.InputTypes.NumericLimits);
      param.OnSetValue += param_OnSetValueRegexTimeoutMSecZoneHost;
      parameters.Add(param);
    }


    /// <summary>
    /// The sender is cast to Config before ValueBool is read. Raising this handler from any other
    /// sender type throws InvalidCastException.
    /// </summary>
    static void param_OnSetValuePageSpeedScoreViaImpact(object sender, EventArgs e) {
      _doPageSpeedScoreViaImpact = ((Config)sender).ValueBool;
    }


    /// <summary>
    /// Copies the current _showDetails and _showWaterfall values into the container stored by
    /// AddParameters. Only the full path, with onlyScheduleServerUrl false, registers ShowDetails
    /// and ShowWaterfall, so that path has to have run first.
    /// </summary>
    public static void UpdateRegistry() {
      _parameters[ParameterShowDetails].Value = _showDetails;
      _parameters[ParameterShowWaterfall].Value = _showWaterfall;
    }


    /// <summary>
    /// Only forwards to SyntheticUtility.CalculateThroughput. The nullable result, including any
    /// null, is returned unchanged.
    /// </summary>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static double? CalculateThroughput(double bytes, double timeMSec)
      => Interfaces.DataObjects.SyntheticUtility.CalculateThroughput(bytes, timeMSec);


    /// <summary>
    /// Returns two limits through out parameters: the step limit in seconds and the whole-test
    /// limit in milliseconds. A positive MaxStepRuntimeSecOverride on the test takes priority;
    /// otherwise MaxTestTimeSec is used as the step limit. The total is the step limit times
    /// countSteps, and when the step limit is positive it is never less than one step's worth.
    /// </summary>
    public static void CalculateMaxTransactionStepAndTestTimeSec(
      SyntheticNodeTest test, int countSteps, out int maxStepTimeSec, out int maxTransactionTestTimeMSec) {
      // When test is null, the lifted comparison of null > 0 is false. Null tests and zero or
      // negative overrides therefore all give 0 here and take the fallback branch.
      int maxStepTimeSecDirect = test?.MaxStepRuntimeSecOverride > 0 ? test.MaxStepRuntimeSecOverride : 0;

      if (maxStepTimeSecDirect > 0) {
        maxStepTimeSec = maxStepTimeSecDirect;
        // Example: an override of 30 with 4 steps gives 30 * 4 * 1000 = 120000 ms. With countSteps
        // of zero or less Math.Max keeps the total at one step long, as in the fallback branch.
        // The product is computed in int, so very large values can overflow.
        maxTransactionTestTimeMSec = Math.Max(maxStepTimeSecDirect, maxStepTimeSecDirect * countSteps) * 1000;
      }
      else {
        // The fallback per-step value is MaxTestTimeSec, not MaxTransactionStepTimeSec. For
        // example, a MaxTestTimeSec of 60 with 3 steps gives Math.Max(60, 180) * 1000 = 180000 ms.
        maxStepTimeSec = MaxTestTimeSec;
        maxTransactionTestTimeMSec = Math.Max(maxStepTimeSec, maxStepTimeSec * countSteps) * 1000;
      }
    }


    /// <summary>
    /// Uses the same override rule as above. A positive MaxStepRuntimeSecOverride is returned as
    /// is, and a null test, the default argument, falls back to MaxTestTimeSec.
    /// </summary>
    public static int GetMaxTestTimeSec(SyntheticNodeTest test = null) {
      return test?.MaxStepRuntimeSecOverride > 0
               ? test.MaxStepRuntimeSecOverride
               : MaxTestTimeSec;
    }


    /// <summary>
    /// Matches GetMaxTestTimeSec except that the fallback is MaxTransactionStepTimeSec. When an
    /// override is present, both methods return the same number.
    /// </summary>
    public static int GetMaxTransactionStepTimeSec(SyntheticNodeTest test = null) {
      return test?.MaxStepRuntimeSecOverride > 0
               ? test.MaxStepRuntimeSecOverride
               : MaxTransactionStepTimeSec;
    }


    /// <summary>
    /// From here to the end of the class, each Obsolete member keeps the old entry point on this
    /// class and passes its arguments unchanged to the method of the same name on SyntheticUtility.
    /// </summary>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static bool HasMonitorType(long monitorTypeBitFlags, Interfaces.DataObjects.AvailableMonitorType monitorType)
      => Interfaces.DataObjects.SyntheticUtility.HasMonitorType(monitorTypeBitFlags, monitorType);


    /// <summary>
    /// This overload takes a raw byte id instead of the enum and hands it on without converting it
    /// here.
    /// </summary>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static bool HasMonitorType(long monitorTypeBitFlags, byte monitorTypeId)
      => Interfaces.DataObjects.SyntheticUtility.HasMonitorType(monitorTypeBitFlags, monitorTypeId);


    /// <summary>
    /// The result comes entirely from SyntheticUtility.HasMonitorTypeBgpOnly, applied to the same
    /// flags value.
    /// </summary>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static bool HasMonitorTypeBgpOnly(long monitorTypeBitFlags)
      => Interfaces.DataObjects.SyntheticUtility.HasMonitorTypeBgpOnly(monitorTypeBitFlags);


    /// <summary>
    /// The targeted flags come first and the permitted flags second, and that order is kept when
    /// forwarding.
    /// </summary>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static bool AreAnyMonitorTypeBitFlagsTargeted(long monitorTypeBitFlagsTargeted,
                                                         long monitorTypeBitFlagsPermitted)
      => Interfaces.DataObjects.SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlagsTargeted,
                                                           monitorTypeBitFlagsPermitted);


    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static bool HasMonitorTypeDns(long monitorTypeBitFlags)
      => Interfaces.DataObjects.SyntheticUtility.HasMonitorTypeDns(monitorTypeBitFlags);


    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static bool HasMonitorTypeEmulatedPlus(long monitorTypeBitFlags)
      => Interfaces.DataObjects.SyntheticUtility.HasMonitorTypeEmulatedPlus(monitorTypeBitFlags);


    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static bool HasMonitorTypeFeo(long monitorTypeBitFlags)
      => Interfaces.DataObjects.SyntheticUtility.HasMonitorTypeFeo(monitorTypeBitFlags);


    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static bool HasMonitorTypeHttpBased(long monitorTypeBitFlags)
      => Interfaces.DataObjects.SyntheticUtility.HasMonitorTypeHttpBased(monitorTypeBitFlags);


    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static bool HasMonitorTypePingOnly(long monitorTypeBitFlags)
      => Interfaces.DataObjects.SyntheticUtility.HasMonitorTypePingOnly(monitorTypeBitFlags);


    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static bool HasMonitorTypePingTraceRouteOrWifiOnly(long monitorTypeBitFlags)
      => Interfaces.DataObjects.SyntheticUtility.HasMonitorTypePingTraceRouteOrWifiOnly(monitorTypeBitFlags);


    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static bool HasMonitorTypeTraceRouteOnly(long monitorTypeBitFlags)
      => Interfaces.DataObjects.SyntheticUtility.HasMonitorTypeTraceRouteOnly(monitorTypeBitFlags);


    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static bool HasMonitorTypeTraceRouteOrPingOnly(long monitorTypeBitFlags)
      => Interfaces.DataObjects.SyntheticUtility.HasMonitorTypeTraceRouteOrPingOnly(monitorTypeBitFlags);


    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static bool HasMonitorTypeTraceRouteOrWifiOnly(long monitorTypeBitFlags)
      => Interfaces.DataObjects.SyntheticUtility.HasMonitorTypeTraceRouteOrWifiOnly(monitorTypeBitFlags);


    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static bool HasMonitorTypeAdditionalMonitorTypeOnly(long monitorTypeBitFlags)
      => Interfaces.DataObjects.SyntheticUtility.HasMonitorTypeAdditionalMonitorTypeOnly(monitorTypeBitFlags);


    /// <summary>
    /// The name is produced by SyntheticUtility. This forwarder neither caches nor changes the
    /// string.
    /// </summary>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static string GetMonitorTypeEfficientName(Interfaces.DataObjects.AvailableMonitorType monitorType)
      => Interfaces.DataObjects.SyntheticUtility.GetMonitorTypeEfficientName(monitorType);


    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static string GetMonitorTypeAcronym(Interfaces.DataObjects.AvailableMonitorType monitorType)
      => Interfaces.DataObjects.SyntheticUtility.GetMonitorTypeAcronym(monitorType);


    /// <summary>
    /// The enum and byte overloads of GetMonitorTypeQueue both forward to the matching
    /// SyntheticUtility overload.
    /// </summary>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static Interfaces.DataObjects.AvailableMonitorType GetMonitorTypeQueue(Interfaces.DataObjects.AvailableMonitorType monitorType)
      => Interfaces.DataObjects.SyntheticUtility.GetMonitorTypeQueue(monitorType);


    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static Interfaces.DataObjects.AvailableMonitorType GetMonitorTypeQueue(byte monitorTypeId)
      => Interfaces.DataObjects.SyntheticUtility.GetMonitorTypeQueue(monitorTypeId);


    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static long GetMonitorTypeQueueBitFlags(Interfaces.DataObjects.AvailableMonitorType monitorTypeQueue)
      => Interfaces.DataObjects.SyntheticUtility.GetMonitorTypeQueueBitFlags(monitorTypeQueue);


    /// <summary>
    /// The enum and byte overloads of ConvertMonitorTypeToMonitorTypeBitFlags forward in the same
    /// way. Each returns the long flags value exactly as SyntheticUtility computes it.
    /// </summary>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static long ConvertMonitorTypeToMonitorTypeBitFlags(Interfaces.DataObjects.AvailableMonitorType monitorType)
      => Interfaces.DataObjects.SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(monitorType);


    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static long ConvertMonitorTypeToMonitorTypeBitFlags(byte monitorTypeId)
      => Interfaces.DataObjects.SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId);


    /// <summary>
    /// Because of params, calling with no arguments forwards an empty array rather than null.
    /// </summary>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static long ConvertMonitorTypesToMonitorTypeBitFlags(params Interfaces.DataObjects.AvailableMonitorType[] monitorTypes)
      => Interfaces.DataObjects.SyntheticUtility.ConvertMonitorTypesToMonitorTypeBitFlags(monitorTypes);


    /// <summary>
    /// Works in the opposite direction to the conversions above, taking a flags value and returning
    /// an array of monitor types. SyntheticUtility builds the array, and this method passes it back
    /// unchanged.
    /// </summary>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static Interfaces.DataObjects.AvailableMonitorType[] ConvertMonitorTypeBitFlagsToMonitorTypes(
        long monitorTypeBitFlags)
      => Interfaces.DataObjects.SyntheticUtility.ConvertMonitorTypeBitFlagsToMonitorTypes(monitorTypeBitFlags);

  }


}
