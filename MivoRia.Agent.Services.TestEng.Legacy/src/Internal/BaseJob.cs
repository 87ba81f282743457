/*
 * Runs synthetic test jobs as a dequeue, run and process loop, and supplies static helpers that
 * post-process web and non-web results. For web results these helpers mask credentials in failure
 * text, compute the critical path, run page-speed, screenshot/HAR and text-capture checks, then
 * log the waterfall, recursing through chained transaction steps. Each instance keeps a list of
 * pending monitor types whose head decides MonitorType, whether another dequeue may happen and
 * when to ask the schedule server for work. Test mode is a process-wide static flag plus a static
 * auto-reset event that signals an empty queue. In test mode results are round-trip checked and
 * logged instead of queued for the log server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

using MivoRia.Common.Core.Log;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using Logger = MivoRia.Common.Core.Log.Logger;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Agent.Monitor.Sdk;
using MivoRia.Hawk.Common.Synthetic.Transaction;

using SkiaSharp;
using SyntheticNodeCheckUtility = MivoRia.Hawk.Synthetic.Library.SyntheticNodeCheckUtility;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
	/// <summary>
	/// BaseJob is the base class that encapsulates common logic used for both synthetic
	/// web and synthetic non web testing.
	/// </summary>
	internal abstract class BaseJob : Job
	{
		#region Data Members

		/// <summary>
		/// The "o" specifier keeps full precision and the kind or offset, so a value formatted with
		/// it parses back to the same DateTime.
		/// </summary>
		protected const string RoundTripDateTimeFormat = "o";

		/// <summary>
		/// Filled from the singleton in Initialize; it may stay null only when test mode is on.
		/// </summary>
		protected TimeIntervalMetricJob _timeIntervalMetricJob = null;
		/// <summary>
		/// Reset to the current UTC time by RestartStopWatch, which DoWork calls at the start of
		/// each dequeued item.
		/// </summary>
		protected DateTime _startTimeUtc = DateTime.MinValue;
		/// <summary>
		/// This pool and the two below are fetched by VerifyJobPoolQueues, which throws if any
		/// singleton is missing.
		/// </summary>
		protected LogServerResponseQueueJobPool _logServerResponseQueueJobPool = null;
		private ApiRealTimeSummaryQueueJobPool _apiRealTimeSummaryQueueJobPool = null;
		protected SyntheticNodeTest _test = null;
		protected Results _results = null;
		/// <summary>
		/// Pending monitor types in order; index 0 is the current one. An empty list means
		/// MonitorTypeDefault applies and the job may dequeue again.
		/// </summary>
		private List<AvailableMonitorType> _listNextMonitorTypes = new List<AvailableMonitorType>();
		/// <summary>
		/// Restarted for each item; StopWatchSpanMSec reads it under _lockSpan.
		/// </summary>
		private StopWatch _stopWatch = new StopWatch();
		/// <summary>
		/// Static, so one signal is shared by every job; being auto-reset, each Set releases a
		/// single wait.
		/// </summary>
		private static AutoResetEvent _eventTestModeQueueEmpty = new AutoResetEvent(initialState: false); // gets set after each iteration of Job.DoWork() that has 0 entries in the queue
		private static object _lockWaterfall = new object(); // used to serialize the paths of writing waterfall data
		private static object _lockSpan = new object();      // used to lock the stop watch access
		/// <summary>
		/// Static, so every instance and every static helper sees the same value.
		/// </summary>
		private static bool _isInTestMode = false;
		/// <summary>
		/// True during a verify-on-error pass; it blocks dequeue and makes post-processing reset
		/// captured data instead of running checks.
		/// </summary>
		protected bool _doVerifyOnError = false;
		/// <summary>
		/// A latch: once it becomes true, no shown code sets it back to false.
		/// </summary>
		private static bool _isTestModeQueueEmpty = false;
		private WebhookTestQueueJobPool _webhookTestQueueJobPool = null;

		#endregion

		protected BaseJob() : base()
		{
		}

		/// <summary>
		/// Blocks until SetEventTestModeQueueEmpty fires. Because the wait consumes the auto-reset
		/// signal, the result is latched so later IsTestModeQueueEmpty calls still return true.
		/// </summary>
		public static void WaitForEventTestModeQueueEmpty()
		{
			_eventTestModeQueueEmpty.WaitOne();
			_isTestModeQueueEmpty = true;
		}

		/// <summary>
		/// Polls the event with a zero timeout. A successful poll consumes the auto-reset signal,
		/// so the outcome is stored in the static flag rather than polled again.
		/// </summary>
		public static bool IsTestModeQueueEmpty()
		{
			// if the target queue was not sent yet and the queue is empty at this instant.....
			if (!_isTestModeQueueEmpty)
				_isTestModeQueueEmpty = _eventTestModeQueueEmpty.WaitOne(0);

			return _isTestModeQueueEmpty;
		} // IsTestModeQueueEmpty

		/// <summary>
		/// Writes the results to an in-memory stream (8 KB initial capacity), rewinds it, reads
		/// them into a new Results and compares the two with Equals. The outcome is only logged,
		/// and any exception is caught and logged, so the caller never sees a failure.
		/// </summary>
		public static void ValidateBinaryResults(Results results, ILogger log)
		{
			MemoryStream memoryStream = new MemoryStream(8 * 1024);
			BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
			BinaryReader binaryReader;
			Results resultsTest = new Results();

			try {
				results.Write(binaryWriter);
				// Without the rewind the reader would start at the end of the written data.
				memoryStream.Position = 0;
				binaryReader = new BinaryReader(memoryStream);
				resultsTest.Read(binaryReader);

				if (resultsTest.Equals(results))
					log.Debug("BaseJob.ValidateBinaryResults - 'Equals' passed (id={0}, url=\"{1}\")",
						results.ResultsId, results.PrimaryBaseSyntheticNodeTestResults.Name);
				else
					log.Error("BaseJob.ValidateBinaryResults - 'Equals' failed (id={0}, url=\"{1}\")",
						log.OptionsWarn, results.ResultsId, results.PrimaryBaseSyntheticNodeTestResults.Name);
			} catch (Exception ex) {
				// don't throw the exception
				log.Error("BaseJob.ValidateBinaryResults - 'Read' failed - {0} - msg=\"{1}\" (id={2}, url=\"{3}\")",
					log.OptionsWarn, ex.GetType().Name, ex.Message, results.ResultsId, results.PrimaryBaseSyntheticNodeTestResults.Name);
			}
		} // ValidateBinaryResults

		/// <summary>
		/// Forwards to the shared implementation with no additional capture files.
		/// </summary>
		public static void DoPostProcessingWeb(
			Results								results,
			SyntheticNodeSingleObjectTestResultsData syntheticNodeSingleObjectTestResultsData,
			SyntheticNodeTest					test,
			IDictionary<byte, CaptureFileData>	dictionaryCaptureFileData,
			bool								doVerifyOnError,
			ILogger								log,
			byte								transactionStepIndex,
			bool								checkPageSpeedAndTextCapture,
			bool								isResponseContentJsonEscaped = false)
		{
			DoPostProcessingPrivateWeb(results, syntheticNodeSingleObjectTestResultsData, test,
				dictionaryCaptureFileData, additionalCaptureFileDataWithFilename: null, doVerifyOnError, log, transactionStepIndex,
				checkPageSpeedAndTextCapture, isResponseContentJsonEscaped);
		}

		/// <summary>
		/// Same as DoPostProcessingWeb but forwards the caller's list of extra capture files.
		/// </summary>
		public static void DoPostProcessingWithAdditionalCaptureFilesWeb(
			Results								results,
			SyntheticNodeSingleObjectTestResultsData syntheticNodeSingleObjectTestResultsData,
			SyntheticNodeTest					test,
			IDictionary<byte, CaptureFileData>	dictionaryCaptureFileData,
			List<CaptureFileData>				additionalCaptureFileDataWithFileName,
			bool								doVerifyOnError,
			ILogger								log,
			byte								transactionStepIndex,
			bool								checkPageSpeedAndTextCapture,
			bool								isResponseContentJsonEscaped = false)
		{
			DoPostProcessingPrivateWeb(results, syntheticNodeSingleObjectTestResultsData, test,
				dictionaryCaptureFileData, additionalCaptureFileDataWithFileName, doVerifyOnError, log, transactionStepIndex,
				checkPageSpeedAndTextCapture, isResponseContentJsonEscaped);
		}


		/// <summary>
		/// Handles one step: it derives the error flags, masks credentials, computes the critical
		/// path, runs the checks or resets captured data, then logs the waterfall and recurses into
		/// the next emulated step.
		/// </summary>
		private static void DoPostProcessingPrivateWeb(
			Results								results,
			SyntheticNodeSingleObjectTestResultsData syntheticNodeSingleObjectTestResultsData,
			SyntheticNodeTest					test,
			IDictionary<byte, CaptureFileData>	dictionaryCaptureFileData,
			List<CaptureFileData>				additionalCaptureFileDataWithFilename,
			bool								doVerifyOnError,
			ILogger								log,
			byte								transactionStepIndex,
			bool 								checkPageSpeedAndTextCapture,
			bool								isResponseContentJsonEscaped = false)
		{
			AvailableMonitorType						monitorType = results.MonitorTypeValue;
			bool										isTransactionalTest = test.IsTransactionalTest;
			TestWaterfall	testWaterfall = syntheticNodeSingleObjectTestResultsData.ConvertToTestWaterfall();
			// Starts from the logger's info options with the Subject and StackTrace bits cleared;
			// a null logger gives no options at all.
			LoggerOptions								loggerOptions = (LoggerOptions)((log != null) ? ((int)log.OptionsInfo & ~(int)(LoggerOptions.Subject | LoggerOptions.StackTrace)) : 0);
			SyntheticNodeEmulatedTestResultsData		syntheticNodeEmulatedTestResultsData = syntheticNodeSingleObjectTestResultsData as SyntheticNodeEmulatedTestResultsData;
			// Non-null only for emulated data that has a following step; it decides both the
			// waterfall's resultsPostWaterfalls argument and whether recursion happens.
			SyntheticNodeEmulatedTestResultsData		syntheticNodeEmulatedTestResultsDataNextStep = (syntheticNodeEmulatedTestResultsData == null) ? null : syntheticNodeEmulatedTestResultsData.NextStep;

			// note: next test exists, do not mark last step has error, let next step evalaute through alerts
			Results resultsNextStep = (doVerifyOnError || (syntheticNodeEmulatedTestResultsDataNextStep != null)) ? null : results;
			// Both flags stay false for data that is not emulated. They widen the error tests for
			// the screenshot and text-capture steps.
			bool hasError = false;
			bool hasErrorPage = false;

			if (syntheticNodeEmulatedTestResultsData != null) {
				SyntheticNodeEmulatedTestResultsData syntheticNodeEmulatedTestResultsDataFirstStep = syntheticNodeEmulatedTestResultsData.FirstStep;
				// skip error capture on failed login (1st request) since final result will be emulated as error
				if (syntheticNodeEmulatedTestResultsDataFirstStep.PageMetric.ErrorCode == (int)AvailableApplicationErrorCode.ResourceValidationFailed) {
					// A ResourceValidationFailed code on the first step forces both flags on,
					// whatever the later steps report.
					hasError = true;
					hasErrorPage = true;
				} else if (SyntheticNodeUtility.AllowCaptureOnErrorDataForAllTransactionSteps) {
					// With capture allowed for all steps, every step takes its flags from the
					// chain's last step.
					SyntheticNodeEmulatedTestResultsData syntheticNodeEmulatedTestResultsDataLastStep = syntheticNodeEmulatedTestResultsData.LastStep;
					hasError = syntheticNodeEmulatedTestResultsDataLastStep.HasError;
					hasErrorPage = syntheticNodeEmulatedTestResultsDataLastStep.HasErrorPage;
				} else {
					// Otherwise the flags are copied only when the next step is the final one. In
					// a three-step chain, step 0 sees false, step 1 copies from step 2, and step 2
					// (no next step) sees false.
					if ((syntheticNodeEmulatedTestResultsDataNextStep != null) && (syntheticNodeEmulatedTestResultsDataNextStep.NextStep == null)) {
						hasError = syntheticNodeEmulatedTestResultsDataNextStep.HasError;
						hasErrorPage = syntheticNodeEmulatedTestResultsDataNextStep.HasErrorPage;
					}
				}
				// The username is replaced only as a whole word, and the password wherever it
				// occurs, both with asterisks.
				if (!string.IsNullOrEmpty(syntheticNodeEmulatedTestResultsData.TransactionCommandFailure)) {
					syntheticNodeEmulatedTestResultsData.TransactionCommandFailure = StringUtility.WholeWordReplace(syntheticNodeEmulatedTestResultsData.TransactionCommandFailure, test.AuthenticationUserName, "******");
					bool logThisEvent;
					syntheticNodeEmulatedTestResultsData.TransactionCommandFailure = StringUtility.Replace(syntheticNodeEmulatedTestResultsData.TransactionCommandFailure, test.AuthenticationPasswordInternal, "******", out logThisEvent);
				}
			}

			// Every waterfall log written from here on skips the file target.
			loggerOptions |= LoggerOptions.SkipFile;

			// The step index is passed only for transactional tests; other tests get null.
			if (syntheticNodeEmulatedTestResultsData != null)
				syntheticNodeEmulatedTestResultsData.CalculateCriticalPath(log, isTransactionalTest ? (int?)transactionStepIndex : (int?)null);

			// A verify-on-error pass runs none of the checks below and resets the captured data
			// instead.
			if (!doVerifyOnError) {
				if (checkPageSpeedAndTextCapture) {
					// page speed
					if ((test.DoRunPageSpeed || (monitorType == AvailableMonitorType.Http)) && (syntheticNodeSingleObjectTestResultsData is SyntheticNodeEmulatedTestResultsData)) {
						// The HTML is parsed only when the final metric is tagged as a document
						// and has content; otherwise the page-speed check gets a null document.
						var finalWaterfallMetric = syntheticNodeSingleObjectTestResultsData.PageMetric.GetFinalMetric();
						XmlDocument responseHtmlXmlDocument = null;

						if (finalWaterfallMetric.TagType.HasValue &&
							((finalWaterfallMetric.TagType.Value == AvailableTagType.IsDocument) || (finalWaterfallMetric.TagType.Value == AvailableTagType.IsDocumentEvenError))) {
							if (!string.IsNullOrEmpty(finalWaterfallMetric.HttpResponseContent)) {
								// parse HttpResponseContent as a HTML tree
								using (var loggerTimer = new LoggerTimer(log, "Parse HttpResponseContent into HTML tree"))
									responseHtmlXmlDocument = XmlUtility.ParseXmlRawUsingHtmlRules(finalWaterfallMetric.HttpResponseContent);
							} // if
						} // if

						// Runs when page speed is requested or the monitor is Http, and only for
						// emulated data.
						SyntheticNodeCheckUtility.CheckRunPageSpeed(test, monitorType, testWaterfall, syntheticNodeSingleObjectTestResultsData,
							responseHtmlXmlDocument, log, loggerOptions);
					} // if

					// screenshot and HAR
					if (syntheticNodeEmulatedTestResultsData != null && 
					    syntheticNodeEmulatedTestResultsData.HasLoaded &&
						((test.DoCaptureSnapshotFinalOnError && (hasError || syntheticNodeEmulatedTestResultsData.HasError)) ||
						(test.DoCaptureSnapshotFinalOnErrorPage && (hasErrorPage || syntheticNodeEmulatedTestResultsData.HasErrorPage)))) {
						// A screenshot needs a loaded page, an error or error page whose matching
						// capture option is set, and a ScreenShotHarLogObject on the data.
						var syntheticNodeTestResultsData = syntheticNodeEmulatedTestResultsData as SyntheticNodeTestResultsData;
						if (syntheticNodeTestResultsData != null &&
							(syntheticNodeTestResultsData.ScreenShotHarLogObject != null)) {
							// Capture data is created the first time a step index is seen and
							// stored in the shared dictionary, so later captures for that index
							// reuse the same object.
							if (!dictionaryCaptureFileData.TryGetValue(transactionStepIndex, out CaptureFileData captureFileData)) {
								captureFileData = new CaptureFileData(test.SyntheticLocationId);
								captureFileData.StoreInDataCenter = test.DoUploadCapturesToDataCenterCaptureServer;
								dictionaryCaptureFileData[transactionStepIndex] = captureFileData;
							}
							syntheticNodeTestResultsData.ScreenShotHarLogObject.HandleScreenShotFinalCaptureData(syntheticNodeTestResultsData, test, captureFileData, hasError, hasErrorPage, log);
						}
					}

					// text capture
					SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, test, testWaterfall, transactionStepIndex, syntheticNodeSingleObjectTestResultsData.ActualRuntime,
						(hasError || syntheticNodeSingleObjectTestResultsData.HasError), (hasErrorPage || syntheticNodeSingleObjectTestResultsData.HasErrorPage), dictionaryCaptureFileData, log, 
						isResponseContentJsonEscaped);
				} // if
			} else {
				syntheticNodeSingleObjectTestResultsData.ResetCapturedData();
			}

			// Outside test mode the waterfall is logged without a lock or alert performance. In
			// test mode Skip is added, alert performance is included, and _lockWaterfall lets only
			// one job write waterfall data at a time.
			if (!IsInTestMode) {
				TestWaterfall.LogWaterfallResults(testWaterfall, monitorType, syntheticNodeSingleObjectTestResultsData, SyntheticNodeUtility.ShowWaterfall, null, addAlertPerformance: false, log: log, loggerOptions: loggerOptions, transactionStepIndex: transactionStepIndex, isStep: isTransactionalTest,
					resultsPostWaterfalls: resultsNextStep);
			} else {
				loggerOptions |= LoggerOptions.Skip;
				lock (_lockWaterfall)
					TestWaterfall.LogWaterfallResults(testWaterfall, monitorType, syntheticNodeSingleObjectTestResultsData, SyntheticNodeUtility.ShowWaterfall, null, addAlertPerformance: true, log: log, loggerOptions: loggerOptions, transactionStepIndex: transactionStepIndex, isStep: isTransactionalTest,
						resultsPostWaterfalls: resultsNextStep);
			}

			// Recurse into the next step with the step index plus one. For a three-step chain the
			// indexes are 0, 1 and 2. The index is a byte, so it wraps to 0 after 255. Results are
			// passed on to every step.
			if (syntheticNodeEmulatedTestResultsDataNextStep != null)
				DoPostProcessingWeb(results, syntheticNodeEmulatedTestResultsDataNextStep, test,
					dictionaryCaptureFileData, doVerifyOnError, log, (byte)(transactionStepIndex + 1), checkPageSpeedAndTextCapture,
					isResponseContentJsonEscaped);
		} // DoPostProcessingPrivateWeb

		/// <summary>
		/// Text capture runs only for Ftp and Voip monitors with non-null results, and both error
		/// flags are passed as false. A verify-on-error pass resets captured data instead. The
		/// waterfall is logged in either case.
		/// </summary>
		public static void DoPostProcessingNonWeb(
			AvailableMonitorType				monitorType,
			Object								results,
			PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResultsData,
			SyntheticNodeTest					test,
			IDictionary<byte, CaptureFileData>	dictionaryCaptureFileData,
			bool								doVerifyOnError,
			ILogger								log,
			byte								transactionStepIndex = 0,
			bool								checkTextCapture = true,
			bool								isResponseContentJsonEscaped = false)
		{
			LoggerOptions loggerOptions = (LoggerOptions)((log != null) ? ((int)log.OptionsInfo & ~(int)(LoggerOptions.Subject | LoggerOptions.StackTrace)) : 0);

			loggerOptions |= LoggerOptions.SkipFile;

			if (!doVerifyOnError) {
				// text capture
				if (checkTextCapture && (results != null) && ((monitorType == AvailableMonitorType.Ftp) || (monitorType == AvailableMonitorType.Voip)))
					SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, test, results, transactionStepIndex, primaryBaseSyntheticNodeTestResultsData.ActualRuntime,
						hasErrorsAny: false, hasErrorPage: false, dictionaryCaptureFileData, log, isResponseContentJsonEscaped);
			} else
				primaryBaseSyntheticNodeTestResultsData.ResetCapturedData();

			LogWaterfallResults(results, monitorType, primaryBaseSyntheticNodeTestResultsData, log);
		} // DoPostProcessingNonWeb

		/// <summary>
		/// Does nothing when the logger is null or ShowWaterfall is off. Otherwise it builds one
		/// text block (a monitor header with its data, the triggered alerts, and ping, trace route
		/// and DNS trace sections) and writes it in a single Info call.
		/// </summary>
		public static void LogWaterfallResults(
			Object								monitorData,
			AvailableMonitorType				monitorType,
			PrimaryBaseSyntheticNodeTestResultsData resultsData,
			ILogger								log)
		{
			if ((log != null) && SyntheticNodeUtility.ShowWaterfall) {
				// Skip is always set; Subject is added only in test mode.
				LoggerOptions loggerOptions = LoggerOptions.Skip;
				StringBuilder sb = new StringBuilder();

				loggerOptions |= LoggerOptions.SkipFile;

				if (IsInTestMode)
					loggerOptions |= LoggerOptions.Subject;

				sb.AppendFormat("<< {0} >>\r\n{1}", SyntheticNodeUtility.GetMonitorTypeAcronym(monitorType), monitorData);

				if (resultsData != null) {
					// alerts
					if (0 < resultsData.CountTriggeredAlertGroupItems)
						sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n<< ALERTS >>\r\n{0}", resultsData.GetTriggeredAlertGroupItemsString(false));

					// for ping, trace route, dns
					IDebugOnErrorTestResultsData resultDebugOnError = resultsData as IDebugOnErrorTestResultsData;
					// DNS monitors get no debug sections. The ping section is left out for ping
					// monitors and the trace route section for trace route monitors. When no type
					// is set, their headers fall back to the Ping and Udp acronyms.
					if ((resultDebugOnError != null) && !SyntheticNodeUtility.IsSyntheticDnsMonitorType(monitorType)) {
						PingData pingData;

						if (!SyntheticNodeUtility.IsSyntheticPingMonitorType(monitorType)) {
							pingData = resultDebugOnError.Ping;
							if (pingData != null)
								sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n<< {0} >>\r\n{1}", SyntheticNodeUtility.GetMonitorTypeAcronym(pingData.PingType.GetValueOrDefault(AvailableMonitorType.Ping)), pingData);
						}

						TraceRouteData traceRouteData;

						if (!SyntheticNodeUtility.IsSyntheticTraceRouteMonitorType(monitorType)) {
							traceRouteData = resultDebugOnError.TraceRoute;
							if (traceRouteData != null)
								sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n<< {0} >>\r\n{1}", SyntheticNodeUtility.GetMonitorTypeAcronym(traceRouteData.TraceRouteType.GetValueOrDefault(AvailableMonitorType.Udp)), traceRouteData);
						}

						if (resultDebugOnError.DnsTrace != null)
							sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n<< DNSTRACE >>\r\n{0}", resultDebugOnError.DnsTrace);
					}
				}

				// append all of the extra outputs together into a single output
				log.Info(sb.ToString(), loggerOptions);
			}
		} // LogWaterfallResults

		#region Properties

		protected DateTime TestStartTime { get; set; }

		/// <summary>
		/// Static: setting it on one job changes the mode for all jobs and for the static helpers.
		/// </summary>
		public static bool IsInTestMode {
			get { return _isInTestMode; }
			set { _isInTestMode = value; }
		} // IsInTestMode

		public bool HasNextMonitorTypes {
			get { return (0 < _listNextMonitorTypes.Count); }
		} // HasNextMonitorTypes

		/// <summary>
		/// True in test mode except during a verify-on-error pass.
		/// </summary>
		protected bool IsTestModeRunDone {
			get { return (_isInTestMode && !_doVerifyOnError); }
		} // IsTestModeRunDone

		/// <summary>
		/// The cast drops any fractional milliseconds from the span.
		/// </summary>
		public int StopWatchSpanMSec {
			get {
				lock (_lockSpan)
					return (int)_stopWatch.SpanMSec;
			}
		} // StopWatchSpanMSec

		/// <summary>
		/// A new item may be dequeued only outside a verify-on-error pass and when no monitor types
		/// are pending.
		/// </summary>
		protected bool IsReadyForDequeue {
			get { return (!_doVerifyOnError && (_listNextMonitorTypes.Count == 0)); }
		} // IsReadyForDequeue

		/// <summary>
		/// The head of the pending list wins; the subclass default is used only when the list is
		/// empty.
		/// </summary>
		public AvailableMonitorType MonitorType {
			get { return HasNextMonitorTypes ? _listNextMonitorTypes[0] : MonitorTypeDefault; }
		} // MonitorType

		public DateTime StartTimeUtc {
			get { return _startTimeUtc; }
		} // StartTimeUtc

		public SyntheticNodeTest Test {
			get { return _test; }
		} // Test

		public virtual string CurrentUrl {
			get { return (_test != null) ? _test.Url : null; }
		} // CurrentUrl

		/// <summary>
		/// True when the test asks for verification on error and the job is not already in that
		/// pass, so each item gets at most one such pass.
		/// </summary>
		protected virtual bool IsReadyForVerifyOnError {
			get { return (_test != null) && _test.DoVerifyOnError && !_doVerifyOnError; }
		} // IsReadyForVerifyOnError

		public abstract AvailableMonitorType MonitorTypeDefault { get; }

		/// <summary>
		/// The default null makes HandleException and EnqueueForServers skip every schedule-server
		/// call.
		/// </summary>
		protected virtual BaseScheduleServerRequestJob ScheduleServerRequestJobObject {
			get { return null; }
		} // ScheduleServerRequestJobObject

		protected virtual string TimeIntervalMetricPrefix {
			get { return null; }
		} // TimeIntervalMetricPrefix

		#endregion

		#region Abstract Methods

		/// <summary>
		/// Returns true if dequeue is successful.
		/// </summary>
		/// <returns>Result of queue dequeue.</returns>
		protected abstract bool Dequeue();

		/// <summary>
		/// Returns true if synthetic transaction succeeds.
		/// </summary>
		/// <returns>Result of run operation.</returns>
		protected abstract bool Run();

		/// <summary>
		/// Receives the value Run returned for the same dequeued item.
		/// </summary>
		protected abstract void ProcessResult(bool result);

		#endregion

		#region Event Handlers

		protected static void SetEventTestModeQueueEmpty()
		{
			_eventTestModeQueueEmpty.Set();
		} // SetEventTestModeQueueEmpty

		/// <summary>
		/// For each dequeued item it restarts the stopwatch, calls Run then ProcessResult, then
		/// Close. The first exception ends the loop: HandleException runs, the error is logged,
		/// finally calls Close for the failed item, and false is returned. True means Dequeue
		/// returned false normally.
		/// </summary>
		public override bool DoWork()
		{
			bool result = true;
			bool runResult = true;
			ILogger log = this.Log;

			try {
				while (Dequeue()) {
					RestartStopWatch();
					try {
						runResult = Run();
						ProcessResult(runResult);
					} catch (Exception ex) {
						// Dropping the head monitor type before rethrowing keeps the failed type
						// from being picked up again, as the log text below states.
						RemoveNextMonitorType();
						log?.From().Warn(ex, $"test_id={_test?.TestKey} : During Run() or ProcessResult() call, preventing infinite loop logic by continuing to ProcessResult.");
						throw ex;
					}
					Close();
				} // while
			} catch (Exception ex) {
				HandleException(ex);
				result = false;
				log?.From().Info(ex);
			} finally {
				if (!result)
					Close();
			}

			return result;
		} // DoWork

		/// <summary>
		/// The TimeIntervalMetricJob singleton is required outside test mode; the base
		/// initialization runs only after that check passes.
		/// </summary>
		protected override void Initialize()
		{
			bool isInTestMode = IsInTestMode;

			_timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
			if (!isInTestMode && (_timeIntervalMetricJob == null))
				throw new InvalidOperationException("The 'TimeIntervalMetricJob' has not been instantiated.");

			base.Initialize();
		} // Initialize

		#endregion

		#region Internal Methods

		/// <summary>
		/// The value from Stop is scaled by 1000 and rounded, with negatives clamped to 0. Under
		/// the default to-even rounding, 1.2345 gives 1234.5, which becomes 1234.
		/// </summary>
		protected virtual int CalculateTotalTestTimeMSec()
		{
			int totalTestTime = Math.Max(0, (int)Math.Round(1000.0 * _stopWatch.Stop(false)));
			return totalTestTime;
		} // CalculateTotalTestTimeMSec

		/// <summary>
		/// Removes the test from the schedule server's in-queue dictionary when a schedule-server
		/// object is present.
		/// </summary>
		protected virtual void HandleException(Exception ex)
		{
			var scheduleServerRequestData = ScheduleServerRequestJobObject;
			if (scheduleServerRequestData != null)
				scheduleServerRequestData.RemoveFromInQueueDictionary(_test);
		} // HandleException

		internal virtual void Close()
		{
		} // Close

		#endregion

		#region Protected Methods

		/// <summary>
		/// Sets the start time in the same call as the stopwatch restart, so StartTimeUtc and the
		/// measured span share a starting point.
		/// </summary>
		protected void RestartStopWatch()
		{
			_stopWatch.Start();
			_startTimeUtc = DateTime.UtcNow;
		} // RestartStopWatch

		/// <summary>
		/// A test with a nonzero InstantaneousId gets an entry only while the list is empty, so it
		/// holds at most one. With an id of 0 every call appends, duplicates included.
		/// </summary>
		protected void AddNextMonitorType(AvailableMonitorType monitorType)
		{
			// if no entries are present OR its NOT an INSTANT THAT ALREADY HAS 1 ENTRY
			if ((_listNextMonitorTypes.Count == 0) || (_test.InstantaneousId == 0)) 
				_listNextMonitorTypes.Add(monitorType);
		} // AddNextMonitorType

		protected void RemoveNextMonitorType()
		{
			if (0 < _listNextMonitorTypes.Count)
				_listNextMonitorTypes.RemoveAt(0);
		} // RemoveNextMonitorType

		protected void LogWaterfallResults(Object monitorData)
		{
			LogWaterfallResults(monitorData, this.MonitorType, (_results != null) ? _results.PrimaryBaseSyntheticNodeTestResults : null, this.Log);
		} // LogWaterfallResults

		protected void LogWaterfallResults(Object monitorData, AvailableMonitorType monitorType)
		{
			LogWaterfallResults(monitorData, monitorType, (_results != null) ? _results.PrimaryBaseSyntheticNodeTestResults : null, this.Log);
		} // LogWaterfallResults

		protected void VerifyJobPoolQueues()
		{
			_logServerResponseQueueJobPool = LogServerResponseQueueJobPool.Instance;
			if (_logServerResponseQueueJobPool == null)
				throw new InvalidOperationException("The 'LogServerResponseQueueJobPool' has not been instantiated.");

			_apiRealTimeSummaryQueueJobPool = ApiRealTimeSummaryQueueJobPool.Instance;
			if (_apiRealTimeSummaryQueueJobPool == null)
				throw new InvalidOperationException("The 'ApiRealTimeSummaryQueueJobPool' has not been instantiated.");

			_webhookTestQueueJobPool = WebhookTestQueueJobPool.Instance;
			if (_webhookTestQueueJobPool == null)
				throw new InvalidOperationException("The 'WebhookTestQueueJobPool' has not been instantiated.");
		} // VerifyJobPoolQueues

		/// <summary>
		/// The head is removed first, so hasNextMonitorTypes reflects only what remains. Outside
		/// test mode results go to the log server pool unless the caller says they are already
		/// there. In test mode, with a logger, they are round-trip checked and may be logged as API
		/// data. When nothing remains, the test leaves the in-queue dictionary and a resume request
		/// is made.
		/// </summary>
		protected void EnqueueForServers(bool isEnqueuedForLogServer)
		{
			RemoveNextMonitorType();
			ILogger log = this.Log;

			bool hasNextMonitorTypes = this.HasNextMonitorTypes;

			// enqueue to aggregate job (which will be duplicated for the Server)
			if (!_isInTestMode) {
				if (!isEnqueuedForLogServer) {
					// enqueue only to log server response queue
					if (_logServerResponseQueueJobPool != null) {
						_logServerResponseQueueJobPool.Enqueue(_results);
					}
				}
			} else {
				if (log != null) {
					// convert and validate binary results
					ValidateBinaryResults(_results, log);

					// Logs the API post data here only when ShowApi is on and this job holds no
					// real-time summary pool.
					if (ApiRealTimeSummaryQueueJobPool.ShowApi && (_apiRealTimeSummaryQueueJobPool == null)) // do the work here
						ApiRealTimeSummaryQueueJobPool.LogApiPostData(log, _results, _test);
				}
			}

			// call request server job to get next server to run test
			if (!hasNextMonitorTypes) {
				var scheduleServerRequestData = ScheduleServerRequestJobObject;
				if (scheduleServerRequestData != null) {
					scheduleServerRequestData.RemoveFromInQueueDictionary(_test);

					// do not want to wait until synthetic child node is loaded, so pass last parameter
					scheduleServerRequestData.MakeRequest(testId: 0, doResume: true);
				}
			}
		} // EnqueueForServers

		/// <summary>
		/// Relies on VerifyJobPoolQueues having set the webhook pool. Tests with
		/// HasApiPostUrlRealTime are queued and the outcome is logged. Tests with only
		/// DoApiRealTimeSummary are never queued; they produce a warning only when the URL is empty
		/// or the format is Unknown.
		/// </summary>
		protected void EnqueueForWebhook(Logger log)
		{
			// webhook has options between 'RealTimeSummary' vs 'RealTimeResults'

			if (_test.HasApiPostUrlRealTime)
			{
				// send results to the Webhook Manager, but we use the "RealTimeSummary" as a trigger
				// only 1x setting supported: "RealTimeResults"
				// For legacy support, if the 'ApiSummaryPostFormatTypeRealTime' is missing, we assume 'Results' mode (ie, the new mode)
				bool enqueueStatus = _webhookTestQueueJobPool.Enqueue(_test);
				if (enqueueStatus)
					log?.From().Debug($"Enqueued test for webhook (with TestId={_test.TestId}, ReportWindowTime={_test.ReportWindowTime}).");
				else
					log?.From().Warn($"Failed to enqueue test for webhook (with TestId={_test.TestId}, ReportWindowTime={_test.ReportWindowTime}).");
			}
			else if (_test.DoApiRealTimeSummary)
			{
				// test had the old-style Webhook "RealTimeSummary" defined BUT NOT "RealTimeResults" - ie an old-style config
				// previously, we could not handle calls to the webhook, when configured for such, so log information to help find those
				// now, we use it for calling the webhook with full results
				if (string.IsNullOrEmpty(_test.ApiPostUrlRealTime) ||
					_test.ApiPostUrlRealTimeFormatType == AvailableApiPostFormatType.Unknown)
				{
					// An empty URL is shown as "n/a" so the warning never prints a blank value.
					string apiPostUrlRealTime = string.IsNullOrEmpty(_test.ApiPostUrlRealTime) ? "n/a" : _test.ApiPostUrlRealTime;
					log?.From().Warn($"Encountered test with webhook but missing one other required item: webhook URL: {apiPostUrlRealTime}. Format: {_test.ApiPostUrlRealTimeFormatType}");
				}
			} // if
			// else ApiPostUrlRealTime is = "", means it was a 'RealTimeSummary' type (perhaps) but no webook URL, so don't do anything
		} // EnqueueForWebhook

		#endregion
	} // BaseJob
} // MivoRia.Agent.Services.TestEng.Legacy.Internal
