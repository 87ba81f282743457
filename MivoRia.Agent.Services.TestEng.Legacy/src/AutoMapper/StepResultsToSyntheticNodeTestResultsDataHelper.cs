/*
 * Converts monitor step results into the legacy synthetic node results objects, one object per
 * step, and gathers each step's capture files keyed by step index. The public entry points choose
 * a resolver from the test's monitor flags. Each resolver maps a step with a lazily built
 * AutoMapper instance and then builds waterfall metrics, where CheckRedirect links redirects and
 * referers before AssignWaterfallMetricToResults sets the page metric. Per-step work then applies
 * error codes, insight overrides, text checks and image captures, and disposes the resolvers'
 * images. Shared state is the static Lazy factories and mappers, plus the time-conversion provider
 * on TemporaryManualContainerSingleton that CreateAutoMapperObject reads.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TypeConverter;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.BusinessObjects;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Linq;
using System.Web;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Factories;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using SkiaSharp;

using AutoMapperUtility = MivoRia.Hawk.Synthetic.Library.AutoMapper.AutoMapperUtility;
using SyntheticNodeCheckUtility = MivoRia.Hawk.Synthetic.Library.SyntheticNodeCheckUtility;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper;

/// <summary>
/// Static helper with no instance state. Every shared object is a static Lazy field, created on
/// first use and then reused by all later calls in the process.
/// </summary>
public static class StepResultsToSyntheticNodeTestResultsDataHelper
{
    /// <summary>
    /// Reading this property forces creation of BuildersFactory, which in turn forces
    /// ResultsObjectFactory. Within this class only WaterfallMetricMapping uses it, and only for
    /// emulated results.
    /// </summary>
    private static IHawkWaterfallMetricsBuilderFactory WaterfallMetricsBuilderFactory
    {
        get { return BuildersFactory.Value; }
    }

    /// <summary>
    /// An error code of zero means the step carries no error. AssignWaterfallMetricToResults starts
    /// from this value and writes a code only once one above zero is reported.
    /// </summary>
    private const ushort NoError = 0;

    /// <summary>
    /// Built through its parameterless constructor on first access. The same instance goes to
    /// BuildersFactory as both of its arguments and to each WaterfallMetricConverter2, so every
    /// waterfall path shares one results object factory.
    /// </summary>
    private static readonly Lazy<LegacyCoreResultsObjectFactory> ResultsObjectFactory = new();

    private static readonly Lazy<BuildersFactory> BuildersFactory =
        new(() => new BuildersFactory(ResultsObjectFactory.Value, ResultsObjectFactory.Value));

    /// <summary>
    /// Stamps a finished step with the run's timing and location data, and a null step is ignored.
    /// ActualRuntime is kept when mapping already set it. The expected runtime, report window,
    /// location and machine name are always replaced from testInfo or the current host.
    /// </summary>
    internal static void FinalizeStepResults(PrimaryBaseSyntheticNodeTestResultsData curStepResultsData, TestInfo testInfo)
    {
         if (curStepResultsData != null)
         {
             // Example: a step mapped with ActualRuntime still at its default takes
             // testInfo.ActualRuntime, while a step that already has a runtime keeps its own.
             if (curStepResultsData.ActualRuntime == default)
                curStepResultsData.ActualRuntime = testInfo.ActualRuntime;
            curStepResultsData.ExpectedRuntime = testInfo.ExpectedRuntime;
            curStepResultsData.ReportWindowTime = testInfo.ReportTestWindow;
            // The cast to short keeps only the low 16 bits of a larger location id in the default
            // unchecked context.
            curStepResultsData.SyntheticLocationId = (short) testInfo.LocationId;
            curStepResultsData.SyntheticMachineName = Environment.MachineName;

            // Only single-object results get their host and tag-type collections filled here.
            if (curStepResultsData is SyntheticNodeSingleObjectTestResultsData sNode)
            {
                sNode.PopulateHostCollections(false);
                sNode.PopulateTagTypes(false);
            }
        }
    }

    /// <summary>
    /// Construction hook that all four mappers register through ConstructServicesUsing, so
    /// AutoMapper calls it whenever a profile needs a converter or resolver instance. A request for
    /// either waterfall converter type yields a WaterfallMetricConverter2 wired with services from
    /// TemporaryManualContainerSingleton and fresh resolvers. Every other type is created through
    /// its parameterless constructor.
    /// </summary>
    private static object CreateAutoMapperObject(Type objectType)
    {
        object result;
        if (objectType == typeof(WaterfallMetricConverter) || objectType == typeof(WaterfallMetricConverter2))
        {
            // A new converter is built on each request. It takes whatever time-conversion provider
            // the singleton holds at that moment, which the TestEng entry point creates before any
            // mapping.
            result = new WaterfallMetricConverter2(
                ResultsObjectFactory.Value,
                TemporaryManualContainerSingleton.Instance.Log,
                TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider,
                DataCacheUtilityFactory.Create(
                    TemporaryManualContainerSingleton.Instance.DataCacheProvider,
                    TemporaryManualContainerSingleton.Instance.FileSystem),
                new EncodedDataBufferResolver(),
                new HeaderValueResolver(),
                new SslCaptureDataResolver(),
                new TimeFrameResolver());
        }
        else
        {
            // For a type without a public parameterless constructor, Activator.CreateInstance
            // throws MissingMethodException, so such a type needs its own branch above.
            result = Activator.CreateInstance(objectType);
        }

         return result;
     }

     /// <summary>
     /// Browser-only variant: every step goes through ResolveBrowser, and the step objects are
     /// chained through NextStep starting from the first. One capture entry is added per step under
     /// keys 0, 1, 2 and so on. With no steps it returns null results and an empty dictionary.
     /// </summary>
     public static Tuple<SyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>> GetLegacyBrowserTestResultsData(
         IMonitorTestResults monitorTestResults, SyntheticNodeTest test, ILogger log)
     {
         SyntheticNodeTestResultsData        syntheticNodeTestResultsData = null;
         SyntheticNodeEmulatedTestResultsData outResultsData = null;
         SortedDictionary<byte, CaptureFileData> dictCapturesOut = new SortedDictionary<byte, CaptureFileData>();
         int                                 stepCounter = 0;
         Tuple<BaseSyntheticNodeTestResultsData, SKImage, List<Tuple<SKImage, int>>> resolvedResults;

         if (monitorTestResults.StepResults.Any())
         {
             foreach (var stepResult in monitorTestResults.StepResults)
             {
                 resolvedResults = ResolveBrowser(stepResult);
                 // The first step becomes the head that is returned. Each later step is attached
                 // to the current tail's NextStep and then becomes the tail, so three steps give
                 // head, step 2, step 3.
                 if (syntheticNodeTestResultsData == null)
                 {
                     syntheticNodeTestResultsData = resolvedResults.Item1 as SyntheticNodeTestResultsData;
                     outResultsData = syntheticNodeTestResultsData;
                 }
                 else
                 {
                     outResultsData.NextStep = resolvedResults.Item1 as SyntheticNodeTestResultsData;
                     outResultsData          = outResultsData.NextStep;
                 }

                 // Here the report window comes from the test definition, not from a TestInfo as
                 // on the TestEng path.
                 outResultsData.ReportWindowTime = test.ReportWindowTime;

                 // An entry is created for every step even when no snapshot condition holds, so
                 // the dictionary holds one entry per step.
                 CaptureFileData capturefile = new CaptureFileData();
                 // && binds tighter than ||, so this reads: always capture, or capture on error,
                 // or capture on error page. Example: DoCaptureSnapshotFinal false,
                 // DoCaptureSnapshotFinalOnError true and HasError true saves the screenshot.
                 if (test.DoCaptureSnapshotFinal ||
                     test.DoCaptureSnapshotFinalOnError && outResultsData.HasError ||
                     test.DoCaptureSnapshotFinalOnErrorPage && outResultsData.HasErrorPage)
                 {
                    // SaveImageCapture does not dispose the screenshot; it and the frames are
                    // disposed below, once the capture entry is added.
                    SyntheticNodeImageUtility.SaveImageCapture(resolvedResults.Item2, outResultsData as IScreenShotResultsData, capturefile,
                        0, false, log, out _);
                 }

                 // The key is the step position cast to byte, and Add throws on a duplicate key.
                 // Steps 0 to 255 fill keys 0 to 255; the 257th step wraps to key 0, so its Add
                 // throws ArgumentException.
                 dictCapturesOut.Add((byte) stepCounter++, capturefile);

                 // The screenshot and frames are disposed as soon as their step is processed, so
                 // native image memory is not held across the loop.
                 resolvedResults.Item2?.Dispose();
                 if (resolvedResults.Item3 is not null)
                 {
                     foreach (var frame in resolvedResults.Item3)
                     {
                         frame?.Item1?.Dispose();
                     }
                 }
             }
         }

         return Tuple.Create(syntheticNodeTestResultsData, dictCapturesOut);
     }

     /// <summary>
     /// Entry point that uses the default resolvers (ResolveSno, ResolveSne, ResolveBrowser) and
     /// creates the time-conversion provider from testInfo.
     /// </summary>
     public static Tuple<BaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyResultsDataForTestEng(IMonitorTestResults monitorTestResults, TestInfo testInfo, ILogger log)
     {
         return GetLegacyResultsDataForTestEng(monitorTestResults, testInfo, log, ResolveSno, ResolveSne, ResolveBrowser);
     }

     /// <summary>
     /// Runs each step through the resolver that matches the monitor flags and links emulated steps
     /// through NextStep. Per step it then applies response-code checks, the final error code,
     /// insight overrides, custom data, text capture checks and image captures. Afterwards it
     /// copies run-level data onto the head object. It returns the head results, the captures keyed
     /// by step index, and the mapped test, which is null when there were no steps. The resolvers
     /// are parameters so callers can substitute them.
     /// </summary>
     public static Tuple<BaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyResultsDataForTestEng(IMonitorTestResults monitorTestResults, TestInfo testInfo, ILogger log,
         Func<IStepResults,Tuple<BaseSyntheticNodeTestResultsData,SKImage>> snoResolve,
         Func<IStepResults,Tuple<BaseSyntheticNodeTestResultsData,SKImage>> sneResolve,
         Func<IStepResults,Tuple<BaseSyntheticNodeTestResultsData,SKImage, List<Tuple<SKImage,int>>>> browserResolve,
         bool skipConversionProviderCreation = false)
     {
         // The provider is created before any mapping because the waterfall converter built in
         // CreateAutoMapperObject takes whatever provider the singleton holds at that point.
         if (!skipConversionProviderCreation)
         {
             TemporaryManualContainerSingleton.Instance.CreateAgent20TimeConversionProvider(
                 testInfo.TimingProviderUtcTimeBase, testInfo.TimingProviderFrequency);
         }

         BaseSyntheticNodeTestResultsData            syntheticNodeTestResultsData = null;
         BaseSyntheticNodeTestResultsData            outResultsData               = null;
         SyntheticNodeEmulatedTestResultsData        emulatedResultsData      = null;
         // The integer from testInfo is read as a flag set. Several flags can be set at once, and
         // the checks below decide which one wins.
         AvailableMonitorTypeFlags availableMonitorTypeFlags = (AvailableMonitorTypeFlags) testInfo.AvailableMonitorTypeBitFlagValue;
         var         isSpotSingleObject       = availableMonitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.SnoTest);
         var         isFlashTrace             = availableMonitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.FlashTrace);
         var         isWebBrowserEmulation    = availableMonitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.WebBrowserEmulation);
         var         isNewContentMetrics      = availableMonitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.NewContentMetrics);
         var         isDataIntelligence       = availableMonitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.DataIntelligence);
         // Flash trace, new content metrics and data intelligence all use the browser resolver.
         var         isBrowserTest            = isFlashTrace || isNewContentMetrics || isDataIntelligence;
         // Same value as the class-level NoError, which this local shadows inside the method.
         const ushort NoError  = 0;
         SortedDictionary<byte, CaptureFileData>     dictCapturesOut = new SortedDictionary<byte, CaptureFileData>();
         SyntheticNodeTest test = null;
         if (monitorTestResults.StepResults.Any())
         {
             // An index loop is used because the last step is recognised by its position and the
             // index doubles as the capture key.
             for (var stepCounter = 0; stepCounter < monitorTestResults.StepResults.Count; stepCounter++)
             {
                 var stepResult = monitorTestResults.StepResults[stepCounter];

                 Tuple<BaseSyntheticNodeTestResultsData, SKImage> resolvedResults;
                 Tuple<BaseSyntheticNodeTestResultsData, SKImage, List<Tuple<SKImage, int>>> browserResolvedResults = null;
                
                 // Resolvers are chosen in this order: web browser emulation, then single object,
                 // then the browser group. A flag value with none of these set throws as soon as
                 // the first step is processed.
                 if (isWebBrowserEmulation)
                 {
                     resolvedResults = sneResolve.Invoke(stepResult);
                 }
                 else if (isSpotSingleObject)
                 {
                     resolvedResults = snoResolve.Invoke(stepResult);
                 }
                 else if (isBrowserTest)
                 {
                     browserResolvedResults = browserResolve.Invoke(stepResult);
                     // The browser tuple is narrowed to results and screenshot so the shared code
                     // below treats every monitor type alike. The filmstrip frames stay reachable
                     // through browserResolvedResults.
                     resolvedResults = Tuple.Create(browserResolvedResults.Item1, browserResolvedResults.Item2);
                 }
                 else
                 {
                     throw new InvalidOperationException("No monitor specified!");
                 }
              
                 // Only emulated results are chained. When the first step is not emulated, later
                 // steps are not linked and outResultsData keeps pointing at the first step's
                 // object, so the per-step work below is applied to that object again.
                 if (syntheticNodeTestResultsData == null)
                 {
                     syntheticNodeTestResultsData = resolvedResults.Item1;
                     outResultsData               = syntheticNodeTestResultsData;
                     emulatedResultsData      = outResultsData as SyntheticNodeEmulatedTestResultsData;
                } 
                else
                {
                    if (emulatedResultsData is not null)
                    {
                        emulatedResultsData.NextStep = resolvedResults.Item1 as SyntheticNodeEmulatedTestResultsData;
                        emulatedResultsData = emulatedResultsData.NextStep;
                        outResultsData      = emulatedResultsData;
                    }
                }

                // It's the same for all step iterations, so we only check it once
                if (test == null)
                    test = ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // Runs for every step against the final metric of outResultsData, using the
                // response-code settings of the mapped test.
                SyntheticNodeTestResultsData.CheckMetricResponseCodeFailure(test, outResultsData.PageMetric.GetFinalMetric());

                // The monitor's reported error code is applied on the last step only. Earlier
                // steps keep the codes set during mapping.
                if (stepCounter == monitorTestResults.StepResults.Count - 1) // Last step iteration
                {
                    if (stepResult.OtherData.TryGetValue("common.results.error-code", out string errorCodeRaw))
                    {
                        // Test type 1 uses the transaction-specific translation of the raw code,
                        // and every other type uses the general one.
                        var winHttpErrCode = testInfo.TestTypeId == 1
                            ? AutoMapperUtility.GetTransactionTestWinHttpErrorCode(errorCodeRaw)
                            : AutoMapperUtility.GetWinHttpErrorCode(errorCodeRaw);

                        var existingError = outResultsData.PageMetric.GetFinalMetric().ErrorCode;
                        // The monitor's code replaces the current one only when the final metric
                        // reports 0 or 12017; any other existing code is kept. The check reads
                        // GetFinalMetric(), while the write goes to PageMetric itself.
                        if ((existingError.Equals(NoError)) ||
                            (existingError.Equals(12017)))
                        {
                            outResultsData.PageMetric.ErrorCode = (ushort)winHttpErrCode;

                            // Some check logic requires the test transaction error reason to be specified
                            if (emulatedResultsData is not null && test.IsTransactionalTest)
                            {
                                // The failure detail is copied only for emulated results of a
                                // transactional test, and only when the monitor supplied it.
                                if (stepResult.OtherData.TryGetValue("common.results.tx.error-details", out string transactionError))
                                {
                                    emulatedResultsData.TransactionCommandFailure = transactionError;
                                }
                            }
                        }
                    }
                }

                // FinalizeStepResults ignores null, which is why it can run before the null check
                // that guards the remaining work.
                FinalizeStepResults(outResultsData, testInfo);

                if (outResultsData is not null)
                {
                    // Translating insight keys needs the mapped test, which is why test is
                    // resolved above before this call.
                    AssignInsightOverrides(stepResult, outResultsData, test, log);

                    outResultsData.CheckCustomData(test.ListCustomTestDataElements);

                    // Here the order is single object first, then emulation, then the browser
                    // types, which differs from the resolver order above when both the
                    // single-object and emulation flags are set. The throw is reached only when no
                    // flag holds, a case the resolver selection already rejects.
                    var availableMonitorType = isSpotSingleObject
                        ? AvailableMonitorType.SpotSingleObject
                        : isWebBrowserEmulation ? AvailableMonitorType.WebBrowserEmulation
                        : isFlashTrace ? AvailableMonitorType.FlashTrace
                        : isNewContentMetrics ? AvailableMonitorType.NewContentMetrics
                        : isDataIntelligence ? AvailableMonitorType.DataIntelligence
                        : throw new InvalidOperationException("Need to add new monitor type handling!");

                    // The text-capture check is given the capture dictionary and the step index as
                    // a byte. The snapshot and filmstrip code below reuses any entry already
                    // stored under that index and creates one only otherwise.
                    SyntheticNodeCheckUtility.CheckTextCaptureData(availableMonitorType,
                        test,
                        outResultsData.ConvertToTestWaterfall(), (byte) stepCounter,
                        outResultsData.ActualRuntime,
                        outResultsData.HasError, outResultsData.HasErrorPage,
                        dictCapturesOut, log,
                        false);

                    var isSnapshot = (test.DoCaptureSnapshotFinal ||
                                      test.DoCaptureSnapshotFinalOnError && outResultsData.HasError ||
                                      test.DoCaptureSnapshotFinalOnErrorPage && outResultsData.HasErrorPage);
                    CaptureFileData capturefile;
                    ImageCaptureData imgCapture;
                    if (isSnapshot)
                    {
                        // The default single-object and emulation resolvers return a null image,
                        // so with them only browser steps reach this save.
                        if (resolvedResults.Item2 is not null)
                        {
                            if (!dictCapturesOut.TryGetValue((byte)stepCounter, out capturefile))
                            {
                                capturefile = new CaptureFileData(test.SyntheticLocationId);
                                capturefile.ActualRuntimeUtc = outResultsData.ActualRuntime;
                                capturefile.CreateDateUtc = DateTime.UtcNow;
                                capturefile.DivisionId = test.DivisionId;
                                capturefile.IsInstantaneous = test.IsInstantaneousTest;
                                // Instantaneous runs are identified by InstantaneousId and get
                                // DateTime.MinValue as their report window. Scheduled runs use
                                // TestId and the test's report window.
                                capturefile.Id = test.IsInstantaneousTest ? test.InstantaneousId : test.TestId;
                                capturefile.MonitorTypeId = (byte)availableMonitorType;
                                capturefile.ReportWindowUtc = test.IsInstantaneousTest ? DateTime.MinValue : test.ReportWindowTime;
                                capturefile.TransactionStepIndex = (byte)stepCounter;
                                capturefile.StoreInDataCenter = test.DoUploadCapturesToDataCenterCaptureServer;
                            }

                            // The snapshot is saved with offset 0 and the flag set to false, while
                            // filmstrip frames below pass their own offset and true.
                            SyntheticNodeImageUtility.SaveImageCapture(resolvedResults.Item2, outResultsData as IScreenShotResultsData,
                                capturefile, 0, false, log, out imgCapture);

                            dictCapturesOut[(byte) stepCounter] = capturefile;
                        }
                    }

                    // Filmstrip frames exist only on the browser path, because
                    // browserResolvedResults stays null for the other resolvers. Every frame goes
                    // into the same capture entry as the step's snapshot, and the frame's int is
                    // passed as its offset.
                    if (test.DoCaptureSnapshotFilmStrip)
                    {
                        if (browserResolvedResults is not null &&
                            browserResolvedResults.Item3 is not null)
                        {
                            if (!dictCapturesOut.TryGetValue((byte)stepCounter, out capturefile))
                            {
                                capturefile = new CaptureFileData(test.SyntheticLocationId);
                                capturefile.ActualRuntimeUtc = outResultsData.ActualRuntime;
                                capturefile.CreateDateUtc = DateTime.UtcNow;
                                capturefile.DivisionId = test.DivisionId;
                                capturefile.IsInstantaneous = test.IsInstantaneousTest;
                                capturefile.Id = test.IsInstantaneousTest ? test.InstantaneousId : test.TestId;
                                capturefile.MonitorTypeId = (byte)availableMonitorType;
                                capturefile.ReportWindowUtc = test.IsInstantaneousTest ? DateTime.MinValue : test.ReportWindowTime;
                                capturefile.TransactionStepIndex = (byte)stepCounter;
                                capturefile.StoreInDataCenter = test.DoUploadCapturesToDataCenterCaptureServer;
                            }

                            foreach (var frame in browserResolvedResults.Item3)
                            {
                                SyntheticNodeImageUtility.SaveImageCapture(frame.Item1, outResultsData as IScreenShotResultsData,
                                    capturefile, frame.Item2, true, log, out imgCapture);

                                dictCapturesOut[(byte) stepCounter] = capturefile;
                            }
                        }
                    }
                }

                // Images are disposed at the end of every step whether or not they were saved.
                // Clearing the locals drops the references before the next step.
                if (resolvedResults is not null &&
                    resolvedResults.Item2 is not null)
                {
                    resolvedResults.Item2.Dispose();
                    resolvedResults = null;
                }

                if (browserResolvedResults is not null)
                {
                    browserResolvedResults.Item2?.Dispose();
                    if (browserResolvedResults.Item3 is not null)
                    {
                        foreach (var frame in browserResolvedResults.Item3)
                        {
                            frame?.Item1?.Dispose();
                        }
                    }

                    browserResolvedResults = null;
                }
            }
        }

        // Run-level data goes onto the head results object, which the first processed step sets.
        if (monitorTestResults.OtherData != null)
        {
            // Global variables can arrive as two parallel lists paired by index: keys ["a","b"]
            // with values ["1","2"] add a=1 and b=2. If the counts differ, nothing from the lists
            // is added and a warning is logged.
            if (monitorTestResults.OtherData.TryGetValue("common.results.tx.global-variables.keys.list-string", out List<string> globalVariablesKeyListRaw))
            {
                if (monitorTestResults.OtherData.TryGetValue("common.results.tx.global-variables.values.list-string", out List<string> globalVariableValuesListRaw))
                {
                    if (globalVariablesKeyListRaw.Count == globalVariableValuesListRaw.Count)
                    {
                        for (var i = 0; i < globalVariablesKeyListRaw.Count; i++)
                        {
                            syntheticNodeTestResultsData.AddGlobalVariable(globalVariablesKeyListRaw[i], globalVariableValuesListRaw[i]);
                        }
                    }
                    else
                    {
                        log.Warn("Unable to add Global Variables due to count mismatch");
                    }
                }
            }

            // A dictionary form is read after the list form and adds its entries too. Each value
            // is cast to string, so a non-string value throws InvalidCastException.
            if (monitorTestResults.OtherData.TryGetValue("common.results.tx.global-variables", out IReadOnlyDictionary<string, object> globalVariablesRaw))
            {
                foreach(var globalVariable in globalVariablesRaw)
                {
                    syntheticNodeTestResultsData.AddGlobalVariable(globalVariable.Key, (string)globalVariable.Value);

                }
            }

            // In case if browser emulation monitor has useChannelSpecificContent - report specific version here otherwise it would be a generic output
            if (monitorTestResults.OtherData.TryGetValue("results.web-browser.specific-browser-version", out string refinedBrowserVersion))
                syntheticNodeTestResultsData.MonitorVersion = refinedBrowserVersion;

            // Certificate expiry and issuer are set only when their lookups succeed; otherwise the
            // fields keep their current values.
            if (monitorTestResults.OtherData.TryGetValue("results.certificate-expire-date", out DateTime sslCertificateValidTo))
                syntheticNodeTestResultsData.SslCertificateValidTo = sslCertificateValidTo;

            if (monitorTestResults.OtherData.TryGetValue("results.certificate-issuer", out string sslCertificateIssuer))
                syntheticNodeTestResultsData.SslCertificateIssuer = sslCertificateIssuer;

            // AssignTracingId spreads the trace id over the whole emulated chain. The other
            // run-level values above go to the head object only.
            if (monitorTestResults.OtherData.TryGetValue("results.otel-trace-id", out string traceId))
                AssignTracingId(syntheticNodeTestResultsData, traceId);
        }
            
        return Tuple.Create(syntheticNodeTestResultsData, dictCapturesOut, test);
     }

     /// <summary>
     /// Maps TestInfo to a SyntheticNodeTest definition through the lazily built mapper, producing
     /// a new object on each call.
     /// </summary>
     internal static SyntheticNodeTest ResolveSyntheticNodeTestFromTestInfo(TestInfo testInfo)
     {
         var mapper = SyntheticNodeTestMapper.Value;
         var source = mapper.Map<SyntheticNodeTest>(testInfo);

         return source;
     }

     /// <summary>
     /// Each mapper configuration is built once, on first use. Lazy&lt;T&gt; built from a factory
     /// defaults to thread-safe initialization, so concurrent first calls still build one mapper.
     /// </summary>
     private static readonly Lazy<IMapper> SyntheticNodeTestMapper = new(() =>
     {
         var mapperConfig = new MapperConfiguration(cfg_ =>
         {
             // Routes construction of the converters and resolvers named in the profiles through
             // CreateAutoMapperObject.
             cfg_.ConstructServicesUsing(CreateAutoMapperObject);
             cfg_.AddProfile<SyntheticNodeTestProfile>();
         });

         var mapper = mapperConfig.CreateMapper();
         return mapper;
     });

     /// <summary>
     /// Used for browser steps. Besides the results and waterfall profiles, it carries the
     /// screenshot and filmstrip profiles that turn the same step source into images.
     /// </summary>
     private static readonly Lazy<IMapper> SyntheticNodeTestResultsMapper = new(() =>
     {
         var mapperConfig = new MapperConfiguration(cfg_ =>
         {
             cfg_.ConstructServicesUsing(CreateAutoMapperObject);
             cfg_.AddProfile<SyntheticNodeTestResultsDataProfile>();
             cfg_.AddProfile<WaterfallMetricProfile>();
             cfg_.AddProfile<ScreenshotProfile>();
             cfg_.AddProfile<FilmstripProfile>();
        });

         var mapper = mapperConfig.CreateMapper();
         return mapper;
     });

     /// <summary>
     /// Maps one step into browser results, builds its waterfall, and then maps the screenshot and
     /// filmstrip frames from the same source. The caller owns the returned images and disposes
     /// them after use.
     /// </summary>
     private static Tuple<BaseSyntheticNodeTestResultsData, SKImage, List<Tuple<SKImage,int>>> ResolveBrowser(IStepResults source)
     {
         var mapper = SyntheticNodeTestResultsMapper.Value;

         var dest = mapper.Map<SyntheticNodeTestResultsData>(source); 

         // Waterfall metrics must be mapped after the initial mapping since we need
         // information on the results to build the waterfall
         WaterfallMetricMapping(mapper, source, dest); 

         var screenshot    = mapper.Map<SKImage>(source);
         var filmstrip     = mapper.Map<List<Tuple<SKImage,int>>>(source);

         return Tuple.Create((BaseSyntheticNodeTestResultsData) dest, screenshot, filmstrip);
     }

     /// <summary>
     /// Emulation resolver: the same two-stage mapping with its own mapper. It produces no image,
     /// so the second tuple item is null.
     /// </summary>
     private static Tuple<BaseSyntheticNodeTestResultsData, SKImage> ResolveSne(IStepResults source)
     {
         var mapper = SyntheticNodeEmulatedTestResultsMapper.Value;

         var dest = mapper.Map<SyntheticNodeEmulatedTestResultsData>(source);

         WaterfallMetricMapping(mapper, source, dest);

         return Tuple.Create((BaseSyntheticNodeTestResultsData)dest,(SKImage)null);
     }

     private static readonly Lazy<IMapper> SyntheticNodeEmulatedTestResultsMapper = new(() =>
     {
         var mapperConfig = new MapperConfiguration(cfg_ =>
         {
             cfg_.ConstructServicesUsing(CreateAutoMapperObject);
             cfg_.AddProfile<SneTestResultsDataProfile>();
             cfg_.AddProfile<WaterfallMetricProfile>();
         });

         var mapper = mapperConfig.CreateMapper();
         return mapper;
     });

     /// <summary>
     /// Single-object resolver with the same shape as ResolveSne, using the single-object profile.
     /// </summary>
     private static Tuple<BaseSyntheticNodeTestResultsData, SKImage> ResolveSno(IStepResults source)
     {
         var mapper = SyntheticNodeSingleObjectTestResultsMapper.Value;

         var dest = mapper.Map<SyntheticNodeSingleObjectTestResultsData>(source);

         WaterfallMetricMapping(mapper, source, dest);

         return Tuple.Create((BaseSyntheticNodeTestResultsData)dest, (SKImage)null);
     }

     private static readonly Lazy<IMapper> SyntheticNodeSingleObjectTestResultsMapper = new(
         () =>
         {
             var mapperConfig = new MapperConfiguration(cfg_ =>
             {
                 cfg_.ConstructServicesUsing(CreateAutoMapperObject);
                 cfg_.AddProfile<SnoTestResultsDataProfile>();
                 cfg_.AddProfile<WaterfallMetricProfile>();
             });

             var mapper = mapperConfig.CreateMapper();
             return mapper;
         });

     /// <summary>
     /// Builds waterfall metrics for a step that is already mapped. Emulated results go through a
     /// builder from the shared factory, which needs Results set before BuildWaterfallMetrics runs.
     /// Every other results type maps the metric list directly and does redirect linking and
     /// assignment in an AfterMap callback.
     /// </summary>
     private static void WaterfallMetricMapping(IMapper mapper, IStepResults source, BaseSyntheticNodeTestResultsData stepResults)
     { 
         var emulatedTestResultsData = stepResults as SyntheticNodeEmulatedTestResultsData;

         if (emulatedTestResultsData != null)
         {
             var builder = WaterfallMetricsBuilderFactory.Create<SyntheticNodeEmulatedTestResultsData>(mapper);
             builder.Results = emulatedTestResultsData;
             builder.BuildWaterfallMetrics(source);
         }
         else
         {
             // The mapped list returned here is not kept. The results reach stepResults only
             // through the AfterMap callback below.
             mapper.Map<IReadOnlyList<IMetricItem>, IReadOnlyList<SyntheticNodeWaterfallMetric>>(source.Metrics,
                 opt_ =>
                 {
                     // The step's time frame is passed to the converters through opt_.Items under
                     // the same key. When the step has none, the default value left by TryGetValue
                     // is stored.
                     source.OtherData.TryGetValue(
                         "common.results.metrics.timeframe.step",
                         out TimeFrame timeframe1);
                     opt_.Items["common.results.metrics.timeframe.step"] = timeframe1;

                     opt_.AfterMap((src_, dst_) =>
                     {
                         // Index of metrics by Name, case-insensitive, with null entries skipped.
                         // When two metrics share a name the first one wins, which keeps
                         // ToDictionary from throwing on duplicate keys.
                         IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrls = dst_
                             .Where(x => x != null)
                             .GroupBy(m => m.Name, StringComparer.OrdinalIgnoreCase)
                             .ToDictionary(
                                 g => g.Key,
                                 g => g.First());
                         IDictionary<string, SyntheticNodeWaterfallMetric>
                             dictionaryUrlsRedirecting = new Dictionary<string, SyntheticNodeWaterfallMetric>();

                         // Metrics are visited in waterfall order with one shared redirect table.
                         // A Location seen on an earlier response can therefore link the later
                         // request for that URL.
                         foreach (var syntheticNodeWaterfallMetric in dst_)
                         {
                             if (syntheticNodeWaterfallMetric == null)
                                 continue;
                             CheckRedirect(syntheticNodeWaterfallMetric, dictionaryUrls,
                                 dictionaryUrlsRedirecting);
                         }

                         // Runs after redirect linking, so the parent and redirect links set by
                         // CheckRedirect are already on the metrics it stores.
                         AssignWaterfallMetricToResults(dst_, stepResults);
                     });
                 });
         }
     }

     /// <summary>
     /// Copies insight overrides from the step's OtherData onto the page's final metric. Each key
     /// is translated through the test's division insight definitions, and keys that do not resolve
     /// are skipped. Two pairs of parallel lists are read first, then two dictionaries, and a key
     /// found in several sources is added once per source.
     /// </summary>
     private static void AssignInsightOverrides(IStepResults stepResults, BaseSyntheticNodeTestResultsData legacyStepResults, SyntheticNodeTest legacyTest, ILogger log)
     {
         if (stepResults == null || legacyStepResults == null) 
            return;

        // Nothing is applied unless there is a page metric with a final metric to attach to.
        var legacyStepResultsMetric = legacyStepResults.PageMetric?.GetFinalMetric();
         if (legacyStepResultsMetric == null) 
            return;

         if (stepResults.OtherData.TryGetValue(
             "common.results.metrics.insight.insight.override.indicator.keys.list-string", out List<string> keyListRelIndicators)) 
         {
             if (stepResults.OtherData.TryGetValue(
                 "common.results.metrics.insight.insight.override.indicator.values.list-numeric",
                 out List<double> valueListRelIndicators))
             {
                 // Lists pair by index. Example: keys ["a","b"] with values [1.5, 2.0], where only
                 // "a" resolves, to indicator 7, give a single AddCustomDataMetric(7, 1.5). A
                 // count mismatch adds nothing from these lists and logs a warning.
                 if (keyListRelIndicators.Count == valueListRelIndicators.Count)
                 {
                     int indicatorOverride = default;
                     for (var i = 0; i < keyListRelIndicators.Count; i++)
                     {
                         if (legacyTest.FindDivisionInsightIndicator(
                                 keyListRelIndicators[i],
                                 out indicatorOverride))
                         {
                             legacyStepResultsMetric.AddCustomDataMetric(indicatorOverride, valueListRelIndicators[i]);
                         }
                     }
                 }
                 else
                 {
                     log.Warn("Unable to set Indicator data due to count mismatch");
                 }
             }
         }

         // Tracepoints follow the same pairing rules, but they carry string values and become
         // custom data dimensions.
         if (stepResults.OtherData.TryGetValue(
             "common.results.metrics.insight.insight.override.tracepoint.keys.list-string", out List<string> keyListRelTracepoints))
         {
             if (stepResults.OtherData.TryGetValue(
                 "common.results.metrics.insight.insight.override.tracepoint.values.list-string",
                 out List<string> valueListRelTracepoints))
             {
                 if (keyListRelTracepoints.Count == valueListRelTracepoints.Count)
                 {
                     int tracepointOverride = default;
                     for (var i = 0; i < keyListRelTracepoints.Count; i++)
                     {
                         if (legacyTest.FindDivisionInsightTracepoint(
                                 keyListRelTracepoints[i],
                                 out tracepointOverride))
                         {
                             legacyStepResultsMetric.AddCustomDataDimension(tracepointOverride, valueListRelTracepoints[i]);
                         }
                     }
                 }
                 else
                 {
                     log.Warn("Unable to set Tracepoint data due to count mismatch");
                 }
             }
         }

         // The dictionary forms need no count check, and each entry's key is translated the same
         // way.
         if (stepResults.OtherData.TryGetValue(
             "common.results.metrics.insight.insight.override.indicator", out IReadOnlyDictionary<string, double> keyOverridesRelIndicators))
         {
             int indicatorOverride = default;
             foreach (var keyOverride in keyOverridesRelIndicators)
             {
                 if (legacyTest.FindDivisionInsightIndicator(
                     keyOverride.Key,
                     out indicatorOverride))
                 {
                     legacyStepResultsMetric.AddCustomDataMetric(indicatorOverride, keyOverride.Value);
                 }
             }
         }
         
         if (stepResults.OtherData.TryGetValue(
             "common.results.metrics.insight.insight.override.tracepoint",
             out IReadOnlyDictionary<string, string> keyOverridesRelTracepoints))
         {
             int tracepointOverride = default;
             foreach (var keyOverride in keyOverridesRelTracepoints)
             {
                 if (legacyTest.FindDivisionInsightTracepoint(
                         keyOverride.Key,
                         out tracepointOverride))
                 {
                    legacyStepResultsMetric.AddCustomDataDimension(tracepointOverride, keyOverride.Value);
                }
             }
         }
     }

     /// <summary>
     /// Walks the mapped metrics in order. Position 0 becomes the page metric, and each later one
     /// is linked to its initiator and, depending on the results type, added as a page item or
     /// chained as a redirect. Processing stops early once a WinHTTP code above zero is recorded,
     /// and total time is recomputed at the end.
     /// </summary>
     private static void AssignWaterfallMetricToResults(IReadOnlyList<SyntheticNodeWaterfallMetric> metrics, BaseSyntheticNodeTestResultsData resultsData)
     {
         SyntheticNodeEmulatedTestResultsData emulatedData = resultsData as SyntheticNodeEmulatedTestResultsData;
         // sData is set for the single-object type and its subclasses, but the GetType check below
         // restricts chaining to the exact type.
         SyntheticNodeSingleObjectTestResultsData sData = resultsData as SyntheticNodeSingleObjectTestResultsData;

         ushort winHttpErrorCode = NoError;
         SyntheticNodeWaterfallMetric prevMetricRef = null;
         // WaterfallIndex is the position in the list, with null slots counted, so the indexes
         // stay aligned with the WaterfallIndexInitiator values.
         for (var idxOn = 0; idxOn < metrics.Count(); idxOn++)
         {
             var current = metrics[idxOn];
             // A null slot breaks the redirect chain: with [A, null, C] on single-object results,
             // C is not linked to A.
             if (current == null)
             {
                prevMetricRef = null;
                continue;
             }

             current.WaterfallIndex = (ushort) idxOn;
             if (idxOn == 0)
             {
                 resultsData.PageMetric = current;
                 // An empty text body is filled from the binary content of the page response.
                 if (string.IsNullOrEmpty(resultsData.PageMetric.HttpResponseContent))
                 {
                     resultsData.PageMetric.UpdateHttpResponseContentFromBinary(true);
                 }
             }
             else
             {
                 var isRedirect = false;

                 // The initiator index points back into this same list, so if that slot is null,
                 // MetricInitiator is null.
                 if (current.WaterfallIndexInitiator.HasValue)
                     current.MetricInitiator = metrics[current.WaterfallIndexInitiator.Value];

                 // For emulated results, only top-level metrics (RedirectLevel 0) are added as
                 // page items. Add's result becomes isRedirect, and Add may set winHttpErrorCode
                 // through the ref argument. Deeper levels only become the previous reference.
                 if (emulatedData != null && current.RedirectLevel == 0)
                 {
                     isRedirect = emulatedData.Add(new TestWaterfallItem(TestWaterfallItem.WaterfallType.Page, current), false, ref winHttpErrorCode);
                 }
                 else if (sData != null && sData.GetType() == typeof(SyntheticNodeSingleObjectTestResultsData))
                 {
                     // Single-object results chain each metric to the one before it: [A, B, C]
                     // gives A.MetricRedirect = B and B.MetricRedirect = C.
                     if (prevMetricRef != null)
                     {
                         prevMetricRef.MetricRedirect = current;                            
                     }
                        
                     isRedirect = true;
                 }

                 // Non-redirect metrics skip the error check and only become the previous
                 // reference.
                 if (isRedirect == false)
                 {
                     prevMetricRef = current;
                     continue;
                 }
             }

             // The first nonzero code is written to the page metric and the loop stops, so the
             // remaining metrics get no WaterfallIndex or links.
             if (winHttpErrorCode > 0)
             {
                 resultsData.PageMetric.ErrorCode = winHttpErrorCode;
                 break;
             }

             prevMetricRef = current;
         }

         // Runs after the loop, including after an early break.
         resultsData.UpdateTotalTime();
     }

     private static bool LookupDictionaryUrls( string url, 
                                        IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrls,
                                        out SyntheticNodeWaterfallMetric metricFound)
    {
         var found = dictionaryUrls.TryGetValue(url, out metricFound);
         if (!found && 8 < url.Length)
         {
             // This is all working on the FQDN, so look for the slash after the domain and peel off the query params
             var startQueryParams = url.IndexOf('/', 8);
             if (-1 == startQueryParams)
             {
                 // Example: a bare host URL missing from the index is tried again as the same URL
                 // plus "/", which matches a metric named with the root path.
                 url += "/";
                 found = dictionaryUrls.TryGetValue(url, out metricFound);
             }
         }

         return found;
    }

     /// <summary>
     /// Links one metric into redirect and referer relations. If an earlier response redirected to
     /// this metric's URL, the metric becomes that response's redirect child; otherwise its Referer
     /// header may give it a parent. Separately, if this metric is itself an HTTP redirect with a
     /// Location header, its target is recorded so a later metric can match it.
     /// </summary>
     private static void CheckRedirect(SyntheticNodeWaterfallMetric metric,
                                       IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrls,
                                       IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrlsRedirecting)
     { 
         var origUrl = metric.NameFull;
         SyntheticNodeWaterfallMetric metricFound;
         Dictionary<string, string> headerItems = null;

         if (!string.IsNullOrEmpty(origUrl))
         {
             // A match means this request follows an earlier redirect, and its level is one above
             // the parent's, so A, B, C give levels 0, 1, 2.
             if (0 < dictionaryUrlsRedirecting.Count && dictionaryUrlsRedirecting.TryGetValue(origUrl, out metricFound))
             {
                 metric.RedirectLevel = (byte)(metricFound.RedirectLevel + 1);
                 // The entry is removed so that a second request to the same URL is not also taken
                 // as the redirect child.
                 dictionaryUrlsRedirecting.Remove(origUrl);

                 // Link Redirect request and response
                 metric.MetricParent = metricFound;
                 metricFound.MetricRedirect = metric;

                 // RUM-1040
                 var responseTotalTime = metricFound.TotalTimeMSec;
                 // A redirected request cannot start before its parent finished. With a parent
                 // total of 120 ms and a start of 95 ms, the start becomes 120 ms.
                 if (responseTotalTime > metric.StartTimeMSec)
                     metric.StartTimeMSec = responseTotalTime;
             }
             else if (metric.HttpRequestHeaders != null)
             {
                 // Check for Referer and assign Request via Metric relation
                 try
                 {
                     // Headers are parsed as "Name: value" lines split at the first colon only, so
                     // values that contain colons, such as URLs, stay whole. Lines without a colon
                     // are dropped. Any exception during parsing or lookup is swallowed and leaves
                     // the metric unlinked.
                     headerItems = metric.HttpRequestHeaders
                         .Trim()
                         .Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries)
                         .Select(part => part.Trim().Split(new[] {':'}, 2))
                         .Where(split => split.Length >= 2)
                         .SafeToDictionary(split => split[0].Trim(), split => split[1].Trim());
                     string refUrl = null;
                     // Tries "Referer" and then "referer"; no other casing is looked for.
                     if (!headerItems.TryGetValue("Referer", out refUrl))
                         headerItems.TryGetValue("referer", out refUrl);
                     if (!string.IsNullOrEmpty(refUrl))
                     {
                         // A referer match sets only the parent link. RedirectLevel and the
                         // parent's MetricRedirect stay unchanged.
                         if (LookupDictionaryUrls(refUrl, dictionaryUrls, out metricFound))
                         {
                             // Link Redirect request and response
                             metric.MetricParent = metricFound;
                         }
                     }
                 }
                 catch { }
             }

             // Check for redirection response
             if (HttpHeaderUtility.IsRedirection(metric.ReturnCode) && metric.HttpResponseHeaders != null)
             {
                 // Redirect responses are checked whether or not the metric matched above, so a
                 // redirected request that redirects again extends the chain.
                 try
                 {
                     headerItems = metric.HttpResponseHeaders
                         .Trim()
                         .Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries)
                         .Select(part => part.Trim().Split(new[] {':'}, 2))
                         .Where(split => split.Length >= 2)
                         .SafeToDictionary(split => split[0].Trim(), split => split[1].Trim());
                     string urlRedirect = null;
                     if (!headerItems.TryGetValue("Location", out urlRedirect))
                         headerItems.TryGetValue("location", out urlRedirect);
                     if (!string.IsNullOrEmpty(urlRedirect))
                     {
                         // The location is URL-decoded, turning percent escapes into characters
                         // and '+' into a space, before it is used as a key.
                         urlRedirect = HttpUtility.UrlDecode(urlRedirect.Trim());
                         if (!urlRedirect.StartsWith("http", StringComparison.Ordinal)) // also https
                         {
                             string protocol = metric.NameFull.StartsWith("https", StringComparison.InvariantCulture) ? "https" : "http";
                             urlRedirect = protocol + "://" + metric.Host + urlRedirect;
                         }

                         // Save redirection URL
                         dictionaryUrlsRedirecting[urlRedirect] = metric;
                         // Save a version with the trailing slash toggled
                         if (urlRedirect.EndsWith("/", StringComparison.Ordinal))
                         {
                             // Both slash forms are stored so the next request matches whichever
                             // one it uses. The exact form overwrites an existing entry, but the
                             // toggled form never does.
                             urlRedirect = urlRedirect.Remove(urlRedirect.Length - 1);
                             // We don't want to override one that already exists without trailing slash
                             if (!dictionaryUrlsRedirecting.ContainsKey(urlRedirect))
                                 dictionaryUrlsRedirecting[urlRedirect] = metric;
                         }
                         else
                         {
                             urlRedirect += "/";
                             // We don't want to override one that already exists with trailing slash
                             if (!dictionaryUrlsRedirecting.ContainsKey(urlRedirect))
                                 dictionaryUrlsRedirecting[urlRedirect] = metric;
                         }
                     }
                 }
                 catch { }
             }
         }
     }

     /// <summary>
     /// Sets the trace id on the results object. For emulated data it walks the NextStep chain and
     /// sets the id on every step.
     /// </summary>
     private static void AssignTracingId(PrimaryBaseSyntheticNodeTestResultsData resultsData, string traceId )
     {
         var emulatedData = resultsData as SyntheticNodeEmulatedTestResultsData;
         if (emulatedData == null)
         {
             resultsData.TracingId = traceId;
        }
         else
         {
             // The walk ends after the tail, whose NextStep is null.
             for (; emulatedData is not null; emulatedData = emulatedData.NextStep)
             {
                 emulatedData.TracingId = traceId;
             }
         }
     }
 }
