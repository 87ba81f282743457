using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Synthetic.Transaction;
using Mivoria.Hawk.Agent.Common.Utility;

using Newtonsoft.Json.Linq;

using ErrorCodeDictionary = MivoRia.Hawk.Synthetic.Library.ErrorCodeDictionary;

namespace MivoRia.Hawk.Synthetic.Library
{
	public static partial class SyntheticNodeCheckUtility
	{
		private const int DefaultStreamingStopPositionSec = 15;
		/// <summary>
		/// A fixed-length mask, so the masked text does not show how long the credential was.
		/// </summary>
		private const string MaskedData = "******";
		/// <summary>
		/// Placeholders: {0} stream URL, {1} file, {2} debug flag 1 or 0, {3} start second, {4}
		/// stop second.
		/// </summary>
		private const string UrlLocalWebServerStreamingFormat = "http://127.0.0.1:50120/monitorservice/web/query?name=local-webserver&parameters=file=jwplayer_snb_ie.htm|STREAMER={0}|FILE={1}|DEBUG={2}|START={3}|STOP={4}";

		private static readonly Dictionary<AvailableMonitorType, AvailableMonitorType> ContinuousTestsDebugOnErrorMonitorTypeLookup = new Dictionary<AvailableMonitorType, AvailableMonitorType>()
			{
				{ AvailableMonitorType.SyntheticNodeExplicitTLSHTTP, AvailableMonitorType.SyntheticNodeImplicitTLSHTTP },
				{ AvailableMonitorType.SyntheticNodeSMTP, AvailableMonitorType.SyntheticNodeSMTPSecured },
				{ AvailableMonitorType.SyntheticNodeFTP, AvailableMonitorType.SyntheticNodeSFTP }
			};

		public delegate bool JavascriptExecutor(string js, out object obj);

		public static bool CheckAlerts(Results results, SyntheticNodeTest test, bool allowDebugOnError, bool allowAlertContentMatch, bool allowAlertCreation, ILogger log, bool doLogAlerts = false)
		{
			PrimaryBaseSyntheticNodeTestResultsData resultsData = results.PrimaryBaseSyntheticNodeTestResults;
			List<PrimaryBaseSyntheticNodeTestResultsData> listResultsData = new List<PrimaryBaseSyntheticNodeTestResultsData>();
			AvailableMonitorType monitorType = results.MonitorTypeValue;

			if (resultsData is SyntheticNodeEmulatedTestResultsData)
			{
				SyntheticNodeEmulatedTestResultsData? data = resultsData as SyntheticNodeEmulatedTestResultsData;
				while (data != null)
				{
					listResultsData.Add(data);
					data = data.NextStep;
				}
			}
			else
				listResultsData.Add(resultsData);

			// Walks the step chain in reverse, so the last step is checked first. Each step's
			// position is passed as a byte, so a chain past 255 steps wraps its index.
			int index = listResultsData.Count;
			while (--index >= 0)
			{
				PrimaryBaseSyntheticNodeTestResultsData data = listResultsData[index];
				data.CheckAlerts(test, monitorType, (byte)index, allowAlertContentMatch, allowAlertCreation, out bool alertCreated, out bool doDebugOnError);
				if (doLogAlerts && alertCreated)
					log?.Info("SyntheticNodeCheckUtility.CheckAlerts - alert created for step {0} of test {1}", index, test.TestId);
			}

			return false;
		}

		public static void CheckContentZonesHostCollectionsData(SyntheticNodeSingleObjectTestResultsData? snoData, SyntheticNodeTest test, bool doVerifyOnError, ILogger? log)
		{
			if (snoData == null)
				return;

			SyntheticNodeEmulatedTestResultsData? emuData = snoData as SyntheticNodeEmulatedTestResultsData;
			SyntheticNodeEmulatedTestResultsData? nextData = emuData?.NextStep;

			snoData.CheckContentZonesHostCollections(test, doVerifyOnError, log);

			if (nextData != null)
				CheckContentZonesHostCollectionsData(nextData, test, doVerifyOnError, log);
		}

		public static void CheckGlobalVariables(SyntheticNodeEmulatedTestResultsData? sneData, SyntheticTransaction? transaction)
		{
			if ((sneData == null) || (transaction == null) || (transaction.CountGlobalVariables == 0))
				return;

			sneData.AddGlobalVariables(transaction.DictionaryGlobalVariables);
		}

		public static void CheckGlobalVariables(SyntheticNodeWebSocketTestResultsData? wsData, SyntheticTransaction? transaction)
		{
			if ((wsData == null) || (transaction == null) || (transaction.CountGlobalVariables == 0))
				return;

			wsData.AddGlobalVariables(transaction.DictionaryGlobalVariables);
		}

		public static void CheckInsightData(PrimaryBaseSyntheticNodeTestResultsData? snData, SyntheticNodeTest? test, SyntheticTransactionStep? transactionStep)
		{
			if ((snData == null) || (test == null))
				return;

			if (transactionStep != null)
				CheckInsightDataForTransactionStep(snData, test, transactionStep);

			snData.CheckCustomData(test.ListCustomTestDataElements);
		}

		public static void CheckInsightDataForTransactionStep(PrimaryBaseSyntheticNodeTestResultsData? snData, SyntheticNodeTest? test, SyntheticTransactionStep? transactionStep)
		{
			if ((snData == null) || (test == null) || (transactionStep == null))
				return;

			BaseSyntheticNodeTestResultsData? bsnData = snData as BaseSyntheticNodeTestResultsData;
			SyntheticNodeWebSocketTestResultsData? wsData = snData as SyntheticNodeWebSocketTestResultsData;
			if ((bsnData == null) && (wsData == null))
				return;

			bool handleIndicators = 0 < test.CountDivisionInsightIndicators;
			bool handleTracepoints = 0 < test.CountDivisionInsightTracepoints;

			if (!handleIndicators && !handleTracepoints)
				return;

			SyntheticNodeWaterfallMetric? finalMetric = null;
			if (bsnData != null)
				finalMetric = bsnData.PageMetric.GetFinalMetric();

			int divisionId = 0;
			Dictionary<string, double>? dictionaryIndicators = null;
			Dictionary<string, string>? dictionaryTraceros = null;

			if (!transactionStep.GetInsightData(ref dictionaryIndicators, ref dictionaryTraceros))
				return;

			// The test's counts only gate the early exit above. What actually runs depends on
			// which dictionaries the step returned.
			handleIndicators = dictionaryIndicators != null;
			if (handleIndicators)
			{
				foreach (KeyValuePair<string, double> kvp in dictionaryIndicators!)
				{
					if (test.FindDivisionInsightIndicator(kvp.Key, out divisionId))
					{
						// Page tests store insight values on the final metric. WebSocket results
						// store them on the results object itself.
						if (finalMetric != null)
							finalMetric.AddCustomDataMetric(divisionId, (float)kvp.Value);
						else
							wsData!.AddCustomDataMetric(divisionId, (float)kvp.Value);
					}
				}
			}

			handleTracepoints = dictionaryTraceros != null;
			if (handleTracepoints)
			{
				foreach (KeyValuePair<string, string> kvp in dictionaryTraceros!)
				{
					if (test.FindDivisionInsightTracepoint(kvp.Key, out divisionId))
					{
						if (finalMetric != null)
							finalMetric.AddCustomDataDimension(divisionId, kvp.Value);
						else
							wsData!.AddCustomDataDimension(divisionId, kvp.Value);
					}
				}
			}
		}

		/// <summary>
		/// Creates the capture file on first use for a step and registers it under that step index.
		/// Passing it by ref lets the caller keep using the same object.
		/// </summary>
		private static void CheckCaptureFileDataIDictionary(IDictionary<byte, CaptureFileData> dictionaryCaptureFileData, byte transactionStepIndex, SyntheticNodeTest test, ref CaptureFileData? captureFileData)
		{
			if (captureFileData == null)
			{
				captureFileData = new CaptureFileData(test.SyntheticLocationId);
				captureFileData.StoreInDataCenter = test.DoUploadCapturesToDataCenterCaptureServer;
				dictionaryCaptureFileData[transactionStepIndex] = captureFileData;
			}
		}

		/// <summary>
		/// Takes the object data for a specified test and capture data settings and stores each in a new
		/// TextCaptureData stored within a CaptureFileData object, as designated in the provided dictionary.
		/// </summary>
		/// <param name="monitorType">the test's monitor type indicating the general category of results</param>
		/// <param name="test">the overall set of test settings</param>
		/// <param name="objectData">the specific object containing the raw request and response data</param>
		/// <param name="transactionStepIndex">the index of the current step (usually) in a transaction</param>
		/// <param name="actualRuntimeUtc">the start time of this execution</param>
		/// <param name="hasErrorsAny">true if any errors occurred</param>
		/// <param name="hasErrorPage">true if an error occurred showing an error page</param>
		/// <param name="dictionaryCaptureFileData">the existing or new dictionary of capture file data contributions for this overall test</param>
		/// <param name="log">exception and diagnostic logger</param>
		public static void CheckTextCaptureData(AvailableMonitorType monitorType, SyntheticNodeTest test, object objectData, byte transactionStepIndex, DateTime actualRuntimeUtc, bool hasErrorsAny, bool hasErrorPage, IDictionary<byte, CaptureFileData> dictionaryCaptureFileData, ILogger log, bool isResponseContentJsonEscaped = false)
		{
			// Each capture kind is on when it is always on, or when its on-error or on-error-page
			// condition holds.
			bool doCaptureHeaders = (test.DoCaptureHeaders || (test.DoCaptureHeadersOnError && hasErrorsAny)) || (test.DoCaptureHeadersOnErrorPage && hasErrorPage);
			bool doCaptureResponseContent = (test.DoCaptureResponseContent || (test.DoCaptureResponseContentOnError && hasErrorsAny)) || (test.DoCaptureResponseContentOnErrorPage && hasErrorPage);

			dictionaryCaptureFileData.TryGetValue(transactionStepIndex, out CaptureFileData? captureFileData);

			// SSH, SNMP and DNS always get a capture file, whatever the capture flags. Text is
			// only added when there is output.
			if ((monitorType == AvailableMonitorType.SyntheticNodeSSH) || (monitorType == AvailableMonitorType.SyntheticNodeSNMP))
			{
				string captureData = (objectData as SshData)?.ExecCommandResults;

				CheckCaptureFileDataIDictionary(dictionaryCaptureFileData, transactionStepIndex, test, ref captureFileData);

				TextCaptureData textCaptureData = new TextCaptureData();
				if (!string.IsNullOrEmpty(captureData))
				{
					textCaptureData.ResponseContent = captureData;
					captureFileData!.AddTextData(textCaptureData);
				}
			}
			else if (monitorType == AvailableMonitorType.SyntheticNodeDNS)
			{
				string captureData = (objectData as DnsTraceData)?.DnssecData;

				CheckCaptureFileDataIDictionary(dictionaryCaptureFileData, transactionStepIndex, test, ref captureFileData);

				TextCaptureData textCaptureData = new TextCaptureData();
				if (!string.IsNullOrEmpty(captureData))
				{
					textCaptureData.ResponseContentRoot = captureData;
					captureFileData!.AddTextData(textCaptureData);
				}
			}
			else if (monitorType == AvailableMonitorType.SyntheticNodeStreaming)
			{
				if (!(doCaptureHeaders || doCaptureResponseContent))
				{
					// With capture off, the shared fields below are still updated for a step that
					// already captured something earlier. Otherwise the method returns without
					// touching the dictionary.
					if ((captureFileData == null) || !captureFileData.HasAnyCapturedData)
						return;
				}
				else
				{
					var streamingData = objectData as StreamingData;

					CheckCaptureFileDataIDictionary(dictionaryCaptureFileData, transactionStepIndex, test, ref captureFileData);

					TextCaptureData textCaptureData = new TextCaptureData();

					if (doCaptureHeaders && (streamingData != null))
					{
						HarRequest? httpHarRequest = streamingData.HttpHarRequest;
						HarResponse? httpHarResponse = streamingData.HttpHarResponse;

						if (httpHarRequest != null)
							textCaptureData.RequestHeaders = httpHarRequest.HeaderInfo;

						if (httpHarResponse != null)
							textCaptureData.ResponseHeaders = httpHarResponse.HeaderInfo;
					}

					if (doCaptureResponseContent && (streamingData != null))
						textCaptureData.ResponseContent = streamingData.MetaData;

					// Flags are set on the streaming data only for the parts that actually held
					// text.
					if (0 < textCaptureData.TotalLength)
					{
						captureFileData!.AddTextData(textCaptureData);
						if (0 < textCaptureData.ResponseContentLength)
							streamingData!.Flags |= AvailableSyntheticNodeStreamingFlags.CaptureResponseContentAvailable;
						if (0 < textCaptureData.RequestHeadersLength)
							streamingData!.Flags |= AvailableSyntheticNodeStreamingFlags.CaptureRequestHeadersAvailable;
						if (0 < textCaptureData.ResponseHeadersLength)
							streamingData!.Flags |= AvailableSyntheticNodeStreamingFlags.CaptureResponseHeadersAvailable;
					}
					else if ((captureFileData == null) || !captureFileData.HasAnyCapturedData)
						return;
				}
			}
			else
			{
				TestWaterfall? testWaterfall = objectData as TestWaterfall;
				if (testWaterfall == null)
					return;

				if (!(doCaptureHeaders || doCaptureResponseContent))
				{
					if ((captureFileData == null) || !captureFileData.HasAnyCapturedData)
						return;
				}
				else
				{
					CheckCaptureFileDataIDictionary(dictionaryCaptureFileData, transactionStepIndex, test, ref captureFileData);

					List<TestWaterfallItem> listWaterfallItems = testWaterfall.ListWaterfallItems;
					int countWaterfallItems = listWaterfallItems.Count;

					for (int i = 0; i < countWaterfallItems; ++i)
					{
						SyntheticNodeWaterfallMetric? metric = listWaterfallItems[i].WaterfallMetric as SyntheticNodeWaterfallMetric;

						try
						{
							// The first waterfall item is the root document. A false return means
							// the capture file refused more text, and the remaining items are
							// skipped.
							if ((metric != null) && !ApplyCaptureResponse(doCaptureHeaders, doCaptureResponseContent, metric, captureFileData!, (i == 0), isResponseContentJsonEscaped, test))
								break;
						}
						catch (RegexMatchTimeoutException ex)
						{
							// A header-regex timeout skips only this item's remaining work, and
							// the loop moves on to the next item.
							if (log == null)
								continue;

							log.From().Error(ex, $"{nameof(CheckTextCaptureData)}: Regex match timeout after {ex.MatchTimeout.TotalMilliseconds}ms; " + $"while trying to match captured request header.");
						}
					}
				}
			}

			// Every path that reaches here has a capture file for this step, so the shared fields
			// are always set.
			captureFileData!.ActualRuntimeUtc = actualRuntimeUtc;
			captureFileData.CreateDateUtc = DateTime.UtcNow;
			captureFileData.DivisionId = test.DivisionId;
			captureFileData.IsInstantaneous = test.IsInstantaneousTest;
			// Instantaneous tests are keyed by their instantaneous id and have no report window
			// (MinValue).
			captureFileData.Id = (test.IsInstantaneousTest == false) ? test.TestId : test.InstantaneousId;
			captureFileData.MonitorTypeId = (byte)monitorType;
			captureFileData.ReportWindowUtc = (test.IsInstantaneousTest == false) ? test.ReportWindowTime : DateTime.MinValue;
			captureFileData.TransactionStepIndex = transactionStepIndex;

			if (log != null)
				log.Info("CAPTURE - {0}", captureFileData);
		}

		public static bool SaveSonicImageOptimizationCapture(byte[] imageData, PageSpeedImageType imageType, CaptureFileData captureFileData, ILogger log)
		{
			bool res = true;

			ImageCaptureData? imageCaptureData = null;
			MemoryStream? msImage = new MemoryStream(imageData);
			System.Drawing.Image image = System.Drawing.Image.FromStream(msImage);

			try
			{
				imageCaptureData = new ImageCaptureData();
				if (imageType == PageSpeedImageType.Png)
					imageCaptureData.FormatType = CaptureServerUtility.ImageFormatType.Png;

				// Dimensions are cast to ushort, so sizes above 65535 wrap. Only PNG sets a format
				// type, and other types keep the default.
				imageCaptureData.Width = (ushort)image.Width;
				imageCaptureData.Height = (ushort)image.Height;
				imageCaptureData.ImageData = imageData;

				captureFileData.ImageFinalCaptureData = imageCaptureData;
			}
			catch (Exception ex)
			{
				imageCaptureData = null;
				res = false;
				log.Exception(ex);
			}
			finally
			{
				// The stream is closed only after the image's size has been read. System.Drawing
				// needs the stream to stay open while the Image is in use.
				msImage.Close();
			}

			return res;
		}

		public static void UpdateCaptureDataAssociatedObjectSubIds(CaptureFileData captureFileData)
		{
			IList<TextCaptureData>? listTextData = captureFileData.ListTextCaptureData;
			int count = (listTextData != null) ? listTextData.Count : 0;
			SyntheticNodeWaterfallMetric? metric;
			TextCaptureData textData;

			for (int i = 0; i < count; ++i)
			{
				textData = listTextData![i];
				// Entries not tied to a waterfall metric keep their SubId. Entries tied to one
				// take the metric's current WaterfallIndex.
				metric = textData.AssociatedObject as SyntheticNodeWaterfallMetric;
				if (metric != null)
					textData.SubId = metric.WaterfallIndex;
			}
		}

		public static void UploadSingleCaptureDataFile(CaptureFileData captureFileData)
		{
			UploadCaptureFileJobPool? uploadPool = UploadCaptureFileJobPool.Instance;
			if (uploadPool != null)
			{
				uploadPool.Enqueue(captureFileData);
			}
		}

		public static void UploadCaptureData(IDictionary<byte, CaptureFileData> dictionaryCaptureFileData)
		{
			int count = (dictionaryCaptureFileData != null) ? dictionaryCaptureFileData.Count : 0;
			if (count == 0)
				return;

			UploadCaptureFileJobPool? uploadPool = UploadCaptureFileJobPool.Instance;
			CaptureFileData? captureFileData;
			ICollection<byte> keys = dictionaryCaptureFileData.Keys;

			if (uploadPool != null)
			{
				foreach (byte key in keys)
				{
					if (dictionaryCaptureFileData.TryGetValue(key, out captureFileData) && captureFileData.HasAnyCapturedData)
					{
						uploadPool.Enqueue(captureFileData);
					}
				}
			}

			// The dictionary is cleared even when there is no upload pool, so those captures are
			// then dropped. Only entries with captured data are queued.
			dictionaryCaptureFileData.Clear();
		}

		public static void CheckRunPageSpeed(SyntheticNodeTest test, AvailableMonitorType monitorType, TestWaterfall testWaterfall, SyntheticNodeSingleObjectTestResultsData resultsData, object document, ILogger log, LoggerOptions logOptions)
		{
			if (!test.DoRunPageSpeed)
				return;

			PageSpeedInput? sonicInput = GetPageSpeedSonicInput(testWaterfall, resultsData);
			if (sonicInput == null)
			{
				return;
			}
		}

		private static PageSpeedInput? GetPageSpeedSonicInput(TestWaterfall testWaterfall, SyntheticNodeSingleObjectTestResultsData resultsData)
		{
			// Page-speed input is built only for logable emulated results whose resources
			// populate.
			if (!(resultsData is SyntheticNodeEmulatedTestResultsData emuResultsData) || !emuResultsData.IsLogable)
				return null;

			PageSpeedInput sonicInput = new PageSpeedInput();
			if (!sonicInput.PopulateResources(testWaterfall))
				return null;

			if (resultsData is SyntheticNodeTestResultsData snData)
				sonicInput.DocumentCompleteTimeMSec = snData.DocumentCompleteTimeMSec;

			return sonicInput;
		}

		public static void ComposeDynamicMacros(SyntheticNodeWaterfallMetric? metric, WebSocketData? webSocketData, SyntheticTransactionStep? step, IList<SyntheticNodeWaterfallMetric>? listChildMetrics = null, JavascriptExecutor? execute = null)
		{
			ComposeDynamicMacros(metric, webSocketData, step, listChildMetrics, doItems: true, doHeadersAndPostData: true, doFirstItemLast: false, execute);
		}

		public static void ComposeDynamicMacros(SyntheticNodeWaterfallMetric? metric, WebSocketData? webSocketData, SyntheticTransactionStep? step, IList<SyntheticNodeWaterfallMetric>? listChildMetrics, bool doItems, bool doHeadersAndPostData = false, bool doFirstItemLast = false, JavascriptExecutor? execute = null)
		{
			if (step is null)
				return;

			if (doItems)
				ComposeDynamicMacros(metric, webSocketData, step, listChildMetrics, step.ListItems, doFirstItemLast, execute);

			if (doHeadersAndPostData)
			{
				ComposeDynamicMacros(metric, webSocketData, step, listChildMetrics, step.ListRequestHeaders, doFirstItemLast: false, execute);
				ComposeDynamicMacros(metric, webSocketData, step, listChildMetrics, step.ListRequestHeadersAll, doFirstItemLast: false, execute);

				// Cleared first, so empty post data never leaves the previous expansion's value
				// behind.
				step.NavigatePostDataExtracted = null;
				string? postData = step.NavigatePostData;
				if (!string.IsNullOrEmpty(postData))
				{
					var macroData = new MacroDataDynamic(metric, step.Transaction, listChildMetrics);
					step.NavigatePostDataExtracted = StringUtility.ComposeMacroData(postData, macroData.HandleMacro);
				}
			}
		}

		public static void ComposeDynamicMacros(SyntheticNodeWaterfallMetric? metric, WebSocketData? webSocketData, SyntheticTransactionStep? step, IList<SyntheticNodeWaterfallMetric>? listChildMetrics, IList<SyntheticTransactionStepItem>? listItems, bool doFirstItemLast, JavascriptExecutor? execute = null)
		{
			MacroDataDynamic? macroData = null;

			if (webSocketData != null)
				macroData = new MacroDataDynamic(webSocketData, step!.Transaction);
			else
				macroData = new MacroDataDynamic(metric, step!.Transaction, listChildMetrics);

			int countItems = (listItems != null) ? listItems.Count : 0;
			if (0 < countItems)
			{
				if (!doFirstItemLast)
				{
					for (int i = 0; i < countItems; ++i)
						ComposeDynamicMacros(macroData, listItems![i], execute);
				}
				else
				{
					if (1 < countItems)
					{
						for (int i = 1; i < countItems; ++i)
							ComposeDynamicMacros(macroData, listItems![i], execute: null);
					}

					// In this mode the first item is composed after all the others, and no
					// JavaScript executor is passed. AddJsVariable items are therefore skipped.
					ComposeDynamicMacros(macroData, listItems![0], execute: null);
				}
			}
		}

		public static void ComposeDynamicMacros(SyntheticNodeWaterfallMetric? metric, WebSocketData? WebSocketData, SyntheticTransactionStep? step, IList<SyntheticNodeWaterfallMetric>? listChildMetrics, SyntheticTransactionStepItem stepItem)
		{
			MacroDataDynamic? macroData = null;

			if (WebSocketData != null)
				macroData = new MacroDataDynamic(WebSocketData, step!.Transaction);
			else
				macroData = new MacroDataDynamic(metric, step!.Transaction, listChildMetrics);

			ComposeDynamicMacros(macroData, stepItem, null);
		}

		internal static void ComposeDynamicMacros(MacroDataDynamic? macroData, SyntheticTransactionStepItem? stepItem, JavascriptExecutor? execute = null)
		{
			// Navigate items, and items with no known verb of either kind, keep no extracted
			// parameters.
			if ((stepItem!.Verb == SyntheticTransactionVerb.Navigate) || ((stepItem.Verb == SyntheticTransactionVerb.Unknown) && (stepItem.VerbSelenium == SeleniumVerb.Unknown)))
				return;

			stepItem.ClearParametersExtracted();
			int countParams = stepItem.CountParametersPrepared;

			string result;

			if (0 < countParams)
			{
				result = StringUtility.ComposeMacroData(stepItem.FirstParameter, macroData!.HandleMacro);
				stepItem.AddParameterExtracted(result);

				if (1 < countParams)
				{
					result = StringUtility.ComposeMacroData(stepItem.SecondParameter, macroData.HandleMacro);
					stepItem.AddParameterExtracted(result);

					if (2 < countParams)
					{
						result = StringUtility.ComposeMacroData(stepItem.ThirdParameter, macroData.HandleMacro);
						stepItem.AddParameterExtracted(result);
					}
				}
			}

			bool useSearchPattern;
			if (stepItem.RegexSearchPattern != null)
			{
				useSearchPattern = SyntheticTransactionUtility.DoesSeleniumVerbSecondParameterUseSearchPattern(stepItem.VerbSelenium) || SyntheticTransactionUtility.DoesSyntheticTransactionVerbSecondParameterUseSearchPattern(stepItem.Verb);
				// Verbs whose second parameter is the search pattern are checked against it. All
				// other verbs use the first parameter.
				stepItem.CheckForSearchExpression(!useSearchPattern ? stepItem.FirstParameterExtracted : stepItem.SecondParameterExtracted);
			}

			switch (stepItem.Verb)
			{
				case SyntheticTransactionVerb.AddGlobalVariable:
					var metric = macroData!.Metric;
					var webSocketData = macroData.WebSocketData;
					if ((metric != null) || (webSocketData != null))
					{
						// The order is value first, then name. This is the reverse of
						// StoreInVariable. An empty value removes the global variable.
						string variableName = stepItem.SecondParameterExtracted;
						string variableValue = stepItem.FirstParameterExtracted;

						if (!string.IsNullOrEmpty(variableName))
						{
							if (!string.IsNullOrEmpty(variableValue))
								macroData.Transaction!.AddStoredGlobalVariable(variableName, variableValue);
							else
								macroData.Transaction!.RemoveStoredGlobalVariable(variableName);
						}
					}
					break;
				case SyntheticTransactionVerb.AddJsVariable:
					if (execute != null)
					{
						string variableName = stepItem.FirstParameterExtracted;
						string variableValue = stepItem.SecondParameterExtracted;

						if (!string.IsNullOrEmpty(variableName) && !string.IsNullOrEmpty(variableValue))
						{
							// The expression is wrapped in a function that returns it. Only a
							// non-null result with non-empty text is stored.
							if (execute("(function ScriptExec() { return " + variableValue + " })", out object value))
							{
								if (value != null)
								{
									string valueString = value.ToString();
									if (!string.IsNullOrEmpty(valueString))
									{
										macroData!.Transaction!.AddStoredVariable(variableName, valueString);
									}
								}
							}
						}
					}
					break;
				case SyntheticTransactionVerb.DetectChallenge:
					// The name is the second parameter and the value is the first.
					macroData!.Transaction!.AddStoredVariable(stepItem.SecondParameterExtracted, stepItem.FirstParameterExtracted);
					break;
				case SyntheticTransactionVerb.StoreInVariable:
					macroData!.Transaction!.AddStoredVariable(stepItem.FirstParameterExtracted, stepItem.SecondParameterExtracted);
					break;

				default:
					// Nothing to do
					break;
			}
		}

		public static bool CheckTransactionStepAssertVerifyHttpResponse(SyntheticTransactionStep? step, SyntheticNodeEmulatedTestResultsData emulatedData, SyntheticNodeWaterfallMetric? pageMetric)
		{
			bool res = true;

			if (pageMetric == null)
				pageMetric = emulatedData.PageMetric;

			// Assertions run against the final metric in the redirect chain.
			SyntheticNodeWaterfallMetric pageMetricFinal = pageMetric.GetFinalMetric();
			// Holds the final response headers, which the header-exists verbs search.
			string requestHeaders = pageMetricFinal.HttpResponseHeaders ?? string.Empty;
			// The status code as invariant text, for example "404", for the regex to match.
			string responseStatus = pageMetricFinal.ReturnCode.ToString(CultureInfo.InvariantCulture);
			string? value;
			SyntheticTransactionStepItem item;
			bool isAssert;
			bool containsCondition;
			bool isMatch;

			int countItems = step!.CountItems;
			int index, offset;

			// Stops at the first failed assert. Failed verifies are recorded, and the loop keeps
			// going.
			for (index = 0; index < countItems && res; ++index)
			{
				item = step[index];

				value = null;
				isAssert = false;
				isMatch = false;
				containsCondition = false;

				string verbName = item.Verb.ToString().ToLowerInvariant();

				switch (item.Verb)
				{
					case SyntheticTransactionVerb.Assert:
					case SyntheticTransactionVerb.AssertIfCheckpointFinished:
						isAssert = verbName.StartsWith("a");
						containsCondition = true;
						if (0 < item.CountParametersExtracted)
						{
							string condition = item.FirstParameterExtracted;
							// An Assert fails when its condition text equals "false", in any case.
							isMatch = string.Equals(condition, "false", StringComparison.OrdinalIgnoreCase);
						}
						break;

					case SyntheticTransactionVerb.AssertHttpResponseStatusCodeContains:
					case SyntheticTransactionVerb.VerifyHttpResponseStatusCodeContains:
					case SyntheticTransactionVerb.AssertHttpResponseStatusCodeNotContains:
					case SyntheticTransactionVerb.VerifyHttpResponseStatusCodeNotContains:
						isAssert = verbName.StartsWith("a");
						// Verbs with "not" in their name invert the expected outcome. A regex
						// match then counts as failure when it does not agree with
						// containsCondition.
						containsCondition = !verbName.Contains("not");
						value = responseStatus;
						break;

					case SyntheticTransactionVerb.AssertIfHttpResponseHeaderExists:
					case SyntheticTransactionVerb.VerifyHttpResponseHeaderExists:
					case SyntheticTransactionVerb.AssertIfHttpResponseHeaderNotExists:
					case SyntheticTransactionVerb.VerifyHttpResponseHeaderNotExists:
						isAssert = verbName.StartsWith("a");
						containsCondition = !verbName.Contains("not");
						string name = (0 < item.CountParametersExtracted) ? item.FirstParameterExtracted : item.FirstParameter;
						if (!string.IsNullOrEmpty(name))
						{
							value = HttpHeaderUtility.GetHeader(name, requestHeaders, false);
							if (string.IsNullOrEmpty(value))
							{
								// A missing header fails an "exists" check straight away, before
								// any regex runs.
								if (containsCondition)
									isMatch = true;
							}
							else
							{
								offset = value.IndexOf(':');
								if (0 < offset)
								{
									// "Name: value" leaves the trimmed value. A colon as the last
									// character leaves null, so the regex is skipped.
									if (offset < (value.Length - 1))
										value = value.Substring(offset + 1).Trim();
									else
										value = null;
								}
							}
						}
						break;
				}

				if (!isMatch)
				{
					// Items with no value or no search pattern pass.
					if (string.IsNullOrEmpty(value) || !item.HasRegexSearchPattern)
						continue;

					Match match = item.RegexSearchPattern!.Match(value);
					isMatch = !match.Success.Equals(containsCondition);

					if (!isMatch)
						continue;
				}
				else if (step.IgnoreErrors)
				{
					if (step.ShowErrorsButContinueScript && isAssert)
					{
						emulatedData.TransactionCommandFailure = item.ToString(SyntheticTransactionUtility.StandardizeTransaction).Trim();
						emulatedData.PageMetric.ErrorCode = ErrorCodeDictionary.CheckpointFailureErrorCode;
					}

					if (!isAssert)
						emulatedData.AddTransactionVerifyFailure(item.ToString(SyntheticTransactionUtility.StandardizeTransaction).Trim(), false);

					continue;
				}

				res = AddAssertOrVerifyFailure(emulatedData, item, isAssert);
			}

			return res;
		}

		/// <summary>
		/// An assert failure sets the command failure and the checkpoint error code, and returns
		/// false so the caller stops. A verify failure is only recorded, and true is returned.
		/// </summary>
		public static bool AddAssertOrVerifyFailure(SyntheticNodeEmulatedTestResultsData emulatedData, SyntheticTransactionStepItem item, bool isAssert)
		{
			bool res = true;

			if (isAssert)
			{
				emulatedData.TransactionCommandFailure = item.ToString(SyntheticTransactionUtility.StandardizeTransaction).Trim();
				emulatedData.PageMetric.ErrorCode = ErrorCodeDictionary.CheckpointFailureErrorCode;
				res = false;
			}
			else
			{
				emulatedData.AddTransactionVerifyFailure(item.ToString(SyntheticTransactionUtility.StandardizeTransaction).Trim(), false);
			}

			return res;
		}

		public static bool PrepareStreamingTest(ref string url, SyntheticNodeStreamingTestResultsData resultsData, bool allowDebug, bool isBrowserIE, bool isSkipDnsResolveForUrl, ref bool didResolveHost)
		{
			bool res = true;

			// The original URL is kept as the stream name before any rewriting below.
			resultsData.Streaming.Name = url;

			int offsetRemove = (url != null) ? url.IndexOf("://", StringComparison.Ordinal) : -1;
			// The "://" must appear after at least one character. Otherwise the URL is rejected as
			// invalid.
			if (0 < offsetRemove)
			{
				string protocolPrefix = url.Substring(0, offsetRemove + 3);
				bool isProtocolHttp = protocolPrefix.StartsWith("http", StringComparison.OrdinalIgnoreCase);

				int offsetPathBegin = url.IndexOf('/', offsetRemove + 3);
				string hostname = (0 < offsetPathBegin) ? url.Substring(offsetRemove + 3, offsetPathBegin - (offsetRemove + 3)) : url.Substring(offsetRemove + 3);
				string pathPrefix = (0 < offsetPathBegin) ? url.Substring(offsetPathBegin) : string.Empty;

				int portOffset = hostname.LastIndexOf(':');
				int port = 0;
				// The text after the last colon is a port only when it parses as an int. A port of
				// 0 is never written back.
				if ((0 < portOffset) && int.TryParse(hostname.Substring(portOffset + 1), out port))
				{
					hostname = hostname.Substring(0, portOffset);
				}

				if (!IPAddress.TryParse(hostname, out IPAddress? ip))
				{
					MivoRia.Common.Core.Utility.StopWatch resolveDnsWatch = new MivoRia.Common.Core.Utility.StopWatch(true);

					try
					{
						// Uses the first resolved address. A failed lookup sets HostNotFound, and
						// the lookup time is recorded either way.
						ip = Dns.GetHostEntry(hostname).AddressList[0];
						// Only ever set to true here. Resetting it is left to the caller.
						didResolveHost = true;
					}
					catch (Exception)
					{
						resultsData.Streaming.ErrorCode = AvailableStreamingErrorCode.HostNotFound;
					}

					resultsData.Streaming.DnsTimeMSec = SyntheticNodeWaterfallMetric.GetTimingMSec(resolveDnsWatch.Stop());
					if (ip != null)
					{
						resultsData.Streaming.Address = ip;

						if (!isProtocolHttp && !isSkipDnsResolveForUrl)
						{
							url = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}", protocolPrefix, ip, ((0 < port) ? string.Format(CultureInfo.InvariantCulture, ":{0}", port) : string.Empty), pathPrefix);
						}
					}
					else
					{
						res = false;
					}
				}
				else
				{
					resultsData.Streaming.Address = ip;
				}

				if (isBrowserIE)
				{
					// Wraps the stream URL for the local player page. The file is empty, debug is
					// 1 or 0, and playback runs from 0 to DefaultStreamingStopPositionSec seconds.
					url = string.Format(CultureInfo.InvariantCulture, UrlLocalWebServerStreamingFormat, url, null, allowDebug ? 1 : 0, 0, DefaultStreamingStopPositionSec);
				}
			}
			else
			{
				res = false;
				resultsData.Streaming.ErrorCode = AvailableStreamingErrorCode.InvalidRequestUrl;
			}

			return res;
		}

		private static bool ApplyCaptureResponse(bool captureHeaders, bool captureContent, SyntheticNodeWaterfallMetric metric, CaptureFileData captureFileData, bool isRoot, bool isResponseContentJsonEscaped = false, SyntheticNodeTest? test = null)
		{
			bool res = true;

			TextCaptureData textCaptureData = new TextCaptureData();
			textCaptureData.SubId = metric.WaterfallIndex;
			textCaptureData.AssociatedObject = metric;

			if (captureHeaders)
			{
				// Request headers, post data and certificate data are scrubbed of the test's
				// credentials before they are stored.
				textCaptureData.RequestHeaders = GetScrubbedRequestHeaders(metric.HttpRequestHeaders, test!);

				if (metric.PostData != null)
				{
					string? postData;
					try
					{
						postData = Encoding.UTF8.GetString(metric.PostData);
					}
					catch (Exception)
					{
						postData = StringUtility.ConvertByteArrayToHexString(metric.PostData);
					}

					if (postData != null)
					{
						postData = GetScrubbedData(postData, test!);
						// Post data is appended after a blank line, as in an HTTP message.
						textCaptureData.RequestHeaders = string.Format(CultureInfo.InvariantCulture, "{0}\r\n\r\n{1}", textCaptureData.RequestHeaders, postData);
					}
				}

				textCaptureData.ResponseHeaders = metric.HttpResponseHeaders;
				textCaptureData.SslCertificateData = GetScrubbedData(metric.SslCertificateData, test!);
				metric.HasCapturedHeaders = !(string.IsNullOrEmpty(textCaptureData.RequestHeaders) && string.IsNullOrEmpty(textCaptureData.ResponseHeaders)) || !string.IsNullOrEmpty(textCaptureData.SslCertificateData);
			}

			if (captureContent)
			{
				if (!isRoot)
					textCaptureData.ResponseContent = metric.HttpResponseContent;
				else
					textCaptureData.ResponseContentRoot = metric.HttpResponseContent;

				metric.HasCapturedResponseContent = !string.IsNullOrEmpty(textCaptureData.ResponseContent);
				if (metric.HasCapturedResponseContent)
					textCaptureData.IsResponseContentJsonEscaped = isResponseContentJsonEscaped;
			}

			if (0 < textCaptureData.TotalLength)
				res = captureFileData.AddTextData(textCaptureData);

			if (res)
			{
				SyntheticNodeWaterfallMetric? metricRedirect = metric.MetricRedirect;
				if (metricRedirect != null)
					res = ApplyCaptureResponse(captureHeaders, captureContent, metricRedirect, captureFileData, isRoot, isResponseContentJsonEscaped, test);
			}

			return res;
		}

		private static string GetScrubbedRequestHeaders(string httpRequestHeaders, SyntheticNodeTest test)
		{
			if (string.IsNullOrEmpty(httpRequestHeaders))
				return httpRequestHeaders;

			IList<string> sensitiveValues = GetDistinctSensitiveValuesList(test);
			// Splitting on '\n' leaves any '\r' on each line. The request-line regex allows a
			// trailing '\r', and the join restores the original line breaks.
			string[] lines = httpRequestHeaders.Split('\n');

			for (int i = 0; i < lines.Length; ++i)
			{
				string line = lines[i];
				Match match = HttpRequestLineRegex.Match(line);
				// Only the first line shaped like "METHOD target HTTP/x" gets request-target
				// handling. The method and protocol are kept, and every other line is treated as
				// "Name: value".
				if (match.Success)
				{
					Group target = match.Groups["target"];
					string scrubbedTarget = GetScrubbedRequestTarget(match.Groups["method"].Value, target.Value, sensitiveValues);
					lines[i] = line.Substring(0, target.Index) + scrubbedTarget + line.Substring(target.Index + target.Length);
				}
				else
				{
					lines[i] = GetScrubbedRequestHeaderValues(line, sensitiveValues);
				}
			}

			return string.Join("\n", lines);
		}

		/// <summary>
		/// Masks sensitive values in an HTTP request-target, in its userinfo and in its path and query.
		/// </summary>
		private static string GetScrubbedRequestTarget(string method, string requestTarget, IList<string> sensitiveValues)
		{
			char[] targetSeparators = { '/', '?', '#' };

			// The asterisk form of a request-target has no userinfo, path or query to mask.
			if (requestTarget.Equals("*"))
				return requestTarget;

			int offset = -1;
			// A CONNECT target is authority-form ("host:port") with no scheme, so the authority
			// starts at offset 0.
			if (method.Equals("CONNECT", StringComparison.OrdinalIgnoreCase))
			{
				offset = 0;
			}
			else
			{
				int index = requestTarget.IndexOf("://", StringComparison.Ordinal);
				if ((index > 0) && Uri.CheckSchemeName(requestTarget.Substring(0, index)))
					offset = index + "://".Length;
			}

			// A target with no scheme (origin-form such as "/a?b=c") is scrubbed as a whole.
			if (offset < 0)
				return ScrubData(requestTarget, sensitiveValues);

			int authorityEndIndex = requestTarget.IndexOfAny(targetSeparators, offset);
			if (authorityEndIndex < 0)
				authorityEndIndex = requestTarget.Length;

			int userInfoEndIndex = offset;
			if (authorityEndIndex > offset)
			{
				// Searches backward over the authority only, so the last '@' before the first '/',
				// '?' or '#' ends the userinfo. An '@' in the path or query is never taken for a
				// userinfo separator.
				int index = requestTarget.LastIndexOf("@", authorityEndIndex - 1, authorityEndIndex - offset);
				if (index >= offset)
					userInfoEndIndex = index + 1;
			}

			StringBuilder sb = new StringBuilder(requestTarget.Length);
			sb.Append(requestTarget, 0, offset);

			if (userInfoEndIndex > offset)
			{
				string userInfo = requestTarget.Substring(offset, userInfoEndIndex - offset - 1);
				sb.Append(ScrubData(userInfo, sensitiveValues));
				sb.Append("@");
			}

			sb.Append(requestTarget, userInfoEndIndex, authorityEndIndex - userInfoEndIndex);

			if (authorityEndIndex < requestTarget.Length)
			{
				string pathAndQuery = requestTarget.Substring(authorityEndIndex);
				sb.Append(ScrubData(pathAndQuery, sensitiveValues));
			}

			return sb.ToString();
		}

		private static string GetScrubbedRequestHeaderValues(string line, IList<string> sensitiveValues)
		{
			int separatorIndex = line.IndexOf(':');
			// HTTP/2 pseudo-headers start with ':' (":authority: host"). That leading colon
			// belongs to the name, so the separator is the next colon.
			if (separatorIndex == 0)
				separatorIndex = line.IndexOf(':', 1);

			if (separatorIndex < 0)
				return line;

			// Header field names are case-insensitive.
			string headerName = line.Substring(0, separatorIndex);
			// Protected header lines are copied unmasked, whatever their value holds.
			if (ProtectedRequestHeaderNames.Contains(headerName))
				return line;

			int valueIndex = separatorIndex + 1;
			string headerValue = line.Substring(valueIndex);
			headerValue = ScrubData(headerValue, sensitiveValues);

			// The value keeps its leading whitespace and is masked as is. Only the name and the
			// colon are copied untouched.
			return line.Substring(0, valueIndex) + headerValue;
		}

		private static string AdditionalScrub(string haystack, string needle)
		{
			// Check against the URL encoded forms, i.e. %40, %25, etc.
			bool successfulScrub = false;
			// Tries the percent-encoded form first, for example "p@ss" becomes "p%40ss". Only if
			// that is not found does it fall back to a regex covering every mix of encoded and
			// plain characters.
			string encodedSensitiveValue = Uri.EscapeDataString(needle);
			haystack = StringUtility.Replace(haystack, encodedSensitiveValue, MaskedData, out successfulScrub);

			if (!successfulScrub)
			{
				Regex regex = RegexUtility.RegexForEveryEncodeCombination(needle);
				Match matchEncoded = regex.Match(haystack);
				if (matchEncoded.Success)
				{
					// Only the text of the first regex match is passed to Replace, so only that
					// one spelling of the encoded value is masked.
					string strEncoded = matchEncoded.Groups[0].ToString();
					haystack = StringUtility.Replace(haystack, strEncoded, MaskedData, out successfulScrub);
				}
			}

			return haystack;
		}

		private static string GetScrubbedData(string plainDataText, SyntheticNodeTest test)
		{
			if (string.IsNullOrEmpty(plainDataText))
				return plainDataText;

			return ScrubData(plainDataText, GetDistinctSensitiveValuesList(test));
		}

		private static IList<string> GetDistinctSensitiveValuesList(SyntheticNodeTest test)
		{
			IList<string> rawList = new List<string>
			{
				test.AuthenticationUserName,
				test.AuthenticationPasswordInternal
			};

			if (test.DictionaryAuthentication != null)
			{
				foreach (var kvp in test.DictionaryAuthentication)
				{
					FeederAuthentication fa = kvp.Value;
					if (fa != null)
					{
						rawList.Add(fa.AuthenticationPasswordInternal);
						rawList.Add(fa.AuthenticationUsernameInternal);
					}
				}
			}

			if (test.DictionaryAuthenticationTokens != null)
			{
				foreach (var kvp in test.DictionaryAuthenticationTokens)
				{
					FeederAuthentication fa = kvp.Value;
					if (fa != null)
					{
						rawList.Add(fa.AuthenticationPasswordInternal);
						rawList.Add(fa.AuthenticationUsernameInternal);
					}
				}
			}

			// Blank values and values shorter than 3 characters are dropped, so very short
			// credentials are never masked. The rest is ordered longest first, so a credential
			// that contains a shorter one is masked whole before the shorter one can split it. For
			// example, with "secret99" and "secret", "secret99" becomes "******" instead of
			// "******99". Distinct keeps the first occurrence, so that order holds.
			IList<string> listReturn = rawList.Where(value => (!String.IsNullOrEmpty(value) && (3 <= value.Length))).OrderByDescending(value => value.Length).Distinct(StringComparer.Ordinal).ToList();
			return listReturn;
		}

		private static string ScrubData(string data, IList<string> credentialList)
		{
			bool successfulScrub = false;

			if (credentialList == null || credentialList.Count == 0)
				return data;

			foreach (var sensitiveData in credentialList)
			{
				// The replace reports through successfulScrub whether it matched. The encoded
				// forms are only tried when it reports no match.
				data = StringUtility.Replace(data, sensitiveData, MaskedData, out successfulScrub);

				if (!successfulScrub)
				{
					data = AdditionalScrub(data, sensitiveData);
				}
			}

			return data;
		}

		#region DynamicMacros

		private const string MacroBase64 = "base64";
		private const string MacroExtract = "extract";
		private const string MacroExtractChild = "extractchild";
		private const string MacroExtractJsonPrefix = "json";
		private const string MacroExtractRegexMultiline = "multiline";
		private const string MacroExtractReverseSuffix = "-reverse";
		private const string MacroExtractSourceResponseContent = "resp-content";
		private const string MacroExtractSourceResponseContentBinary = "resp-content-binary";
		private const string MacroExtractSourceResponseHeader = "resp-header";
		private const string MacroExtractSourceRequestHeader = "req-header";
		private const string MacroExtractSourceUrl = "url";
		private const string MacroExtractVariable = "extractvariable";
		private const string MacroHash = "hash";
		private const string MacroHex = "hex";
		private const string MacroIf = "if";
		private const string MacroSwitch = "switch";
		private const string MacroTimeDiff = "timediff";
		private const string MacroUrlDecode = "urldecode";
		private const string MacroUrlEncode = "urlencode";
		private const string MacroVar = "var";
		private const string MacroEncrypt = "encrypt";
		private const string MacroDecrypt = "decrypt";

		/// <summary>
		/// Holds the data one macro expansion reads from: either a waterfall metric with optional
		/// child metrics, or WebSocket data, plus the transaction for stored variables.
		/// _isHashified carries state from one macro to the next, so an instance is not meant to be
		/// shared across unrelated expansions.
		/// </summary>
		internal class MacroDataDynamic
		{
			private static readonly Dictionary<string, string> ExtractRegexMultilineNormalizeCharactersDict = new Dictionary<string, string>()
				{
					{ "\t", @"\t" },
					{ "\n", @"\n" },
					{ "\r", @"\r" }
				};

			private static readonly Regex RegexSubMacroParameter = new Regex(@"^(\w+)(\s*\(\s*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

			private bool _isHashified;
			private IList<SyntheticNodeWaterfallMetric>? _listChildMetrics;
			private SyntheticNodeWaterfallMetric? _metric;
			private WebSocketData? _webSocketData;
			private SyntheticTransaction? _transaction;

			public SyntheticNodeWaterfallMetric? Metric
			{
				get { return _metric; }
			}

			public SyntheticTransaction? Transaction
			{
				get { return _transaction; }
			}

			public WebSocketData? WebSocketData
			{
				get { return _webSocketData; }
			}

			internal MacroDataDynamic(SyntheticNodeWaterfallMetric? metric, SyntheticTransaction? transaction, IList<SyntheticNodeWaterfallMetric>? listChildMetrics = null)
			{
				_metric = metric;
				_transaction = transaction;

				// An empty child list is stored as null. HandleMacroExtractChild relies on that to
				// skip its search.
				if ((listChildMetrics != null) && (0 < listChildMetrics.Count))
					_listChildMetrics = listChildMetrics;
			}

			internal MacroDataDynamic(WebSocketData? webSocketData, SyntheticTransaction? transaction)
            {
				_webSocketData = webSocketData;
				_transaction = transaction;
			}

			private static string? GetFirstMatchData(Regex regexPattern, IList<string?>? listData)
			{
				int Count = (listData != null) ? listData.Count : 0;
				string data;
				string? result = null;

				for (int i = 0; i < Count; i++)
				{
					data = listData![i]!;
					string dataToMatch = GetStringDataToMatch(regexPattern, data);

					if (dataToMatch != null)
					{
						result = dataToMatch;
						break;
					}
				}
				return result;
			}

			private static string? GetStringDataToMatch(Regex regexPattern, string data)
			{
				string? result = null;

				Match regexMatch = regexPattern.Match(data);
				if (regexMatch.Success)
				{
					// When the pattern has a capture group, group 1 is returned. Otherwise the
					// whole match is returned.
					if (regexMatch.Groups.Count > 1)
						result = regexMatch.Groups[1].ToString();
					else
						result = regexMatch.Groups[0].ToString();
				}

				return result;
			}

			private static string? GetJsonDataToMatch(string jsonPath, string data)
			{
				string? result = null;
				try
				{
					IEnumerable<JToken?>? tokens = JsonUtility.JsonPathQuery(data, jsonPath);

					if (tokens != null)
					{
						// Only the first token of the JSON path result is used. Parse or query
						// errors are logged and give null.
						JToken t = tokens.FirstOrDefault();
						if (t != null)
							result = t.ToString();
					}
				}
				catch (Exception ex)
				{
					ILogger? log = TemporaryManualContainerSingleton.Instance.Log;
					if (log != null)
						log.Exception(ex);
				}

				return result;
			}

			private static string? ConvertByteArrayToFormatString(byte[] data, string format, int length, int startIndex = 0)
			{
				string result = null;
				if (length > 0)
				{
					byte[] postSubData;

					// A length at or past the end takes the whole array. Formats other than hex,
					// base64 or binary give null.
					if (length >= data.Length)
					{
						postSubData = data;
					}
					else
					{
						postSubData = new byte[length];
						Array.Copy(data, startIndex, postSubData, 0, length);
					}

					switch (format.ToLower())
					{
						case MacroHex:
							result = StringUtility.ConvertByteArrayToHexString(postSubData);
							break;
						case MacroBase64:
							result = Convert.ToBase64String(postSubData);
							break;
						case "binary":
							result = StringUtility.ConvertBinaryToBinaryString(postSubData);
							break;
					}
				}
				return result;
			}

			private Tuple<IList<string?>?, string?> GetDataToParse(string sourceType, SyntheticNodeWaterfallMetric? metric, WebSocketData? webSocketData, string? format = null, int length = Int32.MinValue)
			{
				if ((metric == null) && (webSocketData == null))
					return null;

				bool isWebSocket = (webSocketData != null);
				IList<string?>? listData = null;
				string? data = null;

				sourceType = (sourceType != null) ? sourceType.ToLowerInvariant() : string.Empty;

				// Source types match by prefix after lowercasing, so "resp-header-reverse" reads
				// response headers. A binary source is only used when a format is given. Anything
				// unmatched reads the response content.
				if (sourceType.IndexOf(MacroExtractSourceResponseHeader) == 0)
				{
					data = isWebSocket ? webSocketData!.ResponseHeaders : metric!.HttpResponseHeaders;
				}
				else if (sourceType.IndexOf(MacroExtractSourceRequestHeader) == 0)
				{
					data = isWebSocket ? webSocketData!.RequestHeaders : metric!.HttpRequestHeaders;
				}
				else if (sourceType.IndexOf(MacroExtractSourceUrl) == 0)
				{
					data = isWebSocket ? webSocketData!.Name : metric!.NameFull;
				}
				else if ((sourceType.IndexOf(MacroExtractSourceResponseContentBinary) == 0) && (format != null))
				{
					// WebSocket data has no binary body, so this source yields null there.
					data = isWebSocket ? null : ConvertByteArrayToFormatString(metric!.HttpResponseContentBinary, format, length);
				}
				else
				{
					data = isWebSocket ? webSocketData!.GetTransferContentData(WebSocketDataItem.TransferType.Receive) : metric!.HttpResponseContent;
				}

				if (data != null)
					data = data.Trim();

				if (!string.IsNullOrEmpty(data))
				{
					// Item1 holds the lines, each trimmed, and Item1 is null when there is no
					// data. Item2 holds the whole trimmed text.
					string[] arrResult = data.Split('\n');
					int count = arrResult.Length;
					string result;

					if (0 < count)
					{
						listData = new List<string?>(count);

						for (int i = 0; i < count; ++i)
						{
							result = arrResult[i].Trim();
							listData.Add(arrResult[i].Trim());
						}
					}
				}

				return Tuple.Create(listData, data);
			}

			private string? GetJsonDataToParse(string sourceType, SyntheticNodeWaterfallMetric? metric, WebSocketData? webSocketData)
			{
				string? data = null;

				if ((metric == null) && (webSocketData == null))
					return data;

				bool isWebSocket = (webSocketData != null);

				sourceType = (sourceType != null) ? sourceType.ToLowerInvariant() : string.Empty;

				if (sourceType.IndexOf(MacroExtractSourceResponseHeader) == 0)
				{
					data = isWebSocket ? webSocketData!.ResponseHeaders : metric!.HttpResponseHeaders;
				}
				else if (sourceType.IndexOf(MacroExtractSourceRequestHeader) == 0)
				{
					data = isWebSocket ? webSocketData!.RequestHeaders : metric!.HttpRequestHeaders;
				}
				else if (sourceType.IndexOf(MacroExtractSourceUrl) == 0)
				{
					data = isWebSocket ? webSocketData!.Name : metric!.NameFull;
				}
				else
				{
					data = isWebSocket ? webSocketData!.GetTransferContentData(WebSocketDataItem.TransferType.Receive) : metric!.HttpResponseContent;
				}

				return data;
			}

			internal bool HandleMacro(string? keyword, string[]? parameters, out string? result)
			{
				bool handled = false;

				// Keywords are case-insensitive. An unknown keyword is reported as not handled,
				// with a null result.
				keyword = (keyword ?? string.Empty).ToLowerInvariant();

				switch (keyword)
				{
					case MacroBase64:
						handled = HandleMacroBase64(parameters, out result);
						break;
					case MacroExtract:
						handled = HandleMacroExtract(parameters, out result);
						break;
					case MacroExtractChild:
						handled = HandleMacroExtractChild(parameters, out result);
						break;
					case MacroExtractVariable:
					case MacroVar:
						handled = HandleMacroExtractVariable(parameters, out result);
						break;
					case MacroHash:
						handled = HandleMacroHash(parameters, out result);
						break;
					case MacroHex:
						handled = HandleMacroHex(parameters, out result);
						break;
					case MacroIf:
						// "if" and "switch" are handled only when they produce a value, and they
						// use this same handler for nested macros.
						result = LogicNode.HandleMacroUsingIf(parameters, HandleMacro, false, false);
						handled = result != null;
						break;
					case MacroSwitch:
						result = LogicNode.HandleMacroUsingSwitch(parameters, HandleMacro, false, false);
						handled = result != null;
						break;
					case MacroTimeDiff:
						handled = HandleMacroTimeDiff(parameters, out result);
						break;
					case MacroUrlDecode:
						handled = HandleMacroUrlEncodeDecode(parameters, false, out result);
						break;
					case MacroUrlEncode:
						handled = HandleMacroUrlEncodeDecode(parameters, true, out result);
						break;
					case MacroEncrypt:
						handled = HandlMacroEncryptDecrypt(parameters, true, out result);
						break;
					case MacroDecrypt:
						handled = HandlMacroEncryptDecrypt(parameters, false, out result);
						break;

					default:
						result = null;
						break;
				}

				return handled;
			}

			private string? ComposeMacroParameter(string? parameter)
			{
				// Parameters can themselves hold macros, which are expanded here before use.
				return StringUtility.ComposeMacroData(parameter!, HandleMacro);
			}

			private byte[]? GetFirstParameterBytes(string[]? parameters)
			{
				byte[]? result = null;
				// Composing the parameter can run a nested hash macro. That is what sets
				// _isHashified before it is checked below.
				string? hashInput = ComposeMacroParameter(parameters![0]);

				if (!string.IsNullOrEmpty(hashInput))
				{
					// A hash macro leaves its digest as base64 and sets _isHashified. The next
					// base64 or hex macro turns that text back into the raw digest bytes, then
					// clears the flag. So hex(hash(sha256, x)) gives the hex of the digest rather
					// than the hex of its base64 text. Input that is not valid base64 falls back
					// to UTF-8 bytes.
					if (_isHashified)
					{
						_isHashified = false;
						try
						{
							result = Convert.FromBase64String(hashInput);
						}
						catch (Exception)
						{
							result = Encoding.UTF8.GetBytes(hashInput);
						}
					}
					else
					{
						result = Encoding.UTF8.GetBytes(hashInput);
					}
				}

				return result;
			}

			private bool HandleMacroExtract(string[]? parameters, out string? result)
			{
				int countParameters = (parameters != null) ? parameters.Length : 0;
				result = null;

				if (countParameters < 2)
					return false;

				// Without a metric or WebSocket source, the macro counts as handled and resolves
				// to null.
				if ((_metric == null) && (_webSocketData == null))
					return true;

				string? sourceType = ComposeMacroParameter(parameters![0]);
				string sourceTypeLower = sourceType!.ToLowerInvariant();
				bool isBase64 = sourceTypeLower.Equals(MacroExtractSourceResponseContentBinary);
				string? json = null;
				MivoRia.Common.Shared.SafeRegex.Regex? regexPattern = null;
				bool isMultiline = false;
				int length = int.MinValue;
				string? format = null;

				if (!isBase64)
				{
					string pattern = ComposeMacroParameter(StringUtility.UnescapeViaBackslash(parameters![1], '\"', '\''))!;
					var pieces = pattern.Split(':');
					// "json:$.a.b" selects a JSON path, taken as everything after the first colon.
					// A pattern with no colon, or a different prefix, must parse as a regular
					// expression, or the macro is not handled.
					if ((pieces.Length != 1) && string.Equals(pieces[0], MacroExtractJsonPrefix, StringComparison.InvariantCultureIgnoreCase))
						json = pattern.Substring(pattern.IndexOf(':') + 1);
					else if (!SeleniumUtility.GetRegularExpressionFromPattern(pattern, out regexPattern))
						return false;
				}
				else
				{
					string[] attrParams = ComposeMacroParameter(StringUtility.UnescapeViaBackslash(parameters![1], '\"', '\''))!.Split(':');

					if (attrParams.Length < 2)
					{
						return false;
					}

					// For binary content the second parameter is "name:N", where N is the byte
					// count. For example "len:16" takes the first 16 bytes. An unparsable count
					// leaves the macro unhandled.
					bool octetLength = Int32.TryParse(attrParams[1], out length);

					if (!octetLength)
					{
						return false;
					}

					// The output format comes from the third parameter and defaults to hex. It is
					// lowercased before use.
					format = ((parameters!.Length == 2) ? MacroHex : parameters[2].ToLower());
				}

				// A third parameter of "multiline" is a flag, not a sub-macro chain. The flag
				// matches exactly, case-sensitively, in the third or fourth position.
				string subMacros = ((countParameters >= 3) && !isBase64 && parameters![2] != MacroExtractRegexMultiline) ? StringUtility.UnescapeViaBackslash(parameters[2], '\"', '\'') : null;

				isMultiline = (countParameters == 3 && parameters![2] == MacroExtractRegexMultiline)
					|| (countParameters == 4 && parameters![3] == MacroExtractRegexMultiline) ? true : false;

				// A "-reverse" source starts at the final redirect and walks back through
				// MetricParent. Otherwise it starts at the initial request and follows
				// MetricRedirect. The loop stops at the first non-empty result or at the end of
				// the chain.
				bool isReverse = sourceType!.Contains(MacroExtractReverseSuffix);

				SyntheticNodeWaterfallMetric? currentMetric = null;
				WebSocketData? currentWebSocketData = null;

				if (_webSocketData != null)
					currentWebSocketData = isReverse ? _webSocketData.FinalRedirection : _webSocketData.FirstRedirection;
				else
					currentMetric = isReverse ? _metric!.GetFinalMetric() : _metric!.GetInitialMetric();

				while (true)
				{
					if (isBase64 && length != Int32.MinValue)
					{
						IList<string?>? base64Output = GetDataToParse(sourceType!, currentMetric, currentWebSocketData, format, length).Item1;

						result = base64Output?[0];
					}
					else if (!isBase64 && regexPattern != null)
					{
						if (isMultiline)
						{
							string? responseData = null;
							// For any multiline source other than these three exact names, a
							// stored transaction variable with that name is tried first. The
							// request or response data is only used when that variable is empty.
							if (!sourceTypeLower.Equals(MacroExtractSourceResponseContent) && !sourceTypeLower.Equals(MacroExtractSourceResponseHeader) && !sourceTypeLower.Equals(MacroExtractSourceRequestHeader))
								responseData = _transaction!.GetStoredVariable(sourceType!);

							if (string.IsNullOrEmpty(responseData))
								responseData = GetDataToParse(sourceTypeLower, currentMetric, currentWebSocketData, format, length).Item2;

							// In multiline mode the whole text is matched at once. In the other
							// mode it is matched line by line, and the first matching line wins.
							result = (responseData != null) ? GetStringDataToMatch(regexPattern, responseData) : null;

							if (result != null)
							{
								// Turns control characters in the match into two-character escape
								// text, so a captured "a<LF>b" becomes "a\nb".
								foreach (KeyValuePair<string, string> kvp in ExtractRegexMultilineNormalizeCharactersDict)
								{
									if (result.Contains(kvp.Key))
										result = result.Replace(kvp.Key, kvp.Value);
								}
							}
						}
						else
						{
							IList<string?>? regOutput = GetDataToParse(sourceType!, currentMetric, currentWebSocketData, format, length).Item1;
							result = GetFirstMatchData(regexPattern, regOutput);
						}
					}
					else if (!isBase64 && (json != null))
					{
						string jsonData = GetJsonDataToParse(sourceType!, currentMetric, currentWebSocketData);
						result = GetJsonDataToMatch(json, jsonData);
					}

					if (!string.IsNullOrEmpty(result))
						break;

					if (_webSocketData != null)
					{
						currentWebSocketData = isReverse ? currentWebSocketData!.PreviousRedirection : currentWebSocketData!.Redirection;

						if (currentWebSocketData == null)
							break;
					}
					else
					{
						currentMetric = isReverse ? currentMetric!.MetricParent : currentMetric!.MetricRedirect;

						if (currentMetric == null)
							break;
					}
				}

				// Sub-macros run on the extracted value, even when nothing was found (null becomes
				// ""). The chain's result is then JSON-unquoted.
				if (!string.IsNullOrEmpty(subMacros))
				{
					HandleSubMacrosData(subMacros, ref result);
					result = JsonObject.ConvertStringFromJson(result, JsonObject.StringType.QuotedOnly);
				}

				return true;
			}

			private bool HandleMacroExtractChild(string[]? parameters, out string? result)
			{
				int countParameters = (parameters != null) ? parameters.Length : 0;
				result = null;

				if (countParameters < 2)
					return false;

				// The constructor keeps the list only when it is non-empty, so an empty child list
				// resolves to a handled null result here.
				if (_listChildMetrics == null)
					return true;

				MivoRia.Common.Shared.SafeRegex.Regex? ternaryFalsePattern = null;
				string? sourceType = ComposeMacroParameter(parameters![0]);
				string escapedPattern = ComposeMacroParameter(StringUtility.UnescapeViaBackslash(parameters[1], '\"', '\''))!;
				// Parameter layout: 0 source, 1 pattern, 2 sub-macros, 3 ternary condition source,
				// 4 false-branch pattern, 5 false-branch sub-macros.
				string escapedTernaryFalsePattern = (countParameters >= 5 ? ComposeMacroParameter(StringUtility.UnescapeViaBackslash(parameters[4], '\"', '\''))! : null);

				if (!SeleniumUtility.GetRegularExpressionFromPattern(escapedPattern, out var regexPattern))
					return false;

				if ((escapedTernaryFalsePattern != null) && !SeleniumUtility.GetRegularExpressionFromPattern(escapedTernaryFalsePattern, out ternaryFalsePattern))
					return false;

				string subMacros = ((countParameters >= 3) ? StringUtility.UnescapeViaBackslash(parameters[2], '\"', '\'') : null);
				string ternaryCondition = (countParameters >= 4) ? ComposeMacroParameter(parameters[3]) : null;
				string ternaryFalseSubMacros = (countParameters >= 6) ? StringUtility.UnescapeViaBackslash(parameters[5], '\"', '\'') : null;

				bool isReverse = sourceType!.Contains(MacroExtractReverseSuffix);
				string resultData;
				int Count = _listChildMetrics!.Count;

				SyntheticNodeWaterfallMetric? childMetric;

				for (int i = 0; i < Count; ++i)
				{
					childMetric = _listChildMetrics[i]!;
					childMetric = isReverse ? childMetric.GetFinalMetric() : childMetric.GetInitialMetric();

					while (true)
					{
						IList<string?>? outputData = GetDataToParse(sourceType!, childMetric, null).Item1;

						resultData = GetFirstMatchData(regexPattern, outputData)!;

						if (!string.IsNullOrEmpty(resultData))
						{
							if (!string.IsNullOrEmpty(subMacros))
							{
								HandleSubMacrosData(subMacros, ref resultData);
								result = JsonObject.ConvertStringFromJson(resultData, JsonObject.StringType.QuotedOnly);

								if (!string.IsNullOrEmpty(ternaryCondition))
								{
									// The ternary only applies when the sub-macro result is
									// "true", compared case-insensitively, which matches the
									// "True" the comparison functions produce. The condition
									// source is then read from the same child metric. The result
									// is the first match of the false-branch pattern, or the first
									// line if there is no pattern.
									if (string.Equals(result, "true", StringComparison.OrdinalIgnoreCase))
									{
										result = null;
										outputData = GetDataToParse(ternaryCondition, childMetric, null).Item1;

										if (outputData != null)
										{
											if (ternaryFalsePattern != null)
											{
												result = GetFirstMatchData(ternaryFalsePattern, outputData);
												if ((result != null) && (ternaryFalseSubMacros != null))
												{
													HandleSubMacrosData(ternaryFalseSubMacros, ref result);
													result = JsonObject.ConvertStringFromJson(result, JsonObject.StringType.QuotedOnly);
												}
											}
											else
												result = outputData[0]!;
										}
									}
									else
									{
										// Any other sub-macro result rejects this match, and the
										// search moves on to the next redirect or child.
										result = null;
									}
								}
							}
							else
							{
								result = resultData;
							}

							if (result != null)
								break;
						}

						childMetric = isReverse ? childMetric.MetricParent : childMetric.MetricRedirect;

						if (childMetric == null)
							break;
					}

					if (result != null)
						break;
				}

				return true;
			}

			private bool HandleMacroExtractVariable(string?[]? parameters, out string? result)
			{
				int countParameters = ((_transaction != null) && (parameters != null)) ? parameters.Length : 0;
				result = null;

				if (countParameters < 1)
					return false;

				string? variableName = ComposeMacroParameter(parameters![0]);
				string? subMacros = null;

				if (countParameters >= 2)
				{
					// Parameters 2 to 4 are rejoined with commas into one sub-macro chain before
					// unescaping.
					subMacros = parameters[1];
					if (countParameters >= 3)
					{
						subMacros += $",{parameters[2]}";
						if (countParameters >= 4)
							subMacros += $",{parameters[3]}";
					}

					subMacros = StringUtility.UnescapeViaBackslash(subMacros, '\"', '\'');
				}

				result = _transaction!.GetStoredVariable(variableName);
				// The stored value is JSON-unquoted first and then backslash-unescaped, before any
				// sub-macros run.
				if (!string.IsNullOrEmpty(result))
					result = StringUtility.UnescapeViaBackslash(JsonObject.ConvertStringFromJson(result, JsonObject.StringType.QuotedOnly), '\"', '\'');

				if (!string.IsNullOrEmpty(subMacros))
				{
					HandleSubMacrosData(subMacros, ref result);
					result = JsonObject.ConvertStringFromJson(result, JsonObject.StringType.QuotedOnly);
				}

				return true;
			}

			private bool HandleMacroHash(string[]? parameters, out string? result)
			{
				int countParameters = parameters != null ? parameters.Length : 0;
				result = null;

				if (countParameters < 2)
					return false;

				string? hashType = ComposeMacroParameter(parameters![0]);
				EncryptUtility encryptUtility = new EncryptUtility();
				try
				{
					try
					{
						// An unrecognised hash name throws and is ignored. Any choice that is not
						// a hash then falls back to SHA256.
						encryptUtility.EncryptionChoiceString = hashType!;
					}
					catch (Exception)
					{ }

					if (encryptUtility.IsHash == false)
						encryptUtility.EncryptionChoice = EncryptUtility.Choice.SHA256;

					string hashInput = ComposeMacroParameter(parameters[1])!;
					string? hmacKey = (countParameters > 2) ? ComposeMacroParameter(parameters[2]) : null;

					if (hashInput != null)
					{
						// A third parameter turns the hash into an HMAC, keyed with the UTF-8
						// bytes of that parameter.
						if (hmacKey != null)
							encryptUtility.KeyHmac = Encoding.UTF8.GetBytes(hmacKey);

						byte[] hashData = encryptUtility.Encrypt(hashInput);
						if (hashData != null)
						{
							result = Convert.ToBase64String(hashData);
							_isHashified = true;
						}
					}
				}
				catch (Exception ex)
				{
					ILogger? log = TemporaryManualContainerSingleton.Instance.Log;
					if (log != null)
						log.Exception(ex);
				}

				// Reported as handled even when hashing failed, so a failure resolves to a null
				// result rather than leaving the macro text in place.
				return true;
			}

			private bool HandleMacroBase64(string[]? parameters, out string? result)
			{
				int countParameters = (parameters != null) ? parameters.Length : 0;
				result = null;

				if (countParameters < 1)
					return false;

				byte[]? data = GetFirstParameterBytes(parameters);

				if (data != null)
					result = Convert.ToBase64String(data);

				return true;
			}

			private bool HandleMacroHex(string[]? parameters, out string? result)
			{
				int countParameters = (parameters != null) ? parameters.Length : 0;
				result = null;

				if (countParameters < 1)
					return false;

				byte[]? data = GetFirstParameterBytes(parameters);

				if (data != null)
					result = StringUtility.ConvertByteArrayToHexString(data);

				return true;
			}

			private bool HandleMacroTimeDiff(string[]? parameters, out string? result)
			{
				int countParameters = (parameters != null) ? parameters.Length : 0;
				result = null;

				if (countParameters < 2)
					return false;

				DateTime valueBegin = DateTimeUtility.ConvertStringToDateTimeUtc(ComposeMacroParameter(parameters![0])!, false);
				DateTime valueEnd = DateTimeUtility.ConvertStringToDateTimeUtc(ComposeMacroParameter(parameters[1])!, false);
				string? format = (countParameters > 2) ? ComposeMacroParameter(parameters[2]) : null;

				if (string.IsNullOrEmpty(format))
					format = "st";

				bool isEndDateUsno = (countParameters > 3) && string.Equals(ComposeMacroParameter(parameters[3]), "true", StringComparison.OrdinalIgnoreCase);
				// Begin minus end, so the result is positive when the first time is later. For
				// example, 12:00:10 and 12:00:00 give +10 seconds.
				TimeSpan ts = valueBegin - valueEnd;
				result = SyntheticNodeMacroUtility.FormatTimeSpanViaCustom(ts, format!, isEndDateUsno);

				return true;
			}

			private bool HandleMacroUrlEncodeDecode(string[]? parameters, bool doEncode, out string? result)
			{
				int countParameters = (parameters != null) ? parameters.Length : 0;
				result = null;

				if (countParameters < 1)
					return false;

				string? value = ComposeMacroParameter(parameters![0]);

				if (!string.IsNullOrEmpty(value))
				{
					if (doEncode)
					{
						// HttpUtility.UrlEncode emits lowercase hex and '+' for spaces. A second
						// parameter starting with 'u' or 'l' recases the hex digits. For example
						// "a/b" gives "a%2fb", or "a%2Fb" with 'u'.
						result = HttpUtility.UrlEncode(value);
						string? encodingType = (countParameters > 1) ? ComposeMacroParameter(parameters[1]) : null;

						if (!string.IsNullOrEmpty(encodingType))
						{
							encodingType = encodingType!.ToLowerInvariant();
							if (encodingType[0] == 'u')
								result = UpperLowerCaseUrlEncode(result, true);
							else if (encodingType[0] == 'l')
								result = UpperLowerCaseUrlEncode(result, false);
						}
					}
					else
					{
						result = HttpUtility.UrlDecode(value);
					}
				}

				return true;
			}

			private bool HandlMacroEncryptDecrypt(string[]? parameters, bool isEncryption, out string? result)
			{
				int countParameters = (parameters != null) ? parameters.Length : 0;
				result = null;

				if (countParameters < 3)
					return false;

				string cipher = ComposeMacroParameter(parameters![0])!;
				string? secret = ComposeMacroParameter(parameters[1]);
				string? encdecData = ComposeMacroParameter(parameters[2]);
				string iv = null;

				if (!string.IsNullOrEmpty(cipher))
				{
					if (!string.IsNullOrEmpty(secret) && !string.IsNullOrEmpty(encdecData))
					{
						try
						{
							if (parameters.Length > 3)
								iv = ComposeMacroParameter(parameters[3]);
							// Needs a cipher, a secret and data. An optional fourth parameter is
							// the IV. Any exception is logged and leaves the result null, while
							// the macro still counts as handled.
							result = MivoRia.Hawk.Synthetic.Library.AgentEncryptionUtility.DoEncryptionDecryptionWithBouncyCastle(isEncryption, cipher, secret, encdecData, iv);
						}
						catch (Exception ex)
						{
							ILogger log = TemporaryManualContainerSingleton.Instance.Log;
							if (log != null)
								log.Exception(ex);
						}
					}
				}

				return true;
			}

			private static string UpperLowerCaseUrlEncode(string s, bool toUpper)
			{
				if (!s.Contains('%'))
					return s;

				char[] temp = s.ToCharArray();
				// Stopping two characters before the end keeps temp[i + 2] in range when '%' is
				// among the last two characters.
				for (int i = 0; i < temp.Length - 2; i++)
				{
					if (temp[i] == '%')
					{
						if (toUpper)
						{
							temp[i + 1] = char.ToUpperInvariant(temp[i + 1]);
							temp[i + 2] = char.ToUpperInvariant(temp[i + 2]);
						}
						else
						{
							temp[i + 1] = char.ToLowerInvariant(temp[i + 1]);
							temp[i + 2] = char.ToLowerInvariant(temp[i + 2]);
						}
					}
				}

				return new string(temp);
			}

			/// <summary>
			/// Applies a chain such as "add(5).mult(2)" to result, left to right. Starting from
			/// "3", that gives "8" and then "16". The whole chain is macro-composed first.
			/// </summary>
			private void HandleSubMacrosData(string? subMacros, ref string? result)
			{
				string remaining = subMacros!;
				int remainingLength = remaining!.Length;
				int closeParenOffset = 0, findIndex;
				string function;
				string? parameters;
				string? func = null;
				string[]? parms = null;

				if (result == null)
					result = string.Empty;

				remaining = ComposeMacroParameter(remaining);

				while (true)
				{
					Match match = RegexSubMacroParameter.Match(remaining);
					if (!match.Success)
						return;

					string functionUpper = match.Groups[1].ToString();
					function = functionUpper.ToLowerInvariant();

					int openIndex = functionUpper.Length + match.Groups[2].Length;
					findIndex = openIndex;
					if (!StringUtility.FindEndOfString(remaining, '(', ')', ref findIndex, ref closeParenOffset))
						closeParenOffset = remaining.Length;

					parameters = StringUtility.UnescapeViaBackslash(remaining.Substring(openIndex, closeParenOffset - openIndex), '\"', '\'') ?? string.Empty;

					// Text that does not parse counts as 0 on either side. left is always the
					// running result and right is always the function's argument.
					double.TryParse(result, out double left);
					double.TryParse(parameters, out double right);

					try
					{
						switch (function)
						{
							case "add":
								result = (left + right).ToString(CultureInfo.InvariantCulture);
								break;
							case "append":
								if (!string.IsNullOrEmpty(parameters))
									result += parameters;
								break;
							case "base64from":
								result = Encoding.UTF8.GetString(Convert.FromBase64String(!string.IsNullOrEmpty(parameters) ? parameters : result!));
								break;
							case "base64to":
								result = Convert.ToBase64String(Encoding.UTF8.GetBytes(!string.IsNullOrEmpty(parameters) ? parameters : result!));
								break;
							case "bitand":
								// Both operands are rounded to long before the bitwise operation.
								// For example, bitand(2.6) on 7 is 7 & 3 = 3.
								result = (((long)Math.Round(left)) & ((long)Math.Round(right))).ToString(CultureInfo.InvariantCulture);
								break;
							case "bitor":
								result = (((long)Math.Round(left)) | ((long)Math.Round(right))).ToString(CultureInfo.InvariantCulture);
								break;
							case "bytearray":
								if (!string.IsNullOrEmpty(result))
								{
									byte[] bytes = Encoding.UTF8.GetBytes(result);
									StringBuilder sbResult = new StringBuilder(3 * bytes.Length);
									// Emits the UTF-8 bytes as decimals, so "AB" becomes "65, 66".
									// The default delimiter is ", ".
									string delimiter = (string.IsNullOrEmpty(parameters) ? ", " : parameters);
									foreach (var b in bytes)
									{
										if (0 < sbResult.Length)
											sbResult.Append(delimiter);
										sbResult.Append(b);
									}
									result = sbResult.ToString();
								}
								break;
							case "ceil":
								result = Math.Ceiling(left).ToString(CultureInfo.InvariantCulture);
								break;
							case "contains":
								result = result!.Contains(parameters!).ToString(CultureInfo.InvariantCulture);
								break;
							case "div":
								// Dividing by zero gives "0.0" instead of infinity.
								if (0.0d != right)
									result = (left / right).ToString(CultureInfo.InvariantCulture);
								else
									result = "0.0";
								break;
							case "eq":
							case "equals":
								// An ordinal, case-sensitive comparison. All comparison functions
								// produce "True" or "False".
								result = result!.Equals(parameters!).ToString(CultureInfo.InvariantCulture);
								break;
							case "floor":
								result = Math.Floor(left).ToString(CultureInfo.InvariantCulture);
								break;
							case "ge":
							case "greaterthanorequals":
								result = (left >= right).ToString(CultureInfo.InvariantCulture);
								break;
							case "greaterthan":
							case "gt":
								result = (left > right).ToString(CultureInfo.InvariantCulture);
								break;
							case "lc":
							case "lowercase":
								result = result!.ToLowerInvariant();
								break;
							case "left":
								int intLeft = (int)Math.Round(right);
								// left(n) and right(n) only cut when n is positive and smaller
								// than the length. Otherwise the result stays unchanged.
								if (0 < intLeft && result!.Length > intLeft)
									result = result.Substring(0, intLeft);
								break;
							case "length":
								result = result!.Length.ToString(CultureInfo.InvariantCulture);
								break;
							case "le":
							case "lessthanorequals":
								result = (left <= right).ToString(CultureInfo.InvariantCulture);
								break;
							case "lessthan":
							case "lt":
								result = (left < right).ToString(CultureInfo.InvariantCulture);
								break;
							case "mod":
								// The divisor is rounded and made positive. For example, mod(-3)
								// on 10 gives 10 % 3 = 1. A divisor that rounds to 0 gives "0.0".
								right = Math.Round(Math.Abs(right));
								if (0.0d < right)
									result = (left % right).ToString(CultureInfo.InvariantCulture);
								else
									result = "0.0";
								break;
							case "mult":
								result = (left * right).ToString(CultureInfo.InvariantCulture);
								break;
							case "ne":
							case "nequals":
								result = (!result!.Equals(parameters!)).ToString(CultureInfo.InvariantCulture);
								break;

							case "parsetime":
								DateTime dateTime = DateTime.MinValue;

								if (!DateTime.TryParse(result, out dateTime))
								{
									// Patch for a date/time wrapped in another string, such as
									// "05/22/2018 All Day 12:00:00 AM - 11:59:00 PM UTC", which only
									// parses after removing the extra text around the date/time.
									int lastIndex = result!.LastIndexOf("utc", StringComparison.OrdinalIgnoreCase);
									if (0 < lastIndex)
									{
										string remainderString = result.Substring(0, lastIndex).Trim();

										DateTime.TryParse(remainderString, out dateTime);
									}
								}

								if (dateTime.Equals(DateTime.MinValue))
								{
									// Additional attempt to convert from USNO string variables.
									try
									{
										dateTime = DateTimeUtility.ConvertStringToDateTimeUtc(result!, false);
									}
									catch (Exception)
									{ }
								}
								else
								{
									// A parsed time that is not Local is relabelled as UTC without
									// shifting its clock value. A Local time is converted to UTC.
									if (dateTime.Kind != DateTimeKind.Local)
										dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond, DateTimeKind.Utc);
									else
										dateTime = dateTime.ToUniversalTime();
								}

								if (!dateTime.Equals(DateTime.MinValue))
								{
									if (!string.IsNullOrEmpty(parameters))
									{
										// A custom format that yields nothing falls back to the
										// standard M4Z string.
										result = SyntheticNodeMacroUtility.FormatTimeViaCustom(dateTime, parameters!, SyntheticNodeMacroUtility.TimeType.UtcTime);
										if (string.IsNullOrEmpty(result))
											result = DateTimeUtility.GetString(dateTime, DateTimeUtility.Format.M4Z);
									}
									else
									{
										result = DateTimeUtility.GetString(dateTime, DateTimeUtility.Format.M4Z);
									}
								}
								break;

							case "regexp":
								RegexOptions regExOptions = RegexOptions.Multiline;
								// The arguments are parsed as "pattern, index". The result is
								// group 1 of the index-th match (default 0), or "" when there are
								// fewer matches.
								StringUtility.TryParseFunctionNameAndParameters("regex(" + parameters + ")", ref func, ref parms);
								var regex = new Regex(parms![0], regExOptions);
								MatchCollection matches = regex.Matches(result);
								result = string.Empty;
								int indexMatch = 0;
								if (parms.Length > 1)
									int.TryParse(parms[1], out indexMatch);
								if (matches.Count >= indexMatch + 1)
									result = matches[indexMatch].Groups[1].Value;
								break;

							case "right":
								int intRight = (int)Math.Round(right);
								if (0 < intRight && result!.Length > intRight)
									result = result.Substring(result.Length - intRight, intRight);
								break;
							case "round":
								result = Math.Round(left, (int)Math.Round(Math.Abs(right))).ToString(CultureInfo.InvariantCulture);
								break;
							case "sub":
								result = (left - right).ToString(CultureInfo.InvariantCulture);
								break;
							case "uc":
							case "uppercase":
								result = result!.ToUpperInvariant();
								break;
							case "xor":
								result = (((long)Math.Round(left)) ^ ((long)Math.Round(right))).ToString(CultureInfo.InvariantCulture);
								break;

							default: // Nothing to do
								break;
						}
					}
					catch (Exception)
					{ }

					remaining = closeParenOffset < remaining.Length ? remaining.Substring(closeParenOffset + 1).Trim() : string.Empty;
					// Functions are chained with '.'. Any other following text, or an empty
					// remainder, ends the chain.
					if (0 < remaining.Length && remaining[0].Equals('.'))
					{
						remaining = remaining.Substring(1).Trim();
						remainingLength = remaining.Length;
						if (remainingLength == 0)
							break;
					}
					else
					{
						break;
					}
				}
			}
		}

		#endregion DynamicMacros

		private static readonly TimeSpan RequestHeaderRegexTimeout = TimeSpan.FromSeconds(1);
		/// <summary>
		/// Matches a request line such as "GET /a HTTP/1.1" or "GET /a h2". The lazy target stops
		/// at the last whitespace before the protocol token. The 1-second timeout throws
		/// RegexMatchTimeoutException, which CheckTextCaptureData catches per waterfall item.
		/// </summary>
		private static readonly Regex HttpRequestLineRegex = new(
			"^(?<method>[!#$%&'*+\\-.^_`|~0-9A-Za-z]+)(?<targetSeparator>[ \\t]+)(?<target>.+?)(?<protocolSeparator>[ \\t]+)(?<protocol>HTTP/[0-9]+(?:\\.[0-9]+)?|h[1-3])(?<trailing>[ \\t]*)\\r?$",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant,
			RequestHeaderRegexTimeout);
		private static readonly HashSet<string> ProtectedRequestHeaderNames = new(StringComparer.OrdinalIgnoreCase)
			{
				"Host", ":authority",
				":method",
				":protocol",
				":scheme",
				"Content-Length",
				"Transfer-Encoding",
				"Connection",
				"Keep-Alive",
				"Upgrade",
				"TE",
				"Trailer",
				"Expect",
				"Accept",
				"Accept-Encoding",
				"Accept-Language",
				"Accept-Charset",
				"User-Agent",
				"Content-Type",
				"Content-Encoding",
				"Content-Language",
				"Cache-Control",
				"Pragma",
				"Date",
				"ETag",
				"If-Match",
				"If-None-Match",
				"If-Modified-Since",
				"If-Unmodified-Since",
				"Range",
				"Via",
				"Max-Forwards",
			};
	}
}
