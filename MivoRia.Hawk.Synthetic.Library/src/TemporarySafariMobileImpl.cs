/*
 * Runs a Safari mobile synthetic test in four steps. It copies the test's capture settings into a
 * capabilities object, turns the test URL into an absolute Uri, and dispatches the test through
 * the shared container's test director. It then converts the first monitor's results into legacy
 * result data. Any exception along that path is logged, and an empty result with an empty capture
 * dictionary is returned instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces;

namespace MivoRia.Hawk.Synthetic.Library
{
	public static class TemporarySafariMobileImpl
	{
		private static ITestMonitorCapabilities TemporaryLegacyTestSettingToSafariMobileMonitorCapabilities(SyntheticNodeTest test)
		{
			return new SafariMobileMonitorCapabilities(test);
		}

		/// <summary>
		/// The base constructor runs first, then this body writes the capture flags and the
		/// film-strip frequency into the inherited _capabilities under string keys.
		/// </summary>
		private class SafariMobileMonitorCapabilities : TestMonitorCapabilities
		{
			public SafariMobileMonitorCapabilities(SyntheticNodeTest test)
				: base(test)
			{
				_capabilities["common.test.capture-headers"] = test.DoCaptureHeaders;
				_capabilities["common.test.capture-headers-on-error"] = test.DoCaptureHeadersOnError;
				_capabilities["common.test.capture-headers-on-error-page"] = test.DoCaptureHeadersOnErrorPage;
				_capabilities["common.test.capture-response-content"] = test.DoCaptureResponseContent;
				_capabilities["common.test.capture-response-content-on-error"] = test.DoCaptureResponseContentOnError;
				_capabilities["common.test.capture-response-content-on-error-page"] = test.DoCaptureResponseContentOnErrorPage;
				_capabilities["common.test.capture-snapshot-final"] = test.DoCaptureSnapshotFinal;
				_capabilities["common.test.capture-snapshot-final-on-error"] = test.DoCaptureSnapshotFinalOnError;
				_capabilities["common.test.capture-snapshot-final-on-error-page"] = test.DoCaptureSnapshotFinalOnErrorPage;
				_capabilities["common.test.capture-snapshot-film-strimp"] = test.DoCaptureSnapshotFilmStrip;
				_capabilities["common.test.capture-snapshot-films-strimp-freq"] = test.CaptureSnapshotFilmStripFreq;
			}
		}

		/// <summary>
		/// Never throws from the steps inside the try block. On failure the caller still gets a
		/// non-null tuple holding default result data and no capture files, and the failure is
		/// logged only when log is non-null.
		/// </summary>
		public static Tuple<SyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>> RunSafariMobile(Logger log, SyntheticNodeTest test)
		{
			Tuple<SyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>> ret;
			try
			{
				var monCapabilitiesForTest = TemporaryLegacyTestSettingToSafariMobileMonitorCapabilities(test);
				var url = TestUrlToMonitorCanonicalUrl(test.Url);
				// Dispatch goes through process-wide singleton state rather than through an
				// instance passed in by the caller.
				var sunburstMonitorResults = TemporaryManualContainerSingleton.Instance.TestDirector.TemporaryDirectDispatchTest(url, monCapabilitiesForTest);
				ret = TemporaryConvertSafariMobileTestResultsToLegacyDataObject(sunburstMonitorResults, test, log);
			}
			catch (NotSupportedException e)
			{
				log?.Exception(e);
				ret = Tuple.Create(new SyntheticNodeTestResultsData(), new SortedDictionary<byte, CaptureFileData>());
			}
			catch (Exception e)
			{
				log?.Exception(e);
				ret = Tuple.Create(new SyntheticNodeTestResultsData(), new SortedDictionary<byte, CaptureFileData>());
			}
			return ret;
		}

		private static Tuple<SyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>> TemporaryConvertSafariMobileTestResultsToLegacyDataObject(ITestResults results, SyntheticNodeTest test, ILogger log)
		{
			// First() throws InvalidOperationException when MonitorResults is empty, and that
			// reaches the general catch in RunSafariMobile.
			var primaryBrowserResults = results.MonitorResults.First();
			var additionalResults = results.MonitorResults.Skip(1).ToArray();
			// Only the primary results feed the legacy data object.
			var z = StepResultsToSyntheticNodeTestResultsDataHelper.GetLegacyBrowserTestResultsData(primaryBrowserResults, test, log);
			return z;
		}

		private static void CombinePrimaryAndAdditionalMonitorsResults(SyntheticNodeTestResultsData primaryMonitorResults, Tuple<IList<DnsTraceData>, IList<PingData>, IList<TraceRouteData>> additionalMonitorsResults)
		{
		}

		private static Uri TestUrlToMonitorCanonicalUrl(string urlStr)
		{
			if (urlStr == null) throw new ArgumentNullException(nameof(urlStr));
			// Null is already handled above, so this only rejects ""; whitespace-only input gets
			// through to parsing.
			if (string.IsNullOrEmpty(urlStr)) throw new ArgumentException($"parameter cannot be empty string", nameof(urlStr));
			Uri url = null;
			if (Uri.TryCreate(urlStr, UriKind.Absolute, out url) || Uri.TryCreate($"cp-safari-ios-http://" + urlStr, UriKind.Absolute, out url))
			{
				// A string that parses but is not well formed, such as one with an unescaped
				// space, falls through to the exception below.
				if (url.IsWellFormedOriginalString())
				{
					return url;
				}
			}
			throw new ArgumentException($"parameter cannot be invalid url", nameof(urlStr));
		}
	}
}
