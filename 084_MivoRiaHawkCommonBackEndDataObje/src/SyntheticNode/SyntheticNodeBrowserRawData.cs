/*
 * Holds the browser measurements of a synthetic node test run on top of
 * SyntheticNodeEmulatedRawData: page timings, paint and layout scores, counters and the captured
 * script errors. It moves them between a version-gated binary record, JSON dictionaries, XML nodes
 * and HTML table cells, and Randomize fills them in the same version order the binary reader and
 * writer use. Update folds one step's test result in at a time, summing timings and keeping
 * running averages of scores with per-score step counters, and it calls base.Update only after the
 * browser fields are saved. GetMetricValue, AggregateMeasurement and HandleMacros expose each
 * stored value to reports and notifications and pass unknown keys to the base class. Equality
 * relaxes its checks when either side was read from binary, JSON or XML, because each format keeps
 * a different subset of the data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	//=====================================================================
	// Contains the raw data (timing and values) for a Synthetic-Node-Browser test
	//=====================================================================
	public class SyntheticNodeBrowserRawData : SyntheticNodeEmulatedRawData, IEquatable<SyntheticNodeBrowserRawData>
	{
		//=====================================================================
		public const byte CurrentVersionValueSNB = 12;
		/// <summary>
		/// Every randomize key below is built as ClassName plus a dot plus a field name, for
		/// example "SyntheticNodeBrowserRawData.SpeedIndex", so changing this string changes every
		/// one of those keys at once.
		/// </summary>
		public const string ClassName = "SyntheticNodeBrowserRawData";


		//=====================================================================

		#region Constants

		//=====================================================================

		public const string RandomizeAboveTheFoldTimeKey = SyntheticNodeBrowserRawData.ClassName + ".AboveTheFoldTimeMSec";
		/// <summary>
		/// Each of these keys names one randomized value. They are handed to RandomizeParameter or
		/// BooleanRandomizeParameter in the static fields below and reach RandomizeUtility through
		/// those objects.
		/// </summary>
		public const string RandomizeAverageFramesPerSecondKey = SyntheticNodeBrowserRawData.ClassName + ".AverageFramesPerSecond";
		public const string RandomizeCountFilmStripImagesKey = SyntheticNodeBrowserRawData.ClassName + ".CountFilmStripImages";
		public const string RandomizeCountScreenCapturesKey = SyntheticNodeBrowserRawData.ClassName + ".CountScreenCaptures";
		public const string RandomizeCountScriptErrorsKey = SyntheticNodeBrowserRawData.ClassName + ".CountScriptErrors";
		public const string RandomizeCumulativeLayoutShiftKey = SyntheticNodeBrowserRawData.ClassName + ".CumulativeLayoutShift";
		public const string RandomizeCumulativeLayoutShiftScoreKey = SyntheticNodeBrowserRawData.ClassName + ".CumulativeLayoutShiftScore";
		public const string RandomizeCoreWebVitalsExperienceScoreKey = SyntheticNodeBrowserRawData.ClassName + ".CoreWebVitalsExperienceScore";
		public const string RandomizeDocumentCompleteTimeMSecKey = SyntheticNodeBrowserRawData.ClassName + ".DocumentCompleteTimeMSec";
		public const string RandomizeDomContentLoadedEventTimeMSecKey = SyntheticNodeBrowserRawData.ClassName + ".DomContentLoadedEventTimeMSec";
		public const string RandomizeDomInteractiveTimeMSecKey = SyntheticNodeBrowserRawData.ClassName + ".DomInteractiveTimeMSec";
		public const string RandomizeDomTimeMSecKey = SyntheticNodeBrowserRawData.ClassName + ".DomTimeMSec";
		public const string RandomizeFirstContentfulPaintScoreKey = SyntheticNodeBrowserRawData.ClassName + ".FirstContentfulPaintScore";
		public const string RandomizeFirstContentfulPaintTimeMSecKey = SyntheticNodeBrowserRawData.ClassName + ".FirstContentfulPaintTimeMSec";
		public const string RandomizeFirstPaintMSecKey = SyntheticNodeBrowserRawData.ClassName + ".FirstPaintMSec";
		/// <summary>
		/// HasTotalBlockingTime and HasWebVitalMetrics are the only dedicated keys for a yes/no
		/// choice. The other presence flags further down reuse a score key with ".Has" appended.
		/// </summary>
		public const string RandomizeHasTotalBlockingTimeKey = SyntheticNodeBrowserRawData.ClassName + ".HasTotalBlockingTime";
		public const string RandomizeHasWebVitalMetricsKey = SyntheticNodeBrowserRawData.ClassName + ".HasWebVitalMetrics";
		public const string RandomizeLargestContentfulPaintScoreKey = SyntheticNodeBrowserRawData.ClassName + ".LargestContentfulPaintScore";
		public const string RandomizeLargestContentfulPaintTimeMSecKey = SyntheticNodeBrowserRawData.ClassName + ".LargestContentfulPaintTimeMSec";
		public const string RandomizeLegacyExperienceScoreKey = SyntheticNodeBrowserRawData.ClassName + ".LegacyExperienceScore";
		public const string RandomizeLoadEventTimeMSecKey = SyntheticNodeBrowserRawData.ClassName + ".LoadEventTimeMSec";
		public const string RandomizeSpeedIndexKey = SyntheticNodeBrowserRawData.ClassName + ".SpeedIndex";
		public const string RandomizeStartRenderingTimeMSecKey = SyntheticNodeBrowserRawData.ClassName + ".StartRenderingTimeMSec";
		public const string RandomizeTimeToInteractiveMSecKey = SyntheticNodeBrowserRawData.ClassName + ".TimeToInteractiveMSec";
		public const string RandomizeTitleTimeMSecKey = SyntheticNodeBrowserRawData.ClassName + ".TitleTimeMSec";
		public const string RandomizeTotalBlockingTimeMSecKey = SyntheticNodeBrowserRawData.ClassName + ".TotalBlockingTimeMSec";
		public const string RandomizeTotalBlockingTimeScoreKey = SyntheticNodeBrowserRawData.ClassName + ".TotalBlockingTimeScore";
		/// <summary>
		/// The version key is also the one passed to RandomizeUtility.GetVersionParameters in
		/// GetVersionParameters, so both places must keep using this same constant.
		/// </summary>
		public const string RandomizeVersionSNBKey = SyntheticNodeBrowserRawData.ClassName + ".Version";
		public const string RandomizeVisuallyCompleteTimeMSecKey = SyntheticNodeBrowserRawData.ClassName + ".VisuallyCompleteTimeMSec";


		//=====================================================================
		private const string JsonKeyAverageFramesPerSecond = "AverageFramesPerSecond";
		/// <summary>
		/// These strings are the on-disk names for JSON keys and, in Write(XmlNode) and
		/// Read(XmlNode), for XML element names. Several differ from the property names, such as
		/// "DomLoad", "RenderStart", "TimeToTitle" and "JsFailures". Renaming one would stop Read
		/// from finding values written under the old name. AverageFramesPerSecond is written at the
		/// top level, and the rest sit under the Counters, Scores or Timings groups.
		/// </summary>
		private const string JsonSubKeyAboveTheFoldTimeMSec = "AboveTheFold";
		private const string JsonSubKeyCoreWebVitalsExperienceScore = "CoreWebVitalsExperienceScore";
		private const string JsonSubKeyCountScreenCaptures = "ScreenCaptures";
		/// <summary>
		/// Unlike its neighbours this key is internal, so other types in the same assembly can
		/// refer to the film strip counter name.
		/// </summary>
		internal const string JsonSubKeyCountFilmStripImages = "FilmstripImages";
		/// <summary>
		/// "JsFailures" serves two roles: the script error count inside the Counters group, and, at
		/// the top level, the array (JSON) or parent element (XML) that holds the script error
		/// objects themselves.
		/// </summary>
		private const string JsonSubKeyCountScriptErrors = "JsFailures";
		private const string JsonSubKeyCumulativeLayoutShift = "CumulativeLayoutShift";
		private const string JsonSubKeyCumulativeLayoutShiftScore = "CumulativeLayoutShiftScore";
		private const string JsonSubKeyDocumentCompleteTimeMSec = "DocumentComplete";
		private const string JsonSubKeyDomContentLoadedEventTimeMSec = "DomContentLoadedEvent";
		private const string JsonSubKeyDomInteractiveTimeMSec = "DomInteractive";
		private const string JsonSubKeyDomTimeMSec = "DomLoad";
		private const string JsonSubKeyFirstContentfulPaintTimeMSec = "FirstContentfulPaintTime";
		private const string JsonSubKeyFirstContentfulPaintTimeScore = "FirstContentfulPaintScore";
		private const string JsonSubKeyFirstPaintTimeMSec = "FirstPaintTime";
		private const string JsonSubKeyLargestContentfulPaintTimeMSec = "LargestContentfulPaintTime";
		private const string JsonSubKeyLargestContentfulPaintTimeScore = "LargestContentfulPaintScore";
		private const string JsonSubKeyLegacyExperienceScore = "LegacyExperienceScore";
		private const string JsonSubKeyLoadEventTimeMSec = "LoadEvent";
		private const string JsonSubKeyStartRenderingTimeMSec = "RenderStart";
		private const string JsonSubKeySpeedIndex = "SpeedIndex";
		private const string JsonSubKeyTimeToInteractiveMSec = "TimeToInteractive";
		private const string JsonSubKeyTitleTimeMSec = "TimeToTitle";
		private const string JsonSubKeyTotalBlockingTime = "TotalBlockingTime";
		private const string JsonSubKeyTotalBlockingTimeScore = "TotalBlockingTimeScore";
		private const string JsonSubKeyVisuallyCompleteTimeMSec = "VisuallyCompleteTime";
		/// <summary>
		/// Used only by the XML writer. Each script error becomes a repeated child element with
		/// this name under the JsFailures element, where JSON uses an array instead.
		/// </summary>
		private const string XmlSubSubKeyJsError = "JsFailure";

		//=====================================================================
		private static readonly RandomizeParameter RandomizeVersionSNB = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeVersionSNBKey, new long[] { SyntheticNodeBrowserRawData.CurrentVersionValueSNB });
		/// <summary>
		/// The version parameter lists a single value, CurrentVersionValueSNB (12). Randomize
		/// assigns the drawn byte through the VersionSNB setter, and every version-gated branch
		/// there depends on it.
		/// </summary>
		private static readonly RandomizeParameter RandomizeAboveTheFoldTime = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeAboveTheFoldTimeKey, 100L, 5000L);
		/// <summary>
		/// Values are given as longs even where the target field is a float.
		/// RandomizeUtility.RandomFloat is used with this one, and RandomInt or RandomUInt with the
		/// integer timings.
		/// </summary>
		private static readonly RandomizeParameter RandomizeAverageFramesPerSecond = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeAverageFramesPerSecondKey, 10L, 120L);
		/// <summary>
		/// This count uses an explicit list instead of two numbers. Of its ten entries five are 0,
		/// and the others run from 5 to 25 in steps of 5.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountFilmStripImages = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeCountFilmStripImagesKey, new long[] { 0, 0, 0, 0, 0, 5, 10, 15, 20, 25 });
		/// <summary>
		/// Screen captures and script errors share the same six-entry list: three zeros followed by
		/// 1, 2 and 3.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountScreenCaptures = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeCountScreenCapturesKey, new long[] { 0, 0, 0, 1, 2, 3 });
		private static readonly RandomizeParameter RandomizeCountScriptErrors = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeCountScriptErrorsKey, new long[] { 0, 0, 0, 1, 2, 3 });
		/// <summary>
		/// The two numbers here are 0 and 1. Randomize rounds the drawn float to three decimals
		/// before storing it.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCumulativeLayoutShift = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeCumulativeLayoutShiftKey, 0L, 1L);
		private static readonly RandomizeParameter RandomizeCumulativeLayoutShiftScore = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeCumulativeLayoutShiftScoreKey, 0L, 100L);
		private static readonly RandomizeParameter RandomizeCoreWebVitalsExperienceScore = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeCoreWebVitalsExperienceScoreKey, 0L, 100L);
		private static readonly RandomizeParameter RandomizeDocumentCompleteTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeDocumentCompleteTimeMSecKey, 0L, 5000L);
		private static readonly RandomizeParameter RandomizeDomContentLoadedEventTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeDomContentLoadedEventTimeMSecKey, 100L, 2000L);
		private static readonly RandomizeParameter RandomizeDomInteractiveTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeDomInteractiveTimeMSecKey, 100L, 2000L);
		private static readonly RandomizeParameter RandomizeDomTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeDomTimeMSecKey, 0L, 2500L);
		private static readonly RandomizeParameter RandomizeFirstContentfulPaintScore = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeFirstContentfulPaintScoreKey, 0L, 100L);
		private static readonly RandomizeParameter RandomizeFirstContentfulPaintTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeFirstContentfulPaintTimeMSecKey, 1L, 10000L);
		private static readonly RandomizeParameter RandomizeFirstPaintMsec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeFirstPaintMSecKey, 1L, 10000L);
		/// <summary>
		/// These Boolean parameters control whether an optional score gets a value at all. Each key
		/// is the score's own key plus ".Has". The second argument is 75 or 50 here, and 25 for
		/// HasWebVitalMetrics.
		/// </summary>
		private static readonly RandomizeParameter RandomizeHasCumulativeLayoutShiftScore = new BooleanRandomizeParameter(SyntheticNodeBrowserRawData.RandomizeCumulativeLayoutShiftScoreKey + ".Has", 75);
		private static readonly RandomizeParameter RandomizeHasCoreWebVitalsExperienceScore = new BooleanRandomizeParameter(SyntheticNodeBrowserRawData.RandomizeCoreWebVitalsExperienceScoreKey + ".Has", 50);
		private static readonly RandomizeParameter RandomizeHasFirstContentfulPaintScore = new BooleanRandomizeParameter(SyntheticNodeBrowserRawData.RandomizeFirstContentfulPaintScoreKey + ".Has", 75);
		private static readonly RandomizeParameter RandomizeHasLargestContentfulPaintScore = new BooleanRandomizeParameter(SyntheticNodeBrowserRawData.RandomizeLargestContentfulPaintScoreKey + ".Has", 75);
		private static readonly RandomizeParameter RandomizeHasLegacyExperienceScore = new BooleanRandomizeParameter(SyntheticNodeBrowserRawData.RandomizeLegacyExperienceScoreKey + ".Has", 75);
		private static readonly RandomizeParameter RandomizeHasTotalBlockingTime = new BooleanRandomizeParameter(SyntheticNodeBrowserRawData.RandomizeHasTotalBlockingTimeKey, 50);
		private static readonly RandomizeParameter RandomizeHasTotalBlockingTimeScore = new BooleanRandomizeParameter(SyntheticNodeBrowserRawData.RandomizeTotalBlockingTimeScoreKey + ".Has", 75);
		/// <summary>
		/// In Randomize this single flag decides whether cumulative layout shift and largest
		/// contentful paint time are both filled or both left alone.
		/// </summary>
		private static readonly RandomizeParameter RandomizeHasWebVitalMetrics = new BooleanRandomizeParameter(SyntheticNodeBrowserRawData.RandomizeHasWebVitalMetricsKey, 25);
		private static readonly RandomizeParameter RandomizeLargestContentfulPaintScore = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeLargestContentfulPaintScoreKey, 0L, 100L);
		private static readonly RandomizeParameter RandomizeLargestContentfulPaintTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeLargestContentfulPaintTimeMSecKey, 0L, 2000L);
		private static readonly RandomizeParameter RandomizeLegacyExperienceScore = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeLegacyExperienceScoreKey, 0L, 100L);
		private static readonly RandomizeParameter RandomizeLoadEventTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeLoadEventTimeMSecKey, 100L, 2000L);
		private static readonly RandomizeParameter RandomizeSpeedIndex = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeSpeedIndexKey, 1000L, 10000L);
		private static readonly RandomizeParameter RandomizeStartRenderingTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeStartRenderingTimeMSecKey, 0L, 2500L);
		private static readonly RandomizeParameter RandomizeTimeToInteractiveMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeTimeToInteractiveMSecKey, 1L, 10000L);
		private static readonly RandomizeParameter RandomizeTitleTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeTitleTimeMSecKey, 0L, 1000L);
		private static readonly RandomizeParameter RandomizeTotalBlockingTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeTotalBlockingTimeMSecKey, 100L, 500L);
		private static readonly RandomizeParameter RandomizeTotalBlockingTimeScore = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeTotalBlockingTimeScoreKey, 0L, 100L);
		private static readonly RandomizeParameter RandomizeVisuallyCompleteTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeVisuallyCompleteTimeMSecKey, 1L, 10000L);

		//=====================================================================
		// Maximum number of script errors that are serialized
		private static short SerializedScriptErrorMaxCount = 5;

		//=====================================================================
		private byte _versionSNB = SyntheticNodeBrowserRawData.CurrentVersionValueSNB;
		/// <summary>
		/// Null in these timing fields means not measured, which is different from 0.
		/// GetMetricValue, AggregateMeasurement and HandleMacros also treat 0 as absent for
		/// document complete, DOM, start rendering and title time.
		/// </summary>
		private int? _aboveTheFoldTimeMSec;
		private float? _averageFramesPerSecond;
		private float? _cumulativeLayoutShift;
		private int? _documentCompleteTimeMSec;
		private int? _domContentLoadedEventTimeMSec;
		private int? _domInteractiveTimeMSec;
		private int? _domTimeMSec;
		/// <summary>
		/// The counters are bytes. Update clamps the summed film strip and script error counts at
		/// byte.MaxValue (255).
		/// </summary>
		private byte _countScriptErrors;
		private byte _countFilmStripImages;
		private byte _countScreenCaptures;
		private int? _firstContentfulPaintTimeMSec = null;
		private int? _firstPaintTimeMSec = null;
		private int? _largestContentfulPaintTimeMSec = null;
		private int? _loadEventTimeMSec;
		private int? _startRenderingTimeMSec;
		private int? _timeToInteractiveMSec;
		private int? _titleTimeMSec;
		private int? _visuallyCompleteTimeMSec;
		/// <summary>
		/// May be null. HasScriptErrors treats null and an empty dictionary alike. It is replaced
		/// wholesale by ReadJsErrors (JSON and XML), Update and RandomizeJsErrors, and the copy
		/// constructor gives the copy its own clone.
		/// </summary>
		private SyntheticNodeScriptErrorDictionary _scriptErrors;
		/// <summary>
		/// Stored as uint. GetMetricValue clamps it to int.MaxValue before reporting.
		/// </summary>
		private uint? _speedIndex;
		/// <summary>
		/// Each counter records how many steps have contributed to the matching running-average
		/// score in Update via HandleTransactionSummaryMetric. None of them is written by the
		/// binary, JSON or XML writers, and Clear sets them all back to 0.
		/// </summary>
		private byte _countStepsWithCoreWebVitalsExperienceScore = 0;
		private byte _countStepsWithCumulativeLayoutShift = 0;
		private byte _countStepsWithCumulativeLayoutShiftScore = 0;
		private byte _countStepsWithFirstContentfulPaintScore = 0;
		private byte _countStepsWithLargestContentfulPaintScore = 0;
		private byte _countStepsWithLegacyExperienceScore = 0;
		private byte _countStepsWithTotalBlockingTimeScore = 0;
		//=====================================================================
		// If true then we have read the JSON (or XML) and should do our best to compare.  
		// Since JSON (or XML) serialized data typically only goes one way then we may not have all the data that we 
		// otherwise might have and we don't need to be so picky about how we compare.
		private bool _isReadFromJsonOrXml = false;


		//=====================================================================
		// Used for the serialization process. Set after we do a transaction set
		//=====================================================================
		public byte VersionSNB
		{
			get { return this._versionSNB; }
			// The setter passes the value through BaseVersionedData.ValidateVersionForReading
			// against the current version. Randomize assigns through it, but ReadNoEndOfRecord
			// stores the raw byte straight into the field.
			private set { this._versionSNB = BaseVersionedData.ValidateVersionForReading(value, SyntheticNodeBrowserRawData.CurrentVersionValueSNB); }
		}

		//=====================================================================
		// Timing - the time when we can view the above the fold content in the viewport (without scrolling) 
		//=====================================================================
		public int? AboveTheFoldTimeMSec
		{
			get { return this._aboveTheFoldTimeMSec; }
			set { this._aboveTheFoldTimeMSec = value; }
		}

		//=====================================================================
		// The average frames per second during painting
		//=====================================================================
		public float? AverageFramesPerSecond
		{
			get { return this._averageFramesPerSecond; }
			set { this._averageFramesPerSecond = value; }
		}

		//=====================================================================
		// The error string obtained from the browser itself (if there is an error)
		//=====================================================================
		public string BrowserErrorString { get; set; }

		//=====================================================================
		// Is the number of images that we captured while measuring
		//=====================================================================
		public byte CountFilmStripImages
		{
			get { return this._countFilmStripImages; }
			set { this._countFilmStripImages = value; }
		}

		//=====================================================================
		// Number of captureScreen() results taken
		//=====================================================================
		public byte CountScreenCaptures
		{
			get { return this._countScreenCaptures; }
			set { this._countScreenCaptures = value; }
		}

		//=====================================================================
		// 	Cumulative Layout Shift
		//=====================================================================
		public float? CumulativeLayoutShift
		{
			get => this._cumulativeLayoutShift;
			set => this._cumulativeLayoutShift = value;
		}

		//=====================================================================
		// 	Cumulative Layout Shift Score
		//=====================================================================
		public float? CumulativeLayoutShiftScore { get; set; } = null;

		//=====================================================================
		// Core Web Vitals score determined by averaging: CLS, FCP, TBT scores, assigning a LCP score of 0 in the absence of a score.
		// This score replaces legacy experience score.
		//=====================================================================
		public float? CoreWebVitalsExperienceScore { get; set; } = null;

		//=====================================================================
		// Number of script errors from running the script
		//=====================================================================
		public override byte CountScriptErrors
		{
			get { return this._countScriptErrors; }
			set { this._countScriptErrors = value; }
		}

		//=====================================================================
		// Timing - the time when all of the parts of the website are complete (sometimes referred to as OnLoadTime)
		//=====================================================================
		public int? DocumentCompleteTimeMSec
		{
			get { return this._documentCompleteTimeMSec; }
			set { this._documentCompleteTimeMSec = value; }
		}

		//=====================================================================
		// Timing - the time when all of the parts of the website are loaded
		//=====================================================================
		public int? DomContentLoadedEventTimeMSec
		{
			get { return this._domContentLoadedEventTimeMSec; }
			set { this._domContentLoadedEventTimeMSec = value; }
		}

		//=====================================================================
		// Timing - the time when the website is ready for user interaction
		//=====================================================================
		public int? DomInteractiveTimeMSec
		{
			get { return this._domInteractiveTimeMSec; }
			set { this._domInteractiveTimeMSec = value; }
		}

		//=====================================================================
		// Timing - the time when the HTML DOM is loaded
		//=====================================================================
		public int? DomTimeMSec
		{
			get { return this._domTimeMSec; }
			set { this._domTimeMSec = value; }
		}

		//=====================================================================
		// Timing - First Contentful Paint (FCP) EventTime
		//=====================================================================
		public int? FirstContentfulPaintTimeMSec
		{
			get { return this._firstContentfulPaintTimeMSec; }
			set { this._firstContentfulPaintTimeMSec = value; }
		}

		//=====================================================================
		// Score based on thresholds identified by Google.
		//=====================================================================
		public float? FirstContentfulPaintScore { get; set; } = null;

		//=====================================================================
		// Timing - First Paint (FP) Event Time
		//=====================================================================
		public int? FirstPaintTimeMSec
		{
			get { return this._firstPaintTimeMSec; }
			set { this._firstPaintTimeMSec = value; }
		}

		//=====================================================================
		// Timing - Largest Contentful Paint (LCP) EventTime
		//=====================================================================
		public int? LargestContentfulPaintTimeMSec
		{
			get { return this._largestContentfulPaintTimeMSec; }
			set { this._largestContentfulPaintTimeMSec = value; }
		}

		//=====================================================================
		// Score based on thresholds identified by Google.
		//=====================================================================
		public float? LargestContentfulPaintScore { get; set; } = null;

		//=====================================================================
		// Score based on thresholds identified by Google.  This 
		// is now considered a legacy score created by Google.  It is no longer the
		// default Google experience score but the CoreWebVitalsExperienceScore (above)
		// is.  This is so that we can use older data that still contains a legacy experience score.
		//=====================================================================
		public float? LegacyExperienceScore { get; set; } = null;

		//=====================================================================
		// Timing - the time when the load event is finished
		//=====================================================================
		public int? LoadEventTimeMSec
		{
			get { return this._loadEventTimeMSec; }
			set { this._loadEventTimeMSec = value; }
		}

		//=====================================================================
		// Returns true if there are any script errors
		//=====================================================================
		public bool HasScriptErrors
		{
			// The null test must come first: && stops there, so a missing dictionary yields false
			// without touching DictionaryScriptErrors.
			get { return (this._scriptErrors != null && this._scriptErrors.DictionaryScriptErrors.Any()); }
		}

		//=====================================================================
		// This is the Speed-Index value from Google at https://sites.google.com/a/webpagetest.org/docs/using-webpagetest/metrics/speed-index
		// Value is calculated in conjunction with the plug-in.
		//=====================================================================
		public uint? SpeedIndex
		{
			get { return this._speedIndex; }
			set { this._speedIndex = value; }
		}

		//=====================================================================
		// Timing - the time when the website begins rendering
		//=====================================================================
		public int? StartRenderingTimeMSec
		{
			get { return this._startRenderingTimeMSec; }
			set { this._startRenderingTimeMSec = value; }
		}

		//=====================================================================
		// Timing - the time when the website is ready for user interaction without any 
		// of noticeable long delays (i.e. not using event handlers for timing) 
		//=====================================================================
		public int? TimeToInteractiveMSec
		{
			get { return this._timeToInteractiveMSec; }
			set { this._timeToInteractiveMSec = value; }
		}

		//=====================================================================
		// Timing - the time when the document (web page) title is rendered
		//=====================================================================
		public int? TitleTimeMSec
		{
			get { return this._titleTimeMSec; }
			set { this._titleTimeMSec = value; }
		}
		//=====================================================================
		// 	Total Blocking Time
		//=====================================================================
		public int? TotalBlockingTime { get; set; } = null;
		//=====================================================================
		// Score based on thresholds identified by Google.
		//=====================================================================
		public float? TotalBlockingTimeScore { get; set; } = null;

		//=====================================================================
		// Timing - the time when portions of the website is visually complete
		//=====================================================================
		public int? VisuallyCompleteTimeMSec
		{
			get { return this._visuallyCompleteTimeMSec; }
			set { this._visuallyCompleteTimeMSec = value; }
		}

		#endregion


		//=====================================================================

		#region Derived Properties

		//=====================================================================

		//=====================================================================
		// Returns total data amount
		//=====================================================================
		public override int DocumentCompleteOrTotalTimeMSec
		{
			// A non-zero document complete time wins, and null or 0 falls through to the base
			// value. For example, 1500 returns 1500, while null returns whatever the base class
			// computes.
			get { return this._documentCompleteTimeMSec.GetValueOrDefault() != 0 ? this._documentCompleteTimeMSec.GetValueOrDefault() : base.DocumentCompleteOrTotalTimeMSec; }
		}

		//=====================================================================
		// Used during reading/writing JSON and XML to be able to correctly handle
		// cases where the storage amount can change based on value (as opposed to being fixed or skipped)
		//=====================================================================
		public override byte JsonVersion
		{
			// A fixed 1, independent of VersionSNB and of the data held.
			get { return 1; }
		}

		//=====================================================================
		// Gets all the allowed report types
		// This collection should only contain unique values
		//=====================================================================
		public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
		{
			get
			{
				// A new list is built on every call, so a caller that changes the returned list
				// affects no other caller. Browser metrics come first and the base class's metrics
				// are appended after them.
				List<AvailablePartitionTestReportMetricType> registeredMetrics = new List<AvailablePartitionTestReportMetricType>();
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserAboveTheFoldTimeMSec);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCumulativeLayoutShift);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCumulativeLayoutShiftScore);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserDocumentCompleteTimeMSec);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserDomContentLoadedEventTimeMSec);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserDomInteractiveTimeMSec);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserDomTimeMSec);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountFilmStripImages);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountRequestsCached);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountRequestsCachedPercentage);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountRequestsNotCached);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserLargestContentfulPaintScore);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserLargestContentfulPaintTimeMSec);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserLegacyExperienceScore);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserLoadEventTimeMSec);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserHasFilmStripImages);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserHasCapturedImageBefore);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserHasScriptErrors);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountScreenCaptures);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountScriptErrors);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserSpeedIndex);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserStartRenderingTimeMSec);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserTitleTimeMSec);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserTimeToInteractiveMSec);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserTotalBlockingTime);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserTotalBlockingTimeScore);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserFirstPaintTimeMSec);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserFirstContentfulPaintScore);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserFirstContentfulPaintTimeMSec);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserVisuallyCompleteTimeMSec);
				registeredMetrics.Add(AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserAverageFramesPerSecond);
				registeredMetrics.AddRange(base.RegisteredMetrics);
				return registeredMetrics;
			}
		}

		#endregion


		//=====================================================================

		#region Construction/Destruction

		//=====================================================================

		//=====================================================================
		// Constructs from scratch
		//=====================================================================
		public SyntheticNodeBrowserRawData()
		{

		}

		//=====================================================================
		// Constructs from a copy
		//=====================================================================
		public SyntheticNodeBrowserRawData(SyntheticNodeBrowserRawData copyFrom)
			: base(copyFrom)
		{
			// Deep copy this
			SyntheticNodeScriptErrorDictionary scriptErrors = copyFrom._scriptErrors == null ? null : (SyntheticNodeScriptErrorDictionary)copyFrom._scriptErrors.Clone();

			// The base constructor has already copied the inherited state. The remaining fields
			// are value types or nullable value types, so plain assignment gives independent
			// copies. Scores held in auto-properties are copied through their setters, and the
			// script errors use the clone made above.
			this._versionSNB = copyFrom._versionSNB;
			this._aboveTheFoldTimeMSec = copyFrom._aboveTheFoldTimeMSec;
			this._averageFramesPerSecond = copyFrom._averageFramesPerSecond;
			this.CumulativeLayoutShiftScore = copyFrom.CumulativeLayoutShiftScore;
			this._cumulativeLayoutShift = copyFrom._cumulativeLayoutShift;
			this._countScreenCaptures = copyFrom._countScreenCaptures;
			this._countScriptErrors = copyFrom._countScriptErrors;
			this._countFilmStripImages = copyFrom._countFilmStripImages;
			this.CoreWebVitalsExperienceScore = copyFrom.CoreWebVitalsExperienceScore;
			this._documentCompleteTimeMSec = copyFrom._documentCompleteTimeMSec;
			this._domContentLoadedEventTimeMSec = copyFrom._domContentLoadedEventTimeMSec;
			this._domInteractiveTimeMSec = copyFrom._domInteractiveTimeMSec;
			this._domTimeMSec = copyFrom._domTimeMSec;
			this.FirstContentfulPaintScore = copyFrom.FirstContentfulPaintScore;
			this._firstContentfulPaintTimeMSec = copyFrom._firstContentfulPaintTimeMSec;
			this._firstPaintTimeMSec = copyFrom._firstPaintTimeMSec;
			this.LargestContentfulPaintScore = copyFrom.LargestContentfulPaintScore;
			this.LegacyExperienceScore = copyFrom.LegacyExperienceScore;
			this._largestContentfulPaintTimeMSec = copyFrom._largestContentfulPaintTimeMSec;
			this._loadEventTimeMSec = copyFrom._loadEventTimeMSec;
			this._scriptErrors = scriptErrors;
			this._speedIndex = copyFrom._speedIndex;
			this._startRenderingTimeMSec = copyFrom._startRenderingTimeMSec;
			this._timeToInteractiveMSec = copyFrom._timeToInteractiveMSec;
			this.TotalBlockingTimeScore = copyFrom.TotalBlockingTimeScore;
			this._titleTimeMSec = copyFrom._titleTimeMSec;
			this.TotalBlockingTime = copyFrom.TotalBlockingTime;
			this._visuallyCompleteTimeMSec = copyFrom._visuallyCompleteTimeMSec;
		}

		#endregion


		//=====================================================================

		#region Randomization

		//=====================================================================

		//=====================================================================
		// Read a version and fill in the dictionary of parameters.
		//=====================================================================
		public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Handle SyntheticNodeEmulatedRawData (we call this directly to preserve SyntheticNodeBrowserRawData as using CurrentVersionValueSNB)
			parameters = SyntheticNodeEmulatedRawData.GetVersionParameters(14, parameters);

			// Handle SyntheticNodeBrowserRawData
			return RandomizeUtility.GetVersionParameters(version, parameters, SyntheticNodeBrowserRawData.CurrentVersionValueSNB, SyntheticNodeBrowserRawData.RandomizeVersionSNBKey);
		}

		//=====================================================================
		// Updates the host collection counts for any files that have Js failures
		// The hostJsErrorCountDict arg is a dictionary that has hostnames as keys and the number of js errors as the values
		//=====================================================================
		public static void UpdateHostCollectionJsFailureCount(SyntheticNodeHostCollectionDictionary hcd,
			Dictionary<string, short> hostJsErrorCountDict)
		{
			// Any missing input makes the update a silent no-op rather than an exception.
			if (hostJsErrorCountDict is null || hcd is null || hcd.DictionaryHostCollections is null)
			{
				return;
			}

			SortedDictionary<string, SyntheticNodeHostCollectionData> dictFiles = hcd.DictionaryHostCollections;
			// Join is an inner join on host name using the default string comparison. Hosts with
			// no entry in hostJsErrorCountDict are left untouched, and names with no matching host
			// collection are dropped. With hosts {a, b} and counts {b: 2, c: 5}, only b is
			// updated.
			IEnumerable<CountUpdate<SyntheticNodeHostCollectionData, short>> hostsWithErrorCount = dictFiles.Join(hostJsErrorCountDict,
				d => d.Key,
				h => h.Key,
				(d, h) => new CountUpdate<SyntheticNodeHostCollectionData, short>(d.Value, h.Value));

			foreach (CountUpdate<SyntheticNodeHostCollectionData, short> result in hostsWithErrorCount)
			{
				// The count is overwritten, not added to: a host that held 3 and appears with 2
				// ends at 2.
				result.ToUpdate.CountJsErrors = result.Count;
			}
		}

		//=====================================================================
		// Calculate a running average of values for a specific step in a transaction
		//=====================================================================
		static private float HandleTransactionSummaryMetric(float stepValue, float? summaryValue, ref byte countSteps, bool useTransactionValue)
		{
			// Returns the step value unchanged when transaction averaging is off, and in that case
			// the counter is not advanced because || short-circuits. Otherwise the post-increment
			// returns the old count: on the first step it sees 0, leaves the counter at 1 and
			// returns the step value.
			if (!useTransactionValue || countSteps++ == 0)
			{
				return stepValue;
			}

			// The stored average times the previous step count rebuilds the running total. Trace:
			// after a first step of 60 (count 1), a step of 40 makes count 2, total 60, result (60
			// + 40) / 2 = 50. A third step of 80 makes count 3, total 100, result 180 / 3 = 60. A
			// null summary counts as 0.
			float currentValue = summaryValue.GetValueOrDefault() * (countSteps - 1);
			float newValue = (currentValue + stepValue) / countSteps;
			return newValue;
		}

		//=====================================================================
		// Clone this item.
		//=====================================================================
		public override object Clone()
		{
			// Cloning goes through the copy constructor, so Clone and copying share one code path.
			return new SyntheticNodeBrowserRawData(this);
		}

		//=====================================================================
		// Prepare this instance for caching (to reduce amount of storage used)
		//=====================================================================
		public override void PrepareForCache()
		{
			base.PrepareForCache();
			// After the base class trims its own data, the browser error text is dropped. It is
			// the only browser field this step discards.
			this.BrowserErrorString = null;
		}

		//=====================================================================
		// Save this item to binary.
		//=====================================================================
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			// The base record is written first, and ReadNoEndOfRecord reads it first. The two
			// methods must keep the same field order byte for byte.
			base.WriteNoEndOfRecord(writer);

			// The version byte is passed by reference, so ValidateVersionForWriting may change the
			// field before it is written. All the gates below use the field's value after that
			// call.
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref this._versionSNB, SyntheticNodeBrowserRawData.CurrentVersionValueSNB));

			// These three values precede every version gate and so appear in every version of the
			// record.
			writer.Write(this._countScriptErrors);
			writer.WriteNullable(this._domTimeMSec);
			writer.WriteNullable(this._startRenderingTimeMSec);

			// Each gate sits inside the previous one, so a record of version N carries every field
			// of lower versions. No gate tests for more than 5, so versions 5 and 6 write
			// identical layouts. A version 8 record ends after the largest contentful paint time.
			if (this._versionSNB > 1)
			{
				writer.Write(this._countFilmStripImages);
				if (this._versionSNB > 2)
				{
					writer.WriteNullable(this._documentCompleteTimeMSec);
					if (this._versionSNB > 3)
					{
						writer.WriteNullable(this._titleTimeMSec);
						if (this._versionSNB > 4)
						{
							writer.WriteNullable(this._aboveTheFoldTimeMSec);
							writer.WriteNullable(this._domContentLoadedEventTimeMSec);
							writer.WriteNullable(this._domInteractiveTimeMSec);
							writer.WriteNullable(this._loadEventTimeMSec);
							// The speed index is written as a nullable uint, and the reader reads
							// it back into the uint? field in the same position.
							writer.WriteNullable(this._speedIndex);

							if (this._versionSNB > 6)
							{
								writer.WriteNullable(this._timeToInteractiveMSec);
								writer.WriteNullable(this._firstPaintTimeMSec);
								writer.WriteNullable(this._firstContentfulPaintTimeMSec);
								writer.WriteNullable(this._visuallyCompleteTimeMSec);
								writer.WriteNullable(this._averageFramesPerSecond);

								if (this._versionSNB > 7)
								{
									writer.WriteNullable(this._cumulativeLayoutShift);
									writer.WriteNullable(this._largestContentfulPaintTimeMSec);

									if (this._versionSNB > 8)
									{
										writer.Write(this._countScreenCaptures);

										if (this._versionSNB > 9)
										{
											writer.WriteNullable(this.TotalBlockingTime);

											if (this._versionSNB > 10)
											{
												// Version 11 adds five nullable scores in a fixed
												// order: core web vitals experience, first
												// contentful paint, largest contentful paint, total
												// blocking time and cumulative layout shift. Version
												// 12 appends the legacy score.
												writer.WriteNullable(CoreWebVitalsExperienceScore);
												writer.WriteNullable(FirstContentfulPaintScore);
												writer.WriteNullable(LargestContentfulPaintScore);
												writer.WriteNullable(TotalBlockingTimeScore);
												writer.WriteNullable(CumulativeLayoutShiftScore);
												if (this._versionSNB > 11)
												{
													writer.WriteNullable(LegacyExperienceScore);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		//=====================================================================
		// Read this item from binary.
		//=====================================================================
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);

			// The version is taken as stored, without the validation done by the VersionSNB
			// setter, and it decides which of the gated fields below are present.
			this._versionSNB = reader.ReadByte();

			this._countScriptErrors = reader.ReadByte();
			reader.ReadNullable(out this._domTimeMSec);
			reader.ReadNullable(out this._startRenderingTimeMSec);

			// Set to defaults in the event that this entry is no longer in the incoming version
			this._aboveTheFoldTimeMSec = null;
			// Every field that is gated by version is reset first. A lower-version record read
			// into a reused instance then leaves these fields at null or 0 instead of keeping
			// earlier values.
			this._averageFramesPerSecond = null;
			this._countFilmStripImages = 0;
			this._countScreenCaptures = 0;
			this._cumulativeLayoutShift = null;
			this._documentCompleteTimeMSec = null;
			this._domContentLoadedEventTimeMSec = null;
			this._domInteractiveTimeMSec = null;
			this._firstContentfulPaintTimeMSec = null;
			this._firstPaintTimeMSec = null;
			this._largestContentfulPaintTimeMSec = null;
			this._loadEventTimeMSec = null;
			this._speedIndex = null;
			this._timeToInteractiveMSec = null;
			this._titleTimeMSec = null;
			this._visuallyCompleteTimeMSec = null;

			// The gate chain must match WriteNoEndOfRecord exactly. Reading one field too many or
			// too few shifts every later byte, including any record that follows.
			if (this._versionSNB > 1)
			{
				this._countFilmStripImages = reader.ReadByte();
				if (this._versionSNB > 2)
				{
					reader.ReadNullable(out this._documentCompleteTimeMSec);
					if (this._versionSNB > 3)
					{
						reader.ReadNullable(out this._titleTimeMSec);
						if (this._versionSNB > 4)
						{
							reader.ReadNullable(out this._aboveTheFoldTimeMSec);
							reader.ReadNullable(out this._domContentLoadedEventTimeMSec);
							reader.ReadNullable(out this._domInteractiveTimeMSec);
							reader.ReadNullable(out this._loadEventTimeMSec);
							reader.ReadNullable(out this._speedIndex);

							if (this._versionSNB > 6)
							{
								reader.ReadNullable(out this._timeToInteractiveMSec);
								reader.ReadNullable(out this._firstPaintTimeMSec);
								reader.ReadNullable(out this._firstContentfulPaintTimeMSec);
								reader.ReadNullable(out this._visuallyCompleteTimeMSec);
								reader.ReadNullable(out this._averageFramesPerSecond);

								if (this._versionSNB > 7)
								{
									reader.ReadNullable(out this._cumulativeLayoutShift);
									reader.ReadNullable(out this._largestContentfulPaintTimeMSec);

									if (this._versionSNB > 8)
									{
										this._countScreenCaptures = reader.ReadByte();

										if (this._versionSNB > 9)
										{
											// TotalBlockingTime is an auto-property and properties
											// cannot be passed as out arguments, so the value is
											// read into a local and then assigned. The score reads
											// below follow the same pattern.
											reader.ReadNullable(out int? totalBlockingTime);
											this.TotalBlockingTime = totalBlockingTime;

											if (this._versionSNB > 10)
											{
												reader.ReadNullable(out float? coreWebVitalsExperienceScore);
												CoreWebVitalsExperienceScore = coreWebVitalsExperienceScore;
												reader.ReadNullable(out float? firstContentfulPaintScore);
												this.FirstContentfulPaintScore = firstContentfulPaintScore;
												reader.ReadNullable(out float? largestContentfulPaintScore);
												this.LargestContentfulPaintScore = largestContentfulPaintScore;
												reader.ReadNullable(out float? totalBlockingTimeScore);
												this.TotalBlockingTimeScore = totalBlockingTimeScore;
												reader.ReadNullable(out float? cumulativeLayoutShiftScore);
												this.CumulativeLayoutShiftScore = cumulativeLayoutShiftScore;

												if (this._versionSNB > 11)
												{
													reader.ReadNullable(out float? legacyExperienceScore);
													LegacyExperienceScore = legacyExperienceScore;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		//=====================================================================
		// Save this item to JSON.
		//=====================================================================
		public override void Write(IDictionary<string, JsonObject> dictionary)
		{
			base.Write(dictionary);

			// The Counters group is created only when at least one counter is positive, and zero
			// counters are left out. Reading such JSON back leaves those fields at whatever they
			// already held.
			if (0 < this._countFilmStripImages || 0 < this._countScriptErrors || 0 < this._countScreenCaptures)
			{
				IDictionary<string, JsonObject> subDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyCounters);
				if (0 < this._countFilmStripImages) subDictionary[JsonSubKeyCountFilmStripImages] = new JsonObject(this._countFilmStripImages);
				if (0 < this._countScriptErrors) subDictionary[JsonSubKeyCountScriptErrors] = new JsonObject(this._countScriptErrors);
				if (0 < this._countScreenCaptures) subDictionary[JsonSubKeyCountScreenCaptures] = new JsonObject(this._countScreenCaptures);
			}

			// The Scores group is created when any of these optional values exists. The speed
			// index is written in this group, not with the timings.
			if (this._cumulativeLayoutShift.HasValue
				|| this.CumulativeLayoutShiftScore.HasValue
				|| this.CoreWebVitalsExperienceScore.HasValue
				|| this.FirstContentfulPaintScore.HasValue
				|| this.LargestContentfulPaintScore.HasValue
				|| this._speedIndex.HasValue
				|| this.TotalBlockingTimeScore.HasValue
				|| this.LegacyExperienceScore.HasValue)
			{

				IDictionary<string, JsonObject> subDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyScores);
				if (this._cumulativeLayoutShift.HasValue) subDictionary[JsonSubKeyCumulativeLayoutShift] = new JsonObject(this._cumulativeLayoutShift.Value);
				if (this.CumulativeLayoutShiftScore.HasValue) subDictionary[JsonSubKeyCumulativeLayoutShiftScore] = new JsonObject(this.CumulativeLayoutShiftScore.Value);
				if (this.CoreWebVitalsExperienceScore.HasValue) subDictionary[JsonSubKeyCoreWebVitalsExperienceScore] = new JsonObject(this.CoreWebVitalsExperienceScore.Value);
				if (this.FirstContentfulPaintScore.HasValue) subDictionary[JsonSubKeyFirstContentfulPaintTimeScore] = new JsonObject(this.FirstContentfulPaintScore.Value);
				if (this.LargestContentfulPaintScore.HasValue) subDictionary[JsonSubKeyLargestContentfulPaintTimeScore] = new JsonObject(this.LargestContentfulPaintScore.Value);
				if (this.LegacyExperienceScore.HasValue) subDictionary[JsonSubKeyLegacyExperienceScore] = new JsonObject(this.LegacyExperienceScore.Value);
				if (this._speedIndex.HasValue) subDictionary[JsonSubKeySpeedIndex] = new JsonObject(this._speedIndex.Value);
				if (this.TotalBlockingTimeScore.HasValue) subDictionary[JsonSubKeyTotalBlockingTimeScore] = new JsonObject(this.TotalBlockingTimeScore.Value);
			}

			// Average frames per second is written at the top level of the dictionary, not inside
			// a group.
			if (this._averageFramesPerSecond.HasValue) dictionary[JsonKeyAverageFramesPerSecond] = new JsonObject(this._averageFramesPerSecond.Value);

			// The Timings group is requested even when every timing is null, in which case it
			// receives no entries.
			IDictionary<string, JsonObject> timingsDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
			if (this._aboveTheFoldTimeMSec.HasValue) timingsDictionary[JsonSubKeyAboveTheFoldTimeMSec] = new JsonObject(this._aboveTheFoldTimeMSec.Value);
			if (this._documentCompleteTimeMSec.HasValue) timingsDictionary[JsonSubKeyDocumentCompleteTimeMSec] = new JsonObject(this._documentCompleteTimeMSec.Value);
			if (this._domContentLoadedEventTimeMSec.HasValue) timingsDictionary[JsonSubKeyDomContentLoadedEventTimeMSec] = new JsonObject(this._domContentLoadedEventTimeMSec.Value);
			if (this._domInteractiveTimeMSec.HasValue) timingsDictionary[JsonSubKeyDomInteractiveTimeMSec] = new JsonObject(this._domInteractiveTimeMSec.Value);
			if (this._domTimeMSec.HasValue) timingsDictionary[JsonSubKeyDomTimeMSec] = new JsonObject(this._domTimeMSec.Value);
			if (this._firstContentfulPaintTimeMSec.HasValue) timingsDictionary[JsonSubKeyFirstContentfulPaintTimeMSec] = new JsonObject(this._firstContentfulPaintTimeMSec.Value);
			if (this._firstPaintTimeMSec.HasValue) timingsDictionary[JsonSubKeyFirstPaintTimeMSec] = new JsonObject(this._firstPaintTimeMSec.Value);
			if (this._largestContentfulPaintTimeMSec.HasValue) timingsDictionary[JsonSubKeyLargestContentfulPaintTimeMSec] = new JsonObject(this._largestContentfulPaintTimeMSec.Value);
			if (this._loadEventTimeMSec.HasValue) timingsDictionary[JsonSubKeyLoadEventTimeMSec] = new JsonObject(this._loadEventTimeMSec.Value);
			if (this._startRenderingTimeMSec.HasValue) timingsDictionary[JsonSubKeyStartRenderingTimeMSec] = new JsonObject(this._startRenderingTimeMSec.Value);
			if (this._timeToInteractiveMSec.HasValue) timingsDictionary[JsonSubKeyTimeToInteractiveMSec] = new JsonObject(this._timeToInteractiveMSec.Value);
			if (this._titleTimeMSec.HasValue) timingsDictionary[JsonSubKeyTitleTimeMSec] = new JsonObject(this._titleTimeMSec.Value);
			if (this.TotalBlockingTime.HasValue) timingsDictionary[JsonSubKeyTotalBlockingTime] = new JsonObject(this.TotalBlockingTime.Value);
			if (this._visuallyCompleteTimeMSec.HasValue) timingsDictionary[JsonSubKeyVisuallyCompleteTimeMSec] = new JsonObject(this._visuallyCompleteTimeMSec.Value);

			// Script errors are written last, as a separate top-level array.
			WriteJsErrors(dictionary);
		}

		//=====================================================================
		// Write the script errors (up to the maxmimum number) to the JSON dictionary.
		// If this is changed make sure that the order of errors is the same as the XML method below.
		//=====================================================================
		private void WriteJsErrors(IDictionary<string, JsonObject> dictionary)
		{
			List<JsonObject> jsonScriptErrors = null;
			if (this.HasScriptErrors)
			{
				jsonScriptErrors = new List<JsonObject>(SerializedScriptErrorMaxCount);
				// Only the errors returned by GetTopDictionaryScriptErrors with
				// SerializedScriptErrorMaxCount (5) are written, and in the order that call
				// yields. The XML writer uses the same call so the two formats list the same
				// errors in the same order.
				foreach (SyntheticNodeScriptErrorMetric scriptError in this._scriptErrors.GetTopDictionaryScriptErrors(SerializedScriptErrorMaxCount).Values)
				{
					Dictionary<string, JsonObject> subDictionary = new Dictionary<string, JsonObject>();
					scriptError.Write(subDictionary);
					jsonScriptErrors.Add(new JsonObject(subDictionary));
				}
			}

			if (jsonScriptErrors != null)
			{
				// The array is collected first and attached afterwards, so nothing is added to the
				// dictionary under the JsFailures key when there are no script errors.
				IList<JsonObject> scriptErrorsList = JsonObject.GetJsonArrayForWriting(dictionary, JsonSubKeyCountScriptErrors);
				foreach (JsonObject scriptError in jsonScriptErrors)
				{
					scriptErrorsList.Add(scriptError);
				}
			}
		}

		//=====================================================================
		// Read this item from JSON.
		//=====================================================================
		public override void Read(IDictionary<string, JsonObject> dictionary)
		{
			base.Read(dictionary);

			// Marks the instance as coming from JSON, which AreScriptErrorsEqual uses to limit the
			// comparison to the written subset of errors.
			this._isReadFromJsonOrXml = true;

			JsonObject jsonObject;
			IDictionary<string, JsonObject> subDictionary;

			// An absent group or key leaves the field at its existing value, so reading into a
			// fresh instance gives null or 0 for anything not present.
			subDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyCounters);
			if (subDictionary != null)
			{
				// Only integer JSON values are accepted. ValidateByte is passed byte.MaxValue and
				// 0 as its limits, and values of any other JSON type are skipped.
				if (subDictionary.TryGetValue(JsonSubKeyCountFilmStripImages, out jsonObject) && jsonObject.IsInteger) this._countFilmStripImages = jsonObject.IntegerObject.ValidateByte(byte.MaxValue, 0);
				if (subDictionary.TryGetValue(JsonSubKeyCountScriptErrors, out jsonObject) && jsonObject.IsInteger) this._countScriptErrors = jsonObject.IntegerObject.ValidateByte(byte.MaxValue, 0);
				if (subDictionary.TryGetValue(JsonSubKeyCountScreenCaptures, out jsonObject) && jsonObject.IsInteger) this._countScreenCaptures = jsonObject.IntegerObject.ValidateByte(byte.MaxValue, 0);
			}

			subDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyScores);
			if (subDictionary != null)
			{
				if (subDictionary.TryGetValue(JsonSubKeySpeedIndex, out jsonObject) && jsonObject.IsInteger) this._speedIndex = jsonObject.IntegerObject.ValidateUInt(uint.MaxValue, 0);
				// Scores accept either a float or an integer JSON value and are read through
				// FloatObject, so a score written as 80 is read back as 80.0.
				if (subDictionary.TryGetValue(JsonSubKeyCumulativeLayoutShift, out jsonObject) && (jsonObject.IsFloat || jsonObject.IsInteger)) this._cumulativeLayoutShift = jsonObject.FloatObject.ValidateFloat(float.MaxValue, float.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyCoreWebVitalsExperienceScore, out jsonObject) && (jsonObject.IsFloat || jsonObject.IsInteger)) this.CoreWebVitalsExperienceScore = jsonObject.FloatObject.ValidateFloat(float.MaxValue, float.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyFirstContentfulPaintTimeScore, out jsonObject) && (jsonObject.IsFloat || jsonObject.IsInteger)) this.FirstContentfulPaintScore = jsonObject.FloatObject.ValidateFloat(float.MaxValue, float.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyLargestContentfulPaintTimeScore, out jsonObject) && (jsonObject.IsFloat || jsonObject.IsInteger)) this.LargestContentfulPaintScore = jsonObject.FloatObject.ValidateFloat(float.MaxValue, float.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyLegacyExperienceScore, out jsonObject) && (jsonObject.IsFloat || jsonObject.IsInteger)) this.LegacyExperienceScore = jsonObject.FloatObject.ValidateFloat(float.MaxValue, float.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyTotalBlockingTimeScore, out jsonObject) && (jsonObject.IsFloat || jsonObject.IsInteger)) this.TotalBlockingTimeScore = jsonObject.FloatObject.ValidateFloat(float.MaxValue, float.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyCumulativeLayoutShiftScore, out jsonObject) && (jsonObject.IsFloat || jsonObject.IsInteger)) this.CumulativeLayoutShiftScore = jsonObject.FloatObject.ValidateFloat(float.MaxValue, float.MinValue);
			}

			// Unlike the scores, frames per second is read only when the JSON value is a float; an
			// integer value for this key is not read.
			if (dictionary.TryGetValue(JsonKeyAverageFramesPerSecond, out jsonObject) && jsonObject.IsFloat) this._averageFramesPerSecond = (float)jsonObject.FloatObject;

			subDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
			if (subDictionary != null)
			{
				// Each timing must be an integer JSON value and is passed to ValidateInt with the
				// full int range as limits.
				if (subDictionary.TryGetValue(JsonSubKeyAboveTheFoldTimeMSec, out jsonObject) && jsonObject.IsInteger) this._aboveTheFoldTimeMSec = jsonObject.IntegerObject.ValidateInt(int.MaxValue, int.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyDocumentCompleteTimeMSec, out jsonObject) && jsonObject.IsInteger) this._documentCompleteTimeMSec = jsonObject.IntegerObject.ValidateInt(int.MaxValue, int.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyDomContentLoadedEventTimeMSec, out jsonObject) && jsonObject.IsInteger) this._domContentLoadedEventTimeMSec = jsonObject.IntegerObject.ValidateInt(int.MaxValue, int.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyDomInteractiveTimeMSec, out jsonObject) && jsonObject.IsInteger) this._domInteractiveTimeMSec = jsonObject.IntegerObject.ValidateInt(int.MaxValue, int.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyDomTimeMSec, out jsonObject) && jsonObject.IsInteger) this._domTimeMSec = jsonObject.IntegerObject.ValidateInt(int.MaxValue, int.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyFirstContentfulPaintTimeMSec, out jsonObject) && jsonObject.IsInteger) this._firstContentfulPaintTimeMSec = jsonObject.IntegerObject.ValidateInt(int.MaxValue, int.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyFirstPaintTimeMSec, out jsonObject) && jsonObject.IsInteger) this._firstPaintTimeMSec = jsonObject.IntegerObject.ValidateInt(int.MaxValue, int.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyLargestContentfulPaintTimeMSec, out jsonObject) && jsonObject.IsInteger) this._largestContentfulPaintTimeMSec = jsonObject.IntegerObject.ValidateInt(int.MaxValue, int.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyLoadEventTimeMSec, out jsonObject) && jsonObject.IsInteger) this._loadEventTimeMSec = jsonObject.IntegerObject.ValidateInt(int.MaxValue, int.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyStartRenderingTimeMSec, out jsonObject) && jsonObject.IsInteger) this._startRenderingTimeMSec = jsonObject.IntegerObject.ValidateInt(int.MaxValue, int.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyTimeToInteractiveMSec, out jsonObject) && jsonObject.IsInteger) this._timeToInteractiveMSec = jsonObject.IntegerObject.ValidateInt(int.MaxValue, int.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyTitleTimeMSec, out jsonObject) && jsonObject.IsInteger) this._titleTimeMSec = jsonObject.IntegerObject.ValidateInt(int.MaxValue, int.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyTotalBlockingTime, out jsonObject) && jsonObject.IsInteger) this.TotalBlockingTime = jsonObject.IntegerObject.ValidateInt(int.MaxValue, int.MinValue);
				if (subDictionary.TryGetValue(JsonSubKeyVisuallyCompleteTimeMSec, out jsonObject) && jsonObject.IsInteger) this._visuallyCompleteTimeMSec = jsonObject.IntegerObject.ValidateInt(int.MaxValue, int.MinValue);
			}

			// Script errors are read after all scalar values, matching the order of the writer.
			ReadJsErrors(dictionary);
		}

		//=====================================================================
		// Read the script errors (up to the maximum) from the JSON dictionary
		//=====================================================================
		private void ReadJsErrors(IDictionary<string, JsonObject> dictionary)
		{
			IList<JsonObject> jsonScriptErrors = JsonObject.GetJsonArrayForReading(dictionary, JsonSubKeyCountScriptErrors);
			// A missing or empty array keeps the current script error dictionary. Only a non-empty
			// array replaces it.
			if (jsonScriptErrors == null || !jsonScriptErrors.Any())
				return;

			this._scriptErrors = new SyntheticNodeScriptErrorDictionary();
			SyntheticNodeScriptErrorMetric scriptError;
			foreach (JsonObject obj in jsonScriptErrors)
			{
				scriptError = new SyntheticNodeScriptErrorMetric();
				// Each array element is read as a dictionary object into a new
				// SyntheticNodeScriptErrorMetric and added to the fresh dictionary.
				scriptError.Read(obj.DictionaryObject);
				this._scriptErrors.Add(scriptError);
			}
		}

		//=====================================================================
		// Save this item to XML.
		//=====================================================================
		public override void Write(XmlNode parent, XmlDocument document)
		{
			// Mirrors the JSON writer group for group, using the JSON key names as element names.
			// A change in one writer should be made in the other.
			base.Write(parent, document);

			if (0 < this._countFilmStripImages || 0 < this._countScriptErrors || 0 < this._countScreenCaptures)
			{
				var node = parent.GetXmlNodeForWriting(document, JsonKeyCounters);
				if (0 < this._countFilmStripImages) node.GetXmlNodeForWritingValue(document, JsonSubKeyCountFilmStripImages, this._countFilmStripImages);
				if (0 < this._countScriptErrors) node.GetXmlNodeForWritingValue(document, JsonSubKeyCountScriptErrors, this._countScriptErrors);
				if (0 < this._countScreenCaptures) node.GetXmlNodeForWritingValue(document, JsonSubKeyCountScreenCaptures, this._countScreenCaptures);
			}

			if (this._cumulativeLayoutShift.HasValue
				|| this.CumulativeLayoutShiftScore.HasValue
				|| this.CoreWebVitalsExperienceScore.HasValue
				|| this.FirstContentfulPaintScore.HasValue
				|| this.LargestContentfulPaintScore.HasValue
				|| this._speedIndex.HasValue
				|| this.TotalBlockingTimeScore.HasValue
				|| this.LegacyExperienceScore.HasValue)
			{
				var node = parent.GetXmlNodeForWriting(document, JsonKeyScores);
				if (this._cumulativeLayoutShift.HasValue) node.GetXmlNodeForWritingValue(document, JsonSubKeyCumulativeLayoutShift, this._cumulativeLayoutShift.Value);
				if (this.CumulativeLayoutShiftScore.HasValue) node.GetXmlNodeForWritingValue(document, JsonSubKeyCumulativeLayoutShiftScore, this.CumulativeLayoutShiftScore.Value);
				if (this.CoreWebVitalsExperienceScore.HasValue) node.GetXmlNodeForWritingValue(document, JsonSubKeyCoreWebVitalsExperienceScore, this.CoreWebVitalsExperienceScore.Value);
				if (this.FirstContentfulPaintScore.HasValue) node.GetXmlNodeForWritingValue(document, JsonSubKeyFirstContentfulPaintTimeScore, this.FirstContentfulPaintScore.Value);
				if (this.LargestContentfulPaintScore.HasValue) node.GetXmlNodeForWritingValue(document, JsonSubKeyLargestContentfulPaintTimeScore, this.LargestContentfulPaintScore.Value);
				if (this.LegacyExperienceScore.HasValue) node.GetXmlNodeForWritingValue(document, JsonSubKeyLegacyExperienceScore, this.LegacyExperienceScore.Value);
				if (this._speedIndex.HasValue) node.GetXmlNodeForWritingValue(document, JsonSubKeySpeedIndex, this._speedIndex.Value);
				if (this.TotalBlockingTimeScore.HasValue) node.GetXmlNodeForWritingValue(document, JsonSubKeyTotalBlockingTimeScore, this.TotalBlockingTimeScore.Value);
			}

			if (this._averageFramesPerSecond.HasValue) parent.GetXmlNodeForWritingValue(document, JsonKeyAverageFramesPerSecond, this._averageFramesPerSecond.Value);

			// As in JSON, the Timings element is requested even when no timing has a value.
			var dictionaryNode = parent.GetXmlNodeForWriting(document, JsonKeyTimings);
			if (this._aboveTheFoldTimeMSec.HasValue) dictionaryNode.GetXmlNodeForWritingValue(document, JsonSubKeyAboveTheFoldTimeMSec, this._aboveTheFoldTimeMSec.Value);
			if (this._documentCompleteTimeMSec.HasValue) dictionaryNode.GetXmlNodeForWritingValue(document, JsonSubKeyDocumentCompleteTimeMSec, this._documentCompleteTimeMSec.Value);
			if (this._domContentLoadedEventTimeMSec.HasValue) dictionaryNode.GetXmlNodeForWritingValue(document, JsonSubKeyDomContentLoadedEventTimeMSec, this._domContentLoadedEventTimeMSec.Value);
			if (this._domInteractiveTimeMSec.HasValue) dictionaryNode.GetXmlNodeForWritingValue(document, JsonSubKeyDomInteractiveTimeMSec, this._domInteractiveTimeMSec.Value);
			if (this._domTimeMSec.HasValue) dictionaryNode.GetXmlNodeForWritingValue(document, JsonSubKeyDomTimeMSec, this._domTimeMSec.Value);
			if (this._firstContentfulPaintTimeMSec.HasValue) dictionaryNode.GetXmlNodeForWritingValue(document, JsonSubKeyFirstContentfulPaintTimeMSec, this._firstContentfulPaintTimeMSec.Value);
			if (this._firstPaintTimeMSec.HasValue) dictionaryNode.GetXmlNodeForWritingValue(document, JsonSubKeyFirstPaintTimeMSec, this._firstPaintTimeMSec.Value);
			if (this._largestContentfulPaintTimeMSec.HasValue) dictionaryNode.GetXmlNodeForWritingValue(document, JsonSubKeyLargestContentfulPaintTimeMSec, this._largestContentfulPaintTimeMSec.Value);
			if (this._loadEventTimeMSec.HasValue) dictionaryNode.GetXmlNodeForWritingValue(document, JsonSubKeyLoadEventTimeMSec, this._loadEventTimeMSec.Value);
			if (this._startRenderingTimeMSec.HasValue) dictionaryNode.GetXmlNodeForWritingValue(document, JsonSubKeyStartRenderingTimeMSec, this._startRenderingTimeMSec.Value);
			if (this._timeToInteractiveMSec.HasValue) dictionaryNode.GetXmlNodeForWritingValue(document, JsonSubKeyTimeToInteractiveMSec, this._timeToInteractiveMSec.Value);
			if (this._titleTimeMSec.HasValue) dictionaryNode.GetXmlNodeForWritingValue(document, JsonSubKeyTitleTimeMSec, this._titleTimeMSec.Value);
			if (this.TotalBlockingTime.HasValue) dictionaryNode.GetXmlNodeForWritingValue(document, JsonSubKeyTotalBlockingTime, this.TotalBlockingTime.Value);
			if (this._visuallyCompleteTimeMSec.HasValue) dictionaryNode.GetXmlNodeForWritingValue(document, JsonSubKeyVisuallyCompleteTimeMSec, this._visuallyCompleteTimeMSec.Value);

			WriteJsErrors(parent, document);
		}

		//=====================================================================
		// Write the script errors (up to the maximum) to the XML
		// If this is changed make sure that the order of errors is the same as the JSON method above.
		//=====================================================================
		private void WriteJsErrors(XmlNode parent, XmlDocument document)
		{
			// With no script errors the JsFailures element is not created at all.
			if (!this.HasScriptErrors)
				return;

			// This is not a JSON friendly XML construct
			// So it needs to be custom written (the element is repeated in an array)
			var node = parent.GetXmlNodeForWriting(document, JsonSubKeyCountScriptErrors);

			XmlNode item;
			// Uses the same top-five selection as the JSON writer, so both formats carry the same
			// errors in the same order.
			foreach (SyntheticNodeScriptErrorMetric scriptError in this._scriptErrors.GetTopDictionaryScriptErrors(SerializedScriptErrorMaxCount).Values)
			{
				// Each error gets its own child element named JsFailure under JsFailures, and the
				// error writes its fields into that child.
				item = node.GetXmlNodeForWriting(document, SyntheticNodeBrowserRawData.XmlSubSubKeyJsError, false);
				scriptError.Write(item, document);
			}
		}

		//=====================================================================
		// Read this item from XML.
		//=====================================================================
		public override void Read(XmlNode parent)
		{
			base.Read(parent);

			// Marks the instance as read from XML, with the same effect on equality as the JSON
			// reader.
			this._isReadFromJsonOrXml = true;

			XmlNode node;
			XmlNode dictionaryNode;

			dictionaryNode = parent.GetXmlNodeForReading(JsonKeyCounters);
			if (dictionaryNode != null)
			{
				node = dictionaryNode.GetXmlNodeForReading(SyntheticNodeBrowserRawData.JsonSubKeyCountFilmStripImages);
				// Elements are read through the GetXmlNode helpers instead of JSON type checks. A
				// missing element leaves the field unchanged.
				if (node != null) this._countFilmStripImages = node.GetXmlNodeByte();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyCountScriptErrors);
				if (node != null) this._countScriptErrors = node.GetXmlNodeByte();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyCountScreenCaptures);
				if (node != null) this._countScreenCaptures = node.GetXmlNodeByte();
			}

			dictionaryNode = parent.GetXmlNodeForReading(JsonKeyScores);
			if (dictionaryNode != null)
			{
				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeySpeedIndex);
				if (node != null) this._speedIndex = node.GetXmlNodeUInt();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyCumulativeLayoutShift);
				if (node != null) this._cumulativeLayoutShift = node.GetXmlNodeFloat();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyCoreWebVitalsExperienceScore);
				if (node != null) this.CoreWebVitalsExperienceScore = node.GetXmlNodeFloat();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyFirstContentfulPaintTimeScore);
				if (node != null) this.FirstContentfulPaintScore = node.GetXmlNodeFloat();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyLargestContentfulPaintTimeScore);
				if (node != null) this.LargestContentfulPaintScore = node.GetXmlNodeFloat();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyLegacyExperienceScore);
				if (node != null) this.LegacyExperienceScore = node.GetXmlNodeFloat();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyTotalBlockingTimeScore);
				if (node != null) this.TotalBlockingTimeScore = node.GetXmlNodeFloat();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyCumulativeLayoutShiftScore);
				if (node != null) this.CumulativeLayoutShiftScore = node.GetXmlNodeFloat();
			}

			// Frames per second is looked up directly under the parent, where the XML writer
			// placed it.
			node = parent.GetXmlNodeForReading(JsonKeyAverageFramesPerSecond);
			if (node != null) this._averageFramesPerSecond = node.GetXmlNodeFloat();

			dictionaryNode = parent.GetXmlNodeForReading(JsonKeyTimings);
			if (dictionaryNode != null)
			{
				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyAboveTheFoldTimeMSec);
				if (node != null) this._aboveTheFoldTimeMSec = node.GetXmlNodeInt();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyDocumentCompleteTimeMSec);
				if (node != null) this._documentCompleteTimeMSec = node.GetXmlNodeInt();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyDomContentLoadedEventTimeMSec);
				if (node != null) this._domContentLoadedEventTimeMSec = node.GetXmlNodeInt();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyDomInteractiveTimeMSec);
				if (node != null) this._domInteractiveTimeMSec = node.GetXmlNodeInt();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyDomTimeMSec);
				if (node != null) this._domTimeMSec = node.GetXmlNodeInt();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyFirstContentfulPaintTimeMSec);
				if (node != null) this._firstContentfulPaintTimeMSec = node.GetXmlNodeInt();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyFirstPaintTimeMSec);
				if (node != null) this._firstPaintTimeMSec = node.GetXmlNodeInt();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyLargestContentfulPaintTimeMSec);
				if (node != null) this._largestContentfulPaintTimeMSec = node.GetXmlNodeInt();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyLoadEventTimeMSec);
				if (node != null) this._loadEventTimeMSec = node.GetXmlNodeInt();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyStartRenderingTimeMSec);
				if (node != null) this._startRenderingTimeMSec = node.GetXmlNodeInt();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyTimeToInteractiveMSec);
				if (node != null) this._timeToInteractiveMSec = node.GetXmlNodeInt();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyTitleTimeMSec);
				if (node != null) this._titleTimeMSec = node.GetXmlNodeInt();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyTotalBlockingTime);
				if (node != null) this.TotalBlockingTime = node.GetXmlNodeInt();

				node = dictionaryNode.GetXmlNodeForReading(JsonSubKeyVisuallyCompleteTimeMSec);
				if (node != null) this._visuallyCompleteTimeMSec = node.GetXmlNodeInt();
			}

			ReadJsErrors(parent);
		}

		//=====================================================================
		// Read the JavaScript errors
		//=====================================================================
		private void ReadJsErrors(XmlNode parent)
		{
			XmlNode node = parent.GetXmlNodeForReading(JsonSubKeyCountScriptErrors);
			// A missing JsFailures element, or one without children, keeps the current script
			// errors.
			if (node == null || !node.HasChildNodes)
				return;

			this._scriptErrors = new SyntheticNodeScriptErrorDictionary();
			XmlNodeList children = node.ChildNodes;
			SyntheticNodeScriptErrorMetric scriptError;
			// Every child node of JsFailures is read as one script error into a new dictionary
			// that replaces the old one.
			for (int childNumber = 0; childNumber < children.Count; childNumber++)
			{
				scriptError = new SyntheticNodeScriptErrorMetric();
				scriptError.Read(children[childNumber]);
				this._scriptErrors.Add(scriptError);
			}
		}

		//=====================================================================
		/// <summary>
		/// Returns true if this object equals the incoming object
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public override bool Equals(BaseSyntheticNodeRawData other)
		{
			// An object of another raw data type, or null, fails the type test and compares
			// unequal without reaching the typed overload.
			return other is SyntheticNodeBrowserRawData && this.Equals((SyntheticNodeBrowserRawData)other);
		}

		//=====================================================================
		/// <summary>
		/// Returns true if this object equals the incoming object
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool Equals(SyntheticNodeBrowserRawData other)
		{
			// See if one is from binary, if so then we need to compare all the bits that would be read in
			// from JSON (or XML) since they are different from binary
			bool isReadAdditional = this.IsReadFromBinary || other.IsReadFromBinary;

			// Integer and nullable fields use ObjectUtility.Equals, while floats and scores use
			// the overload that takes .001 as its second argument. The version byte is compared
			// only when at least one side came from binary.
			bool isEqual = base.Equals(other)
							   && (!isReadAdditional || this._versionSNB.Equals(other._versionSNB))
							   && ObjectUtility.Equals(this._aboveTheFoldTimeMSec, other._aboveTheFoldTimeMSec)
							   && this._averageFramesPerSecond.Equals(other._averageFramesPerSecond, .001)
							   && this._countScriptErrors.Equals(other._countScriptErrors)
							   && this._countFilmStripImages.Equals(other._countFilmStripImages)
							   && this._countScreenCaptures.Equals(other._countScreenCaptures)
							   && this.CumulativeLayoutShiftScore.Equals(other.CumulativeLayoutShiftScore, .001)
							   && ObjectUtility.Equals(this._cumulativeLayoutShift, other._cumulativeLayoutShift)
							   && this.CoreWebVitalsExperienceScore.Equals(other.CoreWebVitalsExperienceScore, .001)
							   && ObjectUtility.Equals(this._documentCompleteTimeMSec, other._documentCompleteTimeMSec)
							   && ObjectUtility.Equals(this._domContentLoadedEventTimeMSec, other._domContentLoadedEventTimeMSec)
							   && ObjectUtility.Equals(this._domInteractiveTimeMSec, other._domInteractiveTimeMSec)
							   && ObjectUtility.Equals(this._domTimeMSec, other._domTimeMSec)
							   && this.FirstContentfulPaintScore.Equals(other.FirstContentfulPaintScore, .001)
							   && ObjectUtility.Equals(this._firstContentfulPaintTimeMSec, other._firstContentfulPaintTimeMSec)
							   && ObjectUtility.Equals(this._firstPaintTimeMSec, other._firstPaintTimeMSec)
							   && this.LargestContentfulPaintScore.Equals(other.LargestContentfulPaintScore, .001)
							   && ObjectUtility.Equals(this._largestContentfulPaintTimeMSec, other._largestContentfulPaintTimeMSec)
							   && this.LegacyExperienceScore.Equals(other.LegacyExperienceScore, .001)
							   && ObjectUtility.Equals(this._loadEventTimeMSec, other._loadEventTimeMSec)
							   && ObjectUtility.Equals(this._speedIndex, other._speedIndex)
							   && ObjectUtility.Equals(this._startRenderingTimeMSec, other._startRenderingTimeMSec)
							   && ObjectUtility.Equals(this._timeToInteractiveMSec, other._timeToInteractiveMSec)
							   && ObjectUtility.Equals(this._titleTimeMSec, other._titleTimeMSec)
							   && ObjectUtility.Equals(this.TotalBlockingTime, other.TotalBlockingTime)
							   && this.TotalBlockingTimeScore.Equals(other.TotalBlockingTimeScore, .001)
							   && ObjectUtility.Equals(this._visuallyCompleteTimeMSec, other._visuallyCompleteTimeMSec);

			// Script errors are compared only when neither side came from binary.
			if (isEqual && !isReadAdditional)
			{
				isEqual = this.AreScriptErrorsEqual(other);
			}

			return isEqual;
		}

		/// <summary>
		/// Compares script errors with the same rules the serializers apply.
		/// </summary>
		private bool AreScriptErrorsEqual(SyntheticNodeBrowserRawData other)
		{
			// If either side came from JSON or XML, only the top five errors on each side are
			// compared, because only those were written. Otherwise the full dictionaries must
			// match.
			bool isReadAdditional = this._isReadFromJsonOrXml || other._isReadFromJsonOrXml;
			// When this side has errors the other must have a dictionary, and it is compared by
			// the rule above.
			if (this.HasScriptErrors)
				return other._scriptErrors != null && (isReadAdditional
					? ObjectUtility.Equals<string, SyntheticNodeScriptErrorMetric>(this._scriptErrors.GetTopDictionaryScriptErrors(SyntheticNodeBrowserRawData.SerializedScriptErrorMaxCount), other._scriptErrors.GetTopDictionaryScriptErrors(SyntheticNodeBrowserRawData.SerializedScriptErrorMaxCount))
					: ObjectUtility.Equals<string, SyntheticNodeScriptErrorMetric>(this._scriptErrors.DictionaryScriptErrors, other._scriptErrors.DictionaryScriptErrors));
			// When this side has no errors, the objects match only if the other side has none
			// either.
			return !other.HasScriptErrors;
		}

		//=====================================================================
		/// <summary>
		/// Randomize this class
		/// </summary>
		/// <param name="parameters"></param>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// The base class is randomized first, then the browser fields. Fields outside the
			// reached gates keep their previous values.
			base.Randomize(parameters);

			// The version is drawn first and goes through the validating setter, because every
			// gate below reads it.
			this.VersionSNB = RandomizeUtility.RandomByte(parameters, SyntheticNodeBrowserRawData.RandomizeVersionSNB);
			// These three are set for every version, matching the fields the binary writer always
			// writes.
			this._countScriptErrors = RandomizeUtility.RandomByte(parameters, SyntheticNodeBrowserRawData.RandomizeCountScriptErrors);
			this._domTimeMSec = RandomizeUtility.RandomInt(parameters, SyntheticNodeBrowserRawData.RandomizeDomTimeMSec);
			this._startRenderingTimeMSec = RandomizeUtility.RandomInt(parameters, SyntheticNodeBrowserRawData.RandomizeStartRenderingTimeMSec);

			// The nesting mirrors WriteNoEndOfRecord, so a randomized instance fills exactly the
			// fields its version writes, and a binary round trip can be compared field for field.
			if (this._versionSNB > 1)
			{
				this._countFilmStripImages = RandomizeUtility.RandomByte(parameters, SyntheticNodeBrowserRawData.RandomizeCountFilmStripImages);
				if (this._versionSNB > 2)
				{
					this._documentCompleteTimeMSec = RandomizeUtility.RandomInt(parameters, SyntheticNodeBrowserRawData.RandomizeDocumentCompleteTimeMSec);
					if (this._versionSNB > 3)
					{
						this._titleTimeMSec = RandomizeUtility.RandomInt(parameters, SyntheticNodeBrowserRawData.RandomizeTitleTimeMSec);
						if (this._versionSNB > 4)
						{
							// This chance is the literal 75 passed to
							// RandomizeUtility.RandomBoolean rather than a parameter from the
							// dictionary. When it is false, these five timings and the script
							// error dictionary are left as they were.
							if (RandomizeUtility.RandomBoolean(75))
							{
								this._aboveTheFoldTimeMSec = RandomizeUtility.RandomInt(parameters, SyntheticNodeBrowserRawData.RandomizeAboveTheFoldTime);
								this._domContentLoadedEventTimeMSec = RandomizeUtility.RandomInt(parameters, SyntheticNodeBrowserRawData.RandomizeDomContentLoadedEventTimeMSec);
								this._domInteractiveTimeMSec = RandomizeUtility.RandomInt(parameters, SyntheticNodeBrowserRawData.RandomizeDomInteractiveTimeMSec);
								this._loadEventTimeMSec = RandomizeUtility.RandomInt(parameters, SyntheticNodeBrowserRawData.RandomizeLoadEventTimeMSec);
								this._speedIndex = RandomizeUtility.RandomUInt(parameters, SyntheticNodeBrowserRawData.RandomizeSpeedIndex);

								// Script errors are only generated inside this branch, apart from
								// the independently drawn script error count.
								this.RandomizeJsErrors(parameters);
							}
							if (this._versionSNB > 6)
							{
								if (RandomizeUtility.RandomBoolean(75))
								{
									this._timeToInteractiveMSec = RandomizeUtility.RandomInt(parameters, SyntheticNodeBrowserRawData.RandomizeTimeToInteractiveMSec);
									this._firstPaintTimeMSec = RandomizeUtility.RandomInt(parameters, SyntheticNodeBrowserRawData.RandomizeFirstPaintMsec);
									this._firstContentfulPaintTimeMSec = RandomizeUtility.RandomInt(parameters, SyntheticNodeBrowserRawData.RandomizeFirstContentfulPaintTimeMSec);
									this._visuallyCompleteTimeMSec = RandomizeUtility.RandomInt(parameters, SyntheticNodeBrowserRawData.RandomizeVisuallyCompleteTimeMSec);
									this._averageFramesPerSecond = RandomizeUtility.RandomFloat(parameters, SyntheticNodeBrowserRawData.RandomizeAverageFramesPerSecond);
								}
								if (this._versionSNB > 7)
								{
									if (RandomizeUtility.RandomBoolean(parameters, SyntheticNodeBrowserRawData.RandomizeHasWebVitalMetrics))
									{
										// Rounded to three decimals, for example 0.45678 becomes
										// 0.457. That matches the f3 format HandleMacros and the
										// HTML cell use for this value.
										this._cumulativeLayoutShift = (float)Math.Round(RandomizeUtility.RandomFloat(parameters, SyntheticNodeBrowserRawData.RandomizeCumulativeLayoutShift), 3);
										this._largestContentfulPaintTimeMSec = RandomizeUtility.RandomInt(parameters, SyntheticNodeBrowserRawData.RandomizeLargestContentfulPaintTimeMSec);
									}
									if (this._versionSNB > 8)
									{
										this._countScreenCaptures = RandomizeUtility.RandomByte(parameters, SyntheticNodeBrowserRawData.RandomizeCountScreenCaptures);

										if (this._versionSNB > 9)
										{
											// Under version 10 and above, total blocking time is
											// filled only when the HasTotalBlockingTime flag
											// passes.
											if (RandomizeUtility.RandomBoolean(parameters, SyntheticNodeBrowserRawData.RandomizeHasTotalBlockingTime))
												this.TotalBlockingTime = RandomizeUtility.RandomInt(parameters, SyntheticNodeBrowserRawData.RandomizeTotalBlockingTimeMSec);
											if(this._versionSNB > 10)
											{
												// The four component scores can only be drawn when
												// the core web vitals experience score itself was
												// drawn. Each then has its own presence flag.
												if (RandomizeUtility.RandomBoolean(parameters, SyntheticNodeBrowserRawData.RandomizeHasCoreWebVitalsExperienceScore))
												{
													CoreWebVitalsExperienceScore = RandomizeUtility.RandomFloat(parameters, SyntheticNodeBrowserRawData.RandomizeCoreWebVitalsExperienceScore);
													if (RandomizeUtility.RandomBoolean(parameters, SyntheticNodeBrowserRawData.RandomizeHasFirstContentfulPaintScore))
														this.FirstContentfulPaintScore = RandomizeUtility.RandomFloat(parameters, SyntheticNodeBrowserRawData.RandomizeFirstContentfulPaintScore);
													if (RandomizeUtility.RandomBoolean(parameters, SyntheticNodeBrowserRawData.RandomizeHasLargestContentfulPaintScore))
														this.LargestContentfulPaintScore = RandomizeUtility.RandomFloat(parameters, SyntheticNodeBrowserRawData.RandomizeLargestContentfulPaintScore);
													if (RandomizeUtility.RandomBoolean(parameters, SyntheticNodeBrowserRawData.RandomizeHasTotalBlockingTimeScore))
														this.TotalBlockingTimeScore = RandomizeUtility.RandomFloat(parameters, SyntheticNodeBrowserRawData.RandomizeTotalBlockingTimeScore);
													if (RandomizeUtility.RandomBoolean(parameters, SyntheticNodeBrowserRawData.RandomizeHasCumulativeLayoutShiftScore))
														this.CumulativeLayoutShiftScore = RandomizeUtility.RandomFloat(parameters, SyntheticNodeBrowserRawData.RandomizeCumulativeLayoutShiftScore);
												}
												// The legacy score is drawn independently of the
												// core web vitals flag, but only for version 12 and
												// above.
												if (this._versionSNB > 11)
												{
													if (RandomizeUtility.RandomBoolean(parameters, SyntheticNodeBrowserRawData.RandomizeHasLegacyExperienceScore))
														LegacyExperienceScore = RandomizeUtility.RandomFloat(parameters, SyntheticNodeBrowserRawData.RandomizeLegacyExperienceScore);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		//=====================================================================
		// Randomize the script errors
		//=====================================================================
		private void RandomizeJsErrors(IDictionary<string, RandomizeParameter> parameters)
		{
			// A fresh dictionary replaces any existing one and randomizes itself from the same
			// parameter dictionary.
			this._scriptErrors = new SyntheticNodeScriptErrorDictionary();
			this._scriptErrors.Randomize(parameters);

			int counter = 0;
			foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> scriptError in this._scriptErrors.DictionaryScriptErrors)
			{
				// Entries at even positions (0, 2, 4, …) whose metric version is above 1 get an
				// example URL built from the counter. Odd positions and version-1 entries keep
				// whatever the dictionary's own randomization gave them.
				if (0 == counter % 2 && scriptError.Value.Version > 1)
					scriptError.Value.Url = $"http://www.site{counter}.example/sport/football/story{counter}";
				++counter;
			}
		}

		//=====================================================================
		// Clear out all values
		//=====================================================================
		public override void Clear()
		{
			// The base class is cleared first, then every browser value and count.
			base.Clear();

			this._aboveTheFoldTimeMSec = null;
			this._averageFramesPerSecond = null;
			this._countFilmStripImages = 0;
			this._countScreenCaptures = 0;
			this._countScriptErrors = 0;
			// Resetting the step counters makes the next run of Update calls start its running
			// averages from the first step again.
			this._countStepsWithCoreWebVitalsExperienceScore = 0;
			this._countStepsWithCumulativeLayoutShift = 0;
			this._countStepsWithCumulativeLayoutShiftScore = 0;
			this._countStepsWithFirstContentfulPaintScore = 0;
			this._countStepsWithLargestContentfulPaintScore = 0;
			this._countStepsWithLegacyExperienceScore = 0;
			this._countStepsWithTotalBlockingTimeScore = 0;
			this._cumulativeLayoutShift = null;
			this.CoreWebVitalsExperienceScore = null;
			this._documentCompleteTimeMSec = null;
			this._domContentLoadedEventTimeMSec = null;
			this._domInteractiveTimeMSec = null;
			this._domTimeMSec = null;
			this.FirstContentfulPaintScore = null;
			this._firstContentfulPaintTimeMSec = null;
			this._firstPaintTimeMSec = null;
			this.LargestContentfulPaintScore = null;
			this._largestContentfulPaintTimeMSec = null;
			this.LegacyExperienceScore = null;
			this._loadEventTimeMSec = null;
			this._speedIndex = null;
			this._startRenderingTimeMSec = null;
			this._timeToInteractiveMSec = null;
			this._titleTimeMSec = null;
			this.TotalBlockingTimeScore = null;
			this.TotalBlockingTime = null;
			this._visuallyCompleteTimeMSec = null;
		}

		//=====================================================================
		// Update the data with new data (that simulates a test result) - this adds the data together
		//=====================================================================
		public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
		{
			// Only SyntheticNodeTestResultsData is handled. Any other result returns at once
			// without touching this object or calling base.Update.
			SyntheticNodeTestResultsData simulatedTestResult = data as SyntheticNodeTestResultsData;
			if (simulatedTestResult == null)
				return;

			// Film strip counts accumulate across steps and stop at 255: 250 plus 10 gives 255,
			// not 260.
			this._countFilmStripImages = (byte)Math.Min(byte.MaxValue, this._countFilmStripImages + simulatedTestResult.CountFilmStripImages);

			// A final image sets HasCapturedImageFinal and adds one screen capture for the step.
			if (simulatedTestResult.HasFinalImage)
			{
				this.HasCapturedImageFinal = true;
				++this._countScreenCaptures;
			}

			// Script errors accumulate with the same 255 cap, and a positive total sets
			// HasErrorAny. This method only ever sets that flag to true.
			this._countScriptErrors = (byte)Math.Min(byte.MaxValue, this._countScriptErrors + simulatedTestResult.CountScriptErrors);
			if (0 < this._countScriptErrors)
				this.HasErrorAny = true;

			// Save script errors
			this._scriptErrors = simulatedTestResult.ScriptErrorDictionary;

			// The step's script error dictionary becomes this object's own by reference, so only
			// the latest step's errors are kept. If it is non-null, its per-host counts are copied
			// onto the host collections.
			if (this._scriptErrors is not null)
			{
				UpdateHostCollectionJsFailureCount(this.HostCollectionDictionary, this._scriptErrors.HostJsErrorCountDict);
			}

			// Save timings
			bool isUnexpectedError = simulatedTestResult.PageMetric.IsUnexpectedBrowserError;
			// Timings and the browser error string change only for results marked logable. Counts
			// and script errors above are updated either way.
			if (simulatedTestResult.IsLogable)
			{
				if (simulatedTestResult.HasLoaded)
				{
					// Timings are summed across steps: a first step with 1200 ms above-the-fold
					// time and a second with 800 ms leave 2000. A null total counts as 0 when the
					// first value arrives.
					if (simulatedTestResult.AboveTheFoldTimeMSec.HasValue) this._aboveTheFoldTimeMSec = this._aboveTheFoldTimeMSec.GetValueOrDefault() + simulatedTestResult.AboveTheFoldTimeMSec.Value;
					if (simulatedTestResult.AverageFramesPerSecond.HasValue) this._averageFramesPerSecond = this._averageFramesPerSecond.GetValueOrDefault() + simulatedTestResult.AverageFramesPerSecond.Value;
					// Cumulative layout shift is averaged instead of summed, using its own step
					// counter. When transaction averaging is off, each step overwrites it.
					if (simulatedTestResult.CumulativeLayoutShift.HasValue) this._cumulativeLayoutShift = SyntheticNodeBrowserRawData.HandleTransactionSummaryMetric(simulatedTestResult.CumulativeLayoutShift.Value, this._cumulativeLayoutShift, ref this._countStepsWithCumulativeLayoutShift, useTransactionValue);
					// Document complete, DOM, start rendering and title time on the result are
					// tested against 0 rather than for a value, so only positive step times are
					// added.
					if (0 < simulatedTestResult.DocumentCompleteTimeMSec) this._documentCompleteTimeMSec = this._documentCompleteTimeMSec.GetValueOrDefault() + simulatedTestResult.DocumentCompleteTimeMSec;
					if (simulatedTestResult.DomContentLoadedEventTimeMSec.HasValue) this._domContentLoadedEventTimeMSec = this._domContentLoadedEventTimeMSec.GetValueOrDefault() + simulatedTestResult.DomContentLoadedEventTimeMSec.Value;
					if (simulatedTestResult.DomInteractiveTimeMSec.HasValue) this._domInteractiveTimeMSec = this._domInteractiveTimeMSec.GetValueOrDefault() + simulatedTestResult.DomInteractiveTimeMSec.Value;
					if (0 < simulatedTestResult.DomTimeMSec) this._domTimeMSec = this._domTimeMSec.GetValueOrDefault() + simulatedTestResult.DomTimeMSec;
					if (simulatedTestResult.FirstContentfulPaintTimeMSec.HasValue) this._firstContentfulPaintTimeMSec = this._firstContentfulPaintTimeMSec.GetValueOrDefault() + simulatedTestResult.FirstContentfulPaintTimeMSec.Value;
					if (simulatedTestResult.FirstPaintTimeMSec.HasValue) this._firstPaintTimeMSec = this._firstPaintTimeMSec.GetValueOrDefault() + simulatedTestResult.FirstPaintTimeMSec.Value;
					if (simulatedTestResult.LargestContentfulPaintTimeMSec.HasValue) this._largestContentfulPaintTimeMSec = this._largestContentfulPaintTimeMSec.GetValueOrDefault() + simulatedTestResult.LargestContentfulPaintTimeMSec.Value;
					if (simulatedTestResult.LoadEventTimeMSec.HasValue) this._loadEventTimeMSec = this._loadEventTimeMSec.GetValueOrDefault() + simulatedTestResult.LoadEventTimeMSec.Value;
					if (simulatedTestResult.SpeedIndex.HasValue) this._speedIndex = this._speedIndex.GetValueOrDefault() + simulatedTestResult.SpeedIndex.Value;
					if (0 < simulatedTestResult.StartRenderingTimeMSec) this._startRenderingTimeMSec = this._startRenderingTimeMSec.GetValueOrDefault() + simulatedTestResult.StartRenderingTimeMSec;
					if (simulatedTestResult.TimeToInteractiveMSec.HasValue) this._timeToInteractiveMSec = this._timeToInteractiveMSec.GetValueOrDefault() + simulatedTestResult.TimeToInteractiveMSec.Value;
					if (0 < simulatedTestResult.TitleTimeMSec) this._titleTimeMSec = this._titleTimeMSec.GetValueOrDefault() + simulatedTestResult.TitleTimeMSec;
					if (simulatedTestResult.TotalBlockingTimeMSec.HasValue) this.TotalBlockingTime = this.TotalBlockingTime.GetValueOrDefault() + simulatedTestResult.TotalBlockingTimeMSec.Value;
					if (simulatedTestResult.VisuallyCompleteTimeMSec.HasValue) this._visuallyCompleteTimeMSec = this._visuallyCompleteTimeMSec.GetValueOrDefault() + simulatedTestResult.VisuallyCompleteTimeMSec.Value;
				}
				else
				{
					// A page that did not load discards all accumulated timings, including those
					// from earlier steps. Cumulative layout shift is not part of this reset.
					this._aboveTheFoldTimeMSec = null;
					this._averageFramesPerSecond = null;
					this._documentCompleteTimeMSec = null;
					this._domContentLoadedEventTimeMSec = null;
					this._domInteractiveTimeMSec = null;
					this._domTimeMSec = null;
					this._firstContentfulPaintTimeMSec = null;
					this._firstPaintTimeMSec = null;
					this._largestContentfulPaintTimeMSec = null;
					this._loadEventTimeMSec = null;
					this._speedIndex = null;
					this._timeToInteractiveMSec = null;
					this._titleTimeMSec = null;
					this.TotalBlockingTime = null;
					this._visuallyCompleteTimeMSec = null;
					// Start rendering survives a failed load only when the step reached at least
					// one domain or received content bytes. Otherwise it is cleared too.
					if ((0 < simulatedTestResult.CountDomains) || (0 < simulatedTestResult.PageMetric.GetContentBytes()))
					{
						this._startRenderingTimeMSec = this._startRenderingTimeMSec.GetValueOrDefault() + simulatedTestResult.StartRenderingTimeMSec;
					}
					else
					{
						this._startRenderingTimeMSec = null;
					}
				}

				// We take the first error on a summary data object only (when it is done logging)
				// This is not a performance critical code so we can afford to
				// make copies of strings and comparisons.
				if (isUnexpectedError && (this.BrowserErrorString is null))
					this.BrowserErrorString = simulatedTestResult.PageMetric.BrowserErrorString;
			}

			// This needs to come after all start/end times (at least the ones called in base) are saved
			base.Update(data, useTransactionValue);

			// Runs after base.Update so the page-availability result is current. An unavailable
			// page forces all six scores to 0, even if the step supplied values, and leaves the
			// step counters unchanged.
			if (!this.IsPageAvailable)
			{
				this.CoreWebVitalsExperienceScore = 0;
				this.FirstContentfulPaintScore = 0;
				this.LargestContentfulPaintScore = 0;
				this.LegacyExperienceScore = 0;
				this.TotalBlockingTimeScore = 0;
				this.CumulativeLayoutShiftScore = 0;
			}
			else
			{
				// Each score present on the step feeds its own running average and counter, so
				// steps lacking a score do not dilute that score's average.
				if (simulatedTestResult.CoreWebVitalsExperienceScore.HasValue) this.CoreWebVitalsExperienceScore = HandleTransactionSummaryMetric(simulatedTestResult.CoreWebVitalsExperienceScore.Value, this.CoreWebVitalsExperienceScore, ref this._countStepsWithCoreWebVitalsExperienceScore, useTransactionValue);
				if (simulatedTestResult.CumulativeLayoutShiftScore.HasValue) this.CumulativeLayoutShiftScore = HandleTransactionSummaryMetric(simulatedTestResult.CumulativeLayoutShiftScore.Value, this.CumulativeLayoutShiftScore, ref this._countStepsWithCumulativeLayoutShiftScore, useTransactionValue);
				if (simulatedTestResult.FirstContentfulPaintScore.HasValue) this.FirstContentfulPaintScore = HandleTransactionSummaryMetric(simulatedTestResult.FirstContentfulPaintScore.Value, this.FirstContentfulPaintScore, ref this._countStepsWithFirstContentfulPaintScore, useTransactionValue);
				if (simulatedTestResult.LargestContentfulPaintScore.HasValue) this.LargestContentfulPaintScore = HandleTransactionSummaryMetric(simulatedTestResult.LargestContentfulPaintScore.Value, this.LargestContentfulPaintScore, ref this._countStepsWithLargestContentfulPaintScore, useTransactionValue);
				if (simulatedTestResult.LegacyExperienceScore.HasValue) this.LegacyExperienceScore = HandleTransactionSummaryMetric(simulatedTestResult.LegacyExperienceScore.Value, this.LegacyExperienceScore, ref this._countStepsWithLegacyExperienceScore, useTransactionValue);
				if (simulatedTestResult.TotalBlockingTimeScore.HasValue) this.TotalBlockingTimeScore = HandleTransactionSummaryMetric(simulatedTestResult.TotalBlockingTimeScore.Value, this.TotalBlockingTimeScore, ref this._countStepsWithTotalBlockingTimeScore, useTransactionValue);
			}
		}

		//=====================================================================
		// This routine allows us to get the metric value for a report 
		// (part of IReportData since it has many implementations)
		//=====================================================================
		public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			// Stays null for any metric whose value is missing, which signals no value to the
			// report.
			double? value = default;

			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserAboveTheFoldTimeMSec:
					if (this._aboveTheFoldTimeMSec.HasValue) value = this._aboveTheFoldTimeMSec.Value;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserAverageFramesPerSecond:
					if (this._averageFramesPerSecond.HasValue) value = this._averageFramesPerSecond.Value;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCumulativeLayoutShift:
					if (this._cumulativeLayoutShift.HasValue) value = this._cumulativeLayoutShift.Value;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCumulativeLayoutShiftScore:
					if (this.CumulativeLayoutShiftScore.HasValue) value = this.CumulativeLayoutShiftScore.Value;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserDocumentCompleteTimeMSec:
					// The comparison is lifted over int?, so a null time compares false and yields
					// no value, just as 0 does.
					if (0 < this._documentCompleteTimeMSec) value = this._documentCompleteTimeMSec;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserDomContentLoadedEventTimeMSec:
					if (this._domContentLoadedEventTimeMSec.HasValue) value = this._domContentLoadedEventTimeMSec.Value;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserDomInteractiveTimeMSec:
					if (this._domInteractiveTimeMSec.HasValue) value = this._domInteractiveTimeMSec.Value;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserDomTimeMSec:
					if ((this._domTimeMSec.GetValueOrDefault() > 0)) value = this._domTimeMSec;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserFirstContentfulPaintTimeMSec:
					if (this._firstContentfulPaintTimeMSec.HasValue) value = this._firstContentfulPaintTimeMSec.Value;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserFirstContentfulPaintScore:
					if (this.FirstContentfulPaintScore.HasValue) value = this.FirstContentfulPaintScore.Value;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserFirstPaintTimeMSec:
					if (this._firstPaintTimeMSec.HasValue) value = this._firstPaintTimeMSec.Value;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountFilmStripImages:
					value = this._countFilmStripImages;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountRequestsCached:
					// Without request statistics the cached count gives no value instead of 0.
					if (this.RequestStatsData != null)
						value = this.RequestStatsData.CountCached;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountRequestsCachedPercentage:
					// The cached share is CountCached divided by CountItems. 3 cached out of 12
					// items gives 0.25. With no items there is no value, which also avoids
					// dividing by zero.
					int countRequestsTested = this.CountItems;
					if (0 < countRequestsTested)
						value = (this.RequestStatsData?.CountCached ?? 0) / (double)countRequestsTested;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountRequestsNotCached:
					// Not-cached is items minus cached, floored at 0: 12 items with 3 cached gives
					// 9.
					countRequestsTested = this.CountItems;
					if (0 < countRequestsTested)
						value = Math.Max(0, countRequestsTested - (this.RequestStatsData?.CountCached ?? 0));
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserLargestContentfulPaintScore:
					if (this.LargestContentfulPaintScore.HasValue) value = this.LargestContentfulPaintScore.Value;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserLargestContentfulPaintTimeMSec:
					if (this._largestContentfulPaintTimeMSec.HasValue) value = this._largestContentfulPaintTimeMSec.Value;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserLegacyExperienceScore:
					// A stored legacy score is returned directly. Records older than version 12
					// lack one, so a score is derived instead.
					if (this.LegacyExperienceScore.HasValue)
					{
						value = this.LegacyExperienceScore.Value;
					}
					else if(_versionSNB < 12)
					{
						// helperData may be null here, and the null-conditional call then skips
						// the derived score.
						var apdex = helperData?.GetMonitorSyntheticExperienceScoreApdex();
						if (apdex != null)
						{
							// An available page is scored by the Apdex data from its total time
							// and scaled by 100, so a score of 0.85 reports 85. An unavailable
							// page reports 0.
							double score = this.IsPageAvailable ? apdex.GenerateScore(this.TotalTimeMSec) : 0;
							value = 100 * score;
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserLoadEventTimeMSec:
					if (this._loadEventTimeMSec.HasValue) value = this._loadEventTimeMSec.Value;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserHasFilmStripImages:
					value = 0 < this._countFilmStripImages ? 1 : 0;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserHasScriptErrors:
					value = 0 < this._countScriptErrors ? 1 : 0;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserHasCapturedImageBefore:
					value = this.HasCapturedImageFinal ? 1 : 0;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountScriptErrors:
					value = this._countScriptErrors;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserSpeedIndex:
					// Speed index is a uint and may exceed int.MaxValue. For example,
					// 3,000,000,000 is reported as 2,147,483,647.
					if (this._speedIndex.HasValue) value = (int)(Math.Min(int.MaxValue, this._speedIndex.Value));
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserStartRenderingTimeMSec:
					if (0 < this._startRenderingTimeMSec.GetValueOrDefault()) value = this._startRenderingTimeMSec;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountScreenCaptures:
					value = this._countScreenCaptures;
					break;
				// When no core web vitals score is stored, the base class decides the value.
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCoreWebVitalsExperienceScore:
					if (this.CoreWebVitalsExperienceScore.HasValue) value = this.CoreWebVitalsExperienceScore.Value;
					else value = base.GetMetricValue(metricType, helperData);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserTimeToInteractiveMSec:
					if (this._timeToInteractiveMSec.HasValue) value = this._timeToInteractiveMSec.Value;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserTitleTimeMSec:
					if (this._titleTimeMSec.HasValue) value = this._titleTimeMSec;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserTotalBlockingTime:
					if (this.TotalBlockingTime.HasValue) value = this.TotalBlockingTime.Value;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserTotalBlockingTimeScore:
					if (this.TotalBlockingTimeScore.HasValue) value = this.TotalBlockingTimeScore.Value;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserVisuallyCompleteTimeMSec:
					if (this._visuallyCompleteTimeMSec.HasValue) value = this._visuallyCompleteTimeMSec.Value;
					break;
				// Metric types not listed here belong to the base class.
				default:
					value = base.GetMetricValue(metricType, helperData);
					break;
			}

			return value;
		}

		//=====================================================================
		// Aggregate one measurement - return true if we handled the value
		//=====================================================================
		public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			// The variable huh records whether this object supplied a value for the metric, and it
			// is returned to the caller.
			bool huh = false;

			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserAboveTheFoldTimeMSec:
					// Nullable fields go through the shared
					// BaseSyntheticNodeRawData.AggregateMeasurement helper. Its return value
					// becomes the handled flag.
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._aboveTheFoldTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserAverageFramesPerSecond:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._averageFramesPerSecond);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCumulativeLayoutShift:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._cumulativeLayoutShift);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCumulativeLayoutShiftScore:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this.CumulativeLayoutShiftScore);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserDocumentCompleteTimeMSec:
					// As in GetMetricValue, a zero or null document complete time is not
					// aggregated.
					if (0 < this._documentCompleteTimeMSec.GetValueOrDefault()) huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._documentCompleteTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserDomContentLoadedEventTimeMSec:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._domContentLoadedEventTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserDomInteractiveTimeMSec:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._domInteractiveTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserDomTimeMSec:
					if (0 < this._domTimeMSec.GetValueOrDefault()) huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._domTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountFilmStripImages:
					// Plain counts are always aggregated and always reported as handled, even when
					// they are 0.
					measurement.Aggregate(this._countFilmStripImages);
					huh = true;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserFirstContentfulPaintTimeMSec:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._firstContentfulPaintTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserFirstContentfulPaintScore:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this.FirstContentfulPaintScore);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserFirstPaintTimeMSec:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._firstPaintTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountRequestsCached:
					if (this.RequestStatsData != null)
					{
						measurement.Aggregate(this.RequestStatsData.CountCached);
						huh = true;
					}
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountRequestsCachedPercentage:
					int countRequestsTested = this.CountItems;
					// The cached share is aggregated through the percentage helper from the cached
					// count and CountItems, and only when at least one item exists.
					if (0 < countRequestsTested)
						huh = BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, this.RequestStatsData?.CountCached ?? 0,  countRequestsTested);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountRequestsNotCached:
					countRequestsTested = this.CountItems;
					if (0 < countRequestsTested)
					{
						measurement.Aggregate(Math.Max(0, countRequestsTested - (this.RequestStatsData?.CountCached ?? 0)));
						huh = true;
					}
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserLargestContentfulPaintScore:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this.LargestContentfulPaintScore);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserLargestContentfulPaintTimeMSec:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._largestContentfulPaintTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserLegacyExperienceScore:
					// Follows the same fallback as GetMetricValue: a stored legacy score is
					// aggregated directly, and records older than version 12 get a score from the
					// Apdex data, scaled by 100.
					if (this.LegacyExperienceScore.HasValue)
					{
						huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this.LegacyExperienceScore);
					}
					else if (_versionSNB < 12)
					{
						// Older versions only had the legacy experience score, so it is calculated for those.
						ApdexData apdex = helperData.GetMonitorSyntheticExperienceScoreApdex();
						if (apdex != null)
						{
							double score = this.IsPageAvailable ? apdex.GenerateScore(this.TotalTimeMSec) : 0;
							measurement.Aggregate(100 * score);
							huh = true;
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserLoadEventTimeMSec:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._loadEventTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserHasFilmStripImages:
					// Yes/no metrics go through IncrementMeasurement with the condition, for
					// example whether any film strip image exists.
					huh = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, 0 < this._countFilmStripImages);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserHasScriptErrors:
					huh = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, 0 < this._countScriptErrors);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserHasCapturedImageBefore:
					huh = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, this.HasCapturedImageFinal);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountScreenCaptures:
					measurement.Aggregate(this._countScreenCaptures);
					huh = true;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCountScriptErrors:
					measurement.Aggregate(this._countScriptErrors);
					huh = true;
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserSpeedIndex:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._speedIndex);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserStartRenderingTimeMSec:
					if (0 < this._startRenderingTimeMSec.GetValueOrDefault())
						huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._startRenderingTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserCoreWebVitalsExperienceScore:
					// Without a stored core web vitals score, aggregation defers to the base
					// class, as GetMetricValue does.
					if (this.CoreWebVitalsExperienceScore.HasValue)
						huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this.CoreWebVitalsExperienceScore);
					else
						huh = base.AggregateMeasurement(measurement, metricType, helperData);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserTimeToInteractiveMSec:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._timeToInteractiveMSec);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserTitleTimeMSec:
					// Title time is aggregated only when positive, so a stored 0 is skipped.
					if (0 < this._titleTimeMSec.GetValueOrDefault())
						huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._titleTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserTotalBlockingTime:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this.TotalBlockingTime);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserTotalBlockingTimeScore:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this.TotalBlockingTimeScore);
					break;
				case AvailablePartitionTestReportMetricType.MonitorSyntheticNodeBrowserVisuallyCompleteTimeMSec:
					huh = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, this._visuallyCompleteTimeMSec);
					break;
				// Unlisted metric types are passed to the base class, whose answer decides the
				// handled flag.
				default:
					huh = base.AggregateMeasurement(measurement, metricType, helperData);
					break;
			}

			return huh;
		}

		//=====================================================================
		// Handle macros - returns false if keyword is not recognized
		// Keyword will be lower case
		//=====================================================================
		public override bool HandleMacros(string keyword, string[] parameters, out string result)
		{
			result = null;

			// The keyword is lower-cased before the switch, so each Notification key used in a
			// case label must itself be lower case to match.
			keyword = keyword.ToLowerInvariant();
			switch (keyword)
			{
				// This key and the timing above-the-fold key further down give the same text.
				// Every absent value becomes an empty string rather than null.
				case Notification.MacroSyntheticAboveFoldTimeKey: result = (this._aboveTheFoldTimeMSec.HasValue
					? this._aboveTheFoldTimeMSec.Value.ToString()
					: string.Empty); break;
				case Notification.MacroSyntheticAverageFramesPerSecondKey: result = this._averageFramesPerSecond.HasValue
					? this._averageFramesPerSecond.Value.ToString()
					: string.Empty; break;
				case Notification.MacroSyntheticBrowserErrorStringKey: result = this.BrowserErrorString ?? string.Empty; break;
				case Notification.MacroSyntheticCountFilmStripImagesKey: result = this._countFilmStripImages.ToString(); break;
				case Notification.MacroSyntheticCountJsFailuresKey: result = this._countScriptErrors.ToString(); break;
				// Interpolating a null float? gives an empty string. A value of 0.1 gives "0.100"
				// with three decimals.
				case Notification.MacroSyntheticCumulativeLayoutShiftKey: result = $"{this._cumulativeLayoutShift:f3}"; break;
				// Scores are formatted with one decimal, for example 87.24 gives "87.2". Absent
				// scores give an empty string.
				case Notification.MacroSyntheticCumulativeLayoutShiftScoreKey: result = this.CumulativeLayoutShiftScore.HasValue
					? this.CumulativeLayoutShiftScore.Value.ToString("f1")
					: string.Empty; break;
				case Notification.MacroSyntheticCoreWebVitalsExperienceScoreKey: result = this.CoreWebVitalsExperienceScore.HasValue
					? this.CoreWebVitalsExperienceScore.Value.ToString("f1")
					: string.Empty; break;
				// Joins the top five script errors with "; ", using each metric's string form.
				// With no errors the result is empty.
				case Notification.MacroSyntheticJavaScriptFailuresKey:
					if (!HasScriptErrors)
						result = string.Empty;
					else
						result = string.Join("; ", this._scriptErrors.GetTopDictionaryScriptErrors(SyntheticNodeBrowserRawData.SerializedScriptErrorMaxCount).Values);
					break;
				case Notification.MacroSyntheticFirstContentfulPaintScoreKey: result = this.FirstContentfulPaintScore.HasValue
					? this.FirstContentfulPaintScore.Value.ToString("f1")
					: string.Empty; break;
				case Notification.MacroSyntheticLargestContentfulPaintScoreKey: result = this.LargestContentfulPaintScore.HasValue
					? this.LargestContentfulPaintScore.Value.ToString("f1")
					: string.Empty; break;
				case Notification.MacroSyntheticLegacyExperienceScoreKey: result = this.LegacyExperienceScore.HasValue
					? this.LegacyExperienceScore.Value.ToString("f1")
					: string.Empty; break;
				case Notification.MacroSyntheticSpeedIndexKey: result = this._speedIndex.HasValue
					? this._speedIndex.Value.ToString()
					: string.Empty; break;
				case Notification.MacroSyntheticTimingAboveTheFoldKey: result = this._aboveTheFoldTimeMSec.HasValue
					? this._aboveTheFoldTimeMSec.Value.ToString()
					: string.Empty; break;
				// Document complete, DOM load, render start and title time give an empty string
				// for 0 as well as for null.
				case Notification.MacroSyntheticTimingDocumentCompleteKey: result = this._documentCompleteTimeMSec.GetValueOrDefault() > 0
					? this._documentCompleteTimeMSec.ToString()
					: string.Empty; break;
				case Notification.MacroSyntheticTimingDomContentLoadedEventKey: result = this._domContentLoadedEventTimeMSec.HasValue
					? this._domContentLoadedEventTimeMSec.Value.ToString()
					: string.Empty; break;
				case Notification.MacroSyntheticTimingDomInteractiveKey: result = this._domInteractiveTimeMSec.HasValue
					? this._domInteractiveTimeMSec.Value.ToString()
					: string.Empty; break;
				case Notification.MacroSyntheticTimingDomLoadKey: result = 0 < this._domTimeMSec.GetValueOrDefault()
					? this._domTimeMSec.Value.ToString()
					: string.Empty; break;
				// Two macro keys share the first contentful paint time. The largest contentful
				// paint and visually complete keys below are paired the same way.
				case Notification.MacroSyntheticTimingFirstContentfulPaintKey:
				case Notification.MacroSyntheticTimingFirstContentfulPaintTimeKey: result = this._firstContentfulPaintTimeMSec.HasValue
					? this._firstContentfulPaintTimeMSec.Value.ToString()
					: string.Empty; break;
				case Notification.MacroSyntheticTimingFirstPaintTimeKey: result = this._firstPaintTimeMSec.HasValue
					? this._firstPaintTimeMSec.Value.ToString()
					: string.Empty; break;
				case Notification.MacroSyntheticTimingLargestContentfulPaintKey:
				case Notification.MacroSyntheticTimingLargestContentfulPaintTimeKey: result = this._largestContentfulPaintTimeMSec.HasValue
					? this._largestContentfulPaintTimeMSec.Value.ToString()
					: string.Empty; break;
				case Notification.MacroSyntheticTimingLoadEventKey: result = this._loadEventTimeMSec.HasValue
					? this._loadEventTimeMSec.Value.ToString()
					: string.Empty; break;
				case Notification.MacroSyntheticTimingRenderStartKey: result = 0 < this._startRenderingTimeMSec.GetValueOrDefault()
					? this._startRenderingTimeMSec.GetValueOrDefault().ToString()
					: string.Empty; break;
				case Notification.MacroSyntheticTimingTimeToInteractiveKey: result = this._timeToInteractiveMSec.HasValue
					? this._timeToInteractiveMSec.Value.ToString()
					: string.Empty; break;
				case Notification.MacroSyntheticTimingTitleTimeKey: result = 0 < this._titleTimeMSec.GetValueOrDefault()
					? this._titleTimeMSec.GetValueOrDefault().ToString()
					: string.Empty; break;
				case Notification.MacroSyntheticTimingVisuallyCompleteKey:
				case Notification.MacroSyntheticTimingVisuallyCompleteTimeKey: result = this._visuallyCompleteTimeMSec.HasValue
					? this._visuallyCompleteTimeMSec.Value.ToString()
					: string.Empty; break;
				case Notification.MacroSyntheticTotalBlockingTime: result = this.TotalBlockingTime.HasValue
					? this.TotalBlockingTime.Value.ToString()
					: string.Empty; break;
				case Notification.MacroSyntheticTotalBlockingTimeScore: result = this.TotalBlockingTimeScore.HasValue
					? this.TotalBlockingTimeScore.Value.ToString("f1")
					: string.Empty; break;
				// Unknown keywords go to the base class, which sets the result itself. Its return
				// value is not used here.
				default:
					base.HandleMacros(keyword, parameters, out result);
					break;
			}

			// A keyword counts as handled whenever the result is non-null, so an empty string
			// still returns true.
			return result is not null;
		}

		//=====================================================================
		// Get a new instance
		//=====================================================================
		protected override SyntheticNodeEmulatedRawData CreateNextStepRawData()
		{
			// Supplies a browser instance wherever the emulated base class creates the raw data
			// for the next step.
			return new SyntheticNodeBrowserRawData();
		}

		//=====================================================================
		// Read the next step raw data
		//=====================================================================
		protected override void ReadNextStepRawData(BinaryReader reader)
		{
			SyntheticNodeBrowserRawData tempValue = null;
			// The next step is read as a SyntheticNodeBrowserRawData and stored in the base field
			// _nextStepRawData.
			BinaryFileUtility.ReadObject(reader, ref tempValue, false);
			this._nextStepRawData = tempValue;
		}

		//=====================================================================
		/// <summary>
		/// This method returns the header additional part to the monitoring page as an HTML string (without any additional framing)
		/// </summary>
		/// <param name="format">Format for the generated report</param>
		/// <returns>HTML for the report's table headers</returns>
		protected override string GetMonitorHeaderAdditional(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();

			// The column order here must match the cell order in GetMonitorContentAdditional
			// exactly, one header per cell. There are 26 columns in all.
			html
				.Th("Above-The-Fold-Time")
				.Th("Average-Frames-Per-Second")
				.Th("Count<br/>Script-Errors")
				.Th("Count<br/>Film-Strip<br/>Images")
				.Th("Count<br/>Screen<br/>Captures")
				.Th("Core-Web-Vitals<br/>Experience<br/>Score")
				.Th("Cumulative<br/>Layout-Shift")
				.Th("Cumulative<br/>Layout-Shift<br/>Score")
				.Th("Document-Complete-Time")
				.Th("DOM-Content-Loaded-Event-Time")
				.Th("DOM-Interactive-Time")
				.Th("DOM-Time")
				.Th("First<br/>Contentful-Paint-Time")
				.Th("First<br/>Contentful-Paint<br/>Score")
				.Th("First-Paint-Time")
				.Th("Largest<br/>Contentful-Paint-Time")
				.Th("Largest<br/>Contentful-Paint<br/>Score")
				.Th("Legacy<br/>Experience<br/>Score")
				.Th("Load-Event-Time")
				.Th("Speed-Index")
				.Th("Start-Rendering-Time")
				.Th("Time-To-Interactive")
				.Th("Title-Time")
				.Th("Total-Blocking-Time")
				.Th("Total-Blocking-Time<br/>Score")
				.Th("Visually-Complete-Time");

			// The base class's columns follow the browser columns, as the base cells follow in the
			// content method.
			html.Append(base.GetMonitorHeaderAdditional(format));

			return html.ToString();
		}

		//=====================================================================
		/// <summary>
		/// This method returns the content additional part to the monitoring page as an HTML string (without any additional framing)
		/// </summary>
		/// <param name="format">Format for the generated report</param>
		/// <returns>HTML for the report's table content</returns>
		protected override string GetMonitorContentAdditional(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();

			// A missing value renders as "&nbsp;" so the table keeps its shape. Times use the
			// invariant culture with "n0", so 12345 prints as "12,345". Frames per second and
			// cumulative layout shift use three decimals, and scores use one.
			html
				.Td(_aboveTheFoldTimeMSec.HasValue
					? _aboveTheFoldTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture)
					: "&nbsp;")
				.Td(_averageFramesPerSecond.HasValue
					? _averageFramesPerSecond.Value.ToString("f3", CultureInfo.InvariantCulture)
					: "&nbsp;")
				.Td(_countScriptErrors)
				.Td(_countFilmStripImages)
				.Td(_countScreenCaptures)
				.Td(CoreWebVitalsExperienceScore.HasValue
					? this.CoreWebVitalsExperienceScore.Value.ToString("f1", CultureInfo.InvariantCulture)
					: "&nbsp;")
				.Td(_cumulativeLayoutShift.HasValue
					? $"{this._cumulativeLayoutShift.Value:f3}"
					: "&nbsp;")
				.Td(CumulativeLayoutShiftScore.HasValue
					? this.CumulativeLayoutShiftScore.Value.ToString("f1", CultureInfo.InvariantCulture)
					: "&nbsp;")
				.Td(_documentCompleteTimeMSec.HasValue
					? _documentCompleteTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture)
					: "&nbsp;")
				.Td(_domContentLoadedEventTimeMSec.HasValue
					? _domContentLoadedEventTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture)
					: "&nbsp;")
				.Td(_domInteractiveTimeMSec.HasValue
					? _domInteractiveTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture)
					: "&nbsp;")
				.Td(_domTimeMSec.HasValue ? _domTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(_firstContentfulPaintTimeMSec.HasValue
					? _firstContentfulPaintTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture)
					: "&nbsp;")
				.Td(FirstContentfulPaintScore.HasValue
					? this.FirstContentfulPaintScore.Value.ToString("f1", CultureInfo.InvariantCulture)
					: "&nbsp;")
				.Td(_firstPaintTimeMSec.HasValue ? _firstPaintTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(_largestContentfulPaintTimeMSec.HasValue
					? $"{this._largestContentfulPaintTimeMSec.Value:n0}"
					: "&nbsp;")
				.Td(LargestContentfulPaintScore.HasValue
					? this.LargestContentfulPaintScore.Value.ToString("f1", CultureInfo.InvariantCulture)
					: "&nbsp;")
				.Td(LegacyExperienceScore.HasValue
					? this.LegacyExperienceScore.Value.ToString("f1", CultureInfo.InvariantCulture)
					: "&nbsp;")
				.Td(_loadEventTimeMSec.HasValue ? _loadEventTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(_speedIndex.HasValue ? _speedIndex.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(_startRenderingTimeMSec.HasValue
					? _startRenderingTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture)
					: "&nbsp;")
				.Td(_timeToInteractiveMSec.HasValue
					? _timeToInteractiveMSec.Value.ToString("n0", CultureInfo.InvariantCulture)
					: "&nbsp;")
				.Td(_titleTimeMSec.HasValue ? _titleTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(TotalBlockingTime.HasValue ? TotalBlockingTime.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(TotalBlockingTimeScore.HasValue
					? this.TotalBlockingTimeScore.Value.ToString("f1", CultureInfo.InvariantCulture)
					: "&nbsp;")
				.Td(_visuallyCompleteTimeMSec.HasValue
					? _visuallyCompleteTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture)
					: "&nbsp;");

			// The base class's cells are appended after the browser cells, matching the header
			// order.
			html.Append(base.GetMonitorContentAdditional(format));

			return html.ToString();
		}
		#endregion


	}
}
