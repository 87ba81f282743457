/*
 * Converts a monitor run's step results into the older synthetic-node result objects. For each
 * supported monitor, a public entry method returns a tuple of the typed result, a capture
 * dictionary keyed by transaction step index, and the test definition. Every entry follows the
 * same order: resolve the test definition from the test info, build the result through a private
 * or public Resolve method, run the shared finalization, check custom data, then collect text
 * captures for step 0. The streaming entry also saves screenshot and filmstrip images. Resolve
 * methods use AutoMapper mappers and metric converters held in static Lazy fields, so each
 * configuration is built on first use and then shared by every later call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Factories;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.DnsMapper.Profiles;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.BusinessObjects;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Synthetic.Transaction;
using SkiaSharp;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.NtpMapper;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.NtpMapper.Profiles;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.SslMapper;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TransportMapper.Profiles;
using WaterfallMetricConverter = MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TypeConverter.WaterfallMetricConverter;
using SyntheticNodeCheckUtility = MivoRia.Hawk.Synthetic.Library.SyntheticNodeCheckUtility;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
    /// <summary>
    /// Converts step results of each monitor type into the older synthetic-node result objects,
    /// plus any text or image captures keyed by transaction step index. Mappers and converters are
    /// built lazily once and shared by every call.
    /// </summary>
    public static class HarmonyTestResultsDataHelper
    {
        /// <summary>
        /// Only the first step result is used. With no step results, the first and third tuple
        /// items stay null and the capture dictionary is returned empty, so callers must handle a
        /// null result.
        /// </summary>
        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyStreamingResultsDataForTestEng(IMonitorTestResults monitorTestResults
            , TestInfo testInfo
            , AvailableMonitorType monitorType
            , ILogger log)
        {
            PrimaryBaseSyntheticNodeTestResultsData legacyBaseResults = null;
            // Keys are transaction step indexes as bytes, kept in sorted order. Only key 0 is
            // written in this class, by CheckTextCaptureData and by the image branches below.
            var legacyCaptureData = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;

            // Any() is called on StepResults directly, so StepResults must not be null here; this
            // branch only tells an empty list from a filled one.
            if (monitorTestResults.StepResults.Any())
            {
                // Only index 0 is read for streaming, and any later steps of the run take no part
                // in the result.
                var streamingResult = monitorTestResults.StepResults[0];

                // The variable is always null at this point, so the test definition always comes
                // from the test info.
                syntheticNodeTest = syntheticNodeTest
                    ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // The same object serves as both the streaming result and the base result, so
                // streaming-only fields such as HasErrorPage and Streaming stay reachable after
                // finalization changes the base fields.
                var streamingResults = ResolveStreaming(streamingResult);
                legacyBaseResults = streamingResults;

                // Shared finalization: error filtering, globalization, and timestamps
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalizeStepResults(legacyBaseResults, testInfo);

                // This runs after finalization so the custom-data check sees the finalized error
                // state and timestamps.
                legacyBaseResults.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                // Unlike the other monitors, which pass false for the error-page flag, streaming
                // passes its own HasErrorPage so that capture rules tied to error pages can apply
                // to the text capture as well.
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, streamingResults.Streaming, 0
                    , legacyBaseResults.ActualRuntime, legacyBaseResults.HasError, streamingResults.HasErrorPage, legacyCaptureData, log);

                // Screenshot and filmstrip images are decoded here and must be disposed in the
                // finally block below, whether saving succeeds or fails.
                var mapper = StreamingCaptureMapper.Value;
                // Mapping to SKImage decodes the final screenshot from this step result; a null
                // result means there is no image, and the save condition below checks for that.
                var screenshot = mapper.Map<SKImage>(streamingResult);
                // Each tuple pairs a decoded frame image with an int offset; both the list and its
                // entries may come back null.
                var filmStrip = mapper.Map<List<Tuple<SKImage, int>>>(streamingResult);

                try
                {
                    // A final screenshot is saved if it is always wanted, or only on error, or
                    // only on an error page, and only when an image was decoded.
                    if ((syntheticNodeTest.DoCaptureSnapshotFinal
                        || (syntheticNodeTest.DoCaptureSnapshotFinalOnError && legacyBaseResults.HasError)
                        || (syntheticNodeTest.DoCaptureSnapshotFinalOnErrorPage && streamingResults.HasErrorPage))
                        && screenshot != null)
                    {
                        // Step index 0 may already hold text capture data from the check above.
                        // That data is reused so image captures are added to it and do not replace
                        // it.
                        if (!legacyCaptureData.TryGetValue(0, out var screenshotCaptureData))
                        {
                            // A new record starts with only the test's location id; the identity,
                            // runtime and storage fields are written by the stamping call that
                            // follows.
                            screenshotCaptureData = new CaptureFileData(syntheticNodeTest.SyntheticLocationId);
                        }

                        // Stamping runs even when the record already existed from the text check,
                        // so its CreateDateUtc is reset to the current time and the other identity
                        // fields are rewritten with the same test values.
                        PopulateStreamingCaptureFileData(screenshotCaptureData, syntheticNodeTest, monitorType, legacyBaseResults.ActualRuntime, 0);
                        // isFilmStrip false and position 0 mark this image as the final
                        // screenshot; the out image data is discarded because only the record is
                        // kept.
                        SyntheticNodeImageUtility.SaveImageCapture(screenshot, streamingResults, screenshotCaptureData, 0, isFilmStrip: false, log: log, imageCaptureData: out _);
                        // For a new record this adds it under key 0; for an existing one it
                        // reassigns the same object, which leaves the dictionary unchanged in
                        // content.
                        legacyCaptureData[0] = screenshotCaptureData;
                    }

                    // Filmstrip frames are saved whenever the test asks for them and frames exist,
                    // with no condition on errors or error pages, unlike the final screenshot
                    // above.
                    if (syntheticNodeTest.DoCaptureSnapshotFilmStrip && filmStrip != null)
                    {
                        // This picks up the entry that the screenshot branch may just have stored,
                        // so the screenshot and the filmstrip frames share one capture record for
                        // step 0.
                        if (!legacyCaptureData.TryGetValue(0, out var filmstripCaptureData))
                        {
                            filmstripCaptureData = new CaptureFileData(syntheticNodeTest.SyntheticLocationId);
                        }

                        // Stamping again sets CreateDateUtc to a newer UtcNow, so a record shared
                        // with the screenshot ends up carrying the time of this second stamp.
                        PopulateStreamingCaptureFileData(filmstripCaptureData, syntheticNodeTest, monitorType, legacyBaseResults.ActualRuntime, 0);
                        foreach (var filmStripFrame in filmStrip)
                        {
                            // Frames without an image are skipped. The frame offset in Item2 is
                            // passed on as the capture position.
                            if (filmStripFrame?.Item1 == null)
                            {
                                continue;
                            }

                            // isFilmStrip true keeps these frames apart from the final screenshot,
                            // even though all of them are written into the same capture record.
                            SyntheticNodeImageUtility.SaveImageCapture(filmStripFrame.Item1, streamingResults, filmstripCaptureData, filmStripFrame.Item2, isFilmStrip: true, log: log, imageCaptureData: out _);
                        }

                        // After this, key 0 holds one record with whichever of text, screenshot
                        // and filmstrip captures were produced for this run.
                        legacyCaptureData[0] = filmstripCaptureData;
                    }
                }
                finally
                {
                    // Every frame image is disposed here, including frames that were skipped or
                    // never saved, so no native SkiaSharp memory is left behind.
                    screenshot?.Dispose();
                    // The list and each tuple are checked for null before disposal, because the
                    // mapper may return no list and frames may lack an image.
                    if (filmStrip != null)
                    {
                        foreach (var item in filmStrip)
                        {
                            item?.Item1?.Dispose();
                        }
                    }
                }
            }

            // The tuple holds the same dictionary instance that the checks and image branches
            // filled, not a copy.
            return Tuple.Create(legacyBaseResults, legacyCaptureData, syntheticNodeTest);
        }

        /// <summary>
        /// Builds the streaming result. The total time comes from the streaming span and is 0 when
        /// no streaming data was converted.
        /// </summary>
        internal static SyntheticNodeStreamingTestResultsData ResolveStreaming(IStepResults stepResults)
        {
            // The streaming mapper fills the step-level fields of the result first; the Streaming
            // member set by that mapping is replaced on the next line.
            var mapper = StreamingTestResultsMapper.Value;
            var result = mapper.Map<SyntheticNodeStreamingTestResultsData>(stepResults);
            // The converter's output replaces Streaming entirely, and it may be null, which the
            // overlay method and the total-time fallback below both handle.
            result.Streaming = StreamingDataMetricConverter.Value.Convert(stepResults);
            // The overlay must run after the converter, because it writes HTTP timings, HAR
            // headers and metadata into the very object the converter just returned.
            ApplyRootWaterfallMetricToStreamingData(stepResults, result.Streaming);
            // Example: a streaming span of 4500 ms sets TotalTimeMSec to 4500; when Streaming is
            // null the total becomes 0 instead of throwing.
            result.TotalTimeMSec = (result.Streaming?.SpanMSec ?? 0);
            return result;
        }

        /// <summary>
        /// Overlays the root waterfall metric, which holds HTTP timings, HAR headers and response
        /// content, onto the streaming data. It does nothing when there are no metrics or no
        /// streaming data.
        /// </summary>
        private static void ApplyRootWaterfallMetricToStreamingData(IStepResults stepResults, StreamingData streamingData)
        {
            // Without metrics there is no waterfall record to overlay, and without streaming data
            // there is nothing to write into, so either case returns with no change.
            if (stepResults?.Metrics == null || stepResults.Metrics.Count == 0 || streamingData == null)
            {
                return;
            }

            // The streaming data name is used as the URL for choosing the matching metric.
            var rootMetricItem = GetStreamingRootMetricItem(stepResults, streamingData.Name);
            // After the guard above, a null here can only come from a null entry at index 0 of the
            // metric list, which is the fallback choice.
            if (rootMetricItem == null)
            {
                return;
            }

            // This mapper holds both the waterfall profile and the streaming HTTP timings profile,
            // so the same instance maps the metric to a waterfall record and then that record onto
            // HttpTimings.
            var mapper = StreamingWaterfallMetricMapper.Value;
            var rootMetric = mapper.Map<IMetricItem, SyntheticNodeWaterfallMetric>(rootMetricItem, opt_ =>
            {
                // The step timeframe is passed through the mapping context so the waterfall
                // converter can resolve metric times against it. If it is missing, null is passed.
                stepResults.OtherData.TryGetValue<TimeFrame>("common.results.metrics.timeframe.step", out var stepTimeFrame);
                opt_.Items["common.results.metrics.timeframe.step"] = stepTimeFrame;
            });

            // A null waterfall record leaves the streaming data exactly as the converter built it.
            if (rootMetric == null)
            {
                return;
            }

            // HttpTimings is created only when missing so the mapping below has a target; in that
            // case the saved content byte count is the new object's starting value.
            streamingData.HttpTimings ??= new StreamingDataHttpTimings();
            // The content byte count is saved before the overwrite, because the metric mapping may
            // reset it to zero.
            var legacyContentBytes = streamingData.HttpTimings.ContentBytes;

            // Mapping into the existing HttpTimings instance updates it in place, so the reference
            // held by streamingData stays the same.
            mapper.Map(rootMetric, streamingData.HttpTimings);

            // A zero or negative count from the metric does not replace a positive count the
            // streaming data already had.
            if (streamingData.HttpTimings.ContentBytes <= 0 && legacyContentBytes > 0)
            {
                // Example: the streaming data had 2048 content bytes and the metric mapping left
                // 0, so 2048 is put back; a positive metric value such as 1024 would have been
                // kept.
                streamingData.HttpTimings.ContentBytes = legacyContentBytes;
            }

            // A HAR request is built only when request header text is present; otherwise any
            // HttpHarRequest already on the streaming data is left as it was.
            if (!string.IsNullOrWhiteSpace(rootMetric.HttpRequestHeaders))
            {
                var harRequest = CreateStreamingHarRequest(rootMetric);
                streamingData.HttpHarRequest = harRequest;
            }

            // The response side works the same way: blank response header text leaves any existing
            // HttpHarResponse untouched.
            if (!string.IsNullOrWhiteSpace(rootMetric.HttpResponseHeaders))
            {
                var harResponse = CreateStreamingHarResponse(rootMetric);
                streamingData.HttpHarResponse = harResponse;
            }

            // Response content fills the metadata only when the streaming data has none of its
            // own.
            if (string.IsNullOrEmpty(streamingData.MetaData) && !string.IsNullOrEmpty(rootMetric.HttpResponseContent))
            {
                // Existing metadata is never overwritten, and an empty response body never
                // replaces it either.
                streamingData.MetaData = rootMetric.HttpResponseContent;
            }
        }

        /// <summary>
        /// Returns the first metric whose waterfall URL matches the streaming URL, ignoring case.
        /// If the URL is blank or nothing matches, it falls back to the first metric.
        /// </summary>
        private static IMetricItem GetStreamingRootMetricItem(IStepResults stepResults, string streamingUrl)
        {
            // No metrics means no candidate, so null is returned before the URL is looked at.
            if (stepResults?.Metrics == null || stepResults.Metrics.Count == 0)
            {
                return null;
            }

            // A blank streaming URL skips matching entirely and goes straight to the index 0
            // fallback.
            if (!string.IsNullOrWhiteSpace(streamingUrl))
            {
                foreach (var metricItem in stepResults.Metrics)
                {
                    // Null entries and entries without metric data are passed over, so one
                    // incomplete metric does not stop the search.
                    var metricData = metricItem?.MetricData;
                    if (metricData == null)
                    {
                        continue;
                    }

                    // A stored null URL counts as no match for that metric.
                    if (metricData.TryGetValue("common.results.waterfall.url", out var url) && url != null)
                    {
                        // The URL may be stored as a Uri or as some other object, so both are
                        // compared in their string form.
                        var urlString = url is Uri uri ? uri.ToString() : url.ToString();
                        // Comparison is ordinal and ignores case, so a stored URL that differs
                        // from the streaming name only in letter case still matches.
                        if (string.Equals(urlString, streamingUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            // The first match in list order wins; later metrics with the same URL
                            // are not considered.
                            return metricItem;
                        }
                    }
                }
            }

            // Example: with metrics for URL A and URL B and a streaming name equal to neither, the
            // metric for URL A at index 0 is used.
            return stepResults.Metrics[0];
        }

        private static HarRequest CreateStreamingHarRequest(SyntheticNodeWaterfallMetric rootMetric)
        {
            // The method value's text is upper-cased with invariant culture, so a value printed as
            // Post becomes POST, and the metric name serves as the request URL.
            var harRequest = new HarRequest
            {
                Method = rootMetric.MethodType.ToString().ToUpperInvariant(),
                Url = rootMetric.Name,
                HttpVersion = ResolveHarHttpVersion(rootMetric)
            };

            // The header text is handed to AddHeaders as one string; turning it into separate
            // header entries is done by HarRequest.
            harRequest.AddHeaders(rootMetric.HttpRequestHeaders);
            return harRequest;
        }

        private static HarResponse CreateStreamingHarResponse(SyntheticNodeWaterfallMetric rootMetric)
        {
            // The status is the numeric return code cast to int, and the status text is set to an
            // empty string rather than left null.
            var harResponse = new HarResponse
            {
                Status = (int)rootMetric.ReturnCode,
                StatusText = string.Empty,
                HttpVersion = ResolveHarHttpVersion(rootMetric)
            };

            // As with the request, the raw response header text is passed whole to AddHeaders.
            harResponse.AddHeaders(rootMetric.HttpResponseHeaders);
            return harResponse;
        }

        /// <summary>
        /// Version flags are checked from newest to oldest. When no flag is set, the version
        /// defaults to HTTP/1.0.
        /// </summary>
        private static string ResolveHarHttpVersion(SyntheticNodeWaterfallMetric rootMetric)
        {
            // Example: a metric with both the HTTP/2 and HTTP/1.1 flags set reports HTTP/2,
            // because the newer flag is checked first.
            if (rootMetric.IsHttpVersion3)
            {
                return "HTTP/3";
            }

            if (rootMetric.IsHttpVersion2)
            {
                return "HTTP/2";
            }

            if (rootMetric.IsHttpVersion1Point1)
            {
                return "HTTP/1.1";
            }

            return "HTTP/1.0";
        }

        /// <summary>
        /// Stamps the capture record with the test identity and run time. It does nothing if either
        /// the record or the test is null.
        /// </summary>
        private static void PopulateStreamingCaptureFileData(CaptureFileData captureFileData
            , SyntheticNodeTest legacyTest
            , AvailableMonitorType monitorType
            , DateTime actualRuntimeUtc
            , byte transactionStepIndex)
        {
            if (captureFileData == null || legacyTest == null)
            {
                return;
            }

            // ActualRuntimeUtc records when the test ran, while CreateDateUtc records the moment
            // this record is stamped, so the two differ.
            captureFileData.ActualRuntimeUtc = actualRuntimeUtc;
            captureFileData.CreateDateUtc = DateTime.UtcNow;
            captureFileData.DivisionId = legacyTest.DivisionId;
            captureFileData.IsInstantaneous = legacyTest.IsInstantaneousTest;
            // Instantaneous tests are identified by their instantaneous id and have no report
            // window, so the report window uses DateTime.MinValue.
            captureFileData.Id = !legacyTest.IsInstantaneousTest ? legacyTest.TestId : legacyTest.InstantaneousId;
            // The monitor type enum is stored as its byte value.
            captureFileData.MonitorTypeId = (byte)monitorType;
            captureFileData.ReportWindowUtc = !legacyTest.IsInstantaneousTest ? legacyTest.ReportWindowTime : DateTime.MinValue;
            captureFileData.TransactionStepIndex = transactionStepIndex;
            // This flag decides where the captures are stored, and it is copied from the test
            // definition on every stamp.
            captureFileData.StoreInDataCenter = legacyTest.DoUploadCapturesToDataCenterCaptureServer;
        }

        /// <summary>
        /// AutoMapper calls this service constructor for the waterfall mapper. Both waterfall
        /// converter types resolve to WaterfallMetricConverter2 with its dependencies from the
        /// container. Any other type needs a public parameterless constructor.
        /// </summary>
        private static object CreateAutoMapperObject(Type objectType)
        {
            // WaterfallMetricConverter here is the alias set by the using directive at the top, so
            // both the aliased type and WaterfallMetricConverter2 take this branch.
            if (objectType == typeof(WaterfallMetricConverter) || objectType == typeof(AutoMapper.TypeConverter.WaterfallMetricConverter2))
            {
                // Each call builds a new converter with new resolvers. The results factory comes
                // from the shared Lazy field, and the log, time conversion, data cache and file
                // system come from the container singleton, which must therefore be set up before
                // the first waterfall mapping.
                return new AutoMapper.TypeConverter.WaterfallMetricConverter2(ResultsObjectFactory.Value
                , TemporaryManualContainerSingleton.Instance.Log
                , TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider
                , AutoMapper.Utilities.DataCacheUtilityFactory.Create(TemporaryManualContainerSingleton.Instance.DataCacheProvider, TemporaryManualContainerSingleton.Instance.FileSystem)
                , new EncodedDataBufferResolver()
                , new HeaderValueResolver()
                , new SslCaptureDataResolver()
                , new TimeFrameResolver());
            }

            // Activator.CreateInstance throws MissingMethodException for a type without a public
            // parameterless constructor, so such a type fails at mapping time.
            return Activator.CreateInstance(objectType);
        }

        /// <summary>
        /// One resolver instance is handed to the IMAP, MQTT, port and SMTP metric converters built
        /// below.
        /// </summary>
        static readonly TimeFrameResolver TimeFrameResolver = new TimeFrameResolver();
        /// <summary>
        /// A Lazy without a factory calls the parameterless constructor on the first read of Value,
        /// which here happens inside CreateAutoMapperObject.
        /// </summary>
        private static readonly Lazy<LegacyCoreResultsObjectFactory> ResultsObjectFactory = new Lazy<LegacyCoreResultsObjectFactory>();

        /// <summary>
        /// Serves ResolveCustomMonitorResult for shell script results. The two profiles together
        /// map the step fields and the metric list to SSH data.
        /// </summary>
        private static readonly Lazy<IMapper> CustomMonitorTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                // Lazy's default thread-safety mode runs this factory at most once, even when
                // several threads ask for the mapper for the first time.
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile<CustomTestResultsDataProfile>();
                    cfg_.AddProfile<CustomDataProfile>();
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves ResolveDns, which maps the whole monitor result to the DNS trace and then rolls
        /// it up onto the outer result.
        /// </summary>
        private static readonly Lazy<IMapper> DnsTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile<DnsMapperProfile>();
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// The FTP profile is built with the container's time conversion provider, so the container
        /// must be ready before the first FTP mapping.
        /// </summary>
        private static readonly Lazy<IMapper> FtpTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile(new FtpMapper.Profiles.FtpMapperProfile(TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider));
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves ResolveFtpCtm, which maps metric, roll-up and step fields in that order.
        /// </summary>
        private static readonly Lazy<IMapper> FtpCtmTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile<FtpMapper.Profiles.FtpCtmMapperProfile>();
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves ResolvePing; the traceroute mapper below also registers this same ping profile.
        /// </summary>
        private static readonly Lazy<IMapper> PingTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile<PingMapper.Profiles.PingMapperProfile>();
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves ResolvePort, chosen by the port entry when the step carries the TCP receive-size
        /// metric key.
        /// </summary>
        private static readonly Lazy<IMapper> PortTcpTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile<PortTestResultsDataProfile>();
                    cfg_.AddProfile<PortDataProfile>();
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves ResolveTransport; the profile takes the data cache provider and the file system
        /// from the container when the mapper is first built.
        /// </summary>
        private static readonly Lazy<IMapper> TransportTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile(new TransportMapperProfile(TemporaryManualContainerSingleton.Instance.DataCacheProvider, TemporaryManualContainerSingleton.Instance.FileSystem));
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves ResolveImap for the step-level fields, while the IMAP data itself comes from the
        /// metric converter.
        /// </summary>
        private static readonly Lazy<IMapper> ImapTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile<ImapTestResultsDataProfile>();
                    cfg_.AddProfile<ImapDataProfile>();
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        private static readonly Lazy<IMapper> MqttTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile<MqttTestResultsDataProfile>();
                    cfg_.AddProfile<MqttDataProfile>();
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves ResolveMqtt for the metric, roll-up and step-level maps.
        /// </summary>
        private static readonly Lazy<IMapper> MqttCtmTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile<MqttMapper.Profiles.MqttMapperProfile>();
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves ResolveNtp for the step-level fields of the outer NTP result.
        /// </summary>
        private static readonly Lazy<IMapper> NtpTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile<NtpTestResultsDataProfile>();
                    cfg_.AddProfile<NtpDataProfile>();
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves ResolveNtpCtm, which is the path the NTP entry method takes.
        /// </summary>
        private static readonly Lazy<IMapper> NtpCtmTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile<MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.NtpMapper.Profiles.NtpMapperProfile>();
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves ResolveSmtp for the step-level fields; the SMTP data comes from
        /// SmtpDataMetricConverter.
        /// </summary>
        private static readonly Lazy<IMapper> SmtpTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile<SmtpTestResultsDataProfile>();
                    cfg_.AddProfile<SmtpDataProfile>();
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves ResolveStreaming for the step-level fields of the streaming result.
        /// </summary>
        private static readonly Lazy<IMapper> StreamingTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile<AutoMapper.StreamingMapper.Profiles.StreamingDataProfile>();
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves ApplyRootWaterfallMetricToStreamingData. It maps a metric item to a waterfall
        /// record and then that record onto the streaming HTTP timings.
        /// </summary>
        private static readonly Lazy<IMapper> StreamingWaterfallMetricMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    // This is needed so that converters in the waterfall profile get their
                    // constructor dependencies through CreateAutoMapperObject.
                    cfg_.ConstructServicesUsing(CreateAutoMapperObject);
                    cfg_.AddProfile<WaterfallMetricProfile>();
                    cfg_.AddProfile<AutoMapper.StreamingMapper.Profiles.StreamingHttpTimingsProfile>();
                });
                
                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves the streaming entry, decoding the final screenshot and the filmstrip frames from
        /// a step result.
        /// </summary>
        private static readonly Lazy<IMapper> StreamingCaptureMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile<ScreenshotProfile>();
                    cfg_.AddProfile<AutoMapper.Configuration.Profiles.FilmstripProfile>();
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves ResolveSsh; the profile is passed as an instance rather than by type.
        /// </summary>
        private static readonly Lazy<IMapper> SshTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile(new SshMapper.Profiles.SshMapperProfile());
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves ResolveSsl, which also maps the SSL data onto itself before rolling it up.
        /// </summary>
        private static readonly Lazy<IMapper> SslTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    cfg_.AddProfile(new SslMapper.Profiles.SslMapperProfile());
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        private static readonly Lazy<IMapper> TraceRouteTestResultsMapper = new Lazy<IMapper>(
            () =>
            {
                IConfigurationProvider config = new MapperConfiguration(cfg_ =>
                {
                    // The ping profile is added as well because traceroute results reuse the ping
                    // mappings.
                    cfg_.AddProfile<TracerouteMapper.Profiles.TracerouteMapperProfile>();
                    cfg_.AddProfile<PingMapper.Profiles.PingMapperProfile>();
                });

                IMapper mapper = config.CreateMapper();

                return mapper;
            });

        /// <summary>
        /// Serves ResolveWifi for the step-level fields; the Wifi data comes from its converter.
        /// </summary>
        private static readonly Lazy<IMapper> WifiTestResultsMapper = new Lazy<IMapper>(
           () =>
           {
               IConfigurationProvider config = new MapperConfiguration(cfg_ =>
               {
                   cfg_.AddProfile<WifiTestResultsDataProfile>();
                   cfg_.AddProfile<WifiDataProfile>();
               });

               IMapper mapper = config.CreateMapper();

               return mapper;
           });

        /// <summary>
        /// Each converter is created once, on first use, and then shared by every call; the IMAP,
        /// MQTT, port and SMTP converters share the single resolver declared above.
        /// </summary>
        static readonly Lazy<ImapDataMetricConverter> ImapDataMetricConverter
            = new Lazy<ImapDataMetricConverter>(() => new ImapDataMetricConverter(TimeFrameResolver));

        static readonly Lazy<MqttDataMetricConverter> MqttDataMetricConverter
            = new Lazy<MqttDataMetricConverter>(() => new MqttDataMetricConverter(TimeFrameResolver));

        static readonly Lazy<PortDataMetricConverter> PortDataMetricConverter
            = new Lazy<PortDataMetricConverter>(() => new PortDataMetricConverter(TimeFrameResolver));

        /// <summary>
        /// The streaming converter is built without a resolver, unlike the others here.
        /// </summary>
        static readonly Lazy<MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.StreamingMapper.TypeConverters.StreamingDataMetricConverter> StreamingDataMetricConverter
            = new Lazy<MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.StreamingMapper.TypeConverters.StreamingDataMetricConverter>(() => new MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.StreamingMapper.TypeConverters.StreamingDataMetricConverter());

        /// <summary>
        /// The SMTP converter keeps no fields besides its resolver and its read-only error table,
        /// so one instance serves every call.
        /// </summary>
        static readonly Lazy<SmtpDataMetricConverter> SmtpDataMetricConverter
            = new Lazy<SmtpDataMetricConverter>(() => new SmtpDataMetricConverter(TimeFrameResolver));

        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyPingResultsDataForTestEng(IMonitorTestResults monitorTestResults
            , TestInfo testInfo
            , AvailableMonitorType monitorType
            , ILogger log)
        {
            PrimaryBaseSyntheticNodeTestResultsData legacyBaseResults = null;
            SyntheticNodePingTestResultsData pingData = null;
            var legacyCaptureData = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;

            if (monitorTestResults.StepResults.Any())
            {
                // Only the first step is mapped for ping; later steps take no part.
                var pingResult = monitorTestResults.StepResults[0];

                syntheticNodeTest = syntheticNodeTest
                    ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // ResolvePing needs the test definition because the test configuration is mapped
                // onto the ping data as one of its steps.
                legacyBaseResults = ResolvePing(pingResult
                    , syntheticNodeTest);

                // ResolvePing always returns this type, so the cast gives the ping view used for
                // the text capture check.
                pingData = legacyBaseResults as SyntheticNodePingTestResultsData;

                // Shared finalization: error filtering, globalization, and timestamps
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalizeStepResults(legacyBaseResults, testInfo);

                legacyBaseResults.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                // The ping data is the text capture source, with false for the error-page flag.
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, pingData.Ping, 0
                    , legacyBaseResults.ActualRuntime, legacyBaseResults.HasError, false, legacyCaptureData, log);
            }

            return Tuple.Create(legacyBaseResults, legacyCaptureData, syntheticNodeTest);
        }

        /// <summary>
        /// Mapping order matters. Step results come first, then the ping details, then the test
        /// configuration, which overrides values that depend on it, and finally a self-map that
        /// derives summary fields from the completed ping data.
        /// </summary>
        public static SyntheticNodePingTestResultsData ResolvePing(IStepResults stepResults
            , SyntheticNodeTest syntheticNodeTest)
        {
            var mapper = PingTestResultsMapper.Value;

            var results = new SyntheticNodePingTestResultsData(applySyntheticNodeMachineName: true);

            // Map StepResults to SyntheticNodePingTestResultsData
            mapper.Map(stepResults, results);

            // Map StepResults to SyntheticNodePingTestResultsData.Ping
            _ = mapper.Map(stepResults, results.Ping, opts =>
            {
                // This flag tells the shared ping and traceroute mappings that this is a ping run.
                opts.Items["IsPingMonitor"] = true;
            });

            // Apply Test configurations on SyntheticNodePingTestResultsData.Ping this needs to be done here because it depends on test configurations
            _ = mapper.Map(syntheticNodeTest, results.Ping);

            // Finalize results
            _ = mapper.Map(results, results);

            return results;
        }

        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyPortResultsDataForTestEng(IMonitorTestResults monitorTestResults
            , TestInfo testInfo
            , AvailableMonitorType monitorType
            , ILogger log)
        {
            PrimaryBaseSyntheticNodeTestResultsData legacyBaseResults = null;
            SyntheticNodePortTcpTestResultsData portTcpData = null;
            var legacyCaptureData = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;

            if (monitorTestResults.StepResults.Any())
            {
                var stepResults = monitorTestResults.StepResults[0];

                syntheticNodeTest = syntheticNodeTest
                    ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                //since port monitor uses transport monitor as it's backend
                // (the port plug-in here writes cp-tcp.* metrics, which ResolvePort reads)
                legacyBaseResults = stepResults.Metrics.Any(m => m.MetricData.ContainsKey("cp-tcp.results.metrics.recv-size"))
                    ? ResolvePort(stepResults) : ResolveTransport(stepResults);

                // Both ResolvePort and ResolveTransport return this type, so the cast gives the
                // port data whichever path ran.
                portTcpData = legacyBaseResults as SyntheticNodePortTcpTestResultsData;

                // Shared finalization: error filtering, globalization, and timestamps
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalizeStepResults(legacyBaseResults, testInfo);

                legacyBaseResults.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                // The port data serves as the text capture source for step 0.
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, portTcpData.PortTcp, 0
                    , legacyBaseResults.ActualRuntime, legacyBaseResults.HasError, false, legacyCaptureData, log);
            }

            return Tuple.Create(legacyBaseResults, legacyCaptureData, syntheticNodeTest);
        }

        private static SyntheticNodePortTcpTestResultsData ResolvePort(IStepResults stepResults)
        {
            var mapper = PortTcpTestResultsMapper.Value;

            // The mapper fills the outer result from the step, and the next line replaces PortTcp
            // entirely with the converter's output.
            var results = mapper.Map<SyntheticNodePortTcpTestResultsData>(stepResults);
            results.PortTcp = PortDataMetricConverter.Value.Convert(stepResults);
            return results;
        }

        /// <summary>
        /// Metric data is mapped first only when the first metric carries data. The step-level
        /// mapping onto the port data then runs in every case and is applied last.
        /// </summary>
        private static SyntheticNodePortTcpTestResultsData ResolveTransport(IStepResults stepResults)
        {
            var mapper = TransportTestResultsMapper.Value;

            var results = new SyntheticNodePortTcpTestResultsData(true);

            // Only the first metric counts; a null or empty metric list skips straight to the
            // step-level map below.
            if (stepResults != null && stepResults.Metrics?.Count > 0 && stepResults?.Metrics[0].MetricData != null)
            {
                _ = mapper.Map(stepResults.Metrics[0], results.PortTcp, opts =>
                {
                    //nothing new to do here so far
                });

                // The outer result is filled from the port data at this point, so outer fields
                // reflect the metric values before the step-level map below changes PortTcp.
                _ = mapper.Map(results.PortTcp, results);
            }

            //regardless what we resulted in this line, this needs to be done
            _ = mapper.Map<IStepResults, PortTcpData>(stepResults, results.PortTcp);

            return results;
        }

        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyTracerouteResultsDataForTestEng(IMonitorTestResults monitorTestResults
            , TestInfo testInfo
            , AvailableMonitorType monitorType
            , ILogger log)
        {
            PrimaryBaseSyntheticNodeTestResultsData legacyBaseResults = null;
            SyntheticNodeTraceRouteTestResultsData tracerouteData = null;
            var legacyCaptureData = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;

            if (monitorTestResults.StepResults.Any())
            {
                syntheticNodeTest = syntheticNodeTest
                    ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // The whole monitor result is passed, not only the first step, because traceroute
                // maps from all step results.
                legacyBaseResults = ResolveTraceRoute(monitorTestResults, syntheticNodeTest);

                // ResolveTraceRoute always returns this type, so the cast gives the traceroute
                // view for the capture check.
                tracerouteData = legacyBaseResults as SyntheticNodeTraceRouteTestResultsData;

                // Shared finalization: error filtering, globalization, and timestamps
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalizeStepResults(legacyBaseResults, testInfo);

                legacyBaseResults.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                // The traceroute data is the text capture source, with false for the error-page
                // flag.
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, tracerouteData.TraceRoute, 0
                    , legacyBaseResults.ActualRuntime, legacyBaseResults.HasError, false, legacyCaptureData, log);
            }

            return Tuple.Create(legacyBaseResults, legacyCaptureData, syntheticNodeTest);
        }

        /// <summary>
        /// Test configuration is applied before the hop mapping, and that mapping runs with
        /// IsPingMonitor set to false so the shared ping mappings act in traceroute mode.
        /// </summary>
        public static SyntheticNodeTraceRouteTestResultsData ResolveTraceRoute(IMonitorTestResults monitorTestResults
            , SyntheticNodeTest test)
        {
            var mapper = TraceRouteTestResultsMapper.Value;

            // The outer result is created empty; each later mapping fills one part of it.
            var results = new SyntheticNodeTraceRouteTestResultsData(applySyntheticNodeMachineName: true);

            // Map MonitorTestResults to SyntheticNodeTraceRouteTestResultsData
            mapper.Map(monitorTestResults, results);

            // Apply Test configurations on SyntheticNodeTraceRouteTestResultsData.TraceRoute this needs to be done here because it depends on test configurations
            _ = mapper.Map<SyntheticNodeTest, TraceRouteData>(test, results.TraceRoute);

            // This hop mapping runs after the configuration mapping, so it can read or overwrite
            // values the configuration set on TraceRoute.
            _ = mapper.Map(monitorTestResults, results.TraceRoute, opts =>
            {
                opts.Items["IsPingMonitor"] = false;
            });

            // Finalize results
            _ = mapper.Map(results.TraceRoute, results);

            // When the ASN lookup job is active, it assigns ASN values. Otherwise, router host
            // data is assigned locally.
            if (AsnLookupJob.IsActive)
                AsnLookupJob.AssignAsnValues(results.TraceRoute
                    , true);
            else
                results.TraceRoute.AssignRouterHostData();

            return results;
        }

        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyShellScriptResultsDataForTestEng(IMonitorTestResults monitorTestResults
            , TestInfo testInfo
            , AvailableMonitorType monitorType
            , ILogger log)
        {
            PrimaryBaseSyntheticNodeTestResultsData legacyBaseResults = null;
            SyntheticNodeSshTestResultsData sshTestResults = null;
            var legacyCaptureData = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;

            if (monitorTestResults.StepResults.Any())
            {
                var customResult = monitorTestResults.StepResults[0];

                syntheticNodeTest = syntheticNodeTest
                    ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // Shell script results go through the custom monitor mapper rather than the SSH
                // mapper, but produce the same SSH result type.
                legacyBaseResults = ResolveCustomMonitorResult(customResult);

                // The cast gives the SSH view whose span becomes the total time below.
                sshTestResults = legacyBaseResults as SyntheticNodeSshTestResultsData;
                // The total time is taken from the script span only when metric data was mapped.
                if (sshTestResults?.Ssh != null)
                    legacyBaseResults.TotalTimeMSec = sshTestResults.Ssh.SpanMSec;

                // Shared finalization: error filtering, globalization, and timestamps
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalizeStepResults(legacyBaseResults, testInfo);

                // Custom data is checked after finalization, as in the other entry methods.
                legacyBaseResults.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);

                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, sshTestResults.Ssh, 0
                    , legacyBaseResults.ActualRuntime, legacyBaseResults.HasError, false, legacyCaptureData, log);
            }

            return Tuple.Create(legacyBaseResults, legacyCaptureData, syntheticNodeTest);
        }

        private static SyntheticNodeSshTestResultsData ResolveCustomMonitorResult(IStepResults source)
        {
            var mapper = CustomMonitorTestResultsMapper.Value;

            // Step fields are mapped first; Ssh is then set by the AfterMap hook inside the metric
            // mapping.
            var results = mapper.Map<SyntheticNodeSshTestResultsData>(source);

            // This must follow the step mapping, because the hook writes into the result object
            // created above.
            CustomMetricMapping(mapper, source, results);

            return results;
        }

        /// <summary>
        /// The metric list is mapped into a separate list. The AfterMap hook then copies its first
        /// element onto the result, so the returned list itself is discarded.
        /// </summary>
        private static void CustomMetricMapping(IMapper mapper, IStepResults source, SyntheticNodeSshTestResultsData stepResults)
        {
            // With an empty metric list the hook receives an empty list, and Ssh stays as the step
            // mapping left it.
            mapper.Map<IReadOnlyList<IMetricItem>, IReadOnlyList<SshData>>(source.Metrics, opt_ =>
            {
                // The step timeframe is given to the metric mapping through the context items. It
                // is null when absent.
                source.OtherData.TryGetValue<TimeFrame>("common.results.metrics.timeframe.step", out var stepTimeFrame);
                opt_.Items["common.results.metrics.timeframe.step"] = stepTimeFrame;

                opt_.AfterMap((src_, dst_) =>
                {
                    // The hook closes over the result object, so it writes into the same instance
                    // that ResolveCustomMonitorResult returns.
                    AssignCustomMetricToResults(dst_, stepResults);
                });
            });
        }

        /// <summary>
        /// Only element 0 is taken, so SshData from further metrics is dropped.
        /// </summary>
        private static void AssignCustomMetricToResults(IReadOnlyList<SshData> metrics, SyntheticNodeSshTestResultsData sshResults)
        {
            if (metrics != null && metrics.Count > 0)
            {
                var metricData = metrics[0];

                // A null result object is skipped without error.
                if (sshResults != null)
                    sshResults.Ssh = metricData;
            }
        }

        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacySshResultsDataForTestEng(IMonitorTestResults monitorTestResults
            , TestInfo testInfo
            , AvailableMonitorType monitorType
            , ILogger log)
        {
            PrimaryBaseSyntheticNodeTestResultsData legacyBaseResults = null;
            SyntheticNodeSshTestResultsData sshTestResults = null;
            var legacyCaptureData = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;

            if (monitorTestResults.StepResults.Any())
            {
                var customResult = monitorTestResults.StepResults[0];

                syntheticNodeTest = syntheticNodeTest
                    ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // The SSH entry uses the SSH mapper, unlike the shell script entry, which uses the
                // custom monitor mapper.
                legacyBaseResults = ResolveSsh(customResult);

                sshTestResults = legacyBaseResults as SyntheticNodeSshTestResultsData;
                // Example: an SSH span of 350 ms sets the total to 350; without SSH data the total
                // keeps the value from mapping.
                if (sshTestResults?.Ssh != null)
                    legacyBaseResults.TotalTimeMSec = sshTestResults.Ssh.SpanMSec;

                // Shared finalization: error filtering, globalization, and timestamps
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalizeStepResults(legacyBaseResults, testInfo);

                legacyBaseResults.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);

                // The SSH data is the text capture source, with false for the error-page flag.
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, sshTestResults.Ssh, 0
                    , legacyBaseResults.ActualRuntime, legacyBaseResults.HasError, false, legacyCaptureData, log);
            }

            return Tuple.Create(legacyBaseResults, legacyCaptureData, syntheticNodeTest);
        }

        /// <summary>
        /// Metric data, when present, is mapped first and rolled up. The step-level mapping then
        /// always runs last on the SSH data.
        /// </summary>
        private static SyntheticNodeSshTestResultsData ResolveSsh(IStepResults source)
        {
            var mapper = SshTestResultsMapper.Value;

            var results = new SyntheticNodeSshTestResultsData(applySyntheticNodeMachineName: true);

            // Only the first metric counts, and its data must be non-null for the metric and
            // roll-up maps to run.
            if (source != null && source.Metrics?.Count > 0 && source?.Metrics[0].MetricData != null)
            {
                // Metric fields go into the SSH data first.
                _ = mapper.Map(source.Metrics[0], results.Ssh);

                // Finalize results
                _ = mapper.Map(results.Ssh, results);
            }

            // This runs last, so step-level values win over metric values for fields both mappings
            // set on the SSH data.
            _ = mapper.Map<IStepResults, SshData>(source, results.Ssh);

            return results;
        }

        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyNtpResultsDataForTestEng(IMonitorTestResults monitorTestResults
            , TestInfo testInfo
            , AvailableMonitorType monitorType
            , ILogger log)
        {
            PrimaryBaseSyntheticNodeTestResultsData legacyBaseResults = null;
            SyntheticNodeNtpTestResultsData ntpResults = null;
            var legacyCaptureData = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;

            if (monitorTestResults.StepResults.Any())
            {
                var ntpResult = monitorTestResults.StepResults[0];

                syntheticNodeTest = syntheticNodeTest
                    ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // The NTP entry uses ResolveNtpCtm and its mapper, not ResolveNtp.
                legacyBaseResults = ResolveNtpCtm(ntpResult);

                // ResolveNtpCtm always returns this type, so the cast gives the NTP view for the
                // capture check.
                ntpResults = legacyBaseResults as SyntheticNodeNtpTestResultsData;

                // Shared finalization: error filtering, globalization, and timestamps
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalizeStepResults(legacyBaseResults, testInfo);

                legacyBaseResults.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                // The NTP data is the text capture source, with false for the error-page flag.
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, ntpResults.Ntp, 0
                    , legacyBaseResults.ActualRuntime, legacyBaseResults.HasError, false, legacyCaptureData, log);
            }

            return Tuple.Create(legacyBaseResults, legacyCaptureData, syntheticNodeTest);
        }

        private static SyntheticNodeNtpTestResultsData ResolveNtpCtm(IStepResults stepResults)
        {
            var mapper = NtpCtmTestResultsMapper.Value;

            var results = new SyntheticNodeNtpTestResultsData(applySyntheticNodeMachineName: true);

            // Only the first metric is used. The step-level NTP mapping always runs last, even
            // when there are no metrics.
            if (stepResults != null && stepResults.Metrics?.Count > 0 && stepResults?.Metrics[0].MetricData != null)
            {
                // First() here is the same element as index 0 checked in the condition above.
                _ = mapper.Map(stepResults.Metrics.First(), results.Ntp);

                // Finalize results
                _ = mapper.Map(results.Ntp, results);
            }

            _ = mapper.Map<IStepResults, NtpData>(stepResults, results.Ntp);
            return results;
        }

        private static SyntheticNodeNtpTestResultsData ResolveNtp(IStepResults stepResults)
        {
            var mapper = NtpTestResultsMapper.Value;

            // The mapper fills the outer result from the step, and the converter then replaces Ntp
            // entirely.
            var results = mapper.Map<SyntheticNodeNtpTestResultsData>(stepResults);
            results.Ntp = NtpDataMetricConverter.Convert(stepResults);
            // The total time is copied from the NTP span just produced, so the converter must
            // return data here.
            results.TotalTimeMSec = results.Ntp.SpanMSec;
            return results;
        }

        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyMqttResultsDataForTestEng(IMonitorTestResults monitorTestResults
            , TestInfo testInfo
            , AvailableMonitorType monitorType
            , ILogger log)
        {
            PrimaryBaseSyntheticNodeTestResultsData legacyBaseResults = null;
            SyntheticNodeMqttTestResultsData mqttResults = null;
            var legacyCaptureData = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;

            if (monitorTestResults.StepResults.Any())
            {
                var customResult = monitorTestResults.StepResults[0];

                syntheticNodeTest = syntheticNodeTest
                    ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // Like NTP, the MQTT entry uses the CTM-style mapper that maps metric, roll-up and
                // step fields.
                legacyBaseResults = ResolveMqtt(customResult);

                // ResolveMqtt always returns this type, so the cast gives the MQTT view for the
                // capture check.
                mqttResults = legacyBaseResults as SyntheticNodeMqttTestResultsData;

                // Shared finalization: error filtering, globalization, and timestamps
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalizeStepResults(legacyBaseResults, testInfo);

                legacyBaseResults.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                // The MQTT data is the text capture source, with false for the error-page flag.
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, mqttResults.Mqtt, 0
                    , legacyBaseResults.ActualRuntime, legacyBaseResults.HasError, false, legacyCaptureData, log);
            }

            return Tuple.Create(legacyBaseResults, legacyCaptureData, syntheticNodeTest);
        }

        private static SyntheticNodeMqttTestResultsData ResolveMqtt(IStepResults source)
        {
            var mapper = MqttCtmTestResultsMapper.Value;

            var results = new SyntheticNodeMqttTestResultsData(applySyntheticNodeMachineName: true);

            // Only the first metric counts, and its data must be non-null for the metric and
            // roll-up maps to run.
            if (source != null && source.Metrics?.Count > 0 && source?.Metrics[0].MetricData != null)
            {
                _ = mapper.Map(source.Metrics[0], results.Mqtt);

                // Finalize results
                _ = mapper.Map(results.Mqtt, results);
            }
            // This runs last and even with no metrics, so step-level values win for fields both
            // mappings set.
            _ = mapper.Map<IStepResults, MqttData>(source, results.Mqtt);

            return results;
        }

        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyDnsResultsDataForTestEng(IMonitorTestResults monitorTestResults
            , TestInfo testInfo
            , AvailableMonitorType monitorType
            , ILogger log)
        {
            PrimaryBaseSyntheticNodeTestResultsData legacyBaseResults = null;
            SyntheticNodeDnsTraceTestResultsData dnsTestResults = null;
            var legacyCaptureData = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;

            if (monitorTestResults.StepResults.Any())
            {
                syntheticNodeTest = syntheticNodeTest
                    ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // No single step is picked; the whole monitor result goes to ResolveDns, because
                // DNS mapping works across all steps.
                legacyBaseResults = ResolveDns(monitorTestResults);

                // ResolveDns always returns this type, so the cast gives the DNS trace view for
                // the capture check.
                dnsTestResults = legacyBaseResults as SyntheticNodeDnsTraceTestResultsData;

                // Shared finalization: error filtering, globalization, and timestamps
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalizeStepResults(legacyBaseResults, testInfo);

                legacyBaseResults.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                // The DNS trace is the text capture source, with false for the error-page flag.
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, dnsTestResults.DnsTrace, 0
                    , legacyBaseResults.ActualRuntime, legacyBaseResults.HasError, false, legacyCaptureData, log);
            }

            return Tuple.Create(legacyBaseResults, legacyCaptureData, syntheticNodeTest);
        }

        public static SyntheticNodeDnsTraceTestResultsData ResolveDns(IMonitorTestResults monitorTestResults)
        {
            var results = new SyntheticNodeDnsTraceTestResultsData(applySyntheticNodeMachineName: true);

            var mapper = DnsTestResultsMapper.Value;

            // Map monitorTestResults to results.DnsTrace
            _ = mapper.Map(monitorTestResults, results.DnsTrace);

            // Finalize results
            _ = mapper.Map(results.DnsTrace, results);

            // ASN values are assigned only when the lookup job is active; unlike traceroute there
            // is no local fallback for DNS.
            if (AsnLookupJob.IsActive) AsnLookupJob.AssignAsnValues(results.DnsTrace);
            return results;
        }

        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyFtpResultsDataForTestEng(IMonitorTestResults monitorTestResults
            , TestInfo testInfo
            , AvailableMonitorType monitorType
            , ILogger log)
        {
            PrimaryBaseSyntheticNodeTestResultsData legacyBaseResults = null;
            SyntheticNodeFtpTestResultsData ftpData = null;
            var legacyCaptureData = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;

            if (monitorTestResults.StepResults.Any())
            {
                var customResult = monitorTestResults.StepResults[0];

                syntheticNodeTest = syntheticNodeTest
                    ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // ResolveFtp is used here rather than ResolveFtpCtm, so without metric data the
                // error code may come from the step's error-code string.
                legacyBaseResults = ResolveFtp(customResult);

                // ResolveFtp always returns this type, so the cast gives the FTP view for the
                // capture check.
                ftpData = legacyBaseResults as SyntheticNodeFtpTestResultsData;

                // Shared finalization: error filtering, globalization, and timestamps
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalizeStepResults(legacyBaseResults, testInfo);

                legacyBaseResults.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                // The FTP data is the text capture source, with false for the error-page flag.
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, ftpData.Ftp, 0
                    , legacyBaseResults.ActualRuntime, legacyBaseResults.HasError, false, legacyCaptureData, log);
            }

            return Tuple.Create(legacyBaseResults, legacyCaptureData, syntheticNodeTest);
        }

        private static SyntheticNodeFtpTestResultsData ResolveFtp(IStepResults source)
        {
            var mapper = FtpTestResultsMapper.Value;

            var results = new SyntheticNodeFtpTestResultsData(applySyntheticNodeMachineName: true);

            // When there is no metric data, the error code comes from the step's error-code
            // string. This applies only if the FTP result still shows NoError, and unknown codes
            // give the enum default.
            if (source != null )
            {
                // With metric data, the error code comes from the metric mapping, and the
                // error-code string in OtherData is not read.
                if ( source.Metrics?.Count > 0 
                    && source?.Metrics[0].MetricData != null)
                {
                    // Metric fields go into the FTP data, and the roll-up below copies them onto
                    // the outer result.
                    _ = mapper.Map(source.Metrics[0], results.Ftp, opts =>
                    {
                        //nothing new to do here so far
                    });

                    // Finalize results
                    _ = mapper.Map(results.Ftp, results);
                }
                else
                {
                    //Adding the error source->STATUS-CODE for FTP monitor non-error scenario in Service Side
                    if (source.OtherData != null 
                        && source.OtherData.TryGetValue<string>("common.results.error-code", out var statusCode) && !string.IsNullOrEmpty(statusCode)
                        && results.Ftp.ErrorCode == AvailableFtpErrorCode.NoError)
                    {
                        FtpMapper.FtpMapperConstants.FtpErrorCodeDict.TryGetValue(statusCode, out AvailableFtpErrorCode ftpErrorCode);
                        results.Ftp.ErrorCode = ftpErrorCode;
                    }
                }
            }

            return results;
        }

        private static SyntheticNodeFtpTestResultsData ResolveFtpCtm(IStepResults source)
        {
            var mapper = FtpCtmTestResultsMapper.Value;

            var results = new SyntheticNodeFtpTestResultsData(applySyntheticNodeMachineName: true);

            // This follows the same layout as ResolveMqtt and ResolveSsh: metric map, roll-up,
            // then the step-level map last.
            if (source != null && source.Metrics?.Count > 0 && source?.Metrics[0].MetricData != null)
            {
                _ = mapper.Map(source.Metrics[0], results.Ftp);

                // Finalize results
                _ = mapper.Map(results.Ftp, results);
            }

            // This runs even with no metrics, so step-level values win for fields both mappings
            // set.
            _ = mapper.Map<IStepResults, FtpData>(source, results.Ftp);
            return results;
        }


        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyImapResultsDataForTestEng(IMonitorTestResults monitorTestResults
            , TestInfo testInfo
            , AvailableMonitorType monitorType
            , ILogger log)
        {
            PrimaryBaseSyntheticNodeTestResultsData legacyBaseResults = null;
            var legacyCaptureData = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticTest = null;

            if (monitorTestResults.StepResults.Any())
            {
                var imapResult = monitorTestResults.StepResults[0];

                syntheticTest = syntheticTest
                    ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // ResolveImap builds both the outer result and the IMAP data from this first step.
                legacyBaseResults = ResolveImap(imapResult);

                // ResolveImap always returns this type, so the cast gives the IMAP view for the
                // capture check.
                var imapData = legacyBaseResults as SyntheticNodeIMapTestResultsData;

                // Shared finalization: error filtering, globalization, and timestamps
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalizeStepResults(legacyBaseResults, testInfo);

                legacyBaseResults.CheckCustomData(syntheticTest.ListCustomTestDataElements);

                // The IMAP data is the text capture source, with false for the error-page flag.
                SyntheticNodeCheckUtility.CheckTextCaptureData(
                    monitorType, syntheticTest, imapData.IMap, 0
                    , legacyBaseResults.ActualRuntime, legacyBaseResults.HasError, false, legacyCaptureData, log);
            }

            return Tuple.Create(legacyBaseResults, legacyCaptureData, syntheticTest);
        }

        private static SyntheticNodeIMapTestResultsData ResolveImap(IStepResults stepResults)
        {
            var mapper = ImapTestResultsMapper.Value;

            // The mapper fills the outer result from the step; the converter then supplies the
            // IMAP data separately.
            var results = mapper.Map<SyntheticNodeIMapTestResultsData>(stepResults);
            var imapData = ImapDataMetricConverter.Value.Convert(stepResults);
            results.IMap = imapData;
            // The IMAP server response text becomes the result's error message.
            results.ErrorMessage = imapData.ServerData;

            if (results != null && results.IMap != null)
                results.TotalTimeMSec = results.IMap.SpanMSec;
            return results;
        }

        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacySmtpResultsDataForTestEng(IMonitorTestResults monitorTestResults
            , TestInfo testInfo
            , AvailableMonitorType monitorType
            , ILogger log)
        {
            PrimaryBaseSyntheticNodeTestResultsData legacyBaseResults = null;
            SyntheticNodeSmtpTestResultsData smtpTestResults = null;
            var legacyCaptureData = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;

            if (monitorTestResults.StepResults.Any())
            {
                var smtpResult = monitorTestResults.StepResults[0];

                syntheticNodeTest = syntheticNodeTest
                    ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // ResolveSmtp uses the SMTP converter, which records an error code from OtherData
                // even when the step has no metrics.
                legacyBaseResults = ResolveSmtp(smtpResult);

                // ResolveSmtp always returns this type, so the cast gives the SMTP view for the
                // capture check.
                smtpTestResults = legacyBaseResults as SyntheticNodeSmtpTestResultsData;

                // Shared finalization: error filtering, globalization, and timestamps
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalizeStepResults(legacyBaseResults, testInfo);

                legacyBaseResults.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                // The SMTP data is the text capture source, with false for the error-page flag.
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, smtpTestResults.Smtp, 0
                    , legacyBaseResults.ActualRuntime, legacyBaseResults.HasError, false, legacyCaptureData, log);
            }

            return Tuple.Create(legacyBaseResults, legacyCaptureData, syntheticNodeTest);
        }

        private static SyntheticNodeSmtpTestResultsData ResolveSmtp(IStepResults stepResults)
        {
            var mapper = SmtpTestResultsMapper.Value;

            var results = mapper.Map<SyntheticNodeSmtpTestResultsData>(stepResults);
            // Convert returns null only for a null step, so for any real step Smtp is set, at
            // least with its error code.
            results.Smtp = SmtpDataMetricConverter.Value.Convert(stepResults);
            if (results != null && results.Smtp != null)
                results.TotalTimeMSec = results.Smtp.SpanMSec;
            return results;
        }

        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacySslResultsDataForTestEng(IMonitorTestResults monitorTestResults
            , TestInfo testInfo
            , AvailableMonitorType monitorType
            , ILogger log)
        {
            PrimaryBaseSyntheticNodeTestResultsData legacyBaseResults = null;
            SyntheticNodeSslTestResultsData sslData = null;
            var legacyCaptureData = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;

            if (monitorTestResults.StepResults.Any())
            {
                var sslResult = monitorTestResults.StepResults[0];

                syntheticNodeTest = syntheticNodeTest
                    ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // ResolveSsl builds the result from this first step only.
                legacyBaseResults = ResolveSsl(sslResult);

                // ResolveSsl always returns this type, so the cast gives the SSL view for the
                // capture check.
                sslData = legacyBaseResults as SyntheticNodeSslTestResultsData;

                // Shared finalization: error filtering, globalization, and timestamps
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalizeStepResults(legacyBaseResults, testInfo);

                legacyBaseResults.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                // The SSL data is the text capture source, with false for the error-page flag.
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, sslData.Ssl, 0
                    , legacyBaseResults.ActualRuntime, legacyBaseResults.HasError, false, legacyCaptureData, log);
            }

            return Tuple.Create(legacyBaseResults, legacyCaptureData, syntheticNodeTest);
        }

        private static SyntheticNodeSslTestResultsData ResolveSsl(IStepResults source)
        {
            var mapper = SslTestResultsMapper.Value;

            var results = new SyntheticNodeSslTestResultsData(applySyntheticNodeMachineName: true);

            // The second map of Ssl onto itself derives fields from the values just mapped, before
            // they are copied onto the outer result.
            if (source != null && source.Metrics?.Count > 0 && source?.Metrics[0].MetricData != null)
            {
                _ = mapper.Map(source.Metrics[0], results.Ssl);
                _ = mapper.Map(results.Ssl, results.Ssl);

                // Finalize results
                _ = mapper.Map(results.Ssl, results);
            }
            else
            {
                //Adding the error source->ERROR-MESSAGE for non-error scenario in Service Side
                if (source?.OtherData != null && source.OtherData.TryGetValue<string>("common.results.error-code", out var errorCode) 
                    && !string.IsNullOrEmpty(errorCode) && results.Ssl.ErrorCode == (int)AvailableSslErrorCode.Success)
                {
                     // Example: an error-code string missing from the table gives UnknownSSLError
                     // rather than the enum default, unlike the FTP path, which assigns the
                     // default.
                     results.Ssl.ErrorCode = SslMapperConstants.SslErrorsTable.TryGetValue(errorCode, out var sslErrCode) ? (int)sslErrCode : (int)AvailableSslErrorCode.UnknownSSLError;
                }
            }

            return results;
        }

        public static SyntheticNodeWifiTestResultsData ResolveWifi(IMonitorTestResults monitorTestResults)
        {
            // The Wifi mapper fills the outer result from the first step.
            var mapper = WifiTestResultsMapper.Value;

            // This indexes the first step before the check below, so an empty list throws at this
            // line.
            var results = mapper.Map<SyntheticNodeWifiTestResultsData>(monitorTestResults.StepResults[0]);
            if((monitorTestResults.StepResults != null && monitorTestResults.StepResults?.Count > 0)) //don't expect this to happen but added as a precaution
                results.Wifi = WifiDataMetricConverter.Convert(monitorTestResults.StepResults[0]);

            return results;
        }
    }
}
