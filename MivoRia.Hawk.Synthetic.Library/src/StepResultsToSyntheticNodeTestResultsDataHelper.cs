/*
 * Converts Agent 2.0 monitor step results into the legacy synthetic node results model: one
 * results object per step, linked through NextStep, plus capture file data keyed by step index.
 * The public entry points choose a per-step resolver (ResolveSno, ResolveSne or ResolveBrowser)
 * from the test's monitor type flags. Each resolver maps the step with its own lazily built
 * AutoMapper configuration and then builds waterfall metrics, either through a builder or through
 * an AfterMap that links redirects and referrers and assigns metrics to the step. The TestEng path
 * then applies error codes, insight overrides, text and image captures, and run-wide data such as
 * global variables, certificate details and a trace id. CreateAutoMapperObject reads the Agent 2.0
 * time conversion provider from the container singleton, so that provider must exist before any
 * mapping, and GetLegacyResultsDataForTestEng creates it unless told to skip.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;

using AutoMapper;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Factories;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Interfaces;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.TypeConverter;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using WaterfallMetricConverter = MivoRia.Hawk.Synthetic.Library.AutoMapper.TypeConverter.WaterfallMetricConverter;

namespace MivoRia.Hawk.Synthetic.Library {
    /// <summary>
    /// Converts data from Agent 2.0 step results to Legacy IndividualNodeTestResultsData and Associated capture files
    /// </summary>
    public static class StepResultsToSyntheticNodeTestResultsDataHelper {
        /// <summary>
        /// Built on first use through the type's parameterless constructor. The one instance is
        /// shared by BuildersFactory and by every WaterfallMetricConverter2 that
        /// CreateAutoMapperObject builds.
        /// </summary>
        private static readonly Lazy<LegacyCoreResultsObjectFactory> ResultsObjectFactory = new Lazy<LegacyCoreResultsObjectFactory>();

        /// <summary>
        /// The same factory instance is passed for both constructor arguments. The builders factory
        /// is only created the first time WaterfallMetricMapping handles an emulated result.
        /// </summary>
        private static readonly Lazy<BuildersFactory> BuildersFactory = new Lazy<BuildersFactory>(() => new BuildersFactory(ResultsObjectFactory.Value, ResultsObjectFactory.Value));

        /// <summary>
        /// Mapper used by ResolveSne. Each mapper here is built once, on first Value access, and
        /// AutoMapper asks CreateAutoMapperObject for the converters and resolvers its profiles
        /// name.
        /// </summary>
        private static readonly Lazy<IMapper> SyntheticNodeEmulatedTestResultsMapper = new Lazy<IMapper>(() => {
            IConfigurationProvider cfg = new MapperConfiguration(cfg_ => {
                cfg_.ConstructServicesUsing(CreateAutoMapperObject);
                cfg_.AddProfile<SneTestResultsDataProfile>();
                cfg_.AddProfile<WaterfallMetricProfile>();
            });
            IMapper mapper = cfg.CreateMapper();
            return mapper;
        });

        /// <summary>
        /// Mapper used by ResolveSno. It differs from the emulated mapper only in its results
        /// profile.
        /// </summary>
        private static readonly Lazy<IMapper> SyntheticNodeSingleObjectTestResultsMapper = new Lazy<IMapper>(() => {
            IConfigurationProvider cfg = new MapperConfiguration(cfg_ => {
                cfg_.ConstructServicesUsing(CreateAutoMapperObject);
                cfg_.AddProfile<SnoTestResultsDataProfile>();
                cfg_.AddProfile<WaterfallMetricProfile>();
            });
            IMapper mapper = cfg.CreateMapper();
            return mapper;
        });

        /// <summary>
        /// Maps TestInfo to SyntheticNodeTest for ResolveSyntheticNodeTestFromTestInfo and carries
        /// no waterfall profile.
        /// </summary>
        private static readonly Lazy<IMapper> SyntheticNodeTestMapper = new Lazy<IMapper>(() => {
            IConfigurationProvider cfg = new MapperConfiguration(cfg_ => {
                cfg_.ConstructServicesUsing(CreateAutoMapperObject);
                cfg_.AddProfile<SyntheticNodeTestProfile>();
            });
            IMapper mapper = cfg.CreateMapper();
            return mapper;
        });

        /// <summary>
        /// Mapper used by ResolveBrowser. Besides results and waterfall metrics it holds the
        /// screenshot and filmstrip profiles, which let the same step source also map to an Image
        /// and to a list of frames with offsets.
        /// </summary>
        private static readonly Lazy<IMapper> SyntheticNodeTestResultsMapper = new Lazy<IMapper>(() => {
            IConfigurationProvider cfg = new MapperConfiguration(cfg_ => {
                cfg_.ConstructServicesUsing(CreateAutoMapperObject);
                cfg_.AddProfile<SyntheticNodeTestResultsDataProfile>();
                cfg_.AddProfile<WaterfallMetricProfile>();
                cfg_.AddProfile<ScreenshotProfile>();
                cfg_.AddProfile<FilmstripProfile>();
            });
            IMapper mapper = cfg.CreateMapper();
            return mapper;
        });

        /// <summary>
        /// Error code meaning no error. It is the starting value in AssignWaterfallMetricToResults
        /// and one of the two codes the last-step error check may overwrite.
        /// </summary>
        private const ushort NoError = 0;

        /// <summary>
        /// Exposes the lazily built BuildersFactory under its waterfall builder interface; reading
        /// it creates the factory on first use.
        /// </summary>
        private static IHawkWaterfallMetricsBuilderFactory WaterfallMetricsBuilderFactory => BuildersFactory.Value;

        /// <summary>
        /// Gets the legacy result data from step results.
        /// </summary>
        /// <param name="monitorTestResults">The monitor test results.</param>
        /// <param name="test">The synthetic node test.</param>
        /// <param name="log">Logger instance.</param>
        /// <returns>Legacy result structure.</returns>
        [SuppressMessage("Design", "CC0091:Use static method", Justification = "Legacy functionality")]
        [SuppressMessage("ReSharper", "ConvertClosureToMethodGroup", Justification = "Lambda is clear")]
        public static Tuple<SyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>> GetLegacyBrowserTestResultsData(IMonitorTestResults monitorTestResults, SyntheticNodeTest test, ILogger log) {
            // Head of the step chain returned to the caller; it stays null when there are no step
            // results.
            SyntheticNodeTestResultsData resultsDataPrimary = null;
            // Tail of the chain, to which each later step is attached through NextStep.
            SyntheticNodeEmulatedTestResultsData curStepResultsData = null;
            // Capture data per step, keyed by step index cast to byte; an entry is added for every
            // step even when no snapshot is saved.
            SortedDictionary<byte, CaptureFileData> captureFileData = new SortedDictionary<byte, CaptureFileData>();
            int transactionStepIndex = 0;

            if(monitorTestResults.StepResults.Any()) {
                foreach (IStepResults curStepResults in monitorTestResults.StepResults) {
                    // Every step goes through ResolveBrowser whatever the test's monitor type;
                    // Item2 is the final screenshot and Item3 the filmstrip frames with their
                    // offsets.
                    Tuple<BaseSyntheticNodeTestResultsData, Image, List<Tuple<Image, int>>> test2 = ResolveBrowser(curStepResults);

                    if (resultsDataPrimary == null) {
                        // The first step's result becomes the head; the 'as' cast yields null if
                        // the mapper returned another type.
                        resultsDataPrimary = test2.Item1 as SyntheticNodeTestResultsData;
                        curStepResultsData = resultsDataPrimary;
                    }
                    else {
                        // Each later step is appended after the current tail, so the chain keeps
                        // the order of StepResults.
                        curStepResultsData.NextStep = (test2.Item1 as SyntheticNodeTestResultsData) as SyntheticNodeEmulatedTestResultsData;
                        curStepResultsData = curStepResultsData.NextStep;
                    }

                    // The report window comes from the test here, whereas
                    // FinalStepResultsProcessing on the TestEng path takes it from TestInfo.
                    curStepResultsData.ReportWindowTime = test.ReportWindowTime;
                    CaptureFileData curCaptureFileData = new CaptureFileData();

                    // A final snapshot is saved when the test always captures one, or captures on
                    // error and the step has an error, or captures on error page and the step has
                    // an error page.
                    if (test.DoCaptureSnapshotFinal
                        || (test.DoCaptureSnapshotFinalOnError && curStepResultsData.HasError)
                        || (test.DoCaptureSnapshotFinalOnErrorPage && curStepResultsData.HasErrorPage)) {
                        // Saved with frame offset 0 and both flags false, the same arguments the
                        // TestEng path uses for final snapshots.
                        SyntheticNodeUtility.SaveImageCapture(test2.Item2, curStepResultsData as IScreenShotResultsData, curCaptureFileData, 0, false, false, log);
                    }

                    // Post-increment gives keys 0, 1, 2 and so on in step order; past 256 steps
                    // the byte cast repeats key 0 and Add throws ArgumentException.
                    captureFileData.Add((byte)transactionStepIndex++, curCaptureFileData);

                    // Images are disposed once SaveImageCapture has used them; filmstrip frames
                    // are only disposed here and are never saved.
                    test2.Item2?.Dispose();
                    if (test2.Item3 != null) {
                        foreach (Tuple<Image, int> frame in test2.Item3)
                            frame?.Item1?.Dispose();
                    }
                }
            }

            // With no steps the tuple holds a null results object and an empty dictionary.
            return Tuple.Create(resultsDataPrimary, captureFileData);
        }

        /// <summary>
        /// Gets the legacy result data from step results.
        /// </summary>
        /// <param name="monitorTestResults">The monitor test results.</param>
        /// <param name="testInfo">The test info.</param>
        /// <param name="log">Logger instance.</param>
        /// <returns>Legacy result structure.</returns>
        public static Tuple<BaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyResultsDataForTestEng(IMonitorTestResults monitorTestResults, TestInfo testInfo, ILogger log) {
            // Delegates with this class's own resolvers; the overload below takes them as
            // parameters, which lets other callers supply their own.
            return GetLegacyResultsDataForTestEng(monitorTestResults, testInfo, log, ResolveSno, ResolveSne, ResolveBrowser);
        }

        /// <summary>
        /// Gets the legacy result data from step results.
        /// </summary>
        /// <param name="monitorTestResults">The monitor test results.</param>
        /// <param name="testInfo">The test info.</param>
        /// <param name="log">Logger instance.</param>
        /// <param name="snoResolve">The SNO resolver.</param>
        /// <param name="sneResolve">The SNE resolver.</param>
        /// <param name="browserResolve">The browser resolve.</param>
        /// <param name="skipConversionProviderCreation">if set to <c>true</c> [skip conversion provider creation].</param>
        /// <returns>Waterfall bundle of legacy result data.</returns>
        /// <exception cref="System.InvalidOperationException">No monitor specified!.</exception>
        [SuppressMessage("Design", "CC0091:Use static method", Justification = "Legacy functionality")]
        [SuppressMessage("ReSharper", "ConvertClosureToMethodGroup", Justification = "Lambda is clear")]
        [SuppressMessage("Code", "MA0051:Method is too long", Justification = "Legacy functionality")]
        public static Tuple<BaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyResultsDataForTestEng(IMonitorTestResults monitorTestResults, TestInfo testInfo, ILogger log, Func<IStepResults, Tuple<BaseSyntheticNodeTestResultsData, Image>> snoResolve, Func<IStepResults, Tuple<BaseSyntheticNodeTestResultsData, Image>> sneResolve, Func<IStepResults, Tuple<BaseSyntheticNodeTestResultsData, Image, List<Tuple<Image, int>>>> browserResolve, bool skipConversionProviderCreation = false) {
            // The provider is read by CreateAutoMapperObject whenever a waterfall converter is
            // built, so it must exist before the first resolver maps a step; callers that already
            // set one up pass true.
            if(!skipConversionProviderCreation) {
                TemporaryManualContainerSingleton.Instance.CreateAgent20TimeConversionProvider(testInfo.TimingProviderUtcTimeBase, testInfo.TimingProviderFrequency);
            }

            // Head of the result chain; curStepResultsData is the step being processed and
            // curResultsDataSteps the tail of the emulated chain, which stays null when the first
            // result is not emulated.
            BaseSyntheticNodeTestResultsData resultsDataPrimary = null;
            BaseSyntheticNodeTestResultsData curStepResultsData = null;
            SyntheticNodeEmulatedTestResultsData curResultsDataSteps = null;
            // Several flags may be set at once; the resolver chain below checks mobile first, then
            // NodeSynthetic, then the desktop, Edge and Lagoon flags, and throws when none of
            // these is set.
            AvailableMonitorTypeFlags avRaw = (AvailableMonitorTypeFlags) testInfo.AvailableMonitorTypeBitFlagValue;
            bool isSynthNode = avRaw.HasFlag(AvailableMonitorTypeFlags.NodeSynthetic);
            bool isMobile = avRaw.HasFlag(AvailableMonitorTypeFlags.SyntheticNodeMobile);
            bool isDesktop = avRaw.HasFlag(AvailableMonitorTypeFlags.SyntheticNodeDesktop);
            bool isDesktopEdge = avRaw.HasFlag(AvailableMonitorTypeFlags.SyntheticNodeEdge);
            bool isLagoon = avRaw.HasFlag(AvailableMonitorTypeFlags.SyntheticNodeLagoon);

            SortedDictionary<byte, CaptureFileData> dictionaryCaptureFileData = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest test = null;

            if(monitorTestResults.StepResults.Any()) {
                for(int curStepResultsIdx = 0; curStepResultsIdx < monitorTestResults.StepResults.Count; curStepResultsIdx++) {
                    IStepResults curStepResults = monitorTestResults.StepResults[curStepResultsIdx];
                    Tuple<BaseSyntheticNodeTestResultsData, Image> snoTest;
                    Tuple<BaseSyntheticNodeTestResultsData, Image, List<Tuple<Image, int>>> browserTest = null;

                    if(isMobile) {
                        snoTest = sneResolve(curStepResults);
                    }
                    else if(isSynthNode) {
                        snoTest = snoResolve(curStepResults);
                    }
                    else if(isDesktop || isDesktopEdge || isLagoon) {
                        browserTest = browserResolve(curStepResults);
                        // Only the browser resolver returns filmstrip frames; they stay in
                        // browserTest for the filmstrip block, while snoTest carries the result
                        // and final screenshot like the other resolvers.
                        snoTest = Tuple.Create(browserTest.Item1, browserTest.Item2);
                    }
                    else {
                        throw new InvalidOperationException("No monitor specified!");
                    }

                    // The first step becomes the head. Later steps are linked only when the head
                    // is a SyntheticNodeEmulatedTestResultsData; otherwise curStepResultsData
                    // keeps pointing at the first step and the checks below run again on that same
                    // object.
                    if(resultsDataPrimary == null) {
                        resultsDataPrimary = snoTest.Item1;
                        curStepResultsData = resultsDataPrimary;
                        curResultsDataSteps = resultsDataPrimary as SyntheticNodeEmulatedTestResultsData;
                    }
                    else if(curResultsDataSteps != null) {
                        curResultsDataSteps.NextStep = snoTest.Item1 as SyntheticNodeEmulatedTestResultsData;
                        curResultsDataSteps = curResultsDataSteps.NextStep;
                        curStepResultsData = curResultsDataSteps;
                    }

                    // The test is mapped from TestInfo once, on the first step; with no steps it
                    // stays null and is returned as null.
                    if(test == null) {
                        test = ResolveSyntheticNodeTestFromTestInfo(testInfo);
                    }

                    //Check for responseCode related failures
                    BaseSyntheticNodeTestResultsData.CheckMetricResponseCodeFailure(test, curStepResultsData.PageMetric.GetFinalMetric());

                    //TestEng only Agent v2+ last step error check (if errorCode available in the step data for last step)
                    string errorCode;
                    // Only the last step is checked, and only when its OtherData carries the
                    // error-code key; earlier steps keep the codes set during mapping.
                    if(curStepResultsIdx == monitorTestResults.StepResults.Count - 1 && curStepResults.OtherData.TryGetValue("common.results.error-code", out errorCode)) {
                        WinHttpErrorCode winHttpErrorCode;
                        // Transactional tests use a different mapping from the error-code string
                        // to a WinHttpErrorCode.
                        if(testInfo.TestTypeId == (byte) AvailableTestType.Transactional) {
                            winHttpErrorCode = AutoMapperUtility.GetTransactionTestWinHttpErrorCode(errorCode);
                        }
                        else {
                            winHttpErrorCode = AutoMapperUtility.GetWinHttpErrorCode(errorCode);
                        }

                        // The existing code is read from the final metric, while the new code is
                        // written to PageMetric itself.
                        ushort existingErrorCode = curStepResultsData.PageMetric.GetFinalMetric().ErrorCode;

                        // The agent's code replaces the existing one only when that is NoError or
                        // the cancelled-operation code; any other code already found in the
                        // waterfall is kept.
                        if(existingErrorCode.Equals(NoError) || existingErrorCode.Equals((ushort) WinHttpErrorCode.Wininet_Internet_Operation_Cancelled)) {
                            curStepResultsData.PageMetric.ErrorCode = (ushort) winHttpErrorCode;

                            string transactionCommandFailure;
                            // Command failure details are copied only for transactional tests
                            // whose head result is emulated and whose last step carries the
                            // details key.
                            if(curResultsDataSteps != null && test.IsTransactionalTest && curStepResults.OtherData.TryGetValue("common.results.tx.error-details", out transactionCommandFailure)) {
                                curResultsDataSteps.TransactionCommandFailure = transactionCommandFailure;
                            }
                        }
                    }

                    // The 'as' cast passes null for a result that is not a
                    // PrimaryBaseSyntheticNodeTestResultsData, and FinalStepResultsProcessing then
                    // does nothing.
                    FinalStepResultsProcessing(curStepResultsData as PrimaryBaseSyntheticNodeTestResultsData, testInfo);

                    if(curStepResultsData != null) {
                        // Insight overrides are applied to the final page metric before
                        // CheckCustomData runs against the test's custom data elements.
                        AssignInsightOverrides(curStepResults, curStepResultsData, test, log);
                        ((PrimaryBaseSyntheticNodeTestResultsData) curStepResultsData).CheckCustomData(test.ListCustomTestDataElements);

                        AvailableMonitorType availableMonitorType;

                        // This chain tests NodeSynthetic before SyntheticNodeMobile, the reverse
                        // of the resolver chain above, so with both flags set the step is resolved
                        // by sneResolve but tagged SyntheticNode.
                        if(isSynthNode) {
                            availableMonitorType = AvailableMonitorType.SyntheticNode;
                        }
                        else if(isMobile) {
                            availableMonitorType = AvailableMonitorType.SyntheticNodeMobile_Mobile;
                        }
                        else if(isDesktop) {
                            availableMonitorType = AvailableMonitorType.SyntheticNodeDesktop_Browser;
                        }
                        else if(isDesktopEdge) {
                            availableMonitorType = AvailableMonitorType.SyntheticNodeDesktop_Edge;
                        }
                        else if(isLagoon) {
                            availableMonitorType = AvailableMonitorType.SyntheticNodeBrowserFeoDesktop;
                        }
                        else {
                            // Reached only if a flag is handled by the resolver chain above but
                            // not by this one.
                            throw new InvalidOperationException("Need to add new monitor type handling!");
                        }

                        //Validate for add'l capture settings
                        SyntheticNodeCheckUtility.CheckTextCaptureData(availableMonitorType, test, curStepResultsData.ConvertToTestWaterfall(), (byte) curStepResultsIdx,
                                                                       curStepResultsData.ActualRuntime, curStepResultsData.HasError, curStepResultsData.HasErrorPage, dictionaryCaptureFileData, log);

                        // The same three snapshot conditions as in
                        // GetLegacyBrowserTestResultsData; a null image skips the save, and
                        // ResolveSno and ResolveSne always return one.
                        if(test.DoCaptureSnapshotFinal
                           || (test.DoCaptureSnapshotFinalOnError && curStepResultsData.HasError)
                           || (test.DoCaptureSnapshotFinalOnErrorPage && curStepResultsData.HasErrorPage)) {
                            if(snoTest.Item2 != null) {
                                // CheckTextCaptureData receives the same dictionary and may
                                // already have added this step's entry, so an existing entry is
                                // reused and only a missing one is created.
                                if(!dictionaryCaptureFileData.TryGetValue((byte) curStepResultsIdx, out CaptureFileData capData)) {
                                    // Instantaneous tests are identified by InstantaneousId and
                                    // get DateTime.MinValue as report window; scheduled tests use
                                    // TestId and the test's report window.
                                    capData = new CaptureFileData(test.SyntheticLocationId) {
                                        ActualRuntimeUtc = curStepResultsData.ActualRuntime,
                                        CreateDateUtc = DateTime.UtcNow,
                                        DivisionId = test.DivisionId,
                                        IsInstantaneous = test.IsInstantaneousTest,
                                        Id = test.IsInstantaneousTest ? test.InstantaneousId : test.TestId,
                                        MonitorTypeId = (byte) availableMonitorType,
                                        ReportWindowUtc = test.IsInstantaneousTest ? DateTime.MinValue : test.ReportWindowTime,
                                        TransactionStepIndex = (byte) curStepResultsIdx,
                                        StoreInDataCenter = test.DoUploadCapturesToDataCenterCaptureServer
                                    };
                                }

                                SyntheticNodeUtility.SaveImageCapture(snoTest.Item2, curStepResultsData as IScreenShotResultsData, capData, 0, false, false, log);

                                // Stores the entry under the step index; this is needed when it
                                // was created above and has no effect when it was already there.
                                dictionaryCaptureFileData[(byte) curStepResultsIdx] = capData;
                            }
                        }

                        // Filmstrip frames are saved with their frame offset from Item2. They
                        // share the step's CaptureFileData with the final snapshot. As on that
                        // path, StoreInDataCenter is set when the entry is created here.
                        if(test.DoCaptureSnapshotFilmStrip && browserTest is { Item3: not null }) {
                            if(!dictionaryCaptureFileData.TryGetValue((byte) curStepResultsIdx, out CaptureFileData capData)) {
                                capData = new CaptureFileData(test.SyntheticLocationId) {
                                    ActualRuntimeUtc = curStepResultsData.ActualRuntime,
                                    CreateDateUtc = DateTime.UtcNow,
                                    DivisionId = test.DivisionId,
                                    IsInstantaneous = test.IsInstantaneousTest,
                                    Id = test.IsInstantaneousTest ? test.InstantaneousId : test.TestId,
                                    MonitorTypeId = (byte) availableMonitorType,
                                    ReportWindowUtc = test.IsInstantaneousTest ? DateTime.MinValue : test.ReportWindowTime,
                                    TransactionStepIndex = (byte) curStepResultsIdx,
                                    StoreInDataCenter = test.DoUploadCapturesToDataCenterCaptureServer
                                };
                            }

                            // Each frame is saved with its own offset and both flags true; the
                            // store inside the loop repeats the same assignment for every frame.
                            foreach (Tuple<Image, int> curFilmStripScreenshot in browserTest.Item3) {
                                SyntheticNodeUtility.SaveImageCapture(curFilmStripScreenshot.Item1, curStepResultsData as IScreenShotResultsData, capData, curFilmStripScreenshot.Item2, true, true, log);
                                dictionaryCaptureFileData[(byte) curStepResultsIdx] = capData;
                            }
                        }
                    }
                }
            }

            //Resolve global variables
            if(monitorTestResults.OtherData != null) {
                List<string> GlobalVariableKeys;
                List<string> GlobalVariableValues;

                // Global variables arrive either as two parallel lists paired by index or as one
                // dictionary; both forms are read when present, the lists first.
                if(monitorTestResults.OtherData.TryGetValue("common.results.tx.global-variables.keys.list-string", out GlobalVariableKeys) &&
                   monitorTestResults.OtherData.TryGetValue("common.results.tx.global-variables.values.list-string", out GlobalVariableValues)) {
                    // A count mismatch drops every pair and logs a warning; three keys with two
                    // values add nothing.
                    if(GlobalVariableKeys.Count == GlobalVariableValues.Count) {
                        for(int idx = 0; idx < GlobalVariableKeys.Count; idx++) {
                            resultsDataPrimary.AddGlobalVariable(GlobalVariableKeys[idx], GlobalVariableValues[idx]);
                        }
                    }
                    else {
                        log.Warn("Unable to add Global Variables due to count mismatch");
                    }
                }

                IReadOnlyDictionary<string, object> GlobalVariablesDictionary;
                // Each value is cast to string, so a value of another type throws
                // InvalidCastException.
                if(monitorTestResults.OtherData.TryGetValue("common.results.tx.global-variables", out GlobalVariablesDictionary)) {
                    foreach (KeyValuePair<string, object> keyValuePair in GlobalVariablesDictionary) {
                        resultsDataPrimary.AddGlobalVariable(keyValuePair.Key, (string) keyValuePair.Value);
                    }
                }

                //CHSA-29561 Ensure map to test results.
                string webBrowserVersion;
                // The browser version reported by the agent is stored as the monitor version on
                // the head result only.
                if(monitorTestResults.OtherData.TryGetValue("results.web-browser.specific-browser-version", out webBrowserVersion)) {
                    resultsDataPrimary.MonitorVersion = webBrowserVersion;
                }

                DateTime resultsCertificateExpireDate;
                // Certificate expiry and issuer are copied to the head result only, not to later
                // steps.
                if(monitorTestResults.OtherData.TryGetValue("results.certificate-expire-date", out resultsCertificateExpireDate)) {
                    resultsDataPrimary.SslCertificateValidTo = resultsCertificateExpireDate;
                }

                string resultsCertificateIssuer;
                if(monitorTestResults.OtherData.TryGetValue("results.certificate-issuer", out resultsCertificateIssuer)) {
                    resultsDataPrimary.SslCertificateIssuer = resultsCertificateIssuer;
                }

                // The trace id is spread over every linked step by AssignTracingId.
                if(monitorTestResults.OtherData.TryGetValue("results.otel-trace-id", out string traceId)) {
                    AssignTracingId((PrimaryBaseSyntheticNodeTestResultsData) resultsDataPrimary, traceId);
                }
            }

            // The test is returned too, so callers get the SyntheticNodeTest mapped from TestInfo
            // without mapping it again.
            return Tuple.Create(resultsDataPrimary, dictionaryCaptureFileData, test);
        }

        /// <summary>
        /// Does some finalization of agent 2.0 step results data.
        /// </summary>
        /// <param name="curStepResultsData">Agent 2.0 step results data.</param>
        /// <param name="testInfo">The test information.</param>
        internal static void FinalStepResultsProcessing(PrimaryBaseSyntheticNodeTestResultsData curStepResultsData, TestInfo testInfo) {
            // Called for every step, so each step's runtimes, report window and location are
            // overwritten with the run-wide values from TestInfo, replacing what the mapping set.
            if(curStepResultsData != null) {
                curStepResultsData.ActualRuntime = testInfo.ActualRuntime;
                curStepResultsData.ExpectedRuntime = testInfo.ExpectedRuntime;
                curStepResultsData.ReportWindowTime = testInfo.ReportTestWindow;
                // LocationId is narrowed to short; values outside the short range wrap.
                curStepResultsData.SyntheticLocationId = (short) testInfo.LocationId;

                // Only single-object results get host collections and tag types filled in, both
                // with false passed.
                if(curStepResultsData is SyntheticNodeSingleObjectTestResultsData snoResults) {
                    snoResults.PopulateHostCollections(false);
                    snoResults.PopulateTagTypes(false);
                }
            }
        }

        /// <summary>
        /// Create method for AutoMapper objects.
        /// </summary>
        /// <param name="objectType">The type of object to create</param>
        /// <returns>object</returns>
        private static object CreateAutoMapperObject(Type objectType) {
            object instance;

            // Both converter types resolve to a WaterfallMetricConverter2 built from the container
            // singleton's logger services, time conversion provider, data cache provider and file
            // system, so these must be set up before any mapping that needs the converter.
            if(objectType == typeof(WaterfallMetricConverter) || objectType == typeof(WaterfallMetricConverter2)) {
                instance = new WaterfallMetricConverter2(ResultsObjectFactory.Value, TemporaryManualContainerSingleton.Instance.LoggerServices,
                                                    TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider, 
                                                    DataCacheUtilityFactory.Create(TemporaryManualContainerSingleton.Instance.DataCacheProvider, TemporaryManualContainerSingleton.Instance.FileSystem),
                                                    new EncodedDataBufferResolver(), new HeaderValueResolver(), new SslCaptureDataResolver(), new TimeFrameResolver());
            }
            else {
                // Any other type needs a public parameterless constructor;
                // Activator.CreateInstance throws MissingMethodException otherwise.
                instance = Activator.CreateInstance(objectType);
            }

            return instance;
        }

        /// <summary>
        /// Resolves the browser model conversion.
        /// </summary>
        /// <param name="source">Step results source.</param>
        /// <returns>Converted step results.</returns>
        private static Tuple<BaseSyntheticNodeTestResultsData, Image, List<Tuple<Image, int>>> ResolveBrowser(IStepResults source) {
            // All three maps use the same mapper and source: the results object, the final
            // screenshot and the filmstrip frames.
            IMapper mapper = SyntheticNodeTestResultsMapper.Value;
            SyntheticNodeTestResultsData results = mapper.Map<SyntheticNodeTestResultsData>(source);
            // Waterfall metrics are built after the main map, onto the results object it produced.
            WaterfallMetricMapping(mapper, source, results);

            Image image = mapper.Map<Image>(source);
            List<Tuple<Image, int>> filmstripImages = mapper.Map<List<Tuple<Image, int>>>(source);

            return Tuple.Create((BaseSyntheticNodeTestResultsData) results, image, filmstripImages);
        }

        /// <summary>
        /// Resolves the synthetic node test.
        /// </summary>
        /// <param name="testInfo">The test information.</param>
        /// <returns>Converted test.</returns>
        internal static SyntheticNodeTest ResolveSyntheticNodeTestFromTestInfo(TestInfo testInfo) {
            IMapper mapper = SyntheticNodeTestMapper.Value;
            SyntheticNodeTest test = mapper.Map<SyntheticNodeTest>(testInfo);
            return test;
        }

        /// <summary>
        /// Resolves the synthetic node emulated model conversion.
        /// </summary>
        /// <param name="source">Step results source.</param>
        /// <returns>Converted step results.</returns>
        private static Tuple<BaseSyntheticNodeTestResultsData, Image> ResolveSne(IStepResults source) {
            // The result is always paired with a null image, so the TestEng path saves no final
            // snapshot for steps resolved this way.
            IMapper mapper = SyntheticNodeEmulatedTestResultsMapper.Value;
            SyntheticNodeEmulatedTestResultsData results = mapper.Map<SyntheticNodeEmulatedTestResultsData>(source);
            WaterfallMetricMapping(mapper, source, results);
            return Tuple.Create(results as BaseSyntheticNodeTestResultsData, (Image) null);
        }

        /// <summary>
        /// Resolves the synthetic node single model conversion.
        /// </summary>
        /// <param name="source">Step results source.</param>
        /// <returns>Converted step results.</returns>
        private static Tuple<BaseSyntheticNodeTestResultsData, Image> ResolveSno(IStepResults source) {
            // As with ResolveSne, a null image is returned, so no final snapshot is saved for
            // these steps.
            IMapper mapper = SyntheticNodeSingleObjectTestResultsMapper.Value;
            SyntheticNodeSingleObjectTestResultsData results = mapper.Map<SyntheticNodeSingleObjectTestResultsData>(source);
            WaterfallMetricMapping(mapper, source, results);
            return Tuple.Create(results as BaseSyntheticNodeTestResultsData, (Image) null);
        }

        /// <summary>
        /// Builds the step's waterfall metrics and attaches them to stepResults, choosing the route
        /// by the result's runtime type.
        /// </summary>
        private static void WaterfallMetricMapping(IMapper mapper, IStepResults source, BaseSyntheticNodeTestResultsData stepResults) {
            SyntheticNodeEmulatedTestResultsData resultsData = stepResults as SyntheticNodeEmulatedTestResultsData;

            // Emulated results go to a builder created for this mapper; every other result type is
            // mapped directly and post-processed in AfterMap.
            if(resultsData != null) {
                IHawkWaterfallMetricsBuilder builder = WaterfallMetricsBuilderFactory.Create<SyntheticNodeEmulatedTestResultsData>(mapper);
                builder.Results = resultsData;
                builder.BuildWaterfallMetrics(source);
            }
            else {
                // The return value of this map is not kept; the mapped list reaches the results
                // only through the AfterMap callback below.
                mapper.Map<IReadOnlyList<IMetricItem>, IReadOnlyList<SyntheticNodeWaterfallMetric>>(source.Metrics, opt_ => {
                    // A missing step time frame leaves the default value, which is still stored in
                    // Items for the converters to read.
                    source.OtherData.TryGetValue("common.results.metrics.timeframe.step", out TimeFrame timeFrame);
                    opt_.Items["common.results.metrics.timeframe.step"] = timeFrame;
                    opt_.AfterMap((src_, dst_) => {
                        // Lookup of metrics by Name, case-insensitive; with duplicate names the
                        // first metric wins, and null metrics are left out.
                        IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrls = dst_.Where(y => y != null)
                                                                                               .GroupBy(m => m.Name, StringComparer.OrdinalIgnoreCase)
                                                                                               .ToDictionary(g => g.Key, g => g.First());
                        // Filled by CheckRedirect with Location targets of redirect responses, so
                        // later metrics can find the metric that redirected to them.
                        IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrlsRedirecting = new Dictionary<string, SyntheticNodeWaterfallMetric>();

                        // Order matters: a redirect target is linked only if the metric that
                        // redirected to it comes earlier in the list.
                        foreach (SyntheticNodeWaterfallMetric metric in dst_) {
                            if (metric == null)
                                continue;
                            // Assign redirect values to legacy metric objects
                            CheckRedirect(metric, dictionaryUrls, dictionaryUrlsRedirecting);
                        }

                        // Runs after CheckRedirect has set redirect levels and parent links for
                        // the whole list.
                        AssignWaterfallMetricToResults(dst_, stepResults);
                    });
                });
            }
        }

        /// <summary>
        /// Copies insight indicator and tracepoint overrides from the step's OtherData onto the
        /// step's final page metric, translating each key into a division index through the legacy
        /// test.
        /// </summary>
        private static void AssignInsightOverrides(IStepResults stepResults, BaseSyntheticNodeTestResultsData legacyStepResults, SyntheticNodeTest legacyTest, ILogger log) {
            if ((stepResults == null) || (legacyStepResults == null))
                return;

            // Without a page metric or a final metric there is nowhere to store overrides, so
            // nothing happens.
            SyntheticNodeWaterfallMetric metric = legacyStepResults.PageMetric?.GetFinalMetric();

            if (metric == null)
                return;

            // Indicator overrides as parallel key and numeric value lists; keys the test cannot
            // resolve are skipped one by one.
            if (stepResults.OtherData.TryGetValue("common.results.metrics.insight.insight.override.indicator.keys.list-string", out List<string> indicatorKeys)
                && stepResults.OtherData.TryGetValue("common.results.metrics.insight.insight.override.indicator.values.list-numeric", out List<float> indicatorValues)) {

                // A count mismatch skips all indicator pairs and logs a warning.
                if (indicatorKeys.Count == indicatorValues.Count) {
                    for (int i = 0; i < indicatorKeys.Count; i++) {
                        int dimensionIndex;

                        //We only know the dimension string value, which contains the name translated into AgentV2 form. 
                        //We should be able to perform a reverse lookup on the legacy test to translate back to a valid index value.
                        if (legacyTest.FindDivisionInsightIndicator(indicatorKeys[i], out dimensionIndex)) {
                            metric.AddCustomDataMetric(dimensionIndex, indicatorValues[i]);
                        }
                    }
                }
                else {
                    log.Warn("Unable to set Indicator data due to count mismatch");
                }
            }

            // Tracepoint overrides as parallel key and string value lists, stored as custom data
            // dimensions instead of metrics.
            if (stepResults.OtherData.TryGetValue("common.results.metrics.insight.insight.override.tracepoint.keys.list-string", out List<string> tracepointKeys)
                && stepResults.OtherData.TryGetValue("common.results.metrics.insight.insight.override.tracepoint.values.list-string", out List<string> tracepointValues)) {

                if (tracepointKeys.Count == tracepointValues.Count) {
                    for (int i = 0; i < tracepointKeys.Count; i++) {
                        int dimensionIndex;

                        //We only know the dimension string value, which contains the name translated into AgentV2 form. 
                        //We should be able to perform a reverse lookup on the legacy test to translate back to a valid index value.
                        if (legacyTest.FindDivisionInsightTracepoint(tracepointKeys[i], out dimensionIndex)) {
                            metric.AddCustomDataDimension(dimensionIndex, tracepointValues[i]);
                        }
                    }
                }
                else {
                    log.Warn("Unable to set Tracepoint data due to count mismatch");
                }
            }
            
            // Dictionary forms of the same overrides are applied after the list forms, through the
            // same lookups.
            if (stepResults.OtherData.TryGetValue("common.results.metrics.insight.insight.override.indicator", out IReadOnlyDictionary<string, float> overrideIndicators)) {
                foreach (KeyValuePair<string, float> keyValuePair in overrideIndicators) {
                    int dimensionIndex;

                    //We only know the dimension string value, which contains the name translated into AgentV2 form. 
                    //We should be able to perform a reverse lookup on the legacy test to translate back to a valid index value.
                    if (legacyTest.FindDivisionInsightIndicator(keyValuePair.Key, out dimensionIndex)) {
                        metric.AddCustomDataMetric(dimensionIndex, keyValuePair.Value);
                    }
                }
            }

            if (stepResults.OtherData.TryGetValue("common.results.metrics.insight.insight.override.tracepoint", out IReadOnlyDictionary<string, string> otherOverrideIndicators)) {
                foreach (KeyValuePair<string, string> keyValuePair in otherOverrideIndicators) {
                    int dimensionIndex;

                    //We only know the dimension string value, which contains the name translated into AgentV2 form. 
                    //We should be able to perform a reverse lookup on the legacy test to translate back to a valid index value.
                    if (legacyTest.FindDivisionInsightTracepoint(keyValuePair.Key, out dimensionIndex)) {
                        metric.AddCustomDataDimension(dimensionIndex, keyValuePair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Assigns the waterfall metric to results.
        /// </summary>
        /// <param name="metrics">The metrics.</param>
        /// <param name="resultsData">The results data.</param>
        [SuppressMessage("Maintainability", "MA0051:Method is too long", Justification = "Legacy functionality")]
        private static void AssignWaterfallMetricToResults(IReadOnlyList<SyntheticNodeWaterfallMetric> metrics, BaseSyntheticNodeTestResultsData resultsData) {
            // These casts pick the per-metric branch below: emulated results collect metrics
            // through Add, and the exact single-object type chains them through MetricRedirect.
            SyntheticNodeEmulatedTestResultsData curStepResult = resultsData as SyntheticNodeEmulatedTestResultsData;
            SyntheticNodeSingleObjectTestResultsData resultsDataBrowser = resultsData as SyntheticNodeSingleObjectTestResultsData;
            // Add may set this through ref; once it is non-zero after an added metric, the loop
            // stops.
            ushort errorCode = NoError;
            SyntheticNodeWaterfallMetric prevMetric = null;

            for (int curMetricIndex = 0; curMetricIndex < metrics.Count(); curMetricIndex++) {
                SyntheticNodeWaterfallMetric curMetric = metrics[curMetricIndex];

                // A null metric is skipped but still becomes prevMetric, so the next metric has no
                // predecessor to chain to.
                if (curMetric == null) {
                    prevMetric = curMetric;
                    continue;
                }

                // The index is the metric's position in the full list, with null entries and
                // redirects counted.
                curMetric.WaterfallIndex = (ushort) curMetricIndex;

                // The first metric becomes the page metric; if it has no text response content,
                // the content is filled in from its binary form.
                if (curMetricIndex == 0) {
                    resultsData.PageMetric = curMetric;

                    if (string.IsNullOrEmpty(resultsData.PageMetric.HttpResponseContent)) {
                        resultsData.PageMetric.UpdateHttpResponseContentFromBinary(true);
                    }
                }
                else {
                    bool added = false;

                    // The initiator index points into this same list.
                    if (curMetric.WaterfallIndexInitiator.HasValue) {
                        curMetric.MetricInitiator = metrics[curMetric.WaterfallIndexInitiator.Value];
                    }

                    //Filter out the metrics that are actually part of a redirect, to show only the final results of the redirect 
                    if (curStepResult != null && curMetric.RedirectLevel == 0) {
                        // Emulated results only take metrics at RedirectLevel 0, as set by
                        // CheckRedirect; for an emulated result with page, A at level 0 and B at
                        // level 1, A is added and B is skipped but keeps WaterfallIndex 2.
                        added = curStepResult.Add(new TestWaterfallItem(TestWaterfallItem.WaterfallType.Metric, curMetric), false, ref errorCode);
                    }
                    else if (resultsDataBrowser != null && resultsDataBrowser.GetType() == typeof(SyntheticNodeSingleObjectTestResultsData)) {
                        //for the SingleObject scenario the redirect must be assigned to the previous metric
                        if (prevMetric != null) {
                            // Each metric becomes the MetricRedirect of the one before it: with
                            // page, X and Y, page points to X and X to Y.
                            prevMetric.MetricRedirect = curMetric;
                        }

                        added = true;
                    }
                    
                    // Metrics not added still become prevMetric and skip the error check.
                    if (!added) {
                        prevMetric = curMetric;
                        continue;
                    }

                    //For diagnostics we should set the waterfall metric where an error occurred on legacy result.
                    if (errorCode > 0) {
                        // The first error reported by Add is copied to the page metric and the
                        // remaining metrics are left unprocessed, without WaterfallIndex or
                        // initiator.
                        resultsData.PageMetric.ErrorCode = errorCode;
                        break;
                    }
                }

                prevMetric = curMetric;
            }

            //Now update the total
            resultsData.UpdateTotalTime();
        }

        /// <summary>
        /// Looks up ULRs in dictionary, adding trailing slash for final URL requests when needed.
        /// </summary>
        /// <param name="url">URL to lookup.</param>
        /// <param name="dictionaryUrls">Dictionary containing URLs.</param>
        /// <param name="metricFound">Metric found, will be null if not found.</param>
        /// <returns>true if found, false otherwise</returns>
        private static bool LookupDictionaryUrls(string url, IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrls, out SyntheticNodeWaterfallMetric metricFound) {
            // An exact match is tried first; the retry below applies only to bare host URLs.
            bool retVal = dictionaryUrls.TryGetValue(url, out metricFound);

            // URLs of eight characters or fewer are never retried.
            if (!retVal && (url.Length > "https://".Length)) {
                // Character 8 is 8 because 0-7 would be "https://" or "http://" which we already know because of string length differences,
                // so now we want to find the first "/" after the protocol (if exists), location where TLD starts
                int indexSeparatorStartTld = url.IndexOf('/', 8);

                // If still not found then break out because it's already validated that url is not in the dictionary
                if (indexSeparatorStartTld == -1) {
                    url += '/';

                    retVal = dictionaryUrls.TryGetValue(url, out metricFound);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Check redirect.
        /// </summary>
        /// <param name="metric">Metric to be inspected.</param>
        /// <param name="dictionaryUrls">The dictionary of URLs found in waterfall.</param>
        /// <param name="dictionaryUrlsRedirecting">The dictionary of URLs found in waterfall pointing at redirect.</param>
        [SuppressMessage("Maintainability", "MA0051:Method is too long", Justification = "Legacy functionality")]
        private static void CheckRedirect(SyntheticNodeWaterfallMetric metric, IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrls, IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrlsRedirecting) {
            string metricNameFull = metric.NameFull;
            SyntheticNodeWaterfallMetric resultMetric;
            Dictionary<string, string> headers = null;

            // Metrics without a full name are left unlinked and register no redirect target.
            if (!string.IsNullOrEmpty(metricNameFull)) {
                // If an earlier redirect pointed at this URL, this metric is its target: it goes
                // one level deeper, is linked both ways, and the entry is removed so only the
                // first matching metric is linked.
                if ((dictionaryUrlsRedirecting.Count > 0) && dictionaryUrlsRedirecting.TryGetValue(metricNameFull, out resultMetric)) {
                    metric.RedirectLevel = (byte) (resultMetric.RedirectLevel + 1);
                    dictionaryUrlsRedirecting.Remove(metricNameFull);
                    metric.MetricParent = resultMetric;
                    resultMetric.MetricRedirect = metric;
                    // A target cannot start before its redirecting metric ends: a parent starting
                    // at 100 ms with total 50 ms moves a target at 120 ms to 150, while one at 180
                    // ms keeps its start.
                    int endMsec = resultMetric.StartTimeMSec + resultMetric.TotalTimeMSec;
                    if (endMsec > metric.StartTimeMSec) {
                        metric.StartTimeMSec = endMsec;
                    }
                }
                else if (metric.HttpRequestHeaders != null) {
                    // Metrics that are not redirect targets look for their parent through the
                    // Referer request header instead; any parse failure leaves the metric without
                    // a parent.
                    try {
                        // Headers are split into lines and each line at its first colon, so values
                        // containing colons such as URLs stay whole; lines without a colon are
                        // dropped.
                        headers = metric.HttpRequestHeaders.Trim().Split([ '\n' ], StringSplitOptions.RemoveEmptyEntries)
                                              .Select(part => part.Trim().Split([ ':' ], 2))
                                              .Where(split => split.Length >= 2)
                                              .SafeToDictionary(split => split[0].Trim(), split => split[1].Trim());

                        string referrer = null;

                        // Two casings of the header name are tried in turn.
                        if (!headers.TryGetValue("Referer", out referrer)) {
                            headers.TryGetValue("referer", out referrer);
                        }

                        // The referrer is matched against metric names through
                        // LookupDictionaryUrls, so a bare host referrer also matches its
                        // trailing-slash form.
                        if (!string.IsNullOrEmpty(referrer) && LookupDictionaryUrls(referrer, dictionaryUrls, out resultMetric)) {
                            metric.MetricParent = resultMetric;
                        }
                    }
                    catch {
                        // ignore
                    }
                }

                // enough redirect links (typically there would just be 1 value, but we want to account for the case that there is a 301->302->200->200 flow)
                if (HttpHeaderUtility.IsRedirection(metric.ReturnCode) && (metric.HttpResponseHeaders != null)) {
                    // Any failure while reading the response headers is ignored and the metric
                    // simply registers no redirect target.
                    try {
                        headers = metric.HttpResponseHeaders.Trim().Split([ '\n' ], StringSplitOptions.RemoveEmptyEntries)
                                              .Select(part => part.Trim().Split([ ':' ], 2))
                                              .Where(split => split.Length >= 2)
                                              .SafeToDictionary(split => split[0].Trim(), split => split[1].Trim());

                        string location = null;

                        if (!headers.TryGetValue("Location", out location)) {
                            headers.TryGetValue("location", out location);
                        }

                        if (!string.IsNullOrEmpty(location)) {
                            // The Location value is URL-decoded before use.
                            location = System.Web.HttpUtility.UrlDecode(location.Trim());

                            if (!location.StartsWith("http", StringComparison.Ordinal)) {
                                string protocol = metric.NameFull.StartsWith("https", StringComparison.InvariantCulture) ? "https" : "http";
                                location = protocol + "://" + metric.Host + location;
                            }

                            // The exact location always overwrites an earlier entry; the slash and
                            // no-slash variant below is only added when absent, so targets match
                            // with or without a trailing slash.
                            dictionaryUrlsRedirecting[location] = metric;

                            if (location.EndsWith("/", StringComparison.Ordinal)) {
                                location = location.Remove(location.Length - 1);

                                if (!dictionaryUrlsRedirecting.ContainsKey(location)) {
                                    dictionaryUrlsRedirecting[location] = metric;
                                }
                            }
                            else {
                                location += '/';

                                if (!dictionaryUrlsRedirecting.ContainsKey(location)) {
                                    dictionaryUrlsRedirecting[location] = metric;
                                }
                            }
                        }
                    }
                    catch {
                        // ignore
                    }
                }
            }
        }

        /// <summary>
        /// Assigns the tracing identifier to the resultsData.
        /// </summary>
        /// <param name="resultsData">The results data.</param>
        /// <param name="traceId">The tracing identifier.</param>
        private static void AssignTracingId(PrimaryBaseSyntheticNodeTestResultsData resultsData, string traceId) {
            // Walks the NextStep chain from the head; when the head is not emulated the loop does
            // nothing and only the final assignment applies.
            var nextStepResult = resultsData as SyntheticNodeEmulatedTestResultsData;

            while (nextStepResult != null) {
                nextStepResult.TracingId = traceId;
                nextStepResult = nextStepResult.NextStep;
            }

            // assign to first result
            resultsData.TracingId = traceId;
        }
    }
}
