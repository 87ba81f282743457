/*
 * Converts one monitor run into a legacy synthetic test record for ping, TCP port, traceroute,
 * custom shell script, SSH, NTP, MQTT, DNS, FTP, IMAP or SMTP. Each public entry point works in
 * the same order: check that step results exist, resolve the test from testInfo, build the
 * protocol record through a private Resolve method, run the shared final processing, check custom
 * data against the test, and run the text capture check that fills the sorted capture dictionary.
 * The Resolve methods use static AutoMapper instances, one per protocol and each built lazily.
 * Port, MQTT, IMAP and SMTP also use lazily built metric converters that share one
 * TimeFrameResolver. Most protocols convert only the first step, while traceroute and DNS hand the
 * whole result set to their mapper. Several protocols replace TotalTimeMSec with a protocol span
 * or a step time frame before the final processing reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Hawk.Synthetic.Library.AutoMapper;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.DnsMapper.Profiles;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.PingMapper.Profiles;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.TracerouteMapper.Profiles;

namespace MivoRia.Hawk.Synthetic.Library {
    /// <summary>
    /// Converts a monitor's results into the older per-protocol result records. Every public entry
    /// point returns the record, the text captures keyed by byte, and the resolved test. When there
    /// are no step results, the record and the test are null and the capture dictionary is empty.
    /// </summary>
    public static class HarmonyTestResultsDataHelper {
        /// <summary>
        /// One resolver instance for the whole class. The four lazy converters below receive it,
        /// and ResolveMqtt also calls it directly to turn the step time frame into TotalTimeMSec.
        /// </summary>
        private static readonly TimeFrameResolver TimeFrameResolver = new TimeFrameResolver();
        /// <summary>
        /// Each mapper is built once on first use and then shared. The default Lazy mode makes that
        /// single build thread-safe, so the costly MapperConfiguration is created only once per
        /// protocol.
        /// </summary>
        private static readonly Lazy<IMapper> CustomMonitorTestResultsMapper = new Lazy<IMapper>(() => {
            // Used twice by ResolveCustomMonitorResult: once to build the SSH record from the
            // step, and once in CustomMetricMapping to turn the metric list into SshData. Both
            // profiles must therefore be loaded into this one configuration.
            IConfigurationProvider config = new MapperConfiguration(cfg_ => { cfg_.AddProfile<CustomTestResultsDataProfile>(); cfg_.AddProfile<CustomDataProfile>(); });
            IMapper mapper = config.CreateMapper();
            return mapper;
        });
        /// <summary>
        /// Only one profile is loaded. ResolveDns still uses this mapper for two maps: the result
        /// set into DnsTrace, then DnsTrace into the record.
        /// </summary>
        private static readonly Lazy<IMapper> DnsTestResultsMapper = new Lazy<IMapper>(() => {
            IConfigurationProvider config = new MapperConfiguration(cfg_ => { cfg_.AddProfile<DnsMapperProfile>(); });
            IMapper mapper = config.CreateMapper();
            return mapper;
        });
        /// <summary>
        /// ResolveFtp uses this mapper both for the record and for the metric list mapped in
        /// FtpMetricMapping, so the results profile and the data profile must share one
        /// configuration.
        /// </summary>
        private static readonly Lazy<IMapper> FtpTestResultsMapper = new Lazy<IMapper>(() => {
            IConfigurationProvider config = new MapperConfiguration(cfg_ => { cfg_.AddProfile<FtpTestResultsDataProfile>(); cfg_.AddProfile<FtpDataProfile>(); });
            IMapper mapper = config.CreateMapper();
            return mapper;
        });
        /// <summary>
        /// ResolvePing runs five maps through this mapper, including two that map an object onto
        /// itself. The context profile is loaded beside the main ping profile for those maps.
        /// </summary>
        private static readonly Lazy<IMapper> PingTestResultsMapper = new Lazy<IMapper>(() => {
            IConfigurationProvider config = new MapperConfiguration(cfg_ => { cfg_.AddProfile<PingMapperProfile>(); cfg_.AddProfile<PingMapperContextProfile>(); });
            IMapper mapper = config.CreateMapper();
            return mapper;
        });
        /// <summary>
        /// ResolvePort uses this mapper only to build the record. Its PortTcp value is then
        /// overwritten by the port converter.
        /// </summary>
        private static readonly Lazy<IMapper> PortTcpTestResultsMapper = new Lazy<IMapper>(() => {
            IConfigurationProvider config = new MapperConfiguration(cfg_ => { cfg_.AddProfile<PortTestResultsDataProfile>(); cfg_.AddProfile<PortDataProfile>(); });
            IMapper mapper = config.CreateMapper();
            return mapper;
        });
        /// <summary>
        /// ResolveImap uses this mapper only to create the record. The IMap value comes from the
        /// IMAP converter.
        /// </summary>
        private static readonly Lazy<IMapper> ImapTestResultsMapper = new Lazy<IMapper>(() => {
            IConfigurationProvider config = new MapperConfiguration(cfg_ => { cfg_.AddProfile<ImapTestResultsDataProfile>(); cfg_.AddProfile<ImapDataProfile>(); });
            IMapper mapper = config.CreateMapper();
            return mapper;
        });
        /// <summary>
        /// ResolveMqtt uses this mapper only to create the record. The Mqtt value comes from the
        /// MQTT converter, and TotalTimeMSec may come from the step time frame.
        /// </summary>
        private static readonly Lazy<IMapper> MqttTestResultsMapper = new Lazy<IMapper>(() => {
            IConfigurationProvider config = new MapperConfiguration(cfg_ => { cfg_.AddProfile<MqttTestResultsDataProfile>(); cfg_.AddProfile<MqttDataProfile>(); });
            IMapper mapper = config.CreateMapper();
            return mapper;
        });
        /// <summary>
        /// ResolveNtp uses this mapper only for the record. NtpDataMetricConverter is called on the
        /// type itself, not through a lazy field like the other converters.
        /// </summary>
        private static readonly Lazy<IMapper> NtpTestResultsMapper = new Lazy<IMapper>(() => {
            IConfigurationProvider config = new MapperConfiguration(cfg_ => { cfg_.AddProfile<NtpTestResultsDataProfile>(); cfg_.AddProfile<NtpDataProfile>(); });
            IMapper mapper = config.CreateMapper();
            return mapper;
        });
        /// <summary>
        /// ResolveSmtp uses this mapper only for the record. The Smtp value comes from the SMTP
        /// converter.
        /// </summary>
        private static readonly Lazy<IMapper> SmtpTestResultsMapper = new Lazy<IMapper>(() => {
            IConfigurationProvider config = new MapperConfiguration(cfg_ => { cfg_.AddProfile<SmtpTestResultsDataProfile>(); cfg_.AddProfile<SmtpDataProfile>(); });
            IMapper mapper = config.CreateMapper();
            return mapper;
        });
        /// <summary>
        /// ResolveSsh uses this mapper twice: once for the record, then in SshMetricMapping for the
        /// metric list that supplies the Ssh value.
        /// </summary>
        private static readonly Lazy<IMapper> SshTestResultsMapper = new Lazy<IMapper>(() => {
            IConfigurationProvider config = new MapperConfiguration(cfg_ => { cfg_.AddProfile<SshTestResultsDataProfile>(); cfg_.AddProfile<SshDataProfile>(); });
            IMapper mapper = config.CreateMapper();
            return mapper;
        });
        private static readonly Lazy<IMapper> TraceRouteTestResultsMapper = new Lazy<IMapper>(() => {
            // The traceroute mapper also loads the ping profile, so ping mappings can be used
            // while traceroute results are mapped.
            IConfigurationProvider config = new MapperConfiguration(cfg_ => { cfg_.AddProfile<TracerouteMapperProfile>(); cfg_.AddProfile<PingMapperProfile>(); });
            IMapper mapper = config.CreateMapper();
            return mapper;
        });

        /// <summary>
        /// All four converters share the one TimeFrameResolver.
        /// </summary>
        private static readonly Lazy<ImapDataMetricConverter> ImapDataMetricConverter = new Lazy<ImapDataMetricConverter>(() => new ImapDataMetricConverter(TimeFrameResolver));
        /// <summary>
        /// Each converter is created inside its Lazy factory. TimeFrameResolver is declared above,
        /// so it is already set when a factory first runs.
        /// </summary>
        private static readonly Lazy<MqttDataMetricConverter> MqttDataMetricConverter = new Lazy<MqttDataMetricConverter>(() => new MqttDataMetricConverter(TimeFrameResolver));
        private static readonly Lazy<PortDataMetricConverter> PortDataMetricConverter = new Lazy<PortDataMetricConverter>(() => new PortDataMetricConverter(TimeFrameResolver));
        private static readonly Lazy<SmtpDataMetricConverter> SmtpDataMetricConverter = new Lazy<SmtpDataMetricConverter>(() => new SmtpDataMetricConverter(TimeFrameResolver));

        #region Ping

        /// <summary>
        /// Only the first step result is converted; any later steps are ignored.
        /// </summary>
        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyPingResultsDataForTestEng(IMonitorTestResults monitorTestResults, TestInfo testInfo, AvailableMonitorType monitorType, ILogger log) {
            // Typed as the base record so every entry point returns the same tuple shape. It stays
            // null when there are no step results.
            PrimaryBaseSyntheticNodeTestResultsData legacySyntheticTestResultsObj = null;
            SyntheticNodePingTestResultsData legacySyntheticTestResultsObjPing = null;
            // Created before the check so an empty result still returns a real dictionary. Only
            // CheckTextCaptureData adds entries to it.
            var captureFileDataList = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;
            if (monitorTestResults.StepResults.Any())
            {
                var stepResults = monitorTestResults.StepResults.First();
                // syntheticNodeTest is always null at this point, so the test is always resolved
                // from testInfo.
                syntheticNodeTest = syntheticNodeTest ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);
                // Ping is the only single-step protocol whose Resolve method receives the test,
                // because test settings are mapped into the Ping data.
                legacySyntheticTestResultsObj = ResolvePing(stepResults, syntheticNodeTest);
                // ResolvePing returns a SyntheticNodePingTestResultsData, so this cast yields the
                // same object, typed so its Ping member can be passed to the capture check.
                legacySyntheticTestResultsObjPing = legacySyntheticTestResultsObj as SyntheticNodePingTestResultsData;
                // ActualRuntime and HasError are read after this call and passed to the capture
                // check, so this call must come first.
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalStepResultsProcessing(legacySyntheticTestResultsObj, testInfo);
                // Runs after the final processing, so the custom data check sees the record's
                // final state.
                legacySyntheticTestResultsObj.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                // Capture index 0 is used because only one step is converted.
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, legacySyntheticTestResultsObjPing.Ping, 0, legacySyntheticTestResultsObj.ActualRuntime, legacySyntheticTestResultsObj.HasError, false, captureFileDataList, log);
            }
            return Tuple.Create(legacySyntheticTestResultsObj, captureFileDataList, syntheticNodeTest);
        }

        /// <summary>
        /// Fills one pre-created record in a fixed order: adjust the step results in place, map
        /// them into the record and into its Ping data, overlay the test settings, then let the
        /// record derive fields from itself. Moving any map earlier or later changes which value a
        /// shared field ends up with.
        /// </summary>
        private static SyntheticNodePingTestResultsData ResolvePing(IStepResults stepResults, SyntheticNodeTest syntheticNodeTest)
        {
            var mapper = PingTestResultsMapper.Value;
            // Created here rather than by the mapper, so each Map call below fills this same
            // instance and its existing Ping object instead of creating new ones.
            var destination = new SyntheticNodePingTestResultsData(true);
            // Mapping the source onto itself lets the ping profile adjust the step results in
            // place. The maps that follow then read the adjusted values.
            mapper.Map(stepResults, stepResults);
            mapper.Map(stepResults, destination);
            mapper.Map(stepResults, destination.Ping);
            // Test settings are mapped after the results, so fields set by both take the test's
            // value.
            mapper.Map<SyntheticNodeTest, PingData>(syntheticNodeTest, destination.Ping);
            // The record is mapped onto itself last, so any fields it derives see both the results
            // and the test settings.
            mapper.Map(destination, destination);
            return destination;
        }
        #endregion

        #region PortTcpIp

        /// <summary>
        /// Same flow as the ping entry point. The test is resolved but not passed to ResolvePort,
        /// so here it only feeds the custom data check and the capture check.
        /// </summary>
        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyPortResultsDataForTestEng(IMonitorTestResults monitorTestResults, TestInfo testInfo, AvailableMonitorType monitorType, ILogger log) {
            PrimaryBaseSyntheticNodeTestResultsData legacySyntheticTestResultsObj = null;
            SyntheticNodePortTcpTestResultsData legacySyntheticTestResultsObjPort = null;
            var captureFileDataList = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;
            if (monitorTestResults.StepResults.Any())
            {
                var stepResults = monitorTestResults.StepResults.First();
                syntheticNodeTest = syntheticNodeTest ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // ResolvePort returns a SyntheticNodePortTcpTestResultsData, so the cast on the
                // next line yields the same object, typed so PortTcp can be reached.
                legacySyntheticTestResultsObj = ResolvePort(stepResults);
                legacySyntheticTestResultsObjPort = legacySyntheticTestResultsObj as SyntheticNodePortTcpTestResultsData;
                // Runs before ActualRuntime and HasError are read for the capture check below, as
                // in the other entry points.
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalStepResultsProcessing(legacySyntheticTestResultsObj, testInfo);
                legacySyntheticTestResultsObj.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, legacySyntheticTestResultsObjPort.PortTcp, 0, legacySyntheticTestResultsObj.ActualRuntime, legacySyntheticTestResultsObj.HasError, false, captureFileDataList, log);
            }
            return Tuple.Create(legacySyntheticTestResultsObj, captureFileDataList, syntheticNodeTest);
        }

        /// <summary>
        /// Builds a new record from the step through the mapper, then replaces its PortTcp value
        /// with the converter's output. The converter reads the same step results.
        /// </summary>
        private static SyntheticNodePortTcpTestResultsData ResolvePort(IStepResults stepResults){
            var mapper = PortTcpTestResultsMapper.Value;
            var metricConverter = PortDataMetricConverter.Value;

            // The generic Map creates the record, unlike ping and traceroute, which fill a record
            // created in place.
            var stepResult = mapper.Map<SyntheticNodePortTcpTestResultsData>(stepResults);
            // The converter output replaces whatever the mapper put into PortTcp.
            stepResult.PortTcp = metricConverter.Convert(stepResults);

            return stepResult;
        }

        #endregion

        #region Traceroute
        
        /// <summary>
        /// Unlike most entry points, no single step is picked here. The check only confirms that
        /// steps exist before the whole result set goes to ResolveTraceRoute.
        /// </summary>
        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyTracerouteResultsDataForTestEng(IMonitorTestResults monitorTestResults, TestInfo testInfo, AvailableMonitorType monitorType, ILogger log) {
            PrimaryBaseSyntheticNodeTestResultsData legacySyntheticTestResultsObj = null;
            SyntheticNodeTraceRouteTestResultsData legacySyntheticTestResultsObjTraceRoute = null;
            var captureFileDataList = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;
            if (monitorTestResults.StepResults.Any())
            {
                // The resolved test is both mapped into the hop data by ResolveTraceRoute and used
                // below for custom data and captures.
                syntheticNodeTest = syntheticNodeTest ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // Traceroute takes the whole result set rather than only the first step. The flag
                // is true only for the TCP in-session traceroute type.
                legacySyntheticTestResultsObj = ResolveTraceRoute(monitorTestResults, monitorType == AvailableMonitorType.TCPInSessionTracerouteTestType, syntheticNodeTest);
                // ResolveTraceRoute returns a SyntheticNodeTraceRouteTestResultsData, so this cast
                // yields the same object, typed so TraceRoute can be passed to the capture check.
                legacySyntheticTestResultsObjTraceRoute = legacySyntheticTestResultsObj as SyntheticNodeTraceRouteTestResultsData;
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalStepResultsProcessing(legacySyntheticTestResultsObj, testInfo);
                legacySyntheticTestResultsObj.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, legacySyntheticTestResultsObjTraceRoute.TraceRoute, 0, legacySyntheticTestResultsObj.ActualRuntime, legacySyntheticTestResultsObj.HasError, false, captureFileDataList, log);
            }
            return Tuple.Create(legacySyntheticTestResultsObj, captureFileDataList, syntheticNodeTest);
        }


        /// <summary>
        /// Fills one pre-created record: result set into the record, test into TraceRoute, result
        /// set into TraceRoute, then TraceRoute back up into the record. After that, ASN values are
        /// assigned through AsnLookupJob when it is active, and router host data is assigned
        /// otherwise.
        /// </summary>
        private static SyntheticNodeTraceRouteTestResultsData ResolveTraceRoute(IMonitorTestResults monitorTestResults, bool isTcpInsessionRequested, SyntheticNodeTest test){
            var mapper = TraceRouteTestResultsMapper.Value;
            var destination = new SyntheticNodeTraceRouteTestResultsData(true);
            mapper.Map(monitorTestResults, destination);
            // Here the test is mapped before the results, the reverse of ResolvePing. A field set
            // by both therefore keeps the value from the results.
            mapper.Map(test, destination.TraceRoute);
            // The second map from the result set fills the hop data on top of the test settings
            // from the previous line.
            mapper.Map(monitorTestResults, destination.TraceRoute);
            // Copies values from the filled hop data back up to the top-level record. It must run
            // after both maps into TraceRoute.
            mapper.Map(destination.TraceRoute, destination);
            
            //Reassign the ASN if required
            if (AsnLookupJob.IsActive)
                AsnLookupJob.AssignAsnValues(destination.TraceRoute, true);
            else
                destination.TraceRoute.AssignRouterHostData();

            // Both ASN branches change TraceRoute in place, so the returned record is the same
            // instance filled by the maps above.
            return destination;
        }
      
        #endregion

        #region HTTP/SSH
        /// <summary>
        /// Converts a custom shell script run. It uses the custom monitor mapper but produces the
        /// same SSH record type as the SSH entry point, and follows the same steps.
        /// </summary>
        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest>
            GetLegacyShellScriptResultsDataForTestEng(IMonitorTestResults monitorTestResults, TestInfo testInfo, AvailableMonitorType monitorType, ILogger log) {
            PrimaryBaseSyntheticNodeTestResultsData legacySyntheticTestResultsObj = null;
            SyntheticNodeSshTestResultsData legacySyntheticTestResultsObjShell = null;
            var captureFileDataList = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;
            if (monitorTestResults.StepResults.Any()) {
                // Only the first step is converted. Its metrics supply the Ssh value through
                // CustomMetricMapping.
                var stepResults = monitorTestResults.StepResults.First();
                syntheticNodeTest = syntheticNodeTest ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // ResolveCustomMonitorResult returns a SyntheticNodeSshTestResultsData, so the
                // cast below yields the same object.
                legacySyntheticTestResultsObj = ResolveCustomMonitorResult(stepResults);
                legacySyntheticTestResultsObjShell = legacySyntheticTestResultsObj as SyntheticNodeSshTestResultsData;
                if (legacySyntheticTestResultsObjShell != null && legacySyntheticTestResultsObjShell.Ssh != null)
                {
                    // The record's total time is taken from the SSH span. If no SSH data was
                    // mapped, the total time from the mapper is kept.
                    legacySyntheticTestResultsObj.TotalTimeMSec = legacySyntheticTestResultsObjShell.Ssh.SpanMSec;
                }
                // Runs after the SSH span may have replaced TotalTimeMSec, so the final processing
                // sees the overridden total time.
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalStepResultsProcessing(legacySyntheticTestResultsObj, testInfo);
                legacySyntheticTestResultsObj.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                // The record's Ssh value is the capture source. It is the first mapped SshData
                // when the metric list had any entry.
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, legacySyntheticTestResultsObjShell.Ssh, 0, legacySyntheticTestResultsObj.ActualRuntime, legacySyntheticTestResultsObj.HasError, false, captureFileDataList, log);
            }
            return Tuple.Create(legacySyntheticTestResultsObj, captureFileDataList, syntheticNodeTest);
        }

        /// <summary>
        /// Builds the record from the step, then maps the step's metric list. The AfterMap of that
        /// list map writes the first SshData into this same record.
        /// </summary>
        private static SyntheticNodeSshTestResultsData ResolveCustomMonitorResult(IStepResults source){
            var mapper = CustomMonitorTestResultsMapper.Value;
            var destination = mapper.Map<SyntheticNodeSshTestResultsData>(source);
            // Changes destination in place. Nothing is returned, so destination must be created
            // before this call.
            CustomMetricMapping(mapper, source, destination);
            return destination;
        }

        /// <summary>
        /// The options lambda runs before the list is mapped. It puts the step time frame into
        /// opt_.Items, so the mapping can read it from the resolution context, and it registers the
        /// AfterMap that hands the mapped list to AssignCustomMetricToResults.
        /// </summary>
        private static void CustomMetricMapping(IMapper mapper, IStepResults source, SyntheticNodeSshTestResultsData stepResults) {
            mapper.Map<IReadOnlyList<IMetricItem>, IReadOnlyList<SshData>>(
                source.Metrics,
                (opt_ => {
                    // Declared without a value. A failed lookup leaves the TimeFrame default in
                    // it, and that default is what gets stored in Items.
                    TimeFrame timeFrameStep;
                    // If the key is missing, timeFrameStep stays at its default and is still
                    // passed on. The profile always finds the key in Items.
                    source.OtherData.TryGetValue<TimeFrame>("common.results.metrics.timeframe.step", out timeFrameStep);

                    // Stored under the same key it was read from OtherData, so the step time frame
                    // passes through to the mapping unchanged.
                    opt_.Items["common.results.metrics.timeframe.step"] = timeFrameStep;
                    // The list returned by Map is discarded. The result reaches the record only
                    // through this AfterMap.
                    opt_.AfterMap((src_, dst_) => AssignCustomMetricToResults(dst_, stepResults));
                }));
        }

        /// <summary>
        /// Receives the mapped SshData list and the record, and copies the first item into the
        /// record's Ssh value. Any further items are dropped. For example, a list of three SshData
        /// sets Ssh to item 0.
        /// </summary>
        private static void AssignCustomMetricToResults(IReadOnlyList<SshData> metrics, SyntheticNodeSshTestResultsData sshResults) {
            if (metrics != null && metrics.Count > 0) {
                // Only the first metric is kept. With a null or empty list, the record's Ssh value
                // is left as the mapper set it.
                var sshData = metrics[0];
                // A null record is skipped quietly, so the list still maps without changing
                // anything.
                if (sshResults != null){
                    sshResults.Ssh = sshData;
                }
            }
        }
        #endregion

        #region SSH
        /// <summary>
        /// Same flow as the shell script entry point, but the record and the metric list go through
        /// the SSH mapper instead of the custom monitor mapper.
        /// </summary>
        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest>
            GetLegacySshResultsDataForTestEng(IMonitorTestResults monitorTestResults, TestInfo testInfo, AvailableMonitorType monitorType, ILogger log) {
            PrimaryBaseSyntheticNodeTestResultsData legacySyntheticTestResultsObj = null;
            SyntheticNodeSshTestResultsData legacySyntheticTestResultsObjShell = null;
            var captureFileDataList = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;
            if (monitorTestResults.StepResults.Any()) {
                var stepResults = monitorTestResults.StepResults.First();
                syntheticNodeTest = syntheticNodeTest ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // ResolveSsh returns a SyntheticNodeSshTestResultsData, so the cast below yields
                // the same object, typed so Ssh can be reached.
                legacySyntheticTestResultsObj = ResolveSsh(stepResults);
                legacySyntheticTestResultsObjShell = legacySyntheticTestResultsObj as SyntheticNodeSshTestResultsData;
                if (legacySyntheticTestResultsObjShell != null && legacySyntheticTestResultsObjShell.Ssh != null)
                {
                    // The total time is overwritten by the SSH span only when SSH data exists.
                    legacySyntheticTestResultsObj.TotalTimeMSec = legacySyntheticTestResultsObjShell.Ssh.SpanMSec;
                }
                // Runs after the TotalTimeMSec override above, so the final processing reads the
                // SSH span when SSH data was mapped.
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalStepResultsProcessing(legacySyntheticTestResultsObj, testInfo);
                legacySyntheticTestResultsObj.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, legacySyntheticTestResultsObjShell.Ssh, 0, legacySyntheticTestResultsObj.ActualRuntime, legacySyntheticTestResultsObj.HasError, false, captureFileDataList, log);
            }
            return Tuple.Create(legacySyntheticTestResultsObj, captureFileDataList, syntheticNodeTest);
        }

        /// <summary>
        /// Creates the record from the step with the SSH mapper, then lets SshMetricMapping fill
        /// its Ssh value from the metric list.
        /// </summary>
        private static SyntheticNodeSshTestResultsData ResolveSsh(IStepResults source){
            var mapper = SshTestResultsMapper.Value;
            var destination = mapper.Map<SyntheticNodeSshTestResultsData>(source);
            // Changes destination in place through the AfterMap registered inside
            // SshMetricMapping.
            SshMetricMapping(mapper, source, destination);
            return destination;
        }

        /// <summary>
        /// Same pattern as CustomMetricMapping: the step time frame goes into opt_.Items for the
        /// list mapping, and the AfterMap copies the first result into the record.
        /// </summary>
        private static void SshMetricMapping(IMapper mapper, IStepResults source, SyntheticNodeSshTestResultsData stepResults) {
            mapper.Map<IReadOnlyList<IMetricItem>, IReadOnlyList<SshData>>(
                source.Metrics,
                (opt_ => {
                    TimeFrame timeFrameStep;
                    // When the key is missing, the default TimeFrame is still placed in Items on
                    // the next line.
                    source.OtherData.TryGetValue<TimeFrame>("common.results.metrics.timeframe.step", out timeFrameStep);

                    opt_.Items["common.results.metrics.timeframe.step"] = timeFrameStep;
                    // The result reaches the record only through this AfterMap, because the
                    // returned list is discarded.
                    opt_.AfterMap((src_, dst_) => AssignSshMetricToResults(dst_, stepResults));
                }));
        }

        /// <summary>
        /// Copies the first mapped SshData into the record. A null record leaves nothing to assign,
        /// and a null or empty list changes nothing.
        /// </summary>
        private static void AssignSshMetricToResults(IReadOnlyList<SshData> metrics, SyntheticNodeSshTestResultsData sshResults) {
            if (metrics != null && metrics.Count > 0) {
                // Only the first metric is used. An empty list leaves Ssh unchanged.
                var sshData = metrics[0];
                if (sshResults != null){
                    sshResults.Ssh = sshData;
                }
            }
        }
        #endregion

        #region NTP

        /// <summary>
        /// Same flow as the other single-step entry points, with the record built by ResolveNtp.
        /// </summary>
        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyNtpResultsDataForTestEng(IMonitorTestResults monitorTestResults, TestInfo testInfo, AvailableMonitorType monitorType, ILogger log) {
            PrimaryBaseSyntheticNodeTestResultsData legacySyntheticTestResultsObj = null;
            SyntheticNodeNtpTestResultsData legacySyntheticTestResultsObjNtp = null;
            var captureFileDataList = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;
            if (monitorTestResults.StepResults.Any())
            {
                var stepResults = monitorTestResults.StepResults.First();
                syntheticNodeTest = syntheticNodeTest ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);
                
                // ResolveNtp returns a SyntheticNodeNtpTestResultsData, so the cast below yields
                // the same object, typed so Ntp can be passed to the capture check.
                legacySyntheticTestResultsObj = ResolveNtp(stepResults);
                legacySyntheticTestResultsObjNtp = legacySyntheticTestResultsObj as SyntheticNodeNtpTestResultsData;
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalStepResultsProcessing(legacySyntheticTestResultsObj, testInfo);
                legacySyntheticTestResultsObj.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, legacySyntheticTestResultsObjNtp.Ntp, 0, legacySyntheticTestResultsObj.ActualRuntime, legacySyntheticTestResultsObj.HasError, false, captureFileDataList, log);
            }
            return Tuple.Create(legacySyntheticTestResultsObj, captureFileDataList, syntheticNodeTest);
        }

        /// <summary>
        /// Builds the record with the NTP mapper, replaces its Ntp value with the converter output,
        /// and copies the Ntp span into TotalTimeMSec.
        /// </summary>
        private static SyntheticNodeNtpTestResultsData ResolveNtp(IStepResults stepResults){
            var mapper = NtpTestResultsMapper.Value;

            // The mapper creates a new record from the step. Its Ntp value is overwritten on the
            // next line.
            var destination = mapper.Map<SyntheticNodeNtpTestResultsData>(stepResults);
            // Called directly on the NtpDataMetricConverter type, without the shared
            // TimeFrameResolver instance that the lazy converters receive.
            destination.Ntp = NtpDataMetricConverter.Convert(stepResults);
            // The total time always follows the NTP span and replaces any value from the mapper.
            destination.TotalTimeMSec = destination.Ntp.SpanMSec;

            return destination;
        }

        #endregion

        #region Mqtt

        /// <summary>
        /// Same flow as the other single-step entry points. The record comes from ResolveMqtt, and
        /// Mqtt is the capture source.
        /// </summary>
        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest>
            GetLegacyMqttResultsDataForTestEng(IMonitorTestResults monitorTestResults, TestInfo testInfo, AvailableMonitorType monitorType, ILogger log) {
            PrimaryBaseSyntheticNodeTestResultsData legacySyntheticTestResultsObj = null;
            SyntheticNodeMqttTestResultsData legacySyntheticTestResultsObjMqtt = null;
            var captureFileDataList = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;
            if (monitorTestResults.StepResults.Any())
            {
                var stepResults = monitorTestResults.StepResults.First();
                syntheticNodeTest = syntheticNodeTest ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // ResolveMqtt returns a SyntheticNodeMqttTestResultsData, so the cast below yields
                // the same object.
                legacySyntheticTestResultsObj = ResolveMqtt(stepResults);
                legacySyntheticTestResultsObjMqtt = legacySyntheticTestResultsObj as SyntheticNodeMqttTestResultsData;
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalStepResultsProcessing(legacySyntheticTestResultsObj, testInfo);
                legacySyntheticTestResultsObj.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, legacySyntheticTestResultsObjMqtt.Mqtt, 0, legacySyntheticTestResultsObj.ActualRuntime, legacySyntheticTestResultsObj.HasError, false, captureFileDataList, log);
            }
            return Tuple.Create(legacySyntheticTestResultsObj, captureFileDataList, syntheticNodeTest);
        }

        /// <summary>
        /// Builds the record from the step, swaps in the converter's Mqtt data, and takes the total
        /// time from the step time frame instead of from a protocol span.
        /// </summary>
        private static SyntheticNodeMqttTestResultsData ResolveMqtt(IStepResults stepResults) {
            var mapper = MqttTestResultsMapper.Value;
            var metricConverter = MqttDataMetricConverter.Value;

            // The generic Map creates a new record from the step.
            var destination = mapper.Map<SyntheticNodeMqttTestResultsData>(stepResults);
            // The converter output replaces whatever the mapper put into Mqtt.
            destination.Mqtt = metricConverter.Convert(stepResults);
            
            // Filled only by TryGetValue below. It is read only when the lookup succeeds.
            TimeFrame timeFrameStep;
            // The total time is set only when the step time frame is present. Otherwise the mapped
            // value stays.
            if (stepResults.OtherData.TryGetValue<TimeFrame>("common.results.metrics.timeframe.step", out timeFrameStep)) {
                // The shared resolver turns the step time frame into the value stored as
                // TotalTimeMSec. This overrides whatever the mapper put there.
                destination.TotalTimeMSec = TimeFrameResolver.Resolve(timeFrameStep);
            }
            return destination;
        }
        #endregion

        #region DNS

        /// <summary>
        /// Like traceroute, DNS hands the whole result set to its Resolve method instead of one
        /// step.
        /// </summary>
        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest>
                GetLegacyDnsResultsDataForTestEng(IMonitorTestResults monitorTestResults, TestInfo testInfo, AvailableMonitorType monitorType, ILogger log) {
            PrimaryBaseSyntheticNodeTestResultsData legacySyntheticTestResultsObj = null;
            SyntheticNodeDnsTraceTestResultsData legacySyntheticTestResultsObjDns = null;
            var captureFileDataList = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;
            if (monitorTestResults.StepResults.Any())
            {
                // The check above only confirms that a step exists. No step is taken out of the
                // list here.
                syntheticNodeTest = syntheticNodeTest ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // ResolveDns returns a SyntheticNodeDnsTraceTestResultsData, so the cast on the
                // next line yields the same object, typed so DnsTrace can be passed to the capture
                // check.
                legacySyntheticTestResultsObj = ResolveDns(monitorTestResults, monitorType);
                legacySyntheticTestResultsObjDns = legacySyntheticTestResultsObj as SyntheticNodeDnsTraceTestResultsData;
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalStepResultsProcessing(legacySyntheticTestResultsObj, testInfo);
                legacySyntheticTestResultsObj.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, legacySyntheticTestResultsObjDns.DnsTrace, 0, legacySyntheticTestResultsObj.ActualRuntime, legacySyntheticTestResultsObj.HasError, false, captureFileDataList, log);
            }
            return Tuple.Create(legacySyntheticTestResultsObj, captureFileDataList, syntheticNodeTest);
        }

        /// <summary>
        /// Fills one pre-created record. The result set goes into DnsTrace, DnsTrace goes into the
        /// record, and ASN values are assigned to DnsTrace when the lookup job is active. With the
        /// job inactive, the trace keeps the values the mapper set.
        /// </summary>
        private static SyntheticNodeDnsTraceTestResultsData ResolveDns(IMonitorTestResults monitorTestResults, AvailableMonitorType monitorType){
            // Created here so the first map fills the record's existing DnsTrace object instead of
            // a new one.
            var destination = new SyntheticNodeDnsTraceTestResultsData(true);
            var mapper = DnsTestResultsMapper.Value;
            // DNS maps the whole result set into DnsTrace first. The record is then filled from
            // DnsTrace, so the order of these two maps matters.
            mapper.Map(monitorTestResults, destination.DnsTrace);
            // Copies values from the filled trace up into the record, so this map must follow the
            // one into DnsTrace.
            mapper.Map(destination.DnsTrace, destination);
            //Reassign the ASN if required - even of SCT, as the associated QC from dashboard may not have refreshed and we will be facing ASN errors.
            if (AsnLookupJob.IsActive)
                AsnLookupJob.AssignAsnValues(destination.DnsTrace);
            return destination;
        }
        #endregion

        #region FTP
        /// <summary>
        /// Same flow as the other single-step entry points. The record comes from ResolveFtp, and
        /// Ftp is the capture source.
        /// </summary>
        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> GetLegacyFtpResultsDataForTestEng(IMonitorTestResults monitorTestResults, TestInfo testInfo, AvailableMonitorType monitorType, ILogger log)
        {
            PrimaryBaseSyntheticNodeTestResultsData legacySyntheticTestResultsObj = null;
            SyntheticNodeFtpTestResultsData legacySyntheticTestResultsObjFtp = null;
            var captureFileDataList = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;
            if (monitorTestResults.StepResults.Any())
            {
                var stepResults = monitorTestResults.StepResults.First();
                syntheticNodeTest = syntheticNodeTest ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);
                // ResolveFtp returns a SyntheticNodeFtpTestResultsData, so the cast below yields
                // the same object.
                legacySyntheticTestResultsObj = ResolveFtp(stepResults);
                legacySyntheticTestResultsObjFtp = legacySyntheticTestResultsObj as SyntheticNodeFtpTestResultsData;
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalStepResultsProcessing(legacySyntheticTestResultsObj, testInfo);
                legacySyntheticTestResultsObj.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, legacySyntheticTestResultsObjFtp.Ftp, 0, legacySyntheticTestResultsObj.ActualRuntime, legacySyntheticTestResultsObj.HasError, false, captureFileDataList, log);
            }
            return Tuple.Create(legacySyntheticTestResultsObj, captureFileDataList, syntheticNodeTest);
        }
        
        /// <summary>
        /// Creates the record from the step, fills its Ftp value from the metric list through
        /// FtpMetricMapping, then copies the Ftp span into TotalTimeMSec.
        /// </summary>
        private static SyntheticNodeFtpTestResultsData ResolveFtp(IStepResults source){
            var mapper = FtpTestResultsMapper.Value;

            var destination = mapper.Map<SyntheticNodeFtpTestResultsData>(source);
            // Changes destination in place through an AfterMap. It has to run before the next
            // line, which reads Ftp.
            FtpMetricMapping(mapper, source, destination);
            // The total time is set with no check that SSH or SMTP style null tests would add. It
            // takes the Ftp span as it stands after the metric mapping.
            destination.TotalTimeMSec = destination.Ftp.SpanMSec;
            return destination;
        }

        /// <summary>
        /// The options lambda puts the step time frame into opt_.Items under its OtherData key,
        /// then registers the AfterMap that copies the first FtpData into the record.
        /// </summary>
        private static void FtpMetricMapping(IMapper mapper, IStepResults source, SyntheticNodeFtpTestResultsData stepResults) {
            mapper.Map<IReadOnlyList<IMetricItem>, IReadOnlyList<FtpData>>(
                source.Metrics,
                (opt_ => {
                    TimeFrame timeFrameStep;
                    // A missing key leaves the default TimeFrame, which is still stored in Items.
                    source.OtherData.TryGetValue<TimeFrame>("common.results.metrics.timeframe.step", out timeFrameStep);

                    opt_.Items["common.results.metrics.timeframe.step"] = timeFrameStep;
                    // The result reaches the record only through this AfterMap.
                    opt_.AfterMap((src_, dst_) => AssignFtpMetricToResults(dst_, stepResults));
                }));
        }

        /// <summary>
        /// Copies the first mapped FtpData into the record's Ftp value. Further items are dropped,
        /// and a null record or an empty list assigns nothing.
        /// </summary>
        private static void AssignFtpMetricToResults(IReadOnlyList<FtpData> metrics, SyntheticNodeFtpTestResultsData ftpResults) {
            if (metrics != null && metrics.Count > 0) {
                // Only the first FTP metric is kept. An empty list leaves Ftp unchanged.
                var ftpData = metrics[0];
                if (ftpResults != null){
                    ftpResults.Ftp = ftpData;
                }
            }
        }
        #endregion

        #region IMap
        /// <summary>
        /// Same flow as the other single-step entry points. The typed IMAP reference is declared
        /// inside the block rather than at the top.
        /// </summary>
        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest>
            GetLegacyImapResultsDataForTestEng(IMonitorTestResults monitorTestResults, TestInfo testInfo, AvailableMonitorType monitorType, ILogger log) {
            PrimaryBaseSyntheticNodeTestResultsData legacySyntheticTestResultsObj = null;
            var captureFileDataList = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;
            if (monitorTestResults.StepResults.Any())
            {
                var stepResults = monitorTestResults.StepResults.First();
                syntheticNodeTest = syntheticNodeTest ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                legacySyntheticTestResultsObj = ResolveImap(stepResults);
                // ResolveImap returns a SyntheticNodeIMapTestResultsData, so this cast yields the
                // same object, typed so IMap can be passed to the capture check.
                var legacySyntheticTestResultsObjImap = legacySyntheticTestResultsObj as SyntheticNodeIMapTestResultsData;
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalStepResultsProcessing(legacySyntheticTestResultsObj, testInfo);
                legacySyntheticTestResultsObj.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, legacySyntheticTestResultsObjImap.IMap, 0, legacySyntheticTestResultsObj.ActualRuntime, legacySyntheticTestResultsObj.HasError, false, captureFileDataList, log);
            }
            return Tuple.Create(legacySyntheticTestResultsObj, captureFileDataList, syntheticNodeTest);
        }

        /// <summary>
        /// Creates the record with the IMAP mapper, swaps in the converter's IMAP data, copies its
        /// server data into ErrorMessage, and takes the total time from the IMAP span.
        /// </summary>
        private static SyntheticNodeIMapTestResultsData ResolveImap(IStepResults stepResults){
            var mapper = ImapTestResultsMapper.Value;
            var metricConverter = ImapDataMetricConverter.Value;

            var destination = mapper.Map<SyntheticNodeIMapTestResultsData>(stepResults);
            // The converter reads the same step the mapper just used. Its result replaces the
            // mapped IMap value on the next line.
            var imapData = metricConverter.Convert(stepResults);
            destination.IMap = imapData;
            // ErrorMessage is always set from the server data, whether or not an error occurred.
            destination.ErrorMessage = imapData.ServerData;

            // Both values were assigned just above. The span replaces TotalTimeMSec only when the
            // converter returned IMAP data.
            if (destination != null && destination.IMap != null) {
                destination.TotalTimeMSec = destination.IMap.SpanMSec;
            }

            return destination;
        }
        #endregion

        #region SMTP
        /// <summary>
        /// Same flow as the other single-step entry points. The record comes from ResolveSmtp, and
        /// Smtp is the capture source.
        /// </summary>
        public static Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest>
                GetLegacySmtpResultsDataForTestEng(IMonitorTestResults monitorTestResults, TestInfo testInfo, AvailableMonitorType monitorType, ILogger log) {
            PrimaryBaseSyntheticNodeTestResultsData legacySyntheticTestResultsObj = null;
            SyntheticNodeSmtpTestResultsData legacySyntheticTestResultsObjSmtp = null;
            var captureFileDataList = new SortedDictionary<byte, CaptureFileData>();
            SyntheticNodeTest syntheticNodeTest = null;
            if (monitorTestResults.StepResults.Any())
            {
                var stepResults = monitorTestResults.StepResults.First();
                syntheticNodeTest = syntheticNodeTest ?? StepResultsToSyntheticNodeTestResultsDataHelper.ResolveSyntheticNodeTestFromTestInfo(testInfo);

                // ResolveSmtp returns a SyntheticNodeSmtpTestResultsData, so the cast below yields
                // the same object.
                legacySyntheticTestResultsObj = ResolveSmtp(stepResults);
                legacySyntheticTestResultsObjSmtp = legacySyntheticTestResultsObj as SyntheticNodeSmtpTestResultsData;
                StepResultsToSyntheticNodeTestResultsDataHelper.FinalStepResultsProcessing(legacySyntheticTestResultsObj, testInfo);
                legacySyntheticTestResultsObj.CheckCustomData(syntheticNodeTest.ListCustomTestDataElements);
                SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, syntheticNodeTest, legacySyntheticTestResultsObjSmtp.Smtp, 0, legacySyntheticTestResultsObj.ActualRuntime, legacySyntheticTestResultsObj.HasError, false, captureFileDataList, log);
            }
            return Tuple.Create(legacySyntheticTestResultsObj, captureFileDataList, syntheticNodeTest);
        }

        /// <summary>
        /// Creates the record with the SMTP mapper, replaces its Smtp value with the converter
        /// output, and copies the SMTP span into TotalTimeMSec when that output is present.
        /// </summary>
        private static SyntheticNodeSmtpTestResultsData ResolveSmtp(IStepResults stepResults){
            var mapper = SmtpTestResultsMapper.Value;
            var metricConverter = SmtpDataMetricConverter.Value;

            // The generic Map creates a new record. Its Smtp value is replaced on the next line.
            var destination = mapper.Map<SyntheticNodeSmtpTestResultsData>(stepResults);
            // The converter reads the same step results the mapper used. Anything the mapper put
            // into Smtp is overwritten here.
            destination.Smtp = metricConverter.Convert(stepResults);

            // The total time is replaced by the SMTP span only when SMTP data exists.
            if (destination != null && destination.Smtp != null) {
                destination.TotalTimeMSec = destination.Smtp.SpanMSec;
            }
            return destination;
        }
        #endregion
    }
}
