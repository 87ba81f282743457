/*
 * Extends the base HAR log with screenshots, transaction failure texts, a step name, streaming
 * data and three logger string lists, and moves them to and from JSON next to the base fields.
 * CreateResults turns the log into results data. For browser tests it converts entries into
 * waterfall metrics, picks a root page metric, moves entries that belong to an earlier transaction
 * step onto that step's results, and shifts start times by the page's blocked time. Screenshots
 * feed a visual-progress score built from per-frame color histograms, and they are also handed to
 * capture storage. Script errors are grouped by key, and handled alerts are matched to the test's
 * alert group items and fired per step. Dispose clears state and sets the screenshot container to
 * null, and HasDisposed reads that null as the disposed mark.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Drawing;
using System.Drawing.Imaging;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Har
{
	/// <summary />
	[SuppressMessage("Microsoft.Naming", "CA1702")]
	[SuppressMessage("Microsoft.Naming", "CA1704")]
	public class ScreenShotHarLog : HarLog, IDisposable, IEquatable<ScreenShotHarLog>
	{
		#region Constants

		/// <summary>
		/// Keys given to the static RandomizeParameter fields below, one for each value that
		/// Randomize fills in.
		/// </summary>
		public const string RandomizeCountTransactionVerifyFailuresKey = @"ScreenShotHarLog.CountTransactionVerifyFailures";
		public const string RandomizeHasTransactionCommandFailureKey = @"ScreenShotHarLog.HasTransactionCommandFailure";
		public const string RandomizeStepNameKey = @"ScreenShotHarLog.StepName";
		public const string RandomizeTransactionCommandFailureKey = @"ScreenShotHarLog.TransactionCommandFailure";
		public const string RandomizeTransactionVerifyFailureKey = @"ScreenShotHarLog.TransactionVerifyFailure";

		/// <summary>
		/// Half-width of the luminance window in CalculateFrameProgress: for a changed level i,
		/// levels i-5 up to but not including i+5 are searched, clamped to 0..255.
		/// </summary>
		private const int SpeedIndexFrameProgressSlop = 5;

		#endregion

		#region Constructors

		/// <summary>
		/// The field initializer already supplies an empty screenshot container, so a default-built
		/// log can be read into at once.
		/// </summary>
		public ScreenShotHarLog()
		{ }

		/// <summary>
		/// The base takes the shared HAR parts; the screenshot container is replaced only by a
		/// non-null argument, so ScreenShots stays non-null until Dispose.
		/// </summary>
		public ScreenShotHarLog(string version, HarCreator creator, HarBrowser browser, HarPageContainer pages, HarEntryContainer entries, HarScriptErrorContainer scriptErrors, HarAlertResultContainer alertResults, HarScreenShotContainer screenshots) :
			base(version, creator, browser, pages, entries, scriptErrors, alertResults)
		{
			// A null argument keeps the empty default container instead of leaving the field null,
			// which HasDisposed would read as disposed.
			if (screenshots != null)
				_screenshots = screenshots;
		}

		#endregion

		#region Operators

		#endregion

		#region Properties

		/// <summary>
		/// Only Dispose sets _screenshots to null, so a null container is the disposed marker and
		/// stops Dispose from running its body twice.
		/// </summary>
		private bool HasDisposed
		{
			get { return _screenshots == null; }
		}

		/// <summary>
		/// Reads as 0 while the list was never created, so callers need not check
		/// ListTransactionVerifyFailures for null.
		/// </summary>
		public int CountTransactionVerifyFailures
		{
			get { return null != _listTransactionVerifyFailures ? _listTransactionVerifyFailures.Count : 0; }
		}

		[SuppressMessage("Microsoft.Design", "CA1002")]
		[SuppressMessage("Microsoft.Naming", "CA1702")]
		[SuppressMessage("Microsoft.Usage", "CA2227")]
		public List<string> ListTransactionVerifyFailures
		{
			// Returns the list itself, not a copy, so changes through it show up in Write, Equals
			// and CreateBrowserResultsData.
			get { return _listTransactionVerifyFailures; }
			set { _listTransactionVerifyFailures = value; }
		}

		[SuppressMessage("Microsoft.Naming", "CA1702")]
		public HarScreenShotContainer ScreenShots
		{
			// Becomes null after Dispose.
			get { return _screenshots; }
		}

		public string StepName
		{
			get { return _stepName; }
			// Read and Randomize both assign through this setter, so every stored step name passes
			// ConfigParameter.SetMember with the limit 64.
			set { ConfigParameter.SetMember(ref _stepName, value, 64, "SyntheticNodeTestResultsData.StepName"); }
		}

		public string TransactionCommandFailure
		{
			get { return _transactionCommandFailure; }
			// Goes through ConfigParameter.SetMember with the limit 1024; Read and Randomize use
			// this setter, while Clear writes the field directly.
			set { ConfigParameter.SetMember(ref _transactionCommandFailure, value, 1024, "SyntheticNodeTestResultsData.TransactionCommandFailure"); }
		}

		public IList<HarAlertResult> AlertResults
		{
			// Exposes the data list of the base class's alert result container.
			get { return HarAlertResults.Data; }
		}

		#endregion

		#region Variables

		/// <summary>
		/// Texts of failed verifications; Read keeps at most three in total, Randomize creates zero
		/// to three, and null means none.
		/// </summary>
		private List<string> _listTransactionVerifyFailures;

		private string _transactionCommandFailure;
		private string _stepName;
		/// <summary>
		/// Filled by Read under the JsonKeyJwplayer key, or created by CreateStreamingResultsData;
		/// Write emits it only when non-null.
		/// </summary>
		private StreamingData _streamingData;
		/// <summary>
		/// The three logger lists are filled only by Read and are null until a non-empty string
		/// arrives; Write does not emit them.
		/// </summary>
		private List<string> _listChromeExceptions;
		private List<string> _listChromeWarnings;
		private List<string> _listChromeErrors;

		/// <summary>
		/// Starts as an empty container and becomes null only in Dispose.
		/// </summary>
		private HarScreenShotContainer _screenshots = new HarScreenShotContainer();

		/// <summary>
		/// Candidate values for how many verify failures Randomize creates: the table holds 0 five
		/// times and 1, 2 and 3 once each.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountTransactionVerifyFailures = new RandomizeParameter(RandomizeCountTransactionVerifyFailuresKey, new long[] { 0, 0, 0, 0, 0, 1, 2, 3 });
		/// <summary>
		/// Candidate values for whether Randomize sets a command failure: four zeros and a single
		/// 1.
		/// </summary>
		private static readonly RandomizeParameter RandomizeHasTransactionCommandFailure = new RandomizeParameter(RandomizeHasTransactionCommandFailureKey, new long[] { 0, 0, 0, 0, 1 });
		/// <summary>
		/// Step names are random English strings in mixed case, with the bounds 8 and 32 passed to
		/// the parameter.
		/// </summary>
		private static readonly RandomizeParameter RandomizeStepName = new EnglishStringRandomizeParameter(RandomizeStepNameKey, RandomizeStringCase.Mixed, 8, 32);
		/// <summary>
		/// The two failure-text parameters use the bounds 8 and 24 and the parameter's default
		/// case.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTransactionCommandFailure = new EnglishStringRandomizeParameter(RandomizeTransactionCommandFailureKey, 8, 24);
		private static readonly RandomizeParameter RandomizeTransactionVerifyFailure = new EnglishStringRandomizeParameter(RandomizeTransactionVerifyFailureKey, 8, 24);

		#endregion

		#region Characteristics

		/// <summary>
		/// JSON keys shared by Read and Write; the three logger keys are only read and never
		/// written.
		/// </summary>
		internal const string JsonKeyStepName = "name";
		internal const string JsonKeyTransactionVerifyFailures = "transactionVerifyFailures";
		internal const string JsonKeyTransactionCommandFailure = "transactionCommandFailure";
		internal const string JsonKeyJwplayer = "jwplayer";
		internal const string JsonKeyChromeLoggerExceptions = "chromeExceptions";
		internal const string JsonKeyChromeLoggerWarnings = "chromeWarnings";
		internal const string JsonKeyChromeLoggerErrors = "chromeErrors";

		#endregion

		#region Methods - Static

		#endregion

		#region Methods - Public

		/// <summary>
		/// The base writes its fields first, and this override then adds keys to the same
		/// dictionary. Each optional key is written only when it has content, so an empty value is
		/// left out rather than written empty.
		/// </summary>
		public override void Write(out JsonObject writer)
		{
			base.Write(out writer);

			JsonObject jsonObject;
			var dictionary = writer.DictionaryObject;

			// The null check covers a disposed log; an empty container writes no screenshots key.
			if (null != _screenshots && 0 < _screenshots.Count)
			{
				_screenshots.Write(out jsonObject);
				dictionary[@"screenshots"] = jsonObject;
			}

			if (!string.IsNullOrEmpty(_transactionCommandFailure))
				dictionary[JsonKeyTransactionCommandFailure] = new JsonObject(_transactionCommandFailure);

			// Each failure becomes a JSON string inside one array; a list of zero length writes
			// nothing.
			if (0 < CountTransactionVerifyFailures)
			{
				var listJsonTransactionVerifyFailures = new List<JsonObject>(CountTransactionVerifyFailures);
				foreach (var s in _listTransactionVerifyFailures)
					listJsonTransactionVerifyFailures.Add(new JsonObject(s));
				dictionary[JsonKeyTransactionVerifyFailures] = new JsonObject(listJsonTransactionVerifyFailures);
			}

			// JWPlayer Data
			if (_streamingData != null)
			{
				// Streaming data is written as a nested dictionary under JsonKeyJwplayer.
				_streamingData.WriteDictionary(out jsonObject);
				dictionary[JsonKeyJwplayer] = jsonObject;
			}

			if (!string.IsNullOrEmpty(_stepName))
				dictionary[JsonKeyStepName] = new JsonObject(_stepName);

		}

		/// <summary>
		/// The base reads its fields first. Read never clears this object, so absent keys keep the
		/// values already held, and the list keys append to lists that already exist.
		/// </summary>
		public override void Read(JsonObject reader)
		{
			base.Read(reader);

			JsonObject jsonObject;
			var dictionary = reader.DictionaryObject;

			if (dictionary != null)
			{
				// Reads into the existing container instead of replacing it.
				if (dictionary.TryGetValue(@"screenshots", out jsonObject))
					_screenshots.Read(jsonObject);

				// A value that is not a string is ignored, and the old text stays.
				if (dictionary.TryGetValue(JsonKeyTransactionCommandFailure, out jsonObject) && jsonObject.IsString)
					TransactionCommandFailure = jsonObject.StringObject;

				// Scratch variable reused by every array loop below to hold the current element's
				// string.
				string transactionCommandFailure;
				// Chrome JS Logger
				if (dictionary.TryGetValue(JsonKeyChromeLoggerWarnings, out jsonObject) && jsonObject.IsArray)
				{
					// Null or empty elements are skipped, and the list is created at the first
					// kept element, so an array of only empty strings leaves the list null.
					foreach (var element in jsonObject.ArrayObject)
					{
						transactionCommandFailure = element.StringObject;
						if (!string.IsNullOrEmpty(transactionCommandFailure))
						{
							if (_listChromeWarnings == null) _listChromeWarnings = new List<string>();
							_listChromeWarnings.Add(element.StringObject);
						}
					}
				}

				if (dictionary.TryGetValue(JsonKeyChromeLoggerErrors, out jsonObject) && jsonObject.IsArray)
				{
					// Same pattern as the warnings loop, appending to the error list.
					foreach (var element in jsonObject.ArrayObject)
					{
						transactionCommandFailure = element.StringObject;
						if (!string.IsNullOrEmpty(transactionCommandFailure))
						{
							if (_listChromeErrors == null) _listChromeErrors = new List<string>();
							_listChromeErrors.Add(element.StringObject);
						}
					}
				}

				if (dictionary.TryGetValue(JsonKeyChromeLoggerExceptions, out jsonObject) && jsonObject.IsArray)
				{
					// Same pattern again, appending to the exception list.
					foreach (var element in jsonObject.ArrayObject)
					{
						transactionCommandFailure = element.StringObject;
						if (!string.IsNullOrEmpty(transactionCommandFailure))
						{
							if (_listChromeExceptions == null) _listChromeExceptions = new List<string>();
							_listChromeExceptions.Add(element.StringObject);
						}
					}
				}

				if (dictionary.TryGetValue(JsonKeyTransactionVerifyFailures, out jsonObject) && jsonObject.IsArray)
				{
					// Elements are checked in order, and empty strings neither count nor stop the
					// scan.
					var transactionVerifyFailures = jsonObject.ArrayObject;
					foreach (var ctvf in transactionVerifyFailures)
					{
						transactionCommandFailure = ctvf.StringObject;
						if (!string.IsNullOrEmpty(transactionCommandFailure))
						{
							if (null == _listTransactionVerifyFailures)
								_listTransactionVerifyFailures = new List<string>();

							// The cap counts texts already held from earlier reads. Example: an
							// empty list and an array of five non-empty strings keep the first
							// three and then stop.
							if (3 <= _listTransactionVerifyFailures.Count)
								break; // Only send in first 3 - preseves statspage performance

							_listTransactionVerifyFailures.Add(transactionCommandFailure);
						}
					}
				}

				// The streaming object is created on first use and read in place on later calls.
				if (dictionary.TryGetValue(JsonKeyJwplayer, out jsonObject))
				{
					if (_streamingData == null) _streamingData = new StreamingData();
					_streamingData.Read(jsonObject);
				}

				// Unlike the command failure, no string-type check is made before the setter is
				// called.
				if (dictionary.TryGetValue(JsonKeyStepName, out jsonObject))
					StepName = jsonObject.StringObject;
			}
		}

		/// <summary>
		/// Compares the base fields, screenshots, command failure, step name and verify-failure
		/// count, then the verify texts pairwise. The logger lists and streaming data take no part.
		/// </summary>
		public bool Equals(ScreenShotHarLog other)
		{
			var equals = base.Equals(other) &&
						ObjectUtility.Equals(_screenshots, other._screenshots) &&
						string.Equals(_transactionCommandFailure, other._transactionCommandFailure) &&
						CountTransactionVerifyFailures.Equals(other.CountTransactionVerifyFailures) &&
						string.Equals(_stepName, other._stepName);

			// Equal counts greater than zero mean both lists exist, so indexing the other list
			// stays in range.
			var cctvf = CountTransactionVerifyFailures;
			if (equals && 0 < cctvf)
			{
				// Ordinal pairwise check that stops at the first difference. Example: ["a","b"]
				// against ["a","c"] gives false at index 1.
				for (var i = 0; i < cctvf; i++)
				{
					equals = string.Equals(_listTransactionVerifyFailures[i], other._listTransactionVerifyFailures[i]);
					if (!equals)
						break;
				}
			}

			return equals;
		}

		/// <summary>
		/// The base and screenshots randomize first. A command failure is set only when the boolean
		/// draw says so, and the verify list is replaced only for a count above zero. The step name
		/// is always set.
		/// </summary>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);
			_screenshots.Randomize(parameters);

			if (RandomizeUtility.RandomBoolean(parameters, ScreenShotHarLog.RandomizeHasTransactionCommandFailure))
				TransactionCommandFailure = RandomizeUtility.RandomString(parameters, ScreenShotHarLog.RandomizeTransactionCommandFailure);

			// The drawn byte sizes the new list. On a draw of 0 any list already held is left
			// unchanged.
			var cctvf = RandomizeUtility.RandomByte(parameters, ScreenShotHarLog.RandomizeCountTransactionVerifyFailures);
			if (0 < cctvf)
			{
				_listTransactionVerifyFailures = new List<string>(cctvf);
				for (var i = (byte)0; i < cctvf; ++i)
					_listTransactionVerifyFailures.Add(RandomizeUtility.RandomString(parameters, ScreenShotHarLog.RandomizeTransactionVerifyFailure));
			}

			StepName = RandomizeUtility.RandomString(parameters, ScreenShotHarLog.RandomizeStepName);
		}

		/// <summary>
		/// Resets this class's fields after the base has cleared; _streamingData is not reset here.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			// Dispose calls Clear before it disposes the container, so the container is still
			// present at this point.
			_screenshots.Clear();
			_listTransactionVerifyFailures = null;
			_transactionCommandFailure = null;
			_stepName = null;
			// The logger lists are emptied and set to null by the ObjectUtility helper.
			ObjectUtility.SafeClearAndUnrootList(ref _listChromeExceptions);
			ObjectUtility.SafeClearAndUnrootList(ref _listChromeWarnings);
			ObjectUtility.SafeClearAndUnrootList(ref _listChromeErrors);
		}

		/// <summary>
		/// Entry point with no earlier transaction context: new dictionaries with preset capacities
		/// and step index 0. With a null capture-data map, the capture data created for this call
		/// is not kept anywhere.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1045")]
		public Results CreateResults(AvailableMonitorType monitorType, SyntheticNodeTest test, ILogger log)
		{
			// Data not yet prepared
			var dictionaryUrls = new Dictionary<string, SyntheticNodeWaterfallMetric>(101);
			var dictionaryUrlsRedirecting = new Dictionary<string, SyntheticNodeWaterfallMetric>(51);
			var dictionaryConnections = new Dictionary<string, short>(31);
			IDictionary<byte, CaptureFileData> dictionaryCaptureFileData = null;
			return CreateResults(monitorType, test, 0, dictionaryUrls, dictionaryUrlsRedirecting, dictionaryConnections, dictionaryCaptureFileData, log);
		}

		/// <summary>
		/// Chooses the browser or streaming path by monitor type and wraps the outcome in Results
		/// with the test's creation time. Browser results here always start as a first step,
		/// because no earlier-step results are passed.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1045")]
		public Results CreateResults(AvailableMonitorType monitorType, SyntheticNodeTest test, byte transactionStepIndex, IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrls, IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrlsRedirecting, IDictionary<string, short> dictionaryConnections, IDictionary<byte, CaptureFileData> dictionaryCaptureFileData, ILogger log)
		{
			IResultsData resultsData;
			if (AvailableMonitorType.StreamingTest != monitorType)
			{
				// A null earlier-step argument means no entries are moved to a previous step.
				resultsData = CreateBrowserResultsData(test, transactionStepIndex, null, dictionaryUrls, dictionaryUrlsRedirecting,
					dictionaryConnections, dictionaryCaptureFileData, log);
			}
			else
			{
				resultsData = CreateStreamingResultsData(test, dictionaryCaptureFileData, log);

				// CreateStreamingResultsData returns this type, so the as-cast yields the same
				// object.
				var syntheticNodeStreamingResultsData = resultsData as SyntheticNodeStreamingTestResultsData;
				var lastTestStreamingResultsData = test.StreamingResultsData;
				// Runs only when the test already holds streaming results; otherwise the values
				// from this run are kept.
				if (null != lastTestStreamingResultsData)
				{
					// Name, address and DNS time come from the test's earlier streaming results
					// and replace the values on the new streaming data.
					var streamingData = syntheticNodeStreamingResultsData.Streaming;
					var lastTestStreamingData = lastTestStreamingResultsData.Streaming;

					// Only initialize WError - don't bother with the other ErrorCodes since these will be determined again upon initialization
					streamingData.Name = lastTestStreamingData.Name;
					streamingData.Address = lastTestStreamingData.Address;
					streamingData.DnsTimeMSec = lastTestStreamingData.DnsTimeMSec;
				}

				// Totals are recalculated on both branches of the previous-results check.
				syntheticNodeStreamingResultsData.UpdateTotalTime();
			}

			if (null == resultsData)
				return null;

			// The test object, its creation time and the monitor type go with the results data
			// into the returned Results.
			return new Results(test, test.CreationTime, monitorType, resultsData);
		}

		/// <summary>
		/// Overload with no test, step 0 and no earlier step. With a null test, later screenshot
		/// handling returns at once and CheckActualRuntime logs its test-less message.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1045")]
		internal SyntheticNodeTestResultsData CreateBrowserResultsData(ILogger log)
		{
			var dictionaryUrls = new Dictionary<string, SyntheticNodeWaterfallMetric>(101);
			var dictionaryUrlsRedirecting = new Dictionary<string, SyntheticNodeWaterfallMetric>(51);
			var dictionaryConnections = new Dictionary<string, short>(31);
			IDictionary<byte, CaptureFileData> dictionaryCaptureFileData = null; // Data not yet prepared
			return CreateBrowserResultsData(null, 0, null, dictionaryUrls, dictionaryUrlsRedirecting, dictionaryConnections, dictionaryCaptureFileData, log);
		}

		/// <summary>
		/// Builds one step's browser results. Only the first page is used, and each entry becomes a
		/// metric through HarUtility.AssignEntry. A root metric is chosen, and when resultsDataPrev
		/// is given, early or foreign-initiated metrics are moved onto that earlier step. Start
		/// times are shifted by the root's blocked offset, and the remaining metrics are added.
		/// Failure texts, logger lists, screenshots, script errors and the step name are attached
		/// last.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1045")]
		internal SyntheticNodeTestResultsData CreateBrowserResultsData(SyntheticNodeTest test,
			byte transactionStepIndex,
			SyntheticNodeTestResultsData resultsDataPrev,
			IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrls,
			IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrlsRedirecting,
			IDictionary<string, short> dictionaryConnections,
			IDictionary<byte, CaptureFileData> dictionaryCaptureFileData,
			ILogger log)
		{
			// The second argument is true only for a first step, that is, when no earlier results
			// are given.
			var results = new SyntheticNodeTestResultsData(true);
			results.AssignSyntheticNodeTestMembers(test, null == resultsDataPrev);
			// Back-reference from the results to this log.
			results.ScreenShotHarLogObject = this;

			int cEntries, cPages;
			var entries = Entries;
			var pages = Pages;
			cEntries = entries.Count;
			cPages = pages.Count;

			// There's sometimes no pages, but there are entries. i.e. TransactionCommandFailure
			if (0 < cPages)
			{
				// Any page after the first is ignored.
				var page = pages[0];
				HarUtility.AssignPage(page, results);

				// There's sometimes no pages or entries.  i.e. TransactionCommandFailure
				if (0 < cEntries)
				{
					// Runs before the metric work and does nothing when AssignPage already set a
					// runtime.
					CheckActualRuntime(test, results, transactionStepIndex, page, log);

					// True for a later transaction step, which turns on the moving of earlier-step
					// entries below.
					var fInitialize = null != resultsDataPrev;
					var fIsHtmlContentTest = null != test && test.IsHtmlContentTest;
					var fPageMetricFound = false;
					// Earliest StartedDateTime among moved metrics; MaxValue is the starting
					// point, so the first moved metric always replaces it.
					var dt = DateTime.MaxValue;

					// Handle Page Metric.. Must iterate through entries to find it... AND we must do it first...
					//	1.)	Initialize specially - no Initiator.. Skip PageMetric when we see it in step 2	(priority)
					//	2.) Discover the PageMetric				(Must loop through all on step 1 - if no PageMetric is marked in step 1)
					//  3.) Capture "preceeding" step entries	(only in transaction)	// The previous step was placed before this one - separate...
					SyntheticNodeWaterfallMetric metricRoot = null;
					// Holds every accepted metric of this step except the first root metric found.
					var listMetricPreceedingStepEntries = new List<SyntheticNodeWaterfallMetric>();
					// Created only when a metric is moved to the earlier step.
					List<SyntheticNodeWaterfallMetric> listMetricPreceedingStep = null;
					ushort errorCode = 0;

					SyntheticNodeWaterfallMetric metric;
					// Entries that AssignEntry rejects are dropped, and those it flags as
					// earlier-step items are dropped here too. Only the first IsRoot metric
					// becomes the root, and any later root goes into the list.
					for (var i = 0; i < cEntries; ++i)
					{
						var entry = entries[i];

						metric = new SyntheticNodeWaterfallMetric();
						bool fPreceedingStepItem;
						if (HarUtility.AssignEntry(entry, metric, results, dictionaryConnections, dictionaryUrls, dictionaryUrlsRedirecting, test, out fPreceedingStepItem, log))
						{
							if (!fPreceedingStepItem)
							{
								if (null == metricRoot && metric.IsRoot)
									metricRoot = metric;
								else
									listMetricPreceedingStepEntries.Add(metric);
							}
						}
					}
					// Kept in step with every RemoveAt below, because the loops use this count
					// rather than the list's Count.
					var cMetricsStep = listMetricPreceedingStepEntries.Count;
					// With nothing accepted, such as a blank page, no root or time shift is done.
					if ((0 < cMetricsStep) || (null != metricRoot)) // rid off invalid page, i.e., about:blank
					{
						// True with no test or for tests that are not HTML content. The whole root
						// and offset block runs only then, so HTML content tests keep their raw
						// start times.
						var fAssumeIgnoreDocComplete = (null == test || !fIsHtmlContentTest);
						// Enables the URL-match preference once; it is turned off after the first
						// match.
						var fSingleUrl = (null == test || test.IsSingleUrlTest);

						// int.MaxValue is the start for the minimum search; the variable is reused
						// later as the blocked-time offset.
						var startTimeMSecsMin = int.MaxValue;
						var indexStartTimeMSecsMin = -1;

						// Find the PageMetric by its lowest StartTime now on an Initiator-less item
						if (fAssumeIgnoreDocComplete)
						{
							// With no IsRoot metric, the root is chosen from the list: first a
							// zero-or-earlier metric whose URL equals the test URL, otherwise the
							// earliest-starting metric.
							if (null == metricRoot)
							{
								SyntheticNodeWaterfallMetric metricPageMaybe = null;
								for (var i = 0; i < cMetricsStep; ++i)
								{
									metric = listMetricPreceedingStepEntries[i];

									// Ordinal URL comparison; a match requires a test, so a null
									// test never takes this branch.
									if ((fSingleUrl && null != test && (0 >= metric.StartTimeMSec) && UrlUtility.AreUrlsEqual(test.Url, metric.NameFull, StringComparison.Ordinal)))
									{
										// RemoveAt(i--) keeps the index on the element that
										// shifted into slot i.
										metricPageMaybe = metric; // Take this item above all - we found the only one we needed! :)
										(listMetricPreceedingStepEntries).RemoveAt(i--);
										--cMetricsStep;  // filtered
										fSingleUrl = false; // Wrap it
										continue;
									}

									// Strict less-than keeps the first of equal starts. Example:
									// starts 120, 40, 40 select index 1. A URL-matched metric
									// never takes part, because of the continue above.
									if (metric.StartTimeMSec < startTimeMSecsMin)
									{
										indexStartTimeMSecsMin = i;
										startTimeMSecsMin = metric.StartTimeMSec;
									}
								}

								// Used only when no URL match was found; fPageMetricFound later
								// forces the simpler overlap test.
								if (null == metricPageMaybe && (0 <= indexStartTimeMSecsMin))
								{
									fPageMetricFound = true;
									metricPageMaybe = listMetricPreceedingStepEntries[indexStartTimeMSecsMin];
									(listMetricPreceedingStepEntries).RemoveAt(indexStartTimeMSecsMin);
									--cMetricsStep; // filtered
								}

								// Update the PageMetric
								metricRoot = metricPageMaybe;
							}

							// Without a root, the else branch below turns all time shifting off.
							if (null != metricRoot)
							{
								// Only a later step, that is, with resultsDataPrev given, moves
								// metrics to the earlier step.
								if (fInitialize)
								{
									// Filter metrics that are "belonging to the previous step". For html content, do it for all items. For other types, do it for items that have no argued initiator only. Also, don't count the PageMetric.
									var fMetricPageInitializeEncountered = false;
									// Uses the root after redirects. When doc-complete is ignored,
									// the limit is just that metric's start; otherwise blocked and
									// first-byte time are added and the minimum root-to-child
									// offset is subtracted. Example: start 100, blocked 20 and
									// first byte 300 give 420 less that offset.
									var fIgnoreDocComplete = fPageMetricFound || page.IsIgnoreDocComplete;
									var metricFinal = metricRoot.GetFinalMetric();
									var overlapLimitMSec = metricFinal.StartTimeMSec;
									if (!fIgnoreDocComplete)
									{
										// This is for content not dependent on start time or first byte
										overlapLimitMSec += metricFinal.BlockedTimeMSecNormalized +
															metricFinal.FirstByteTimeMSecNormalized -
															SyntheticNodeUtility.MinOffsetBetweenRootFirstByteAndChildStart;
									}
									// A metric moves to the earlier step if it starts before the
									// limit. Until the first metric is kept, it also moves if it
									// has an initiator other than the final root metric, except
									// when doc-complete is ignored. After one metric is kept, only
									// the time test applies.
									for (var i = 0; i < cMetricsStep; ++i)
									{
										metric = listMetricPreceedingStepEntries[i];
										if (metric.StartTimeMSec < overlapLimitMSec ||
											(!fMetricPageInitializeEncountered && !fIgnoreDocComplete && null != metric.MetricInitiator &&
											 (metric.MetricInitiator != metricFinal)))
										{
											if (null == listMetricPreceedingStep)
												listMetricPreceedingStep = new List<SyntheticNodeWaterfallMetric>();
											listMetricPreceedingStep.Add(metric);

											// The flag marks the metric before it is removed from
											// this step's list.
											metric.IsFromPrecedingStep = true;
											(listMetricPreceedingStepEntries).RemoveAt(i--);
											--cMetricsStep; // filtered

											// Tracks the earliest moved start, which serves as a
											// base time if the earlier step has no page start.
											if (metric.StartedDateTime < dt)
												dt = metric.StartedDateTime;
										}
										else
										{
											// From here on the initiator test no longer moves
											// metrics.
											fMetricPageInitializeEncountered = true;
										}
									}
								}

								// Adjust the blocked time by the Page metric (since blocking time delayed the start time..)
								startTimeMSecsMin = metricRoot.StartTimeMSec + metricRoot.BlockedTimeMSecNormalized;
								// The offset is the root's start plus its normalized blocked time,
								// and the root is moved to zero. Example: start 250 and blocked 50
								// give an offset of 300, and later metrics are moved back by 300.
								metricRoot.StartTimeMSec = 0;
								metricRoot.BlockedTimeMSec = 0;

								results.PageMetric = metricRoot;
								// A later step reads this value as
								// resultsDataPrev.PageBlockedTimeMSec to shift the metrics it
								// moves here.
								results.PageBlockedTimeMSec = startTimeMSecsMin;

								// Only a positive offset shifts the root's redirect chain; zero or
								// less turns off the shift for the other metrics.
								if (0 < startTimeMSecsMin)
								{
									if (null != metricRoot.MetricRedirect)
										metricRoot.MetricRedirect.DecrementBlockedTimeFromStartTime(startTimeMSecsMin);
								}
								else
								{
									fAssumeIgnoreDocComplete = false; // no blocked time exists...
								}

								// Check response code again - possibly changed above...
								results.CheckPageMetricResponseCodeFailure(test);
							}
							else
							{
								// No root: neither offset nor shift applies.
								startTimeMSecsMin = 0;
								fAssumeIgnoreDocComplete = false;
							}
						}

						// Add metrics
						var fPageMetricHitSuccessAny = false;
						// Shifting applies only when a positive offset was found.
						for (var i = 0; i < cMetricsStep; ++i)
						{
							metric = listMetricPreceedingStepEntries[i];

							if (fAssumeIgnoreDocComplete)
								metric.DecrementBlockedTimeFromStartTime(startTimeMSecsMin); // re-backup both metrics in time (unless we missed something...)

							// Handle bad response report, if it was reported as success..
							if (fIsHtmlContentTest && (50012 == metric.ErrorCodeAny)) // ERROR_INTERNET_INVALID_URL
								fPageMetricHitSuccessAny = true;

							// Add returning false with a zero error code only skips that metric. A
							// positive code is stored on the page metric, and the metrics after it
							// are not added.
							if (!results.Add(new TestWaterfallItem(TestWaterfallItem.WaterfallType.SyntheticNode, metric), false, ref errorCode) && (0 < errorCode))
							{
								results.PageMetric.ErrorCode = errorCode;
								break;
							}
						}

						if (fIsHtmlContentTest && !results.PageMetric.IsError && fPageMetricHitSuccessAny)
							results.PageMetric.ErrorCode = 50020; // ERROR_INTERNET_HTTP_TO_HTTPS_ON_REDIR ; When grabbing HtmlContent, any success meaning 50012 (bad response) SHOULD be translated to one of the "redirect errors"

						// Update total time AND preceeding entry times for the PageMetric step
						if (fInitialize && null != listMetricPreceedingStep)
						{
							// The earlier step's page start is the base; if it is unset, the
							// earliest moved start is used. The earlier step's own blocked offset
							// decides whether moved metrics are shifted.
							var dtPreceeding = resultsDataPrev.PageMetric.StartedDateTime;
							if (dtPreceeding.Equals(DateTime.MinValue))
								dtPreceeding = dt;
							startTimeMSecsMin = resultsDataPrev.PageBlockedTimeMSec;
							fAssumeIgnoreDocComplete = 0 < startTimeMSecsMin;

							// Each moved metric and its redirect chain get start times relative to
							// the base, are shifted, and are added to the earlier step's results.
							foreach (var m in listMetricPreceedingStep)
							{
								if (!dtPreceeding.Equals(DateTime.MinValue))
								{
									for (metric = m;
										null != metric;
										metric = metric.MetricRedirect)
									{
										// Example: base 12:00:00.000 and metric 12:00:01.250 pass
										// 1.25 seconds to GetTimingMSec.
										var ts = metric.StartedDateTime - dtPreceeding;
										metric.StartTimeMSec = BaseWaterfallMetric.GetTimingMSec(ts.TotalSeconds);
									}
								}

								// re-backup both metrics in time (unless we missed something...)
								if (fAssumeIgnoreDocComplete)
									m.DecrementBlockedTimeFromStartTime(startTimeMSecsMin);

								// Add the metrics to the results - updates the time too
								if (!resultsDataPrev.Add(new TestWaterfallItem(TestWaterfallItem.WaterfallType.SyntheticNode, m), false, ref errorCode) && (0 < errorCode))
								{
									resultsDataPrev.PageMetric.ErrorCode = errorCode;
									break;
								}
							}

							resultsDataPrev.UpdateTotalTime(); // Needed after computing  PageMetric.StartTimeMSec (from StartedDateTime)
						}
					}
				}
			}

			// Runs even with no pages or entries, for example when the step only failed a command.
			results.UpdateTotalTime();

			// A null failure text leaves the results' value unchanged.
			if (TransactionCommandFailure != null)
				results.TransactionCommandFailure = TransactionCommandFailure;

			// Each logger list is assigned only when it has items.
			if (_listChromeErrors != null && _listChromeErrors.Count > 0)
				results.ListChromeErrors = _listChromeErrors;

			if (_listChromeWarnings != null && _listChromeWarnings.Count > 0)
				results.ListChromeWarnings = _listChromeWarnings;

			if (_listChromeExceptions != null && _listChromeExceptions.Count > 0)
				results.ListChromeExceptions = _listChromeExceptions;

			// Texts are added one at a time in list order, with false as the second argument.
			var cttf = CountTransactionVerifyFailures;
			if (0 < cttf)
			{
				for (var i = 0; i < cttf; ++i)
					results.AddTransactionVerifyFailure(_listTransactionVerifyFailures[i], false);
			}

			// Screenshots are handled before script errors and the step name.
			HandleScreenShotCaptureData(results, test, transactionStepIndex, dictionaryCaptureFileData, log);
			HandleScriptError(results, ScriptErrors.Data);

			if (!string.IsNullOrEmpty(_stepName))
				results.StepName = _stepName;

			return results;
		}

		/// <summary>
		/// Needs a non-null test, because its URL is read without a check. Builds streaming results
		/// around this log's streaming data, named after the test URL, with the first page's start
		/// as runtime.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1045")]
		internal SyntheticNodeStreamingTestResultsData CreateStreamingResultsData(SyntheticNodeTest test, IDictionary<byte, CaptureFileData> dictionaryCaptureFileData, ILogger log)
		{
			var results = new SyntheticNodeStreamingTestResultsData(true);
			results.AssignSyntheticNodeTestMembers(test, true);
			results.ScreenShotHarLogObject = this;

			// Created on demand, so a log that held no streaming data can still produce streaming
			// results.
			if (null == _streamingData)
				_streamingData = new StreamingData();
			_streamingData.Name = test.Url;

			results.Streaming = _streamingData;

			var pages = Pages;
			int cPages;
			cPages = pages.Count;

			// There's sometimes no pages, but there are entries. i.e. TransactionCommandFailure
			if (0 < cPages)
			{
				var page = pages[0];
				results.ActualRuntime = page.StartedDateTime;
			}

			// Streaming results always use step index 0 for capture-data lookup.
			HandleScreenShotCaptureData(results, test, 0, dictionaryCaptureFileData, log);

			// Entry insight comes from the streaming data's JsonReader and not from the HAR
			// entries.
			HarUtility.AssignEntryInsight(_streamingData.JsonReader, results);

			return results;
		}

		/// <summary>
		/// Estimates, per color channel, how far this frame has moved from the start histogram
		/// toward the final one. The return is a whole percentage. Example with one channel: the
		/// start has 100 pixels at level 10 and the final has them at level 200, so the changes
		/// total 200. A frame with 50 pixels at each level matches 50 near level 10 and 50 near
		/// level 200, which gives 100/200, that is 50.
		/// </summary>
		private double CalculateFrameProgress(int[,] histogram, int[,] startHistogram, int[,] finalHistogram)
		{
			var pixelsChanged = 0;
			var pixelsChangedAndMatched = 0;
			var startHistogramModified = new int[256];

			for (var colorChannel = 0; colorChannel < 3; colorChannel++)
			{
				var colorChannelChanges = 0;
				var colorChannelPixelChangesMatched = 0;

				// The scratch array is reused for each channel, so it is zeroed first.
				System.Array.Clear(startHistogramModified, 0, startHistogramModified.Length);

				// First: the per-level difference between this frame and the start frame
				for (var luminanceLevel = 0; luminanceLevel < 256; luminanceLevel++)
					startHistogramModified[luminanceLevel] = Math.Abs(histogram[colorChannel, luminanceLevel] - startHistogram[colorChannel, luminanceLevel]);

				// Second: find pixel changes and counterchanges
				for (var i = 0; i < 256; i++)
				{
					// Changes are measured start-to-final; levels where they are equal add
					// nothing.
					var pixelChanged = Math.Abs(finalHistogram[colorChannel, i] - startHistogram[colorChannel, i]);

					if (pixelChanged == 0)
						continue;

					colorChannelChanges += pixelChanged;

					// SlopIndex is how far forwards and backwards to look for pixel differences between screenshots.
					for (var j = Math.Max(0, i - SpeedIndexFrameProgressSlop); j < Math.Min(256, i + SpeedIndexFrameProgressSlop); ++j)
					{
						// Each window level gives at most its remaining difference, and both
						// counts go down, so a difference is never credited twice.
						var pixelsChangedWithSlop = Math.Min(pixelChanged, startHistogramModified[j]);
						startHistogramModified[j] -= pixelsChangedWithSlop;
						colorChannelPixelChangesMatched += pixelsChangedWithSlop;
						pixelChanged -= pixelsChangedWithSlop;
					}
				}
				// Totals are summed over all three channels before the ratio is taken.
				pixelsChanged += colorChannelChanges;
				pixelsChangedAndMatched += colorChannelPixelChangesMatched;
			}

			// When the final frame equals the start in every channel, there is nothing to change,
			// and the frame counts as complete (1, that is 100).
			var frameProgress = pixelsChanged > 0 ? (double)pixelsChangedAndMatched / pixelsChanged : 1;
			// Floored to a whole percent, so 0.999 becomes 99.
			return Math.Floor(frameProgress * 100);
		}

		/// <summary>
		/// Sums each interval times how incomplete the display was at its start, walking frames in
		/// the dictionary's order, which is ascending time for the SortedDictionary passed in.
		/// Example: 0ms at 0%, 500ms at 50%, 1000ms at 100% gives 0 + 500×1 + 500×0.5 = 750.
		/// </summary>
		private double CalculateSpeedIndex(IDictionary<int, double> dictionaryFrameProgress, ILogger log)
		{
			double speedIndex = 0;
			var previousTime = 0;
			var previousCompletion = 0.0;
			foreach (var kvp in dictionaryFrameProgress)
			{
				var currentTime = kvp.Key;
				// Time before the first frame counts as fully incomplete from zero, because
				// previousTime and previousCompletion start at 0.
				var timeChange = (currentTime - previousTime);
				speedIndex += timeChange * (1 - previousCompletion);
				previousTime = currentTime;
				previousCompletion = kvp.Value / 100;
			}

			return speedIndex;
		}

		/// <summary>
		/// Decodes the screenshot's data URL into a bitmap and builds its histogram; any exception
		/// is logged when a logger is given, and null marks the frame as skipped.
		/// </summary>
		private int[,] CreateScreenshotHistogram(HarScreenShot screenshot, string logContext, ILogger log)
		{
			// If an exception is thrown while creating the screenshot histogram, no histogram is returned and this screenshot is skipped
			try
			{
				using (var stream = HarScreenShot.LoadBitmap(screenshot.DataUrl, log))
				using (var bitmap = new Bitmap(stream))
				{
					if (null == bitmap)
						return null;

					return CreateImageHistogram(bitmap, log);
				}
			}
			catch (Exception ex)
			{
				if (log != null)
					log.Warn(string.Format("CreateScreenshotHistogram - ({0}) - Exception: \"{1}\" for screenshot at time {2}ms. Skipped.", logContext, ex.Message, screenshot.Time));
				return null;
			}
		}

		/// <summary>
		/// Histograms of the first and last decodable screenshots act as start and final
		/// references, and every frame between them is scored in parallel and keyed by capture
		/// time. With no decodable screenshot, the loop bounds become count and 0, nothing runs,
		/// and the result is 0.
		/// </summary>
		private ushort CalculateVisualProgress(int countScreenShots, string logContext, ILogger log)
		{
			ushort speedIndex = 0;
			if (countScreenShots > 0)
			{
				var dictionaryFrameProgress = new SortedDictionary<int, double>();
				var dictionaryFrameProgressLock = new object();

				// Get the first screenshot that has a valid histogram.
				int[,] firstHistogram = null;
				int firstIndex;
				for (firstIndex = 0; firstIndex < countScreenShots; firstIndex++)
				{
					// A null logger means failures during the reference search are not logged; the
					// parallel pass logs them instead.
					firstHistogram = CreateScreenshotHistogram(_screenshots[firstIndex], logContext, null);
					if (firstHistogram != null)
						break;
				}

				// Get the last screenshot that has a valid histogram.
				int[,] lastHistogram = null;
				int lastIndex;
				for (lastIndex = countScreenShots - 1; lastIndex >= 0; lastIndex--)
				{
					lastHistogram = CreateScreenshotHistogram(_screenshots[lastIndex], logContext, null);
					if (lastHistogram != null)
						break;
				}

				// The range includes lastIndex; frames outside the first and last decodable ones
				// are not scored.
				Parallel.For(firstIndex, lastIndex + 1, idx =>
				{
					// Process data.
					var screenshot = _screenshots[idx];
					var histogram = CreateScreenshotHistogram(screenshot, logContext, log);

					// An undecodable frame adds no point to the curve.
					if (histogram == null)
						return;
					var progress = CalculateFrameProgress(histogram, firstHistogram, lastHistogram);

					// SortedDictionary is not safe for parallel writers, so all writes share this
					// lock. Two screenshots with the same time leave whichever write came last.
					lock (dictionaryFrameProgressLock)
					{
						dictionaryFrameProgress[screenshot.Time] = progress;
					}

					if (log != null && log.AllowDebug)
						log.From().Debug(string.Format("({0}) {1,5:#####}ms: {2,3:###}% Complete", logContext, screenshot.Time, progress));
				});

				// The double sum is clamped before the cast, so for example 70000 becomes 65535.
				speedIndex = (ushort)Math.Min(ushort.MaxValue, CalculateSpeedIndex(dictionaryFrameProgress, log));
			}

			return speedIndex;
		}

		/// <summary>
		/// Always uses the managed optimized strategy.
		/// </summary>
		private int[,] CreateImageHistogram(Bitmap bitmap, ILogger log)
		{
			var speedIndexHistogram = new SpeedIndexHistogram(bitmap, new OptimizedCSharpSpeedIndexHistogram());
			return speedIndexHistogram.Data;
		}

		#region SpeedIndex Histogram Implementations
		/// <summary>
		/// Holds the [channel, level] counts computed by the given strategy at construction.
		/// </summary>
		class SpeedIndexHistogram
		{
			public const int ColorChannels = 3; // Red-Green-Blue or Hue-Saturation-Luminance
			public const int BitsPerColorChannel = 8; // Used in setting LuminanceLevels
			public const int LuminanceLevels = 256; // 2^BitsPerColorChannel
			/// <summary>
			/// A pixel is skipped only when all three channels are at or above this level.
			/// </summary>
			public const int WhiteArtifactLuminanceSlop = 250; // Luminance levels above this are probably just white portions of the background.

			public int[,] Data { get; set; }
			public SpeedIndexHistogram(Bitmap bitmap, SpeedIndexHistogramStrategy strategy)
			{
				Data = strategy.Apply(bitmap);
			}
		}

		/// <summary>
		/// Each strategy maps a bitmap to a 3×256 count array.
		/// </summary>
		abstract class SpeedIndexHistogramStrategy
		{
			public abstract int[,] Apply(Bitmap bitmap);
		}

		/// <summary>		
		/// This implementation is a reference for verification.  It should not be called in production code.	
		/// </summary>		
		class ReferenceCSharpSpeedIndexHistogram : SpeedIndexHistogramStrategy
		{
			/// <summary>
			/// Per-pixel GetPixel walk; row 0 counts red, row 1 green and row 2 blue.
			/// </summary>
			public override int[,] Apply(Bitmap bitmap)
			{
				var width = bitmap.Width;
				var height = bitmap.Height;
				var histogram = new int[SpeedIndexHistogram.ColorChannels, SpeedIndexHistogram.LuminanceLevels];
				for (var row = 0; row < height; row++)
				{
					for (var column = 0; column < width; column++)
					{
						var pixel = bitmap.GetPixel(column, row);
						var blue = pixel.B;
						var green = pixel.G;
						var red = pixel.R;
						// Near-white pixels, with every channel at 250 or more, are left out, so a
						// white background does not weigh on progress.
						if (blue < SpeedIndexHistogram.WhiteArtifactLuminanceSlop ||
							green < SpeedIndexHistogram.WhiteArtifactLuminanceSlop ||
							red < SpeedIndexHistogram.WhiteArtifactLuminanceSlop)
						{
							histogram[0, red]++;
							histogram[1, green]++;
							histogram[2, blue]++;
						}
					}
				}
				return histogram;
			}
		}

		/// <summary>		
		/// An optimized C# SpeedIndex implementation for processing Bitmaps.		
		/// It is not as fast as the optimized C++ implementation, but is faster		
		/// than the reference C# version.		
		/// </summary>		
		class OptimizedCSharpSpeedIndexHistogram : SpeedIndexHistogramStrategy
		{
			/// <summary>
			/// Locks the bitmap, copies the whole locked buffer into managed memory, then walks
			/// each row by stride and each pixel by bytesPerPixel. The first three bytes of each
			/// pixel are counted into rows 0 to 2; CalculateFrameProgress treats the rows alike, so
			/// their order does not change the score.
			/// </summary>
			public override int[,] Apply(Bitmap bitmap)
			{
				BitmapData bitmapData = null;
				try
				{
					// Lock the unmanaged memory, so we can do unsafe operations to it directly.
					bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
						ImageLockMode.ReadWrite,
						bitmap.PixelFormat);

					// Bytes per pixel come from the format's bit size, for example 32 bits giving
					// 4.
					var bytesPerPixel = Image.GetPixelFormatSize(bitmap.PixelFormat) / 8;
					var absoluteStride = Math.Abs(bitmapData.Stride);
					var imagePtr = bitmapData.Scan0;
					var heightInPixels = bitmapData.Height;
					var widthInBytes = bitmapData.Width * bytesPerPixel;

					// If bitmapData is mirrored, we want to point it to upper-left pixel
					//(the last row in memory will be the first row of the bitmap)
					if (bitmapData.Stride < 0)
						imagePtr = IntPtr.Add(imagePtr, heightInPixels * -absoluteStride);

					// Stride times height covers every row including its end padding.
					var bytes = absoluteStride * bitmap.Height;
					var rgbValues = new byte[bytes];

					// Fill the array with the image data
					Marshal.Copy(imagePtr, rgbValues, 0, rgbValues.Length);
					var pixelColors = new int[SpeedIndexHistogram.ColorChannels];
					int row, idx;
					bool white;
					var histogram = new int[SpeedIndexHistogram.ColorChannels, SpeedIndexHistogram.LuminanceLevels];
					// We can't run this in parallel because the (R,G,B) histogram sum must be accurate
					for (row = 0; row < heightInPixels; ++row)
					{
						// Row starts use the stride, so padding bytes at row ends are never read
						// as pixels.
						idx = row * absoluteStride;
						for (var columnOffset = 0; columnOffset < widthInBytes; columnOffset += bytesPerPixel)
						{
							white = true;
							for (var colorChannel = 0; colorChannel < SpeedIndexHistogram.ColorChannels; colorChannel++)
							{
								// Get the intensity for a single channel (Blue, Green, or Red)
								pixelColors[colorChannel] = rgbValues[idx + columnOffset + colorChannel];
								// Check if the pixel is considered "white"
								if (white && pixelColors[colorChannel] < SpeedIndexHistogram.WhiteArtifactLuminanceSlop)
									white = false;
							}
							// A pixel is counted only if at least one channel is below the white
							// threshold.
							if (white)
								continue; // Skip the pixel if it's try "white"
							// Update the rolling Red, Green, and Blue histograms
							for (var colorChannel = 0; colorChannel < SpeedIndexHistogram.ColorChannels; colorChannel++)
								histogram[colorChannel, pixelColors[colorChannel]]++;
						}
					}
					return histogram;

				}
				finally
				{
					// Unlock the unmanaged memory
					if (bitmapData != null)
						bitmap.UnlockBits(bitmapData);
				}
			}
		}


		/// <summary>		
		/// An optimized C++ SpeedIndex implementation for processing Bitmaps. 	
		/// Approximately 40% faster than the optimized C# version.		
		/// </summary>		
		class OptimizedCppSpeedIndexHistogram : SpeedIndexHistogramStrategy
		{
			/// <summary>
			/// Same locking as the managed version, but a native routine fills a flat array of 768
			/// values, which is then reshaped to [3,256].
			/// </summary>
			public override int[,] Apply(Bitmap bitmap)
			{
				BitmapData bitmapData = null;

				try
				{
					// Lock the unmanaged memory, so we can do unsafe operations to it directly.
					bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
						ImageLockMode.ReadWrite,
						bitmap.PixelFormat);

					var bytesPerPixel = Image.GetPixelFormatSize(bitmap.PixelFormat) / 8;
					var imagePtr = bitmapData.Scan0;
					var heightInPixels = bitmapData.Height;
					var widthInBytes = bitmapData.Width * bytesPerPixel;

					// If bitmapData is mirrored, we want to point it to upper-left pixel
					//(the last row in memory will be the first row of the bitmap)
					if (bitmapData.Stride < 0)
						imagePtr = IntPtr.Add(imagePtr, heightInPixels * bitmapData.Stride);
					var histogramResult = new int[SpeedIndexHistogram.ColorChannels * SpeedIndexHistogram.LuminanceLevels];
					NativeFunctions.GetSpeedIndexHistogram(imagePtr, widthInBytes, heightInPixels, bytesPerPixel, Math.Abs(bitmapData.Stride), 3, SpeedIndexHistogram.LuminanceLevels, SpeedIndexHistogram.WhiteArtifactLuminanceSlop, histogramResult);
					var histogram = new int[3, 256];
					// The byte count is 768 × 4 = 3072; with row-major layout, flat index
					// c×256+level lands at [c, level].
					Buffer.BlockCopy(histogramResult, 0, histogram, 0, histogramResult.Length * sizeof(int));
					return histogram;
				}
				finally
				{
					// Unlock the unmanaged memory
					if (bitmapData != null)
						bitmap.UnlockBits(bitmapData);
				}
			}

			/// <summary>
			/// Provides the link to the native C++ code
			/// </summary>
			private static class NativeFunctions
			{
				/// <summary>
				/// NativeUtilities implementation of SpeedIndex calculations from screenshot bitmaps
				/// </summary>
				/// <param name="bitmapDataScan0">A pointer to the first line of the bitmap</param>
				/// <param name="widthInBytes">(Bitmap.Width * Pixel size in bytes (4 for FormatRgbaColor32Bit))</param>
				/// <param name="heightInPixels">Bitmap.Height</param>
				/// <param name="bytesPerPixel">The pixel size in bytes (4 for FormatRgbaColor32Bit)</param>
				/// <param name="absoluteBitmapDataStride">Distance in bytes between pixels in adjacent rows</param>
				/// <param name="colorChannels">3 for Red, Green, Blue</param>
				/// <param name="LuminanceLevels">Normally 256</param>
				/// <param name="LuminanceSlop">Maximum luminance level to filter out (options are: 250 (normal screenshot), 0 (for tests))</param>
				/// <param name="flattenedHistogram">colorChannels * LuminanceLevels in serial layout (eg [red[256], green[256], blue[256]].</param>
				/// <returns>0 on success, non-zero on error</returns> 
				[DllImport("NativeUtilities.x64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
				public static extern int GetSpeedIndexHistogram(
					[In] IntPtr bitmapDataScan0,
					[In] int widthInBytes,     //(width * bytesPerPixel)
					[In] int heightInPixels,
					[In] int bytesPerPixel,
					[In] int absoluteBitmapDataStride,
					[In] int colorChannels,		// should be 3 (Red, Green, Blue)
					[In] int LuminanceLevels,			// should be 256
					[In] int whiteArtifactSlop,		// A constant to designate the luminence below which we ignore pixels
					[In, Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 768)] int[] flattenedHistogram);			// an array of size colorChannels*LuminanceLevels			
			}
		}
		#endregion // SpeedIndex Histogram Implementations

		/// <summary>
		/// Generates the results progress data and associates it with the resultsData object
		/// </summary>
		/// <param name="resultsData"></param>
		/// <param name="test"></param>
		/// <param name="transactionStepIndex"></param>
		/// <param name="dictionaryCaptureFileData"></param>
		/// <param name="log"></param>
		private void HandleScreenShotCaptureData(IScreenShotResultsData resultsData, SyntheticNodeTest test, byte transactionStepIndex, IDictionary<byte, CaptureFileData> dictionaryCaptureFileData, ILogger log)
		{
			// With no screenshots or no test, nothing is done, including the final capture.
			// Otherwise capture data is found or created per step, the filmstrip and
			// visual-progress score are built when the test enables them, and the final capture is
			// then handled.
			var countScreenShots = _screenshots.Count;
			if (0 == countScreenShots || null == test)
				return;

			var logContext = "test_id=" + test.TestKey;

			CaptureFileData captureFileData = null;
			// Capture data is keyed by step index, so steps that share the map write into separate
			// entries.
			if (null == dictionaryCaptureFileData || !dictionaryCaptureFileData.TryGetValue(transactionStepIndex, out captureFileData))
			{
				captureFileData = new CaptureFileData(test.SyntheticLocationId);
				captureFileData.StoreInDataCenter = test.DoUploadCapturesToDataCenterCaptureServer;
				// Stored back so later calls for the same step reuse this object.
				if (null != dictionaryCaptureFileData)
					dictionaryCaptureFileData[transactionStepIndex] = captureFileData;
			}

			// Only compute speed index if Capture Option has been turned on
			if (test.DoCaptureSnapshotFilmStrip)
			{
				if (log != null && log.AllowDebug)
					log.From().Debug(string.Format("Processing {0} screenshots ({1})", countScreenShots, logContext));

				LoggerTimer t = null;
				var synStepResults = resultsData as SyntheticNodeTestResultsData;
				// The score is computed only for browser step results and only when the shared
				// SyntheticNodeUtility switch allows it.
				if (null != synStepResults && SyntheticNodeUtility.AllowSpeedIndexCalculationsOnFilmstrip)
				{
					t = new LoggerTimer(log, "Calculate SpeedIndex (" + logContext + ")");
					var speedIndex = CalculateVisualProgress(countScreenShots, logContext, log);
					synStepResults.SpeedIndex = speedIndex;
					t.Suffix = String.Format(" = {0}", speedIndex);
					t.Counter = countScreenShots;
					// Stops the timer after the suffix and counter are set, so the logged timing
					// carries both.
					t.Stop(); // Time this operation
				}

				// Create screenshots
				// Time operation
				t = new LoggerTimer(log, "Finalized screenshots (" + logContext + ")");
				// Every screenshot goes to GetImageData in order, with true and false for its two
				// flags.
				for (var i = 0; i < countScreenShots; i++)
				{
					var screenshot = _screenshots[i];
					HarScreenShot.GetImageData(test, captureFileData, screenshot.DataUrl, screenshot.Time, resultsData, true, false, log);
				}

				SyntheticNodeUtility.FinalizeFilmStripData(resultsData, captureFileData);

				// Update the total size after screenshots were processed
				if (null != synStepResults)
				{
					// Downloaded filmstrip bytes are recalculated after all frames have been
					// stored.
					synStepResults.UpdateFilmStripDownloadedBytes();
				}

				// Report how long the task took and done
				t.Counter = countScreenShots;
				t.Stop();
			}

			// Runs whether or not the filmstrip was built, with both earlier-step error flags
			// false.
			HandleScreenShotFinalCaptureData(resultsData, test, captureFileData, false, false, log);
		}

		/// <summary>
		/// Associates script error data with the test result.
		/// </summary>
		/// <param name="resultsData"></param>
		/// <param name="scriptErrors"></param>
		public void HandleScriptError(SyntheticNodeTestResultsData resultsData, IList<HarScriptError> scriptErrors)
		{
			// Needs a non-null list; an empty list leaves the results' dictionary unchanged.
			if (scriptErrors.Count == 0)
				return;

			resultsData.ScriptErrorDictionary = ConvertScriptErrorListToScriptErrorDictionary(scriptErrors);
		}

		/// <summary>
		/// Groups errors by GetKeyString: the first error with a key is stored, and each later one
		/// with that key only raises the stored entry's CountRepeats by 1. Example: three errors
		/// where two share a key give two entries.
		/// </summary>
		public SyntheticNodeScriptErrorDictionary ConvertScriptErrorListToScriptErrorDictionary(
			IList<HarScriptError> scriptErrors)
		{
			var scriptErrorDictionary = new SyntheticNodeScriptErrorDictionary();
			var dictionaryScriptErrors = scriptErrorDictionary.DictionaryScriptErrors;
			foreach (var scriptError in scriptErrors)
			{
				var scriptKey = scriptError.GetKeyString();
				var scriptErrorMetric = ConvertScriptErrorToScriptErrorMetric(scriptError);

				if (dictionaryScriptErrors.ContainsKey(scriptKey))
					dictionaryScriptErrors[scriptKey].CountRepeats += 1;
				else
					dictionaryScriptErrors.Add(scriptKey, scriptErrorMetric);
			}

			// Assigns back the same dictionary object that was filled above.
			scriptErrorDictionary.DictionaryScriptErrors = dictionaryScriptErrors;

			return scriptErrorDictionary;
		}

		public SyntheticNodeScriptErrorMetric ConvertScriptErrorToScriptErrorMetric(HarScriptError scriptError)
		{
			// Copies line number, error code, message and URL into a new metric.
			var scriptErrorMetric = new SyntheticNodeScriptErrorMetric(
				scriptError.LineNumber,
				scriptError.ErrorCode,
				scriptError.ErrorMessage,
				scriptError.Url);

			return scriptErrorMetric;
		}

		/// <summary>
		/// Only handles the data for the final capture of the filmstrip
		/// </summary>
		/// <param name="resultsData"></param>
		/// <param name="test"></param>
		/// <param name="captureFileData"></param>
		/// <param name="lastStepHasErrorAny"></param>
		/// <param name="lastStepHasErrorPage"></param>
		/// <param name="log"></param>
		public void HandleScreenShotFinalCaptureData(IScreenShotResultsData resultsData, SyntheticNodeTest test, CaptureFileData captureFileData, bool lastStepHasErrorAny, bool lastStepHasErrorPage, ILogger log)
		{
			// Only the last screenshot can become the final capture.
			var cct = _screenshots.Count;
			if (0 == cct)
				return;

			// Computed before the check and passed on, so GetImageData learns whether this is an
			// on-error capture.
			var captureOnError = test.IsCaptureSnapshotFinalOnError(resultsData, lastStepHasErrorAny, lastStepHasErrorPage);

			// The non-short-circuit | changes nothing here, because both operands are plain bools.
			if (test.DoCaptureSnapshotFinal | captureOnError)
			{
				var screenshot = _screenshots[cct - 1];
				HarScreenShot.GetImageData(test, captureFileData, screenshot.DataUrl, screenshot.Time, resultsData, false, captureOnError, log);
			}
		}

		/// <summary>
		/// Values that are not arrays, and null, are ignored; arrays are read into the existing
		/// container.
		/// </summary>
		public void AssignScreenshotData(JsonObject json)
		{
			if (null == json || !json.IsArray)
				return;

			_screenshots.Read(json);
		}
		#endregion

		#region Methods - Private/Protected

		/// <summary>
		/// Runs only when no runtime is set. It takes the earliest entry start that is after
		/// MinValue and before the current UTC time, and falls back to now when none qualifies.
		/// Example: starts MinValue, 10:00:02 and 10:00:01 give 10:00:01.
		/// </summary>
		private void CheckActualRuntime(SyntheticNodeTest test, SyntheticNodeTestResultsData resultsData, int transactionStepIndex, HarPage page, ILogger log)
		{
			if (!resultsData.ActualRuntime.Equals(DateTime.MinValue))
				return;

			var entries = Entries;
			var countEntries = entries.Count;
			var dt = DateTime.UtcNow;

			DateTime dtTmp;
			HarEntry entry;
			for (var i = 0; i < countEntries; ++i)
			{
				entry = entries[i];

				dtTmp = entry.StartedDateTime;
				if (DateTime.MinValue < dtTmp && dtTmp < dt)
					dt = dtTmp;
			}

			resultsData.ActualRuntime = dt;

			// The step number in the log is 1-based, and the page's raw JSON start text is
			// included for comparison.
			if (null != log)
			{
				if (null != test)
					log.From().Warn("(test_id={0}, win={1}, step-#{2}) -  corrected bad actual runtime to '{3}' (from json='{4}')", test.TestKey, DateTimeUtility.GetString(test.ReportWindowTime, DateTimeUtility.Format.Iso8601), transactionStepIndex + 1, DateTimeUtility.GetString(resultsData.ActualRuntime, DateTimeUtility.Format.Iso8601Milliseconds), page.StartedDateTimeJson);
				else
					log.Warn("HarLog.CheckActualRuntime (step-#{0}) - corrected bad actual runtime to '{1}' (from json='{2}')", transactionStepIndex + 1, DateTimeUtility.GetString(resultsData.ActualRuntime, DateTimeUtility.Format.Iso8601Milliseconds), page.StartedDateTimeJson);
			}
		}

		/// <summary>
		/// Standard dispose pattern: only a managed dispose clears state and disposes the
		/// container, while both paths set it to null, which makes later calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!HasDisposed)
			{
				if (disposing)
				{
					Clear();

					ObjectUtility.SafeDispose(ref _screenshots);
				}

				_screenshots = null;
			}
		}

		#endregion

		#region Native Methods
		#endregion

		#region Destructor and IDisposable

		~ScreenShotHarLog()
		{
			// The finalizer path skips Clear and disposal of managed objects.
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			// Finalization is no longer needed once managed disposal is done.
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Alert Firing
		
		/// <summary>
		/// Inner-joins handled alert results with the test's alert group items on AlertId equal to
		/// Id. Either list being null gives an empty dictionary. ToDictionary throws if one result
		/// matches two items with the same Id.
		/// </summary>
		public Dictionary<HarAlertResult, FeederAlertGroupItem> GetHandledAlertGroupItemsDict(SyntheticNodeTest test, IList<HarAlertResult> handledHarAlerts)
		{
			var listAlertGroupItems = test.ListAlertGroupItems;
			Dictionary<HarAlertResult, FeederAlertGroupItem> alertDict = new Dictionary<HarAlertResult, FeederAlertGroupItem>();
			if (listAlertGroupItems != null && handledHarAlerts != null)
			{
				IEnumerable<Tuple<HarAlertResult, FeederAlertGroupItem>> handledAlertsWithSetups =
					handledHarAlerts.Join(listAlertGroupItems,
                    harAlertResult => harAlertResult.AlertId,
                    feederAlertGroupItem => feederAlertGroupItem.Id,
                    (harAlertResult, feederAlertGroupItem) => Tuple.Create(harAlertResult, feederAlertGroupItem));

				alertDict = handledAlertsWithSetups.ToDictionary(x => x.Item1, x => x.Item2); // Key is a HarAlertResult
			}

			return alertDict;
		}

		/// <summary>
		/// Fires only triggered alerts whose trigger step equals currentStepIndex. Filter-type
		/// alerts may be skipped by their filter and record a 1-based step; the others fire only at
		/// step 0 and record 0.
		/// </summary>
		public void FireTriggeredAlerts(Dictionary<HarAlertResult, FeederAlertGroupItem> handledAlertDict, PrimaryBaseSyntheticNodeTestResultsData results, SyntheticNodeTest test, int currentStepIndex)
		{
			// Handle triggered alerts only
			foreach (var entry in handledAlertDict)
			{
				var harAlert = entry.Key;
				var alert = entry.Value;

				// Both conditions must hold, so alerts triggered at other steps are left for the
				// calls for those steps.
				if (harAlert.IsTriggered && (harAlert.TriggeredStepIndex == currentStepIndex))
				{
					// Stays 0 for alerts without a filter-type match.
					byte triggeredStepIndex = 0;

					if (alert.HasFilterTypeMatch)
					{
						var emulatedResults = results as SyntheticNodeEmulatedTestResultsData;
						// The filter applies only to emulated results. It skips alerts already
						// triggered and alerts whose filter rejects the step name, address,
						// 1-based step number or last-step flag; the last-step flag is true when
						// NextStep is null.
						if (emulatedResults != null && (results.IsAlertAlreadyTriggered(alert.Id) || !alert.IsFilterMatch(emulatedResults.StepName, emulatedResults.Address, (byte)(currentStepIndex + 1), (null == emulatedResults.NextStep))))
							continue;

						triggeredStepIndex = (byte)(currentStepIndex + 1);
					}
					else if (currentStepIndex > 0)	// All final alerts should have a value of false in HasFilterTypeMatch and currentStepIndex == 0
					{
						// Non-filter alerts are skipped after the first step, so they fire at most
						// once per run.
						continue;
					}

					ushort errorCode = 0;
					// Only alerts treated as page failures set an error code; otherwise 0 is
					// passed.
					if (harAlert.TreatAsPageFailure)
					{
						errorCode = GenerateAndSetErrorCode(alert, results);
					}

					// Critical status comes from IsAlertCritical; the remaining arguments are
					// fixed values apart from the error code and step index.
					results.AddTriggeredAlertGroupItem(alert.Id, alert.AlertTypeId, alert.AlertSubtypeId, IsAlertCritical(alert), true, 0.0f, errorCode, null, null, null, triggeredStepIndex);
				}
			}
		}

		/// <summary>
		/// Removes every alert group item whose Id equals the AlertId of any handled result, then
		/// assigns the list back to the test.
		/// </summary>
		public static void RemoveHandledAlerts(SyntheticNodeTest test, Dictionary<HarAlertResult, FeederAlertGroupItem> handledAlertDict)
		{
			var listAlertGroupItems = test.ListAlertGroupItems;
			if (listAlertGroupItems != null)
			{
				foreach (var entry in handledAlertDict)
				{
					listAlertGroupItems.RemoveAll(x => x.Id == entry.Key.AlertId);
				}
			}
			test.ListAlertGroupItems = listAlertGroupItems;
		}

		/// <summary>
		/// Subtypes 10 and 13 map to the named WinHttp code and every other subtype to 0. For
		/// emulated results, the final metric after redirects receives this code, including 0.
		/// </summary>
		private ushort GenerateAndSetErrorCode(FeederAlertGroupItem alert, PrimaryBaseSyntheticNodeTestResultsData results)
		{
			ushort errorCode = 0;
			switch (alert.AlertSubtypeId)
			{
				case 10:
				case 13:
                    errorCode = Convert.ToUInt16(WinHttpErrorCode.ERROR_INTERNET_FLASH_SCRIPT_EXCEPTION);
					break;
			}

			var emulatedResults = results as SyntheticNodeEmulatedTestResultsData;
			if (emulatedResults != null)
			{
				emulatedResults.PageMetric.GetFinalMetric().ErrorCode = errorCode;
			}

			return errorCode;
		}

		/// <summary>
		/// Level id 1 alone counts as critical.
		/// </summary>
		private bool IsAlertCritical(FeederAlertGroupItem alert)
		{
			return alert.AlertTriggerLevelId == 1;
		}

		#endregion
	}
}
