/*
 * Holds the browser measurements of a synthetic-node test result on top of
 * SyntheticNodeEmulatedRawData: page timings, web-vital scores, counters and script errors. Update
 * folds each step's SyntheticNodeTestResultsData into the object, summing timings and averaging
 * scores per step. GetMetricValue, AggregateMeasurement, HandleMacros and the monitor HTML methods
 * then read those fields back out for reports. The binary, JSON and XML writers and readers share
 * one field set, and the _versionSNB byte gates the binary layout. Randomize follows the same
 * gates, and Equals allows for what each format leaves out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server;
using MivoRia.Common.Shared;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// The serialization overrides, Randomize and Clear call the base class first and then handle
    /// this class's own fields, so base data comes before browser data in binary streams, JSON
    /// dictionaries and XML nodes. Of the members declared here, only VersionSNB carries DataMember
    /// and ProtoMember attributes; the measurements travel through the binary, JSON and XML methods
    /// below. Nullable fields use null for "no value". The JSON and XML writers omit such values,
    /// and their readers leave a field unchanged when its key or node is absent.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class SyntheticNodeBrowserRawData : SyntheticNodeEmulatedRawData, IEquatable<SyntheticNodeBrowserRawData>
    {
        /// <summary>
        /// New instances start at the current version, so a freshly built object writes the full
        /// binary layout. ReadNoEndOfRecord overwrites this byte with the version found in the
        /// stream, and Randomize assigns it through the VersionSNB setter before choosing which
        /// fields to fill.
        /// </summary>
        private byte _versionSNB = CurrentVersionValueSNB;

        /// <summary>
        /// The highest binary layout this class knows. Each layout step adds fields at the end of
        /// WriteNoEndOfRecord and ReadNoEndOfRecord inside a further "_versionSNB &gt; n" branch.
        /// Randomize, GetMetricValue and AggregateMeasurement test the same byte. For example, a
        /// stream written at version 11 has no slot for LegacyExperienceScore, so for such an
        /// object the legacy score is derived from apdex data instead.
        /// </summary>
        public const byte CurrentVersionValueSNB = 12;
        public const string ClassName = "SyntheticNodeBrowserRawData";

        /// <summary>
        /// Caps how many script errors the JSON writer, the XML writer and the jsfailurestop macro
        /// emit; the cap is passed to GetTopDictionaryScriptErrors. AreScriptErrorsEqual compares
        /// JSON- or XML-sourced objects using a literal 5, so the two values must agree for an
        /// object read back from JSON or XML to compare equal to the object it was written from.
        /// </summary>
        private static short SerializedScriptErrorMaxCount = 5;

        /// <summary>
        /// Leaves every measurement null or zero, the script error dictionary null and the version
        /// at CurrentVersionValueSNB. CreateNextStepRawData uses this constructor to make the
        /// object for the next step.
        /// </summary>
        public SyntheticNodeBrowserRawData()
        { }

        /// <summary>
        /// Each public key constant is declared with new, hiding any base member of the same name,
        /// and is paired with a private RandomizeParameter constructed from it. Randomize passes
        /// both the caller's parameter dictionary and the matching default parameter to
        /// RandomizeUtility for every value it generates.
        /// </summary>
        public new const string RandomizeAboveTheFoldTimeKey = "SyntheticNodeBrowserRawData.AboveTheFoldTimeMSec";
        // ReSharper disable MemberHidesStaticFromOuterClass
        private static readonly RandomizeParameter RandomizeAboveTheFoldTime = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeAboveTheFoldTimeKey, 100L, 5000L);
        public new const string RandomizeAverageFramesPerSecondKey = "SyntheticNodeBrowserRawData.AverageFramesPerSecond";
        private static readonly RandomizeParameter RandomizeAverageFramesPerSecond = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeAverageFramesPerSecondKey, 10L, 120L);
        public new const string RandomizeCountFilmStripImagesKey = "SyntheticNodeBrowserRawData.CountFilmStripImages";
        private static readonly RandomizeParameter RandomizeCountFilmStripImages = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeCountFilmStripImagesKey, 0L, 0L, 0L, 0L, 0L, 5L, 10L, 15L, 20L, 25L);
        public new const string RandomizeCountScreenCapturesKey = "SyntheticNodeBrowserRawData.CountScreenCaptures";
        private static readonly RandomizeParameter RandomizeCountScreenCaptures = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeCountScreenCapturesKey, 0L, 0L, 0L, 1L, 2L, 3L);
        public new const string RandomizeCountScriptErrorsKey = "SyntheticNodeBrowserRawData.CountScriptErrors";
        private static readonly RandomizeParameter RandomizeCountScriptErrors = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeCountScriptErrorsKey, 0L, 0L, 0L, 1L, 2L, 3L);
        public new const string RandomizeCumulativeLayoutShiftKey = "SyntheticNodeBrowserRawData.CumulativeLayoutShift";
        private static readonly RandomizeParameter RandomizeCumulativeLayoutShift = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeCumulativeLayoutShiftKey, 0, 1);
        public new const string RandomizeCumulativeLayoutShiftScoreKey = "SyntheticNodeBrowserRawData.CumulativeLayoutShiftScore";
        private static readonly RandomizeParameter RandomizeCumulativeLayoutShiftScore = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeCumulativeLayoutShiftScoreKey, 0, 100);
        public new const string RandomizeCoreWebVitalsExperienceScoreKey = "SyntheticNodeBrowserRawData.CoreWebVitalsExperienceScore";
        private static readonly RandomizeParameter RandomizeCoreWebVitalsExperienceScore = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeCoreWebVitalsExperienceScoreKey, 0, 100);
        public new const string RandomizeDocumentCompleteTimeMSecKey = "SyntheticNodeBrowserRawData.DocumentCompleteTimeMSec";
        private static readonly RandomizeParameter RandomizeDocumentCompleteTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeDocumentCompleteTimeMSecKey, 0L, 5000L);
        public new const string RandomizeDomContentLoadedEventTimeMSecKey = "SyntheticNodeBrowserRawData.DomContentLoadedEventTimeMSec";
        private static readonly RandomizeParameter RandomizeDomContentLoadedEventTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeDomContentLoadedEventTimeMSecKey, 100L, 2000L);
        public new const string RandomizeDomInteractiveTimeMSecKey = "SyntheticNodeBrowserRawData.DomInteractiveTimeMSec";
        private static readonly RandomizeParameter RandomizeDomInteractiveTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeDomInteractiveTimeMSecKey, 100L, 2000L);
        public new const string RandomizeDomTimeMSecKey = "SyntheticNodeBrowserRawData.DomTimeMSec";
        private static readonly RandomizeParameter RandomizeDomTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeDomTimeMSecKey, 0L, 2500L);
        public new const string RandomizeFirstContentfulPaintScoreKey = "SyntheticNodeBrowserRawData.FirstContentfulPaintScore";
        private static readonly RandomizeParameter RandomizeFirstContentfulPaintScore = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeFirstContentfulPaintScoreKey, 0, 100);
        public new const string RandomizeFirstContentfulPaintTimeMSecKey = "SyntheticNodeBrowserRawData.FirstContentfulPaintTimeMSec";
        private static readonly RandomizeParameter RandomizeFirstContentfulPaintTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeFirstContentfulPaintTimeMSecKey, 1L, 10000L);
        public new const string RandomizeFirstPaintMSecKey = "SyntheticNodeBrowserRawData.FirstPaintMSec";
        private static readonly RandomizeParameter RandomizeFirstPaintMsec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeFirstPaintMSecKey, 1L, 10000L);
        public new const string RandomizeHasTotalBlockingTimeKey = "SyntheticNodeBrowserRawData.HasTotalBlockingTime";
        /// <summary>
        /// The presence flags for the per-step scores reuse each score's key with ".Has" appended,
        /// while the total-blocking-time flag has a key constant of its own. Constants are
        /// compile-time values, so these initializers can refer to keys declared further down.
        /// Randomize tests these flags before it assigns an optional score, so a false flag leaves
        /// that score unassigned.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasCumulativeLayoutShiftScore = new BooleanRandomizeParameter(RandomizeCumulativeLayoutShiftScoreKey + ".Has", 75);
        private static readonly RandomizeParameter RandomizeHasCoreWebVitalsExperienceScore = new BooleanRandomizeParameter(RandomizeCoreWebVitalsExperienceScoreKey + ".Has", 50);
        private static readonly RandomizeParameter RandomizeHasFirstContentfulPaintScore = new BooleanRandomizeParameter(RandomizeFirstContentfulPaintScoreKey + ".Has", 75);
        private static readonly RandomizeParameter RandomizeHasLargestContentfulPaintScore = new BooleanRandomizeParameter(RandomizeLargestContentfulPaintScoreKey + ".Has", 75);
        private static readonly RandomizeParameter RandomizeHasLegacyExperienceScore = new BooleanRandomizeParameter(RandomizeLegacyExperienceScoreKey + ".Has", 75);
        private static readonly RandomizeParameter RandomizeHasTotalBlockingTime = new BooleanRandomizeParameter(RandomizeHasTotalBlockingTimeKey, 50);
        private static readonly RandomizeParameter RandomizeHasTotalBlockingTimeScore = new BooleanRandomizeParameter(RandomizeTotalBlockingTimeScoreKey + ".Has", 75);
        public new const string RandomizeHasWebVitalMetricsKey = "SyntheticNodeBrowserRawData.HasWebVitalMetrics";
        private static readonly RandomizeParameter RandomizeHasWebVitalMetrics = new BooleanRandomizeParameter(SyntheticNodeBrowserRawData.RandomizeHasWebVitalMetricsKey, 25);
        public new const string RandomizeLargestContentfulPaintScoreKey = "SyntheticNodeBrowserRawData.LargestContentfulPaintScore";
        private static readonly RandomizeParameter RandomizeLargestContentfulPaintScore = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeLargestContentfulPaintScoreKey, 0, 100);
        public new const string RandomizeLargestContentfulPaintTimeMSecKey = "SyntheticNodeBrowserRawData.LargestContentfulPaintTimeMSec";
        private static readonly RandomizeParameter RandomizeLargestContentfulPaintTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeLargestContentfulPaintTimeMSecKey, 0L, 2000L);
        public new const string RandomizeLegacyExperienceScoreKey = "SyntheticNodeBrowserRawData.LegacyExperienceScore";
        private static readonly RandomizeParameter RandomizeLegacyExperienceScore = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeLegacyExperienceScoreKey, 0, 100);
        public new const string RandomizeLoadEventTimeMSecKey = "SyntheticNodeBrowserRawData.LoadEventTimeMSec";
        private static readonly RandomizeParameter RandomizeLoadEventTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeLoadEventTimeMSecKey, 100L, 2000L);
        public new const string RandomizeSpeedIndexKey = "SyntheticNodeBrowserRawData.SpeedIndex";
        private static readonly RandomizeParameter RandomizeSpeedIndex = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeSpeedIndexKey, 1000L, 10000L);
        public new const string RandomizeStartRenderingTimeMSecKey = "SyntheticNodeBrowserRawData.StartRenderingTimeMSec";
        private static readonly RandomizeParameter RandomizeStartRenderingTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeStartRenderingTimeMSecKey, 0L, 2500L);
        public new const string RandomizeTimeToInteractiveMSecKey = "SyntheticNodeBrowserRawData.TimeToInteractiveMSec";
        private static readonly RandomizeParameter RandomizeTimeToInteractiveMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeTimeToInteractiveMSecKey, 1L, 10000L);
        public new const string RandomizeTitleTimeMSecKey = "SyntheticNodeBrowserRawData.TitleTimeMSec";
        private static readonly RandomizeParameter RandomizeTitleTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeTitleTimeMSecKey, 0L, 1000L);
        public new const string RandomizeTotalBlockingTimeMSecKey = "SyntheticNodeBrowserRawData.TotalBlockingTimeMSec";
        private static readonly RandomizeParameter RandomizeTotalBlockingTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeTotalBlockingTimeMSecKey, 100L, 500L);
        public new const string RandomizeTotalBlockingTimeScoreKey = "SyntheticNodeBrowserRawData.TotalBlockingTimeScore";
        private static readonly RandomizeParameter RandomizeTotalBlockingTimeScore = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeTotalBlockingTimeScoreKey, 0, 100);
        public new const string RandomizeVersionSNBKey = "SyntheticNodeBrowserRawData.Version";
        /// <summary>
        /// Built from CurrentVersionValueSNB. GetVersionParameters passes RandomizeVersionSNBKey,
        /// together with the requested version, to RandomizeUtility.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionSNB = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeVersionSNBKey, CurrentVersionValueSNB);
        public new const string RandomizeVisuallyCompleteTimeMSecKey = "SyntheticNodeBrowserRawData.VisuallyCompleteTimeMSec";
        private static readonly RandomizeParameter RandomizeVisuallyCompleteTimeMSec = new RandomizeParameter(SyntheticNodeBrowserRawData.RandomizeVisuallyCompleteTimeMSecKey, 1L, 10000L);
        // ReSharper enable MemberHidesStaticFromOuterClass

        /// <summary>
        /// The average frames per second over the lifetime of the Browser (Chrome only).
        /// </summary>
        private const string JsonKeyAverageFramesPerSecond = "AverageFramesPerSecond";
        
        /// <summary>
        /// The page time to above the fold.
        /// </summary>
        private const string JsonSubKeyAboveTheFoldTimeMSec = "AboveTheFold";

        /// <summary>
        /// The Core Web Vitals Experience Score (out of 100).
        /// </summary>
        private const string JsonSubKeyCoreWebVitalsExperienceScore = "CoreWebVitalsExperienceScore";
        
        /// <summary>
        /// The count of screen captures.
        /// </summary>
        private const string JsonSubKeyCountScreenCaptures = "ScreenCaptures";

        /// <summary>
        /// The count of film strip images in the browser.
        /// </summary>
        internal const string JsonSubKeyCountFilmStripImages = "FilmstripImages";
        
        /// <summary>
        /// The count of script errors on the page.
        /// </summary>
        private const string JsonSubKeyCountScriptErrors = "JsFailures";

        /// <summary>
        /// The cumulative layout shift score, a measure of visual stability.
        /// </summary>
        private const string JsonSubKeyCumulativeLayoutShift = "CumulativeLayoutShift";

        /// <summary>
        /// The cumulative layout shift score, a measure of visual stability (out of 100).
        /// </summary>
        private const string JsonSubKeyCumulativeLayoutShiftScore = "CumulativeLayoutShiftScore";

        /// <summary>
        /// The page time to document complete.
        /// </summary>
        private const string JsonSubKeyDocumentCompleteTimeMSec = "DocumentComplete";

        /// <summary>
        /// The page time to DOMContentLoadedEventEnd.
        /// </summary>
        private const string JsonSubKeyDomContentLoadedEventTimeMSec = "DomContentLoadedEvent";

        /// <summary>
        /// The page time to DomInteractive.
        /// </summary>
        private const string JsonSubKeyDomInteractiveTimeMSec = "DomInteractive";

        /// <summary>
        /// The page time to DOM.
        /// </summary>
        private const string JsonSubKeyDomTimeMSec = "DomLoad";

        /// <summary>
        /// The time of first contentful paint.
        /// </summary>
        private const string JsonSubKeyFirstContentfulPaintTimeMSec = "FirstContentfulPaintTime";

        /// <summary>
        /// The score of first contentful paint (out of 100).
        /// </summary>
        private const string JsonSubKeyFirstContentfulPaintTimeScore = "FirstContentfulPaintScore";
        
        /// <summary>
        /// The page time to first paint.
        /// </summary>
        private const string JsonSubKeyFirstPaintTimeMSec = "FirstPaintTime";

        /// <summary>
        /// The time of largest contentful paint.
        /// </summary>
        private const string JsonSubKeyLargestContentfulPaintTimeMSec = "LargestContentfulPaintTime";

        /// <summary>
        /// The score of largest contentful paint (out of 100).
        /// </summary>
        private const string JsonSubKeyLargestContentfulPaintTimeScore = "LargestContentfulPaintScore";

        /// <summary>
        /// The Legacy Experience Score (out of 100).
        /// </summary>
        private const string JsonSubKeyLegacyExperienceScore = "LegacyExperienceScore";

        /// <summary>
        /// The page time to load event end.
        /// </summary>
        private const string JsonSubKeyLoadEventTimeMSec = "LoadEvent";

        /// <summary>
        /// The page time to start rendering.
        /// </summary>
        private const string JsonSubKeyStartRenderingTimeMSec = "RenderStart";

        /// <summary>
        /// The speed index of a test (relative to the speed of the node).
        /// </summary>
        private const string JsonSubKeySpeedIndex = "SpeedIndex";

        /// <summary>
        /// The page time to interactive.
        /// </summary>
        private const string JsonSubKeyTimeToInteractiveMSec = "TimeToInteractive";

        /// <summary>
        /// The page time to title.
        /// </summary>
        private const string JsonSubKeyTitleTimeMSec = "TimeToTitle";

        /// <summary>
        /// The total blocking time.
        /// </summary>
        private const string JsonSubKeyTotalBlockingTime = "TotalBlockingTime";

        /// <summary>
        /// The Total Blocking Time Score (out of 100).
        /// </summary>
        private const string JsonSubKeyTotalBlockingTimeScore = "TotalBlockingTimeScore";

        /// <summary>
        /// The page time to visually complete.
        /// </summary>
        private const string JsonSubKeyVisuallyCompleteTimeMSec = "VisuallyCompleteTime";

        /// <summary>
        /// The <c>JsFailure</c> XML key.
        /// </summary>
        private const string XmlSubSubKeyJsError = "JsFailure";

        /// <summary>
        /// Nullable timings and scores use null for "not measured". Update adds each step's timing
        /// to these fields, so on an object that has absorbed several steps they hold totals across
        /// the steps rather than one page's value.
        /// </summary>
        private int? _aboveTheFoldTimeMSec;
        private float? _averageFramesPerSecond;
        private float? _cumulativeLayoutShift;
        private int? _documentCompleteTimeMSec;
        private int? _domContentLoadedEventTimeMSec;
        private int? _domInteractiveTimeMSec;
        private int? _domTimeMSec;
        /// <summary>
        /// Counts are bytes. Update adds the script error and film strip counts with saturation at
        /// 255, and the JSON and XML writers leave out any count of 0.
        /// </summary>
        private byte _countScriptErrors;
        private byte _countFilmStripImages;
        private byte _countScreenCaptures;
        private int? _firstContentfulPaintTimeMSec;
        private int? _firstPaintTimeMSec;
        private int? _largestContentfulPaintTimeMSec;
        private int? _loadEventTimeMSec;
        private int? _startRenderingTimeMSec;
        private int? _timeToInteractiveMSec;
        private int? _titleTimeMSec;
        private int? _visuallyCompleteTimeMSec;
        /// <summary>
        /// Detailed script errors. The field stays null until Update, a JSON or XML read, Randomize
        /// or the copy constructor assigns it. The binary methods neither write nor read it, so
        /// Equals compares script errors only when neither object came from a binary stream.
        /// </summary>
        private SyntheticNodeScriptErrorDictionary _scriptErrors;
        /// <summary>
        /// Unsigned. GetMetricValue caps it at int.MaxValue before returning it, and
        /// AggregateMeasurement widens it to long.
        /// </summary>
        private uint? _speedIndex;

        /// <devdoc>
        /// These are just used for an edge condition where we read a protobuf version of the data object which does not include the
        /// credentials we need to use for Legacy Experience Score. We then have to handle this using the old GetApdex method.
        /// </devdoc>
        private bool _isReadFromJsonOrXml;
        /// <summary>
        /// Step counters for HandleTransactionSummaryMetric. Each one holds how many steps have
        /// already been averaged into the matching score, so the next step can be given its proper
        /// weight. Clear zeroes them. None of the binary, JSON or XML methods stores them.
        /// </summary>
        private byte _countStepsWithCoreWebVitalsExperienceScore;
        private byte _countStepsWithCumulativeLayoutShift;
        private byte _countStepsWithCumulativeLayoutShiftScore;
        private byte _countStepsWithFirstContentfulPaintScore;
        private byte _countStepsWithLargestContentfulPaintScore;
        private byte _countStepsWithLegacyExperienceScore;
        private byte _countStepsWithTotalBlockingTimeScore;

        /// <summary>
        /// The order number is offset by 500 from SyntheticNodeRawDataOrderStart. The private
        /// setter passes serializer-assigned values through
        /// BaseVersionedData.ValidateVersionForReading against CurrentVersionValueSNB. Randomize
        /// also assigns through this setter, while ReadNoEndOfRecord writes the backing field
        /// directly.
        /// </summary>
        [DataMember(Order = SyntheticNodeRawDataOrderStart + 500), ProtoMember((int)SyntheticNodeRawDataOrderStart + 500)]
        public byte VersionSNB
        {
            get { return _versionSNB; }
            private set { _versionSNB = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSNB); }
        }

        /// <summary>
        /// Gets or sets the page above the fold time in milliseconds.
        /// </summary>
        public int? AboveTheFoldTimeMSec
        {
            get { return _aboveTheFoldTimeMSec; }
            set { _aboveTheFoldTimeMSec = value; }
        }

        /// <summary>
        /// Gets or sets the average frames per second over the lifetime of the Browser (Chrome only).
        /// </summary>
        public float? AverageFramesPerSecond
        {
            get { return _averageFramesPerSecond; }
            set { _averageFramesPerSecond = value; }
        }

        /// <summary>
        /// Gets or sets the browser error string.
        /// </summary>
        public string BrowserErrorString { get; set; }

        /// <summary>
        /// Gets or sets the count of film strip images.
        /// </summary>
        public byte CountFilmStripImages
        {
            get { return _countFilmStripImages; }
            set { _countFilmStripImages = value; }
        }

        /// <summary>
        /// Gets or sets the count of screen captures.
        /// </summary>
        public byte CountScreenCaptures
        {
            get { return _countScreenCaptures; }
            set { _countScreenCaptures = value; }
        }

        /// <summary>
        /// Gets or sets the cumulative layout shift measuring visual stability.
        /// </summary>
        public float? CumulativeLayoutShift
        {
            get { return _cumulativeLayoutShift; }
            set { _cumulativeLayoutShift = value; }
        }

        /// <summary>
        /// Gets or sets the cumulative layout shift score (out of 100) measuring visual stability.
        /// </summary>
        public float? CumulativeLayoutShiftScore { get; set; }

        /// <summary>
        /// Gets or sets the Core Web Vitals Experience Score (out of 100).
        /// </summary>
        public float? CoreWebVitalsExperienceScore { get; set; }

        /// <summary>
        /// Gets or sets the count of script errors when running JavaScript on the browser.
        /// </summary>
        public override byte CountScriptErrors
        {
            get { return _countScriptErrors; }
            set { _countScriptErrors = value; }
        }

        /// <summary>
        /// Gets or sets the page document complete time in milliseconds.
        /// </summary>
        public int? DocumentCompleteTimeMSec
        {
            get { return _documentCompleteTimeMSec; }
            set { _documentCompleteTimeMSec = value; }
        }

        /// <summary>
        /// Gets or sets the page time in milliseconds to DOMContentLoadedEventEnd.
        /// </summary>
        public int? DomContentLoadedEventTimeMSec
        {
            get { return _domContentLoadedEventTimeMSec; }
            set { _domContentLoadedEventTimeMSec = value; }
        }

        /// <summary>
        /// Gets or sets the page time in milliseconds to DomInteractive.
        /// </summary>
        public int? DomInteractiveTimeMSec
        {
            get { return _domInteractiveTimeMSec; }
            set { _domInteractiveTimeMSec = value; }
        }

        /// <summary>
        /// Gets or sets the page time in milliseconds to DOM.
        /// </summary>
        public int? DomTimeMSec
        {
            get { return _domTimeMSec; }
            set { _domTimeMSec = value; }
        }
        
        /// <summary>
        /// Gets or sets the page time in milliseconds of first contentful paint.
        /// </summary>
        public int? FirstContentfulPaintTimeMSec
        {
            get { return _firstContentfulPaintTimeMSec; }
            set { _firstContentfulPaintTimeMSec = value; }
        }

        /// <summary>
        /// Gets or sets the score of first contentful paint (out of 100).
        /// </summary>
        public float? FirstContentfulPaintScore { get; set; }

        /// <summary>
        /// Gets or sets the page time in milliseconds to first paint.
        /// </summary>
        public int? FirstPaintTimeMSec
        {
            get { return _firstPaintTimeMSec; }
            set { _firstPaintTimeMSec = value; }
        }
        
        /// <summary>
        /// Gets or sets the page time in milliseconds of largest contentful paint.
        /// </summary>
        public int? LargestContentfulPaintTimeMSec
        {
            get { return _largestContentfulPaintTimeMSec; }
            set { _largestContentfulPaintTimeMSec = value; }
        }

        /// <summary>
        /// Gets or sets the score of largest contentful paint (out of 100).
        /// </summary>
        public float? LargestContentfulPaintScore { get; set; }

        /// <summary>
        /// Gets or sets the Legacy Experience Score (out of 100).
        /// </summary>
        public float? LegacyExperienceScore { get; set; }

        /// <summary>
        /// Gets or sets the page time in milliseconds to load event end.
        /// </summary>
        public int? LoadEventTimeMSec
        {
            get { return _loadEventTimeMSec; }
            set { _loadEventTimeMSec = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has script errors.
        /// </summary>
        /// <value><c>true</c> if this instance has script errors; otherwise, <c>false</c>.</value>
        public bool HasScriptErrors
        {
            // ReSharper disable ConstantNullCoalescingCondition
            get { return (_scriptErrors != null) && _scriptErrors.DictionaryScriptErrors.Any(); }
            // ReSharper restore ConstantNullCoalescingCondition
        }

        /// <summary>
        /// Gets or sets the speed index of a test (relative to the speed of the node).
        /// </summary>
        public uint? SpeedIndex
        {
            get { return _speedIndex; }
            set { _speedIndex = value; }
        }

        /// <summary>
        /// Gets or sets the page time in milliseconds to start rendering.
        /// </summary>
        public int? StartRenderingTimeMSec
        {
            get { return _startRenderingTimeMSec; }
            set { _startRenderingTimeMSec = value; }
        }

        /// <summary>
        /// Gets or sets the page time in milliseconds to interactive.
        /// </summary>
        public int? TimeToInteractiveMSec
        {
            get { return _timeToInteractiveMSec; }
            set { _timeToInteractiveMSec = value; }
        }

        /// <summary>
        /// Gets or sets the page time in milliseconds to title.
        /// </summary>
        public int? TitleTimeMSec
        {
            get { return _titleTimeMSec; }
            set { _titleTimeMSec = value; }
        }

        /// <summary>
        /// Gets or sets the total blocking time.
        /// </summary>
        public int? TotalBlockingTime { get; set; }

        /// <summary>
        /// Gets or sets the total blocking time score ( out of 100).
        /// </summary>
        public float? TotalBlockingTimeScore { get; set; }

        /// <summary>
        /// Gets or sets the page time in milliseconds to visually complete.
        /// </summary>
        public int? VisuallyCompleteTimeMSec
        {
            get { return _visuallyCompleteTimeMSec; }
            set { _visuallyCompleteTimeMSec = value; }
        }

        /// <summary>
        /// Returns the value that should be used when we need to display document complete information, where the preferred is
        /// browser:DocumentComplete if it exists, and otherwise just the total time otherwise.
        /// </summary>
        public override int DocumentCompleteOrTotalTimeMSec => _documentCompleteTimeMSec.GetValueOrDefault() is { } documentCompleteTimeMSec && documentCompleteTimeMSec != KnownMSecZero ? documentCompleteTimeMSec : base.DocumentCompleteOrTotalTimeMSec;

        /// <summary>
        /// Gets the JSON version of this object.
        /// </summary>
        /// <value>The JSON version of this object..</value>
        public override byte JsonVersion => 1;

        /// <summary>
        /// Builds a new list on every read: this class's browser metrics first, then whatever the
        /// base class registers. GetMetricValue and AggregateMeasurement each have a case for every
        /// entry in this list, and they send any other metric type to the base class.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> result = new List<AvailablePartitionTestReportMetricType>
                {
                    AvailablePartitionTestReportMetricType.BrowserAboveTheFoldTime,
                    AvailablePartitionTestReportMetricType.BrowserCorewebvitalsCumulativelayoutshift,
                    AvailablePartitionTestReportMetricType.BrowserCorewebvitalsCumulativelayoutshiftScore,
                    AvailablePartitionTestReportMetricType.BrowserDocumentCompleteTime,
                    AvailablePartitionTestReportMetricType.BrowserDomContentLoadedEventTime,
                    AvailablePartitionTestReportMetricType.BrowserDomInteractiveTime,
                    AvailablePartitionTestReportMetricType.BrowserDomTime,
                    AvailablePartitionTestReportMetricType.BrowserFilmStripImageCount,
                    AvailablePartitionTestReportMetricType.SyntheticNodeBrowserStatisticsCachedRequestCount,
                    AvailablePartitionTestReportMetricType.SyntheticNodeBrowserStatisticsCachedRequestPercent,
                    AvailablePartitionTestReportMetricType.SyntheticNodeBrowserStatisticsNotCachedRequestCount,
                    AvailablePartitionTestReportMetricType.BrowserLargestContentfulPaintScore,
                    AvailablePartitionTestReportMetricType.BrowserLargestContentfulPaintTime,
                    AvailablePartitionTestReportMetricType.BrowserLegacyExperienceScore,
                    AvailablePartitionTestReportMetricType.BrowserLoadEventTime,
                    AvailablePartitionTestReportMetricType.BrowserScreenCapturesAvailable,
                    AvailablePartitionTestReportMetricType.BrowserSessionCompleted,
                    AvailablePartitionTestReportMetricType.BrowserErrorsAvailable,
                    AvailablePartitionTestReportMetricType.BrowserScreenCaptureCount,
                    AvailablePartitionTestReportMetricType.BrowserErrorCount,
                    AvailablePartitionTestReportMetricType.ScoreSpeedIndex,
                    AvailablePartitionTestReportMetricType.BrowserStartRenderingTime,
                    AvailablePartitionTestReportMetricType.BrowserTimeToTitle,
                    AvailablePartitionTestReportMetricType.BrowserTimeToInteractive,
                    AvailablePartitionTestReportMetricType.BrowserTotalBlockingTime,
                    AvailablePartitionTestReportMetricType.BrowserTotalBlockingTimeScore,
                    AvailablePartitionTestReportMetricType.BrowserFirstPaintTime,
                    AvailablePartitionTestReportMetricType.BrowserFirstContentfulPaintScore,
                    AvailablePartitionTestReportMetricType.BrowserFirstContentfulPaintTime,
                    AvailablePartitionTestReportMetricType.BrowserVisuallyCompleteTime,
                    AvailablePartitionTestReportMetricType.BrowserAverageFramesPerSecond
                };
                // The base metrics are appended after this class's own, so the browser metrics
                // lead the combined list.
                result.AddRange(base.RegisteredMetrics);
               return result;
            }
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="copyFrom">Object to copy from.</param>
        public SyntheticNodeBrowserRawData(SyntheticNodeBrowserRawData copyFrom)
            : base(copyFrom)
        {
            // The script error dictionary is taken through Clone rather than by copying the
            // reference; a null source stays null. It is kept in a local variable and assigned
            // after the other fields.
            SyntheticNodeScriptErrorDictionary scriptErrors = copyFrom._scriptErrors == null ? null : (SyntheticNodeScriptErrorDictionary)copyFrom._scriptErrors.Clone();
            _versionSNB = copyFrom._versionSNB;
            _aboveTheFoldTimeMSec = copyFrom._aboveTheFoldTimeMSec;
            _averageFramesPerSecond = copyFrom._averageFramesPerSecond;
            CumulativeLayoutShiftScore = copyFrom.CumulativeLayoutShiftScore;
            _cumulativeLayoutShift = copyFrom._cumulativeLayoutShift;
            _countScreenCaptures = copyFrom._countScreenCaptures;
            _countScriptErrors = copyFrom._countScriptErrors;
            _countFilmStripImages = copyFrom._countFilmStripImages;
            CoreWebVitalsExperienceScore = copyFrom.CoreWebVitalsExperienceScore;
            _documentCompleteTimeMSec = copyFrom._documentCompleteTimeMSec;
            _domContentLoadedEventTimeMSec = copyFrom._domContentLoadedEventTimeMSec;
            _domInteractiveTimeMSec = copyFrom._domInteractiveTimeMSec;
            _domTimeMSec = copyFrom._domTimeMSec;
            FirstContentfulPaintScore = copyFrom.FirstContentfulPaintScore;
            _firstContentfulPaintTimeMSec = copyFrom._firstContentfulPaintTimeMSec;
            _firstPaintTimeMSec = copyFrom._firstPaintTimeMSec;
            LargestContentfulPaintScore = copyFrom.LargestContentfulPaintScore;
            LegacyExperienceScore = copyFrom.LegacyExperienceScore;
            _largestContentfulPaintTimeMSec = copyFrom._largestContentfulPaintTimeMSec;
            _loadEventTimeMSec = copyFrom._loadEventTimeMSec;
            _scriptErrors = scriptErrors;
            _speedIndex = copyFrom._speedIndex;
            _startRenderingTimeMSec = copyFrom._startRenderingTimeMSec;
            _timeToInteractiveMSec = copyFrom._timeToInteractiveMSec;
            TotalBlockingTimeScore = copyFrom.TotalBlockingTimeScore;
            _titleTimeMSec =  copyFrom._titleTimeMSec;
            TotalBlockingTime = copyFrom.TotalBlockingTime;
            _visuallyCompleteTimeMSec = copyFrom._visuallyCompleteTimeMSec;
        }

        /// <summary>
        /// First asks SyntheticNodeEmulatedRawData for its parameters at a fixed version 14,
        /// whatever the version argument is. It then lets RandomizeUtility apply the requested
        /// version under RandomizeVersionSNBKey, with CurrentVersionValueSNB as the current value.
        /// The dictionary returned by the base step is the one passed on to that second call.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> newParameters = SyntheticNodeEmulatedRawData.GetVersionParameters(14, parameters);
            return RandomizeUtility.GetVersionParameters(version, newParameters, CurrentVersionValueSNB, RandomizeVersionSNBKey);
        }

        /// <summary>
        /// Overwrites, rather than adds to, each host collection's CountJsErrors with the count
        /// stored for the same host key. A null count dictionary, null collection object or null
        /// inner dictionary makes the call do nothing. Example: collections for hosts a and b, with
        /// counts {a: 3, c: 1}, end with a set to 3 and b unchanged; c is ignored.
        /// </summary>
        public static void UpdateHostCollectionJsFailureCount(SyntheticNodeHostCollectionDictionary hcd,
            Dictionary<string, short> hostJsErrorCountDict)
        {
            if (hostJsErrorCountDict == null || hcd == null || hcd.DictionaryHostCollections == null) return;

            // Join is an inner join that uses the default string comparer, so keys must match
            // exactly, including case. Hosts that appear on only one side produce no pair.
            var hostCollectionsToUpdate =
                hcd.DictionaryHostCollections.Join(hostJsErrorCountDict, d => d.Key, h => h.Key,
                    (d, h) => new {ToUpdate = d.Value, Count = h.Value});

            foreach (var item in hostCollectionsToUpdate)
            {
                item.ToUpdate.CountJsErrors = item.Count;
            }
        }

        /// <summary>
        /// Returns the running mean of a score across steps when useTransactionValue is true, and
        /// the step's own value otherwise. countSteps holds how many steps summaryValue already
        /// covers. The post-increment test skips averaging on the first step but still bumps the
        /// counter. Example with steps 60, 80 and 100: the first call sees 0, sets the count to 1
        /// and returns 60. The second sees 1, sets 2 and returns (60*1+80)/2 = 70. The third sets 3
        /// and returns (70*2+100)/3 = 80. When useTransactionValue is false, &amp;&amp;
        /// short-circuits: the counter is untouched and the step value replaces the summary.
        /// </summary>
        private static float HandleTransactionSummaryMetric(float stepValue, float? summaryValue, ref byte countSteps, bool useTransactionValue)
        {
            if (useTransactionValue && countSteps++ > 0)
            {
                // ReSharper disable PossibleInvalidOperationException
                float sum = summaryValue.GetValueOrDefault() * (countSteps - 1);
                // ReSharper restore PossibleInvalidOperationException
                return (sum + stepValue) / countSteps;
            }

            return stepValue;
        }

        /// <summary>
        /// Delegates to the copy constructor, so the clone gets its script errors through the
        /// dictionary's own Clone.
        /// </summary>
        public override object Clone()
        {
            return new SyntheticNodeBrowserRawData(this);
        }

        /// <summary>
        /// After the base preparation, drops only the browser error text; every measurement is
        /// kept.
        /// </summary>
        public override void PrepareForCache()
        {
            base.PrepareForCache();
            BrowserErrorString = null;
        }

        /// <summary>
        /// Write the object to the binary stream.
        /// </summary>
        /// <param name="writer">Writer to use for writing the object.</param>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // Base fields come first, then this class's version byte, then fields in version
            // order. The nested branches must mirror ReadNoEndOfRecord exactly. The reader decides
            // which fields to consume from the version byte alone, so a field written under a
            // different branch than it is read would shift every later value in the stream.
            base.WriteNoEndOfRecord(writer);
            // Writes the version returned by ValidateVersionForWriting, which receives _versionSNB
            // by reference. Every branch below tests the field after that call, so the branches
            // follow whatever version was actually written.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionSNB, CurrentVersionValueSNB));
            // Version 1 fields are always present: the script error count as a raw byte, then the
            // DOM and start-render times as nullables.
            writer.Write(_countScriptErrors);
            BinaryFileUtility.WriteNullable(writer, _domTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _startRenderingTimeMSec);
            if (_versionSNB > 1)
            {
                writer.Write(_countFilmStripImages);
                if (_versionSNB > 2)
                {
                    BinaryFileUtility.WriteNullable(writer, _documentCompleteTimeMSec);
                    if (_versionSNB > 3)
                    {
                        BinaryFileUtility.WriteNullable(writer, _titleTimeMSec);
                        if (_versionSNB > 4)
                        {
                            BinaryFileUtility.WriteNullable(writer, _aboveTheFoldTimeMSec);
                            BinaryFileUtility.WriteNullable(writer, _domContentLoadedEventTimeMSec);
                            BinaryFileUtility.WriteNullable(writer, _domInteractiveTimeMSec);
                            BinaryFileUtility.WriteNullable(writer, _loadEventTimeMSec);
                            BinaryFileUtility.WriteNullable(writer, _speedIndex);
                            // There is no "> 5" test, so layouts 5 and 6 are identical. Version 7
                            // adds the next five fields.
                            if (_versionSNB > 6)
                            {
                                BinaryFileUtility.WriteNullable(writer, _timeToInteractiveMSec);
                                BinaryFileUtility.WriteNullable(writer, _firstPaintTimeMSec);
                                BinaryFileUtility.WriteNullable(writer, _firstContentfulPaintTimeMSec);
                                BinaryFileUtility.WriteNullable(writer, _visuallyCompleteTimeMSec);
                                BinaryFileUtility.WriteNullable(writer, _averageFramesPerSecond);
                                if (_versionSNB > 7)
                                {
                                    BinaryFileUtility.WriteNullable(writer, _cumulativeLayoutShift);
                                    BinaryFileUtility.WriteNullable(writer, _largestContentfulPaintTimeMSec);
                                    if (_versionSNB > 8)
                                    {
                                        // The screen capture count is written as a plain byte, not
                                        // a nullable, so from version 9 on it always occupies one
                                        // byte.
                                        writer.Write(_countScreenCaptures);
                                        if (_versionSNB > 9)
                                        {
                                            // From version 10 on, the values come from
                                            // auto-properties instead of backing fields. They must
                                            // still be written in exactly the order the reader
                                            // reads them back.
                                            BinaryFileUtility.WriteNullable(writer, TotalBlockingTime);
                                            if (_versionSNB > 10)
                                            {
                                                BinaryFileUtility.WriteNullable(writer, CoreWebVitalsExperienceScore);
                                                BinaryFileUtility.WriteNullable(writer, FirstContentfulPaintScore);
                                                BinaryFileUtility.WriteNullable(writer, LargestContentfulPaintScore);
                                                BinaryFileUtility.WriteNullable(writer, TotalBlockingTimeScore);
                                                BinaryFileUtility.WriteNullable(writer, CumulativeLayoutShiftScore);
                                                if (_versionSNB > 11)
                                                {
                                                    // Version 12, the current layout, adds only the
                                                    // legacy experience score. A further field would go
                                                    // in a new "_versionSNB > 12" branch here and at the
                                                    // same position in ReadNoEndOfRecord.
                                                    BinaryFileUtility.WriteNullable(writer, LegacyExperienceScore);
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
            
            // Note: Added as new elements must add to the end of the list.
        }

        /// <summary>
        /// Read the object from the binary stream.
        /// </summary>
        /// <param name="reader">Reader to use for reading the object.</param>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            // Reads the base fields first, then loads the version byte straight into _versionSNB,
            // bypassing the validating VersionSNB setter.
            base.ReadNoEndOfRecord(reader);
            _versionSNB = reader.ReadByte();
            // Version 1 fields are always present and are read in the order the writer wrote them.
            _countScriptErrors = reader.ReadByte();
            BinaryFileUtility.ReadNullable(reader, out _domTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _startRenderingTimeMSec);
            // Fields added after version 1 are reset before the branches, so an older stream
            // leaves them null or 0 instead of keeping values from an earlier read into the same
            // instance.
            _aboveTheFoldTimeMSec = default(int?);
            _averageFramesPerSecond = default(float?);
            _countFilmStripImages = 0;
            _countScreenCaptures = 0;
            _cumulativeLayoutShift = default(float?);
            _documentCompleteTimeMSec = default(int?);
            _domContentLoadedEventTimeMSec = default(int?);
            _domInteractiveTimeMSec = default(int?);
            _firstContentfulPaintTimeMSec = default(int?);
            _firstPaintTimeMSec = default(int?);
            _largestContentfulPaintTimeMSec = default(int?);
            _loadEventTimeMSec = default(int?);
            _speedIndex = default(uint?);
            _timeToInteractiveMSec = default(int?);
            _titleTimeMSec = default(int?);
            _visuallyCompleteTimeMSec = default(int?);
            // Each branch consumes exactly the bytes the matching writer branch produced. For
            // example, a version 8 stream is read through the largest-contentful-paint time and
            // then stops, before the screen capture count.
            if (_versionSNB > 1)
            {
                _countFilmStripImages = reader.ReadByte();
                if (_versionSNB > 2)
                {
                    BinaryFileUtility.ReadNullable(reader, out _documentCompleteTimeMSec);
                    if (_versionSNB > 3)
                    {
                        BinaryFileUtility.ReadNullable(reader, out _titleTimeMSec);
                        if (_versionSNB > 4)
                        {
                            BinaryFileUtility.ReadNullable(reader, out _aboveTheFoldTimeMSec);
                            BinaryFileUtility.ReadNullable(reader, out _domContentLoadedEventTimeMSec);
                            BinaryFileUtility.ReadNullable(reader, out _domInteractiveTimeMSec);
                            BinaryFileUtility.ReadNullable(reader, out _loadEventTimeMSec);
                            BinaryFileUtility.ReadNullable(reader, out _speedIndex);
                            if (_versionSNB > 6)
                            {
                                BinaryFileUtility.ReadNullable(reader, out _timeToInteractiveMSec);
                                BinaryFileUtility.ReadNullable(reader, out _firstPaintTimeMSec);
                                BinaryFileUtility.ReadNullable(reader, out _firstContentfulPaintTimeMSec);
                                BinaryFileUtility.ReadNullable(reader, out _visuallyCompleteTimeMSec);
                                BinaryFileUtility.ReadNullable(reader, out _averageFramesPerSecond);
                                if (_versionSNB > 7)
                                {
                                    BinaryFileUtility.ReadNullable(reader, out _cumulativeLayoutShift);
                                    BinaryFileUtility.ReadNullable(reader, out _largestContentfulPaintTimeMSec);
                                    if (_versionSNB > 8)
                                    {
                                        _countScreenCaptures = reader.ReadByte();
                                        if (_versionSNB > 9)
                                        {
                                            // Values held in auto-properties are read into local
                                            // variables first, because a property cannot be passed
                                            // as an out argument.
                                            BinaryFileUtility.ReadNullable(reader, out int? totalBlockingTime);
                                            TotalBlockingTime = totalBlockingTime;
                                            if (_versionSNB > 10)
                                            {
                                                BinaryFileUtility.ReadNullable(reader, out float? coreWebVitalsExperienceScore);
                                                CoreWebVitalsExperienceScore = coreWebVitalsExperienceScore;
                                                BinaryFileUtility.ReadNullable(reader, out float? firstContentfulPaintScore);
                                                FirstContentfulPaintScore = firstContentfulPaintScore;
                                                BinaryFileUtility.ReadNullable(reader, out float? largestContentfulPaintScore);
                                                LargestContentfulPaintScore = largestContentfulPaintScore;
                                                BinaryFileUtility.ReadNullable(reader, out float? totalBlockingTimeScore);
                                                TotalBlockingTimeScore = totalBlockingTimeScore;
                                                BinaryFileUtility.ReadNullable(reader, out float? cumulativeLayoutShiftScore);
                                                CumulativeLayoutShiftScore = cumulativeLayoutShiftScore;
                                                if (_versionSNB > 11)
                                                {
                                                    BinaryFileUtility.ReadNullable(reader, out float? legacyExperienceScore);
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
           
            // Note: Added as new elements must add to the end of the list.
        }

        /// <summary>
        /// Splits this class's values across three groups obtained from the base dictionary
        /// (counters, scores and timings), puts frames per second at the top level, and ends with
        /// the script error array. The counters and scores groups are requested only when at least
        /// one of their values exists, while the timings group is requested unconditionally. Zero
        /// counts and null values are left out, so Read leaves the matching fields unchanged.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);

            if ((0 < _countFilmStripImages) || (0 < _countScriptErrors) || (0 < _countScreenCaptures))
            {
                IDictionary<string, JsonObject> countDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyCounters);
                if (0 < _countFilmStripImages)
                {
                    countDictionary[JsonSubKeyCountFilmStripImages] = new JsonObject(_countFilmStripImages);
                }

                if (0 < _countScriptErrors)
                {
                    countDictionary[JsonSubKeyCountScriptErrors] = new JsonObject(_countScriptErrors);
                }

                if (0 < _countScreenCaptures)
                {
                    countDictionary[JsonSubKeyCountScreenCaptures] = new JsonObject(_countScreenCaptures);
                }
            }

            // The scores group is created when any of eight optional values is set. Speed index is
            // one of them and is stored as a score, not a timing.
            if (_cumulativeLayoutShift.HasValue || CumulativeLayoutShiftScore.HasValue || CoreWebVitalsExperienceScore.HasValue || FirstContentfulPaintScore.HasValue || LargestContentfulPaintScore.HasValue || _speedIndex.HasValue || TotalBlockingTimeScore.HasValue || LegacyExperienceScore.HasValue)
            {
                IDictionary<string, JsonObject> scoresDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyScores);
                if (_cumulativeLayoutShift.HasValue)
                {
                    scoresDictionary[JsonSubKeyCumulativeLayoutShift] = new JsonObject(_cumulativeLayoutShift.Value);
                }

                if (CumulativeLayoutShiftScore.HasValue)
                {
                    scoresDictionary[JsonSubKeyCumulativeLayoutShiftScore] = new JsonObject(CumulativeLayoutShiftScore.Value);
                }

                if (CoreWebVitalsExperienceScore.HasValue)
                {
                    scoresDictionary[JsonSubKeyCoreWebVitalsExperienceScore] = new JsonObject(CoreWebVitalsExperienceScore.Value);
                }

                if (FirstContentfulPaintScore.HasValue)
                {
                    scoresDictionary[JsonSubKeyFirstContentfulPaintTimeScore] = new JsonObject(FirstContentfulPaintScore.Value);
                }

                if (LargestContentfulPaintScore.HasValue)
                {
                    scoresDictionary[JsonSubKeyLargestContentfulPaintTimeScore] = new JsonObject(LargestContentfulPaintScore.Value);
                }

                if (LegacyExperienceScore.HasValue)
                {
                    scoresDictionary[JsonSubKeyLegacyExperienceScore] = new JsonObject(LegacyExperienceScore.Value);
                }
                 
                if (_speedIndex.HasValue)
                {
                    scoresDictionary[JsonSubKeySpeedIndex] = new JsonObject(_speedIndex.Value);
                }

                if (TotalBlockingTimeScore.HasValue)
                {
                    scoresDictionary[JsonSubKeyTotalBlockingTimeScore] = new JsonObject(TotalBlockingTimeScore.Value);
                }
            }

            // Frames per second is written directly into the top-level dictionary, not under
            // scores or timings, and Read looks for it in the same place.
            if (_averageFramesPerSecond.HasValue)
            {
                dictionary[JsonKeyAverageFramesPerSecond] = new JsonObject(_averageFramesPerSecond.Value);
            }
                
            // Unlike the counters and scores groups, the timings group is obtained even when every
            // timing is null.
            IDictionary<string, JsonObject> timingsDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
            if (_aboveTheFoldTimeMSec.HasValue)
            {
                timingsDictionary[JsonSubKeyAboveTheFoldTimeMSec] = new JsonObject(_aboveTheFoldTimeMSec.Value);
            }

            if (_documentCompleteTimeMSec.HasValue)
            {
                timingsDictionary[JsonSubKeyDocumentCompleteTimeMSec] = new JsonObject(_documentCompleteTimeMSec.Value);
            }

            if (_domContentLoadedEventTimeMSec.HasValue)
            {
                timingsDictionary[JsonSubKeyDomContentLoadedEventTimeMSec] = new JsonObject(_domContentLoadedEventTimeMSec.Value);
            }

            if (_domInteractiveTimeMSec.HasValue)
            {
                timingsDictionary[JsonSubKeyDomInteractiveTimeMSec] = new JsonObject(_domInteractiveTimeMSec.Value);
            }

            if (_domTimeMSec.HasValue)
            {
                timingsDictionary[JsonSubKeyDomTimeMSec] = new JsonObject(_domTimeMSec.Value);
            }

            if (_firstContentfulPaintTimeMSec.HasValue)
            {
                timingsDictionary[JsonSubKeyFirstContentfulPaintTimeMSec] = new JsonObject(_firstContentfulPaintTimeMSec.Value);
            }

            if (_firstPaintTimeMSec.HasValue)
            {
                timingsDictionary[JsonSubKeyFirstPaintTimeMSec] = new JsonObject(_firstPaintTimeMSec.Value);
            }

            if (_largestContentfulPaintTimeMSec.HasValue)
            {
                timingsDictionary[JsonSubKeyLargestContentfulPaintTimeMSec] = new JsonObject(_largestContentfulPaintTimeMSec.Value);
            }

            if (_loadEventTimeMSec.HasValue)
            {
                timingsDictionary[JsonSubKeyLoadEventTimeMSec] = new JsonObject(_loadEventTimeMSec.Value);
            }

            if (_startRenderingTimeMSec.HasValue)
            {
                timingsDictionary[JsonSubKeyStartRenderingTimeMSec] = new JsonObject(_startRenderingTimeMSec.Value);
            }

            if (_timeToInteractiveMSec.HasValue)
            {
                timingsDictionary[JsonSubKeyTimeToInteractiveMSec] = new JsonObject(_timeToInteractiveMSec.Value);
            }

            if (_titleTimeMSec.HasValue)
            {
                timingsDictionary[JsonSubKeyTitleTimeMSec] = new JsonObject(_titleTimeMSec.Value);
            }

            // Total blocking time is stored among the timings, while its score is stored among the
            // scores under a separate key.
            if (TotalBlockingTime.HasValue)
            {
                timingsDictionary[JsonSubKeyTotalBlockingTime] = new JsonObject(TotalBlockingTime.Value);
            }

            if (_visuallyCompleteTimeMSec.HasValue)
            {
                timingsDictionary[JsonSubKeyVisuallyCompleteTimeMSec] = new JsonObject(_visuallyCompleteTimeMSec.Value);
            }

            // Script errors are written last, after the base data and the three groups.
            WriteJsErrors(dictionary);
        }

        /// <summary>
        /// Adds at most SerializedScriptErrorMaxCount errors, chosen by
        /// GetTopDictionaryScriptErrors. Each error becomes one nested dictionary in the array
        /// under JsonKeyJsErrors. When HasScriptErrors is false, because the dictionary is null or
        /// empty, nothing is written, not even an empty array.
        /// </summary>
        private void WriteJsErrors(IDictionary<string, JsonObject> dictionary)
        {
            if (!HasScriptErrors)
            {
                return;
            }
            
            IList<JsonObject> jsErrorsList = JsonObject.GetJsonArrayForWriting(dictionary, JsonKeyJsErrors);

            Dictionary<string, JsonObject> jsErrorsListItemDic = null;

            foreach (SyntheticNodeScriptErrorMetric scriptError in _scriptErrors.GetTopDictionaryScriptErrors(SerializedScriptErrorMaxCount).Values)
            {
                // A fresh dictionary for each error keeps the array items separate; reusing one
                // instance would make every item refer to the same object.
                jsErrorsListItemDic = new Dictionary<string, JsonObject>();
                scriptError.Write(jsErrorsListItemDic);
                jsErrorsList.Add(new JsonObject(jsErrorsListItemDic));
            }
        }

        /// <summary>
        /// Read the object from a dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            // Base fields are read first. The flag then marks this instance as JSON- or
            // XML-sourced, which makes AreScriptErrorsEqual compare only the top errors. Every key
            // is optional: a missing key, or a value of the wrong JSON type, leaves the field as
            // it was, so reading into a reused instance keeps older values for absent keys.
            base.Read(dictionary);
            _isReadFromJsonOrXml = true;

            JsonObject jsonObject;
            IDictionary<string, JsonObject> counterDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyCounters);
            if (counterDictionary != null)
            {
                // Counts are accepted only as JSON integers and go through
                // MathUtility.ValidateByte with the full byte range as bounds.
                if (counterDictionary.TryGetValue(JsonSubKeyCountFilmStripImages, out jsonObject) && jsonObject.IsInteger)
                {
                    _countFilmStripImages = MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, byte.MinValue);
                }

                if (counterDictionary.TryGetValue(JsonSubKeyCountScriptErrors, out jsonObject) && jsonObject.IsInteger)
                {
                    _countScriptErrors = MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, byte.MinValue);
                }

                if (counterDictionary.TryGetValue(JsonSubKeyCountScreenCaptures, out jsonObject) && jsonObject.IsInteger)
                {
                    _countScreenCaptures = MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, byte.MinValue);
                }
            }

            IDictionary<string, JsonObject> scoreDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyScores);
            if (scoreDictionary != null)
            {
                // Speed index must be an integer and goes through ValidateUInt with the full uint
                // range. The scores that follow accept either integers or floats and read
                // FloatObject in both cases.
                if (scoreDictionary.TryGetValue(JsonSubKeySpeedIndex, out jsonObject) && jsonObject.IsInteger)
                {
                    _speedIndex = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
                }

                if (scoreDictionary.TryGetValue(JsonSubKeyCumulativeLayoutShift, out jsonObject))
                {
                    if (jsonObject.IsInteger || jsonObject.IsFloat)
                    {
                        // Every float score is passed through ValidateFloat with float.MaxValue
                        // and float.MinValue as bounds, so no out-of-the-100 limit is applied when
                        // reading.
                        _cumulativeLayoutShift = MathUtility.ValidateFloat(jsonObject.FloatObject, float.MaxValue, float.MinValue);
                    }
                }

                if (scoreDictionary.TryGetValue(JsonSubKeyCoreWebVitalsExperienceScore, out jsonObject))
                {
                    if (jsonObject.IsInteger || jsonObject.IsFloat)
                    {
                        CoreWebVitalsExperienceScore = MathUtility.ValidateFloat(jsonObject.FloatObject, float.MaxValue, float.MinValue);
                    }
                }

                if (scoreDictionary.TryGetValue(JsonSubKeyFirstContentfulPaintTimeScore, out jsonObject))
                {
                    if (jsonObject.IsInteger || jsonObject.IsFloat)
                    {
                        FirstContentfulPaintScore = MathUtility.ValidateFloat(jsonObject.FloatObject, float.MaxValue, float.MinValue);
                    }
                }

                if (scoreDictionary.TryGetValue(JsonSubKeyLargestContentfulPaintTimeScore, out jsonObject))
                {
                    if (jsonObject.IsInteger || jsonObject.IsFloat)
                    {
                        LargestContentfulPaintScore = MathUtility.ValidateFloat(jsonObject.FloatObject, float.MaxValue, float.MinValue);
                    }
                }

                if (scoreDictionary.TryGetValue(JsonSubKeyLegacyExperienceScore, out jsonObject))
                {
                    if (jsonObject.IsInteger || jsonObject.IsFloat)
                    {
                        LegacyExperienceScore = MathUtility.ValidateFloat(jsonObject.FloatObject, float.MaxValue, float.MinValue);
                    }
                }

                if (scoreDictionary.TryGetValue(JsonSubKeyTotalBlockingTimeScore, out jsonObject))
                {
                    if (jsonObject.IsInteger || jsonObject.IsFloat)
                    {
                        TotalBlockingTimeScore = MathUtility.ValidateFloat(jsonObject.FloatObject, float.MaxValue, float.MinValue);
                    }
                }

                if (scoreDictionary.TryGetValue(JsonSubKeyCumulativeLayoutShiftScore, out jsonObject))
                {
                    if (jsonObject.IsInteger || jsonObject.IsFloat)
                    {
                        CumulativeLayoutShiftScore = MathUtility.ValidateFloat(jsonObject.FloatObject, float.MaxValue, float.MinValue);
                    }
                }
            }
                
            // dictionary[JsonKeyAverageFramesPerSecond] does not follow the convention that all metrics should exist in either a 'scores' or a 'timings' dictionary.
            if (dictionary.TryGetValue(JsonKeyAverageFramesPerSecond, out jsonObject) && jsonObject.IsFloat)
            {
                // Taken only when IsFloat is true, unlike the score keys, which also accept
                // IsInteger. The cast narrows FloatObject to float without going through
                // MathUtility.
                _averageFramesPerSecond = (float)jsonObject.FloatObject;
            }
                
            IDictionary<string, JsonObject> timingsDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
            if (timingsDictionary != null)
            {
                // Timings are accepted only as JSON integers and go through ValidateInt with the
                // full int range, so negative values pass through.
                if (timingsDictionary.TryGetValue(JsonSubKeyAboveTheFoldTimeMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    _aboveTheFoldTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
                }

                if (timingsDictionary.TryGetValue(JsonSubKeyDocumentCompleteTimeMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    _documentCompleteTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
                }

                if (timingsDictionary.TryGetValue(JsonSubKeyDomContentLoadedEventTimeMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    _domContentLoadedEventTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
                }

                if (timingsDictionary.TryGetValue(JsonSubKeyDomInteractiveTimeMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    _domInteractiveTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
                }

                if (timingsDictionary.TryGetValue(JsonSubKeyDomTimeMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    _domTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
                }

                if (timingsDictionary.TryGetValue(JsonSubKeyFirstContentfulPaintTimeMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    _firstContentfulPaintTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
                }

                if (timingsDictionary.TryGetValue(JsonSubKeyFirstPaintTimeMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    _firstPaintTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
                }

                if (timingsDictionary.TryGetValue(JsonSubKeyLargestContentfulPaintTimeMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    _largestContentfulPaintTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
                }

                if (timingsDictionary.TryGetValue(JsonSubKeyLoadEventTimeMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    _loadEventTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
                }

                if (timingsDictionary.TryGetValue(JsonSubKeyStartRenderingTimeMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    _startRenderingTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
                }

                if (timingsDictionary.TryGetValue(JsonSubKeyTimeToInteractiveMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    _timeToInteractiveMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
                }

                if (timingsDictionary.TryGetValue(JsonSubKeyTitleTimeMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    _titleTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
                }

                if (timingsDictionary.TryGetValue(JsonSubKeyTotalBlockingTime, out jsonObject) && jsonObject.IsInteger)
                {
                    TotalBlockingTime = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
                }

                if (timingsDictionary.TryGetValue(JsonSubKeyVisuallyCompleteTimeMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    _visuallyCompleteTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
                }
            }

            // Script errors are read last, mirroring the writer.
            ReadJsErrors(dictionary);
        }

        /// <summary>
        /// Replaces _scriptErrors with a new dictionary only when the array exists and has items.
        /// Otherwise the current dictionary, possibly set by an earlier Update, is kept. Each
        /// item's DictionaryObject is read into a new SyntheticNodeScriptErrorMetric, which is then
        /// added; how duplicate errors are handled is left to
        /// SyntheticNodeScriptErrorDictionary.Add.
        /// </summary>
        private void ReadJsErrors(IDictionary<string, JsonObject> dictionary)
        {
            IList<JsonObject> jsErrorsList = JsonObject.GetJsonArrayForReading(dictionary, JsonKeyJsErrors);

            if (jsErrorsList == null || !jsErrorsList.Any())
            {
                return;
            }

            _scriptErrors = new SyntheticNodeScriptErrorDictionary();

            foreach (JsonObject listItem in jsErrorsList)
            {
                SyntheticNodeScriptErrorMetric scriptError = new SyntheticNodeScriptErrorMetric();
                scriptError.Read(listItem.DictionaryObject);
                _scriptErrors.Add(scriptError);
            }
        }

        /// <summary>
        /// Write the object to an XML node.
        /// </summary>
        /// <param name="parent">Parent to use for writing the object.</param>
        /// <param name="document">XML document to use for writing the object.</param>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            // Mirrors the JSON writer in the XML tree. Element names come from the same JsonKey
            // and JsonSubKey constants, with the same grouping and the same rules for omitting
            // values, so both formats carry one shape and the XML reader can follow the JSON
            // reader's structure.
            base.Write(parent, document);

            if ((0 < _countFilmStripImages) || (0 < _countScriptErrors) || (0 < _countScreenCaptures))
            {
                XmlNode countNode = parent.GetXmlNodeForWriting(document, JsonKeyCounters);
                if (0 < _countFilmStripImages)
                {
                    countNode.GetXmlNodeForWritingValue(document, JsonSubKeyCountFilmStripImages, _countFilmStripImages);
                }

                if (0 < _countScriptErrors)
                {
                    countNode.GetXmlNodeForWritingValue(document, JsonSubKeyCountScriptErrors, _countScriptErrors);
                }

                if (0 < _countScreenCaptures)
                {
                    countNode.GetXmlNodeForWritingValue(document, JsonSubKeyCountScreenCaptures, _countScreenCaptures);
                }
            }

            // Uses the same eight-value condition as the JSON writer, so a scores node appears
            // only when at least one score or the speed index has a value.
            if (_cumulativeLayoutShift.HasValue || CumulativeLayoutShiftScore.HasValue || CoreWebVitalsExperienceScore.HasValue || FirstContentfulPaintScore.HasValue || LargestContentfulPaintScore.HasValue || _speedIndex.HasValue || TotalBlockingTimeScore.HasValue || LegacyExperienceScore.HasValue)
            {
                XmlNode scoresNode = parent.GetXmlNodeForWriting(document, JsonKeyScores);
                if (_cumulativeLayoutShift.HasValue)
                {
                    scoresNode.GetXmlNodeForWritingValue(document, JsonSubKeyCumulativeLayoutShift, _cumulativeLayoutShift.Value);
                }

                if (CumulativeLayoutShiftScore.HasValue)
                {
                    scoresNode.GetXmlNodeForWritingValue(document, JsonSubKeyCumulativeLayoutShiftScore, CumulativeLayoutShiftScore.Value);
                }

                if (CoreWebVitalsExperienceScore.HasValue)
                {
                    scoresNode.GetXmlNodeForWritingValue(document, JsonSubKeyCoreWebVitalsExperienceScore, CoreWebVitalsExperienceScore.Value);
                }

                if (FirstContentfulPaintScore.HasValue)
                {
                    scoresNode.GetXmlNodeForWritingValue(document, JsonSubKeyFirstContentfulPaintTimeScore, FirstContentfulPaintScore.Value);
                }

                if (LargestContentfulPaintScore.HasValue)
                {
                    scoresNode.GetXmlNodeForWritingValue(document, JsonSubKeyLargestContentfulPaintTimeScore, LargestContentfulPaintScore.Value);
                }

                if (LegacyExperienceScore.HasValue)
                {
                    scoresNode.GetXmlNodeForWritingValue(document, JsonSubKeyLegacyExperienceScore, LegacyExperienceScore.Value);
                }

                if (_speedIndex.HasValue)
                {
                    scoresNode.GetXmlNodeForWritingValue(document, JsonSubKeySpeedIndex, _speedIndex.Value);
                }

                if (TotalBlockingTimeScore.HasValue)
                {
                    scoresNode.GetXmlNodeForWritingValue(document, JsonSubKeyTotalBlockingTimeScore, TotalBlockingTimeScore.Value);
                }
            }

            if (_averageFramesPerSecond.HasValue)
            {
                // Frames per second is written as a direct child of the parent node, outside the
                // scores and timings nodes.
                parent.GetXmlNodeForWritingValue(document, JsonKeyAverageFramesPerSecond, _averageFramesPerSecond.Value);
            }

            // The timings node is requested whether or not any timing has a value, as in the JSON
            // writer.
            XmlNode timingsNode = parent.GetXmlNodeForWriting(document, JsonKeyTimings);
            if (_aboveTheFoldTimeMSec.HasValue)
            {
                timingsNode.GetXmlNodeForWritingValue(document, JsonSubKeyAboveTheFoldTimeMSec, _aboveTheFoldTimeMSec.Value);
            }

            if (_documentCompleteTimeMSec.HasValue)
            {
                timingsNode.GetXmlNodeForWritingValue(document, JsonSubKeyDocumentCompleteTimeMSec, _documentCompleteTimeMSec.Value);
            }

            if (_domContentLoadedEventTimeMSec.HasValue)
            {
                timingsNode.GetXmlNodeForWritingValue(document, JsonSubKeyDomContentLoadedEventTimeMSec, _domContentLoadedEventTimeMSec.Value);
            }

            if (_domInteractiveTimeMSec.HasValue)
            {
                timingsNode.GetXmlNodeForWritingValue(document, JsonSubKeyDomInteractiveTimeMSec, _domInteractiveTimeMSec.Value);
            }

            if (_domTimeMSec.HasValue)
            {
                timingsNode.GetXmlNodeForWritingValue(document, JsonSubKeyDomTimeMSec, _domTimeMSec.Value);
            }

            if (_firstContentfulPaintTimeMSec.HasValue)
            {
                timingsNode.GetXmlNodeForWritingValue(document, JsonSubKeyFirstContentfulPaintTimeMSec, _firstContentfulPaintTimeMSec.Value);
            }

            if (_firstPaintTimeMSec.HasValue)
            {
                timingsNode.GetXmlNodeForWritingValue(document, JsonSubKeyFirstPaintTimeMSec, _firstPaintTimeMSec.Value);
            }

            if(_largestContentfulPaintTimeMSec.HasValue)
            {
                timingsNode.GetXmlNodeForWritingValue(document, JsonSubKeyLargestContentfulPaintTimeMSec, _largestContentfulPaintTimeMSec.Value);
            }

            if (_loadEventTimeMSec.HasValue)
            {
                timingsNode.GetXmlNodeForWritingValue(document, JsonSubKeyLoadEventTimeMSec, _loadEventTimeMSec.Value);
            }

            if (_startRenderingTimeMSec.HasValue)
            {
                timingsNode.GetXmlNodeForWritingValue(document, JsonSubKeyStartRenderingTimeMSec, _startRenderingTimeMSec.Value);
            }

            if (_timeToInteractiveMSec.HasValue)
            {
                timingsNode.GetXmlNodeForWritingValue(document, JsonSubKeyTimeToInteractiveMSec, _timeToInteractiveMSec.Value);
            }

            if(_titleTimeMSec.HasValue)
            {
                timingsNode.GetXmlNodeForWritingValue(document, JsonSubKeyTitleTimeMSec, _titleTimeMSec.Value);
            }

            if (TotalBlockingTime.HasValue)
            {
                timingsNode.GetXmlNodeForWritingValue(document, JsonSubKeyTotalBlockingTime, TotalBlockingTime.Value);
            }

            if (_visuallyCompleteTimeMSec.HasValue)
            {
                timingsNode.GetXmlNodeForWritingValue(document, JsonSubKeyVisuallyCompleteTimeMSec, _visuallyCompleteTimeMSec.Value);
            }
            
            // Script errors are written last, after the timings.
            WriteJsErrors(parent, document);
        }

        /// <summary>
        /// Writes at most SerializedScriptErrorMaxCount errors, chosen by
        /// GetTopDictionaryScriptErrors, under one group node. Nothing is written when
        /// HasScriptErrors is false.
        /// </summary>
        private void WriteJsErrors(XmlNode parent, XmlDocument document)
        {
            if (!HasScriptErrors)
            {
                return;
            }

            XmlNode jsErrorsNode = parent.GetXmlNodeForWriting(document, JsonKeyJsErrors);
            
            foreach (SyntheticNodeScriptErrorMetric scriptError in _scriptErrors.GetTopDictionaryScriptErrors(SerializedScriptErrorMaxCount).Values)
            {
                // Each error gets its own element, named by XmlSubSubKeyJsError, under the group
                // node, and the metric writes its own content into it.
                XmlNode jsErrorNode = jsErrorsNode.GetXmlNodeForWriting(document, XmlSubSubKeyJsError, false);
                scriptError.Write(jsErrorNode, document);
            }
        }

        /// <summary>
        /// Read the object from an XML node.
        /// </summary>
        /// <param name="parent">Parent to use for reading the object.</param>
        public override void Read(XmlNode parent)
        {
            // Mirrors the JSON reader: after the base read, sets the JSON/XML flag and assigns
            // only the fields whose node exists. Node text is converted by the typed GetXmlNode
            // helpers without the type checks the JSON reader makes first, so what a malformed
            // value yields is up to those helpers.
            base.Read(parent);
            _isReadFromJsonOrXml = true;

            XmlNode xmlNode;
            XmlNode countersNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyCounters);
            if (countersNode != null)
            {
                xmlNode = XmlUtility.GetXmlNodeForReading(countersNode, JsonSubKeyCountFilmStripImages);
                if (xmlNode != null)
                {
                    // Counter nodes are converted with GetXmlNodeByte, so they arrive as bytes
                    // without a separate range check here.
                    _countFilmStripImages = xmlNode.GetXmlNodeByte();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(countersNode, JsonSubKeyCountScriptErrors);
                if (xmlNode != null)
                {
                    _countScriptErrors = xmlNode.GetXmlNodeByte();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(countersNode, JsonSubKeyCountScreenCaptures);
                if (xmlNode != null)
                {
                    _countScreenCaptures = xmlNode.GetXmlNodeByte();
                }
            }

            XmlNode scoresNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyScores);
            if (scoresNode != null)
            {
                xmlNode = XmlUtility.GetXmlNodeForReading(scoresNode, JsonSubKeySpeedIndex);
                if (xmlNode != null)
                {
                    // Speed index is read from the scores node, matching where the writer puts it.
                    _speedIndex = xmlNode.GetXmlNodeUInt();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(scoresNode, JsonSubKeyCumulativeLayoutShift);
                if (xmlNode != null)
                {
                    _cumulativeLayoutShift = xmlNode.GetXmlNodeFloat();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(scoresNode, JsonSubKeyCoreWebVitalsExperienceScore);
                if (xmlNode != null)
                {
                    CoreWebVitalsExperienceScore = xmlNode.GetXmlNodeFloat();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(scoresNode, JsonSubKeyFirstContentfulPaintTimeScore);
                if (xmlNode != null)
                {
                    FirstContentfulPaintScore = xmlNode.GetXmlNodeFloat();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(scoresNode, JsonSubKeyLargestContentfulPaintTimeScore);
                if (xmlNode != null)
                {
                    LargestContentfulPaintScore = xmlNode.GetXmlNodeFloat();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(scoresNode, JsonSubKeyLegacyExperienceScore);
                if (xmlNode != null)
                {
                    LegacyExperienceScore = xmlNode.GetXmlNodeFloat();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(scoresNode, JsonSubKeyTotalBlockingTimeScore);
                if (xmlNode != null)
                {
                    TotalBlockingTimeScore = xmlNode.GetXmlNodeFloat();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(scoresNode, JsonSubKeyCumulativeLayoutShiftScore);
                if (xmlNode != null)
                {
                    CumulativeLayoutShiftScore = xmlNode.GetXmlNodeFloat();
                }
            }

            // Frames per second is looked up directly under the parent, outside the scores and
            // timings nodes.
            xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyAverageFramesPerSecond);
            if (xmlNode != null)
            {
                _averageFramesPerSecond = xmlNode.GetXmlNodeFloat();
            }
            
            XmlNode timingsNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
            if (timingsNode != null)
            {
                xmlNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyAboveTheFoldTimeMSec);
                if (xmlNode != null)
                {
                    _aboveTheFoldTimeMSec = xmlNode.GetXmlNodeInt();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyDocumentCompleteTimeMSec);
                if (xmlNode != null)
                {
                    _documentCompleteTimeMSec = xmlNode.GetXmlNodeInt();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyDomContentLoadedEventTimeMSec);
                if (xmlNode != null)
                {
                    _domContentLoadedEventTimeMSec = xmlNode.GetXmlNodeInt();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyDomInteractiveTimeMSec);
                if (xmlNode != null)
                {
                    _domInteractiveTimeMSec = xmlNode.GetXmlNodeInt();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyDomTimeMSec);
                if (xmlNode != null)
                {
                    _domTimeMSec = xmlNode.GetXmlNodeInt();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyFirstContentfulPaintTimeMSec);
                if (xmlNode != null)
                {
                    _firstContentfulPaintTimeMSec = xmlNode.GetXmlNodeInt();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyFirstPaintTimeMSec);
                if (xmlNode != null)
                {
                    _firstPaintTimeMSec = xmlNode.GetXmlNodeInt();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyLargestContentfulPaintTimeMSec);
                if (xmlNode != null)
                {
                    _largestContentfulPaintTimeMSec = xmlNode.GetXmlNodeInt();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyLoadEventTimeMSec);
                if (xmlNode != null)
                {
                    _loadEventTimeMSec = xmlNode.GetXmlNodeInt();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyStartRenderingTimeMSec);
                if (xmlNode != null)
                {
                    _startRenderingTimeMSec = xmlNode.GetXmlNodeInt();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyTimeToInteractiveMSec);
                if (xmlNode != null)
                {
                    _timeToInteractiveMSec = xmlNode.GetXmlNodeInt();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyTitleTimeMSec);
                if (xmlNode != null)
                {
                    _titleTimeMSec = xmlNode.GetXmlNodeInt();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyTotalBlockingTime);
                if (xmlNode != null)
                {
                    // Total blocking time is read from the timings node and assigned to its
                    // auto-property.
                    TotalBlockingTime = xmlNode.GetXmlNodeInt();
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyVisuallyCompleteTimeMSec);
                if (xmlNode != null)
                {
                    _visuallyCompleteTimeMSec = xmlNode.GetXmlNodeInt();
                }
            }

            // Script errors are read last, mirroring the writer.
            ReadJsErrors(parent);
        }

        /// <summary>
        /// Reads every child of the group node as a script error, whatever its element name, adding
        /// them in document order. A missing or childless group node leaves _scriptErrors as it
        /// was.
        /// </summary>
        private void ReadJsErrors(XmlNode parent)
        {
            XmlNode jsErrorsNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyJsErrors);

            if (jsErrorsNode == null || !jsErrorsNode.HasChildNodes)
            {
                return;
            }

            _scriptErrors = new SyntheticNodeScriptErrorDictionary();

            XmlNodeList tempJsErrorList = jsErrorsNode.ChildNodes;

            for (int i = 0; i < tempJsErrorList.Count; ++i)
            {
                SyntheticNodeScriptErrorMetric scriptError = new SyntheticNodeScriptErrorMetric();
                scriptError.Read(tempJsErrorList[i]);
                _scriptErrors.Add(scriptError);
            }
        }

        /// <summary>
        /// Null or any other subclass compares unequal; a matching type goes on to the typed
        /// overload.
        /// </summary>
        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            return (other is SyntheticNodeBrowserRawData) && Equals((SyntheticNodeBrowserRawData)other);
        }

        /// <summary>
        /// Compares every measurement, with two exceptions that depend on the format. The version
        /// byte counts only when either side came from a binary stream, and script errors count
        /// only when neither side did. Float scores and frames per second use a 0.001 tolerance;
        /// the raw cumulative layout shift uses the ObjectUtility.Equals overload without a
        /// tolerance argument. The step counters, BrowserErrorString and _isReadFromJsonOrXml take
        /// no part.
        /// </summary>
        public bool Equals(SyntheticNodeBrowserRawData other)
        {
            bool isBinary = IsReadFromBinary || other.IsReadFromBinary;
            bool result = base.Equals(other)
                && (!isBinary || _versionSNB.Equals(other._versionSNB))
                && ObjectUtility.Equals<int>(_aboveTheFoldTimeMSec, other._aboveTheFoldTimeMSec)
                && ObjectUtility.Equals(_averageFramesPerSecond, other._averageFramesPerSecond, 0.001)
                && _countScriptErrors.Equals(other._countScriptErrors)
                && _countFilmStripImages.Equals(other._countFilmStripImages)
                && _countScreenCaptures.Equals(other._countScreenCaptures)
                && ObjectUtility.Equals(CumulativeLayoutShiftScore, other.CumulativeLayoutShiftScore, 0.001)
                && ObjectUtility.Equals<float>(_cumulativeLayoutShift, other._cumulativeLayoutShift)
                && ObjectUtility.Equals(CoreWebVitalsExperienceScore, other.CoreWebVitalsExperienceScore, 0.001)
                && ObjectUtility.Equals<int>(_documentCompleteTimeMSec, other._documentCompleteTimeMSec)
                && ObjectUtility.Equals<int>(_domContentLoadedEventTimeMSec, other._domContentLoadedEventTimeMSec)
                && ObjectUtility.Equals<int>(_domInteractiveTimeMSec, other._domInteractiveTimeMSec)
                && ObjectUtility.Equals<int>(_domTimeMSec, other._domTimeMSec)
                && ObjectUtility.Equals(FirstContentfulPaintScore, other.FirstContentfulPaintScore, 0.001)
                && ObjectUtility.Equals<int>(_firstContentfulPaintTimeMSec, other._firstContentfulPaintTimeMSec)
                && ObjectUtility.Equals<int>(_firstPaintTimeMSec, other._firstPaintTimeMSec)
                && ObjectUtility.Equals(LargestContentfulPaintScore, other.LargestContentfulPaintScore, 0.001)
                && ObjectUtility.Equals(LegacyExperienceScore, other.LegacyExperienceScore, 0.001)
                && ObjectUtility.Equals<int>(_largestContentfulPaintTimeMSec, other._largestContentfulPaintTimeMSec)
                && ObjectUtility.Equals<int>(_loadEventTimeMSec, other._loadEventTimeMSec)
                && ObjectUtility.Equals<uint>(_speedIndex, other._speedIndex)
                && ObjectUtility.Equals<int>(_startRenderingTimeMSec, other._startRenderingTimeMSec)
                && ObjectUtility.Equals<int>(_timeToInteractiveMSec, other._timeToInteractiveMSec)
                && ObjectUtility.Equals<int>(_titleTimeMSec, other._titleTimeMSec)
                && ObjectUtility.Equals<int>(TotalBlockingTime, other.TotalBlockingTime)
                && ObjectUtility.Equals(TotalBlockingTimeScore, other.TotalBlockingTimeScore, 0.001)
                && ObjectUtility.Equals<int>(_visuallyCompleteTimeMSec, other._visuallyCompleteTimeMSec);
            
            // Script errors are compared last, and only when everything else has already matched.
            if (result && !isBinary)
            {
                result = AreScriptErrorsEqual(other);
            }
                               
            return result;
        }

        /// <summary>
        /// If this side has errors, the other side must have a dictionary. When either object was
        /// read from JSON or XML, only the top five errors of each are compared, matching what the
        /// writers emit; otherwise the full dictionaries are compared. If this side has no errors,
        /// the result is true only when the other has none either, and a null dictionary counts the
        /// same as an empty one. Example: an object with seven errors, written to JSON and read
        /// back, holds five. It still equals its source when GetTopDictionaryScriptErrors picks the
        /// same five on both sides.
        /// </summary>
        private bool AreScriptErrorsEqual(SyntheticNodeBrowserRawData other)
        {
            bool fromJsonOrXml = _isReadFromJsonOrXml || other._isReadFromJsonOrXml;

            if (HasScriptErrors)
            {
                if (other._scriptErrors == null)
                {
                    return false;
                }

                if (!fromJsonOrXml)
                {
                    return ObjectUtility.Equals<string, SyntheticNodeScriptErrorMetric>(_scriptErrors.DictionaryScriptErrors, other._scriptErrors.DictionaryScriptErrors);
                }
                
                return ObjectUtility.Equals<string, SyntheticNodeScriptErrorMetric>(_scriptErrors.GetTopDictionaryScriptErrors(5), other._scriptErrors.GetTopDictionaryScriptErrors(5));
            }

            return !other.HasScriptErrors;
        }

        /// <summary>
        /// Fills the object with generated values. It follows the same version gates as the binary
        /// layout, so every timing, count and score it sets belongs to the chosen version's layout.
        /// Script errors are generated along with the version 5 group even though the binary layout
        /// does not carry them.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // The version is drawn first, through the validating property, because every branch
            // below depends on it.
            VersionSNB = RandomizeUtility.RandomByte(parameters, RandomizeVersionSNB);
            _countScriptErrors = RandomizeUtility.RandomByte(parameters, RandomizeCountScriptErrors);
            _domTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDomTimeMSec);
            _startRenderingTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeStartRenderingTimeMSec);
            // There is no "> 5" branch, mirroring the binary layout, so versions 5 and 6 receive
            // the same fields.
            if (_versionSNB > 1)
            {
                _countFilmStripImages = RandomizeUtility.RandomByte(parameters, RandomizeCountFilmStripImages);
                if (_versionSNB > 2)
                {
                    _documentCompleteTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDocumentCompleteTimeMSec);
                    if (_versionSNB > 3)
                    {
                        _titleTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeTitleTimeMSec);
                        if (_versionSNB > 4)
                        {
                            // These literal-argument RandomBoolean calls are not tied to a
                            // parameter key, so a caller's dictionary cannot change them. The
                            // version 5 group and the script errors are generated together or not
                            // at all.
                            if (RandomizeUtility.RandomBoolean(75))
                            {
                                _aboveTheFoldTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeAboveTheFoldTime);
                                _domContentLoadedEventTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDomContentLoadedEventTimeMSec);
                                _domInteractiveTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDomInteractiveTimeMSec);
                                _loadEventTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLoadEventTimeMSec);
                                _speedIndex = RandomizeUtility.RandomUInt(parameters, RandomizeSpeedIndex);
                                RandomizeJsErrors(parameters);
                            }

                            if (_versionSNB > 6)
                            {                                
                                // The version 7 group, from time to interactive through frames per
                                // second, is likewise generated or skipped as a whole.
                                if (RandomizeUtility.RandomBoolean(75))
                                {
                                    _timeToInteractiveMSec = RandomizeUtility.RandomInt(parameters, RandomizeTimeToInteractiveMSec);
                                    _firstPaintTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeFirstPaintMsec);
                                    _firstContentfulPaintTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeFirstContentfulPaintTimeMSec);
                                    _visuallyCompleteTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeVisuallyCompleteTimeMSec);
                                    _averageFramesPerSecond = RandomizeUtility.RandomFloat(parameters, RandomizeAverageFramesPerSecond);
                                }
                                
                                if (_versionSNB > 7)
                                {
                                    // Raw cumulative layout shift and the largest-contentful-paint
                                    // time share one presence flag, so they are either both set or
                                    // both left alone.
                                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasWebVitalMetrics))
                                    {
                                        // Rounded to three decimals, for example 0.12345 becomes
                                        // 0.123, the same precision the cls macro and the monitor
                                        // cell print with f3.
                                        _cumulativeLayoutShift = (float)Math.Round(RandomizeUtility.RandomFloat(parameters, RandomizeCumulativeLayoutShift), 3);
                                        _largestContentfulPaintTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLargestContentfulPaintTimeMSec);
                                    }

                                    if (_versionSNB > 8)
                                    {
                                        // The screen capture count is always drawn from version 9
                                        // on, with no presence flag.
                                        _countScreenCaptures = RandomizeUtility.RandomByte(parameters, RandomizeCountScreenCaptures);
                                        if (_versionSNB > 9)
                                        {
                                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTotalBlockingTime))
                                            {
                                                TotalBlockingTime = RandomizeUtility.RandomInt(parameters, RandomizeTotalBlockingTimeMSec);
                                            }

                                            if (_versionSNB > 10)
                                            {
                                                // The four per-metric scores are considered only
                                                // after a Core Web Vitals experience score has been
                                                // generated, each behind its own presence flag.
                                                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCoreWebVitalsExperienceScore))
                                                {
                                                    CoreWebVitalsExperienceScore = RandomizeUtility.RandomFloat(parameters, RandomizeCoreWebVitalsExperienceScore);
                                                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasFirstContentfulPaintScore))
                                                    {
                                                        FirstContentfulPaintScore = RandomizeUtility.RandomFloat(parameters, RandomizeFirstContentfulPaintScore);
                                                    }
                                                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasLargestContentfulPaintScore))
                                                    {
                                                        LargestContentfulPaintScore = RandomizeUtility.RandomFloat(parameters, RandomizeLargestContentfulPaintScore);
                                                    }
                                                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTotalBlockingTimeScore))
                                                    {
                                                        TotalBlockingTimeScore = RandomizeUtility.RandomFloat(parameters, RandomizeTotalBlockingTimeScore);
                                                    }
                                                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCumulativeLayoutShiftScore))
                                                    {
                                                        CumulativeLayoutShiftScore = RandomizeUtility.RandomFloat(parameters, RandomizeCumulativeLayoutShiftScore);
                                                    }
                                                }
                                                // The legacy score is independent of the other
                                                // scores but needs version 12 as well as its own
                                                // flag.
                                                if (_versionSNB > 11 && RandomizeUtility.RandomBoolean(parameters, RandomizeHasLegacyExperienceScore))
                                                {
                                                    LegacyExperienceScore = RandomizeUtility.RandomFloat(parameters, RandomizeLegacyExperienceScore);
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

        /// <summary>
        /// Replaces any existing script errors with a newly randomized dictionary. It then
        /// overwrites the Url of every second entry in enumeration order (positions 0, 2, 4 and so
        /// on) whose Version is above 1 with a generated address that contains the position number.
        /// </summary>
        private void RandomizeJsErrors(IDictionary<string, RandomizeParameter> parameters)
        {
            _scriptErrors = new SyntheticNodeScriptErrorDictionary();
            _scriptErrors.Randomize(parameters);

            int counter = 0;
            foreach (var scriptError in _scriptErrors.DictionaryScriptErrors)
            {
                // counter advances for every entry, including skipped ones, so the position in the
                // text is the entry's place in the enumeration.
                if ((counter % 2 == 0) && (scriptError.Value.Version > 1))
                {
                    scriptError.Value.Url = string.Format("http://www.site{0}.example/sport/football/story{1}", counter, counter);
                }

                ++counter;
            }
        }

        public override void Clear()
        {
            // Resets this class's measurements and step counters after the base reset, so the next
            // run of Update starts its score averages from scratch.
            base.Clear();
            _aboveTheFoldTimeMSec = default(int?);
            _averageFramesPerSecond = default(float?);
            _countFilmStripImages = 0;
            _countScreenCaptures = 0;
            _countScriptErrors = 0;
            // Zeroing the step counters makes the next HandleTransactionSummaryMetric call treat
            // its step as the first, returning the step value unchanged.
            _countStepsWithCoreWebVitalsExperienceScore = 0;
            _countStepsWithCumulativeLayoutShift = 0;
            _countStepsWithCumulativeLayoutShiftScore = 0;
            _countStepsWithFirstContentfulPaintScore = 0;
            _countStepsWithLargestContentfulPaintScore = 0;
            _countStepsWithLegacyExperienceScore = 0;
            _countStepsWithTotalBlockingTimeScore = 0;
            _cumulativeLayoutShift = default(float?);
            CoreWebVitalsExperienceScore = default(float?);
            _documentCompleteTimeMSec = default(int?);
            _domContentLoadedEventTimeMSec = default(int?);
            _domInteractiveTimeMSec = default(int?);
            _domTimeMSec = default(int?);
            FirstContentfulPaintScore = default(float?);
            _firstContentfulPaintTimeMSec = default(int?);
            _firstPaintTimeMSec = default(int?);
            LargestContentfulPaintScore = default(float?);
            _largestContentfulPaintTimeMSec = default(int?);
            LegacyExperienceScore = default(float?);
            _loadEventTimeMSec = default(int?);
            _speedIndex = default(uint?);
            _startRenderingTimeMSec = default(int?);
            _timeToInteractiveMSec = default(int?);
            _titleTimeMSec = default(int?);
            TotalBlockingTimeScore = default(float?);
            TotalBlockingTime = default(int?);
            _visuallyCompleteTimeMSec = default(int?);
        }

        /// <summary>
        /// Folds one step's SyntheticNodeTestResultsData into this object. Any other data type is
        /// ignored, without calling the base either. Counts are added with saturation, timings are
        /// summed across steps, and scores are averaged per step by HandleTransactionSummaryMetric
        /// when useTransactionValue is true. Timings are handled before base.Update and scores
        /// after it, where IsPageAvailable decides between zero and the averaged value.
        /// </summary>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            SyntheticNodeTestResultsData result = data as SyntheticNodeTestResultsData;
            if (result == null)
            {
                return;
            }

            // Saturating addition: 250 images plus 10 gives 255 instead of wrapping around to 4.
            _countFilmStripImages = (byte)Math.Min(255, _countFilmStripImages + result.CountFilmStripImages);
            // Each step that has a final image marks the session as captured and adds one screen
            // capture.
            if (result.HasFinalImage)
            {
                HasCapturedImageFinal = true;
                _countScreenCaptures++;
            }

            _countScriptErrors = (byte)Math.Min(255, _countScriptErrors + result.CountScriptErrors);
            // Any accumulated script error, whether from this step or an earlier one, sets
            // HasErrorAny.
            if (0 < _countScriptErrors)
            {
                HasErrorAny = true;
            }

            // The step's error dictionary replaces the stored one instead of being merged with it,
            // so after several steps only the latest step's errors remain. A null dictionary
            // clears them and skips the host update.
            _scriptErrors = result.ScriptErrorDictionary;
            if (_scriptErrors != null)
            {
                // Pushes the per-host error counts held by the error dictionary into the host
                // collections of this object.
                UpdateHostCollectionJsFailureCount(HostCollectionDictionary, _scriptErrors.HostJsErrorCountDict);
            }

            // Read before the logable check; the browser error text is taken from PageMetric only
            // inside the logable branch.
            bool isUnexpectedBrowserError = result.PageMetric.IsUnexpectedBrowserError;
            if (result.IsLogable)
            {
                // A loaded step adds each timing it reports to the running total, and a missing
                // earlier total starts from 0. Example: DOM times of 800 on step one and 650 on
                // step two leave 1450. Timings the step does not report are left as they were.
                if (result.HasLoaded)
                {
                    if (result.AboveTheFoldTimeMSec.HasValue)
                    {
                        _aboveTheFoldTimeMSec = _aboveTheFoldTimeMSec.GetValueOrDefault() + result.AboveTheFoldTimeMSec.Value;
                    }

                    if (result.AverageFramesPerSecond.HasValue)
                    {
                        _averageFramesPerSecond = _averageFramesPerSecond.GetValueOrDefault() + result.AverageFramesPerSecond.Value;
                    }

                    if (result.CumulativeLayoutShift.HasValue)
                    {
                        // Raw cumulative layout shift is averaged like a score rather than summed
                        // like the timings, and it uses its own step counter.
                        _cumulativeLayoutShift = HandleTransactionSummaryMetric(result.CumulativeLayoutShift.Value, _cumulativeLayoutShift, ref _countStepsWithCumulativeLayoutShift, useTransactionValue);
                    }

                    // For document complete, DOM, start-render and title time, the step value must
                    // exceed KnownMSecZero, not merely exist. A null value fails the lifted
                    // comparison and is skipped.
                    if (KnownMSecZero < result.DocumentCompleteTimeMSec)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        _documentCompleteTimeMSec = _documentCompleteTimeMSec.GetValueOrDefault() + result.DocumentCompleteTimeMSec;
                        // ReSharper restore PossibleInvalidOperationException
                    }

                    if (result.DomContentLoadedEventTimeMSec.HasValue)
                    {
                        _domContentLoadedEventTimeMSec = _domContentLoadedEventTimeMSec.GetValueOrDefault() + result.DomContentLoadedEventTimeMSec.Value;
                    }
                    
                    if (result.DomInteractiveTimeMSec.HasValue)
                    {
                        _domInteractiveTimeMSec = _domInteractiveTimeMSec.GetValueOrDefault() + result.DomInteractiveTimeMSec.Value;
                    }
                    
                    if (KnownMSecZero < result.DomTimeMSec)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        _domTimeMSec = _domTimeMSec.GetValueOrDefault() + result.DomTimeMSec;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    
                    if (result.FirstContentfulPaintTimeMSec.HasValue)
                    {
                        _firstContentfulPaintTimeMSec = _firstContentfulPaintTimeMSec.GetValueOrDefault() + result.FirstContentfulPaintTimeMSec.Value;
                    }

                    if (result.FirstPaintTimeMSec.HasValue)
                    {
                        _firstPaintTimeMSec = _firstPaintTimeMSec.GetValueOrDefault() + result.FirstPaintTimeMSec.Value;
                    }

                    if (result.LargestContentfulPaintTimeMSec.HasValue)
                    {
                        _largestContentfulPaintTimeMSec = _largestContentfulPaintTimeMSec.GetValueOrDefault() + result.LargestContentfulPaintTimeMSec.Value;
                    }

                    if (result.LoadEventTimeMSec.HasValue)
                    {
                        _loadEventTimeMSec = _loadEventTimeMSec.GetValueOrDefault() + result.LoadEventTimeMSec.Value;
                    }
                    
                    if (result.SpeedIndex.HasValue)
                    {
                        _speedIndex = _speedIndex.GetValueOrDefault() + result.SpeedIndex.Value;
                    }

                    if (KnownMSecZero < result.StartRenderingTimeMSec)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        _startRenderingTimeMSec = _startRenderingTimeMSec.GetValueOrDefault() + result.StartRenderingTimeMSec;
                        // ReSharper restore PossibleInvalidOperationException
                    }

                    if (result.TimeToInteractiveMSec.HasValue)
                    {
                        _timeToInteractiveMSec = _timeToInteractiveMSec.GetValueOrDefault() + result.TimeToInteractiveMSec.Value;
                    }

                    if (KnownMSecZero < result.TitleTimeMSec)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        _titleTimeMSec = _titleTimeMSec.GetValueOrDefault() + result.TitleTimeMSec;
                        // ReSharper restore PossibleInvalidOperationException
                    }

                    if (result.TotalBlockingTimeMSec.HasValue)
                    {
                        TotalBlockingTime = TotalBlockingTime.GetValueOrDefault() + result.TotalBlockingTimeMSec.Value;
                    }

                    if (result.VisuallyCompleteTimeMSec.HasValue)
                    {
                        _visuallyCompleteTimeMSec = _visuallyCompleteTimeMSec.GetValueOrDefault() + result.VisuallyCompleteTimeMSec.Value;
                    }
                }
                else
                {
                    // A logable step that did not load wipes every timing, including totals from
                    // earlier steps. The one exception is start-render time, which is handled
                    // below.
                    _aboveTheFoldTimeMSec = default(int?);
                    _averageFramesPerSecond = default(float?);
                    _documentCompleteTimeMSec = default(int?);
                    _domContentLoadedEventTimeMSec = default(int?);
                    _domInteractiveTimeMSec = default(int?);
                    _domTimeMSec = default(int?);
                    _firstContentfulPaintTimeMSec = default(int?);
                    _firstPaintTimeMSec = default(int?);
                    _largestContentfulPaintTimeMSec = default(int?);
                    _loadEventTimeMSec = default(int?);
                    _speedIndex = default(uint?);
                    _timeToInteractiveMSec = default(int?);
                    _titleTimeMSec = default(int?);
                    TotalBlockingTime = default(int?);
                    _visuallyCompleteTimeMSec = default(int?);
                    // Start-render time is still added when the step fetched something, meaning
                    // any domains or content bytes. Otherwise it is cleared as well.
                    if ((0 < result.CountDomains) || 0 < result.PageMetric.GetContentBytes()) 
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        _startRenderingTimeMSec = _startRenderingTimeMSec.GetValueOrDefault() + result.StartRenderingTimeMSec;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    else
                    {
                        _startRenderingTimeMSec = default(int?);
                    }
                }

                // Only the first unexpected browser error text is kept; later steps never
                // overwrite it.
                if (isUnexpectedBrowserError && (BrowserErrorString == null))
                {
                    BrowserErrorString = result.PageMetric.BrowserErrorString;
                }
            }

            // The base update runs after the browser timings and before the scores, which read
            // IsPageAvailable afterwards.
            base.Update(data, useTransactionValue);
            if (!IsPageAvailable)
            {
                // When the page is unavailable, every per-step score is set to 0, discarding
                // earlier averages. The raw cumulative layout shift is not touched here.
                CoreWebVitalsExperienceScore = 0;
                FirstContentfulPaintScore = 0;
                LargestContentfulPaintScore = 0;
                LegacyExperienceScore = 0;
                TotalBlockingTimeScore = 0;
                CumulativeLayoutShiftScore = 0;
            }
            else
            {
                // At this point result is not null, because of the early return. Each score the
                // step reports is merged through its own step counter.
                if (result.CoreWebVitalsExperienceScore.HasValue)
                {
                    CoreWebVitalsExperienceScore = HandleTransactionSummaryMetric(result.CoreWebVitalsExperienceScore.Value, CoreWebVitalsExperienceScore, ref _countStepsWithCoreWebVitalsExperienceScore, useTransactionValue);
                }

                if (result.CumulativeLayoutShiftScore.HasValue)
                {
                    CumulativeLayoutShiftScore = HandleTransactionSummaryMetric(result.CumulativeLayoutShiftScore.Value, CumulativeLayoutShiftScore, ref _countStepsWithCumulativeLayoutShiftScore, useTransactionValue);
                }

                if (result.FirstContentfulPaintScore.HasValue)
                {
                    FirstContentfulPaintScore = HandleTransactionSummaryMetric(result.FirstContentfulPaintScore.Value, FirstContentfulPaintScore, ref _countStepsWithFirstContentfulPaintScore, useTransactionValue);
                }

                if (result.LargestContentfulPaintScore.HasValue)
                {
                    LargestContentfulPaintScore = HandleTransactionSummaryMetric(result.LargestContentfulPaintScore.Value, LargestContentfulPaintScore, ref _countStepsWithLargestContentfulPaintScore, useTransactionValue);
                }

                if (result.LegacyExperienceScore.HasValue)
                {
                    LegacyExperienceScore = HandleTransactionSummaryMetric(result.LegacyExperienceScore.Value, LegacyExperienceScore, ref _countStepsWithLegacyExperienceScore, useTransactionValue);
                }
                
                if (result.TotalBlockingTimeScore.HasValue)
                {
                    TotalBlockingTimeScore = HandleTransactionSummaryMetric(result.TotalBlockingTimeScore.Value, TotalBlockingTimeScore, ref _countStepsWithTotalBlockingTimeScore, useTransactionValue);
                }
            }
        }

        /// <summary>
        /// Returns one metric as a double, or null when the field has no value, so callers can tell
        /// missing data from zero. Document complete, DOM and start-render times must exceed
        /// KnownMSecZero, and null fails that lifted comparison. Metric types without a case here
        /// go to the base class.
        /// </summary>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Starts as null, so any case that finds no value returns null.
            double? result = default(double?);
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.BrowserAboveTheFoldTime:
                    if (_aboveTheFoldTimeMSec != null )
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = _aboveTheFoldTimeMSec.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserAverageFramesPerSecond:
                    if (_averageFramesPerSecond != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = (double)_averageFramesPerSecond.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserCorewebvitalsCumulativelayoutshift:
                    if (_cumulativeLayoutShift != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = (double)_cumulativeLayoutShift.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserCorewebvitalsCumulativelayoutshiftScore:
                    if (CumulativeLayoutShiftScore != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = (double)CumulativeLayoutShiftScore.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserDocumentCompleteTime:
                    if (KnownMSecZero < _documentCompleteTimeMSec)
                    {
                        result = _documentCompleteTimeMSec;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserDomContentLoadedEventTime:
                    if (_domContentLoadedEventTimeMSec != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = _domContentLoadedEventTimeMSec.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserDomInteractiveTime:
                    if (_domInteractiveTimeMSec != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = _domInteractiveTimeMSec.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserDomTime:
                    if (KnownMSecZero < _domTimeMSec)
                    {
                        result = _domTimeMSec;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserFirstContentfulPaintTime:
                    if (_firstContentfulPaintTimeMSec != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = (double?)_firstContentfulPaintTimeMSec.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserFirstContentfulPaintScore:
                    if (FirstContentfulPaintScore != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = (double?)FirstContentfulPaintScore.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserFilmStripImageCount:
                    // Counts and flags always produce a value, 0 included.
                    result = _countFilmStripImages;
                    break;
                case AvailablePartitionTestReportMetricType.BrowserFirstPaintTime:
                    if (_firstPaintTimeMSec != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = (double?)_firstPaintTimeMSec.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                case AvailablePartitionTestReportMetricType.SyntheticNodeBrowserStatisticsCachedRequestCount:
                    if (RequestStatsData != null)
                    {
                        result = RequestStatsData.CountCached;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.SyntheticNodeBrowserStatisticsCachedRequestPercent:
                    // A fraction, not a percentage: 3 cached requests out of 12 items gives 0.25.
                    // Missing request statistics count as 0 cached, and with no items the result
                    // stays null.
                    if ((CountItems > 0))
                    {
                        result = ((double)(RequestStatsData?.CountCached ?? 0)) / CountItems;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.SyntheticNodeBrowserStatisticsNotCachedRequestCount:
                    if ((CountItems > 0))
                    {
                        // Items minus cached requests, floored at 0: 12 items with 3 cached gives
                        // 9.
                        result = Math.Max(0, CountItems - (RequestStatsData?.CountCached ?? 0));
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserLargestContentfulPaintScore:
                    if (LargestContentfulPaintScore != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = (double?)LargestContentfulPaintScore.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserLargestContentfulPaintTime:
                    if (_largestContentfulPaintTimeMSec != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = (double?)_largestContentfulPaintTimeMSec.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserLegacyExperienceScore:
                    if (LegacyExperienceScore != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = (double)LegacyExperienceScore.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    else
                    {
                        // Binary layouts below version 12 have no legacy score, so one is derived
                        // from the monitor's apdex settings: 100 times apdex.GenerateScore of the
                        // total time, or 0 when the page was unavailable. Without apdex data, or
                        // at version 12 and above, the result stays null.
                        if (_versionSNB < 12)
                        {
                            // Calculate a fake result based on apdex
                            ApdexData apdex = helperData?.GetMonitorSyntheticExperienceScoreApdex();
                            if (apdex != null)
                            {
                                double score = IsPageAvailable ? apdex.GenerateScore(TotalTimeMSec) : 0;
                                result = 100 * score;
                            }
                        }
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserLoadEventTime:
                    if (_loadEventTimeMSec != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = (double?)_loadEventTimeMSec.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserScreenCapturesAvailable:
                    // Derived from the film strip count, not from the screen capture count: 1 when
                    // any film strip image exists, otherwise 0.
                    result = 0 < _countFilmStripImages ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.BrowserSessionCompleted:
                    // 1 once any step reported a final image; Update sets HasCapturedImageFinal.
                    result = HasCapturedImageFinal ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.BrowserErrorsAvailable:
                    result = 0 < _countScriptErrors ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.BrowserErrorCount:
                    result = _countScriptErrors;
                    break;
                case AvailablePartitionTestReportMetricType.BrowserScreenCaptureCount:
                    result = _countScreenCaptures;
                    break;
                case AvailablePartitionTestReportMetricType.ScoreSpeedIndex:
                    if (_speedIndex.HasValue)
                    {
                        // The uint speed index is capped before narrowing, so 3,000,000,000 yields
                        // 2,147,483,647.
                        result = (int)Math.Min(int.MaxValue, _speedIndex.Value);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserStartRenderingTime:
                    if (KnownMSecZero < _startRenderingTimeMSec)
                    {
                        result = _startRenderingTimeMSec;
                    }
                    break;
                // When this object has no experience score of its own, the base class supplies the
                // value.
                case AvailablePartitionTestReportMetricType.ScoreCoreWebVitalsExperienceScore:
                    if (CoreWebVitalsExperienceScore != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = (double)CoreWebVitalsExperienceScore.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    else
                    {
                        result = base.GetMetricValue(metricType, helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserTimeToInteractive:
                    if (_timeToInteractiveMSec != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = (double?)_timeToInteractiveMSec.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserTimeToTitle:
                    // Here any stored title time is reported, while AggregateMeasurement requires
                    // it to exceed KnownMSecZero.
                    if (_titleTimeMSec.HasValue)
                    {
                        result = _titleTimeMSec;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserTotalBlockingTime:
                    if (TotalBlockingTime != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = (double)TotalBlockingTime.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserTotalBlockingTimeScore:
                    if (TotalBlockingTimeScore != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = (double)TotalBlockingTimeScore.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserVisuallyCompleteTime:
                    if (_visuallyCompleteTimeMSec != null)
                    {
                        // ReSharper disable PossibleInvalidOperationException
                        result = (double?)_visuallyCompleteTimeMSec.Value;
                        // ReSharper restore PossibleInvalidOperationException
                    }
                    break;
                default:
                    // Every metric type this class does not handle is passed to the base
                    // implementation.
                    result = base.GetMetricValue(metricType, helperData);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Feeds one metric into a measurement accumulator and returns whether anything was added.
        /// Nullable fields go through the AggregateMeasurement helper overloads. Count cases call
        /// measurement.Aggregate directly and always return true. The KnownMSecZero tests match the
        /// ones GetMetricValue applies, except that the title time is also tested here.
        /// </summary>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool result = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.BrowserAboveTheFoldTime:
                    result = AggregateMeasurement(measurement, _aboveTheFoldTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserAverageFramesPerSecond:
                    result = AggregateMeasurement(measurement, _averageFramesPerSecond);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserCorewebvitalsCumulativelayoutshift:
                    result = AggregateMeasurement(measurement, _cumulativeLayoutShift);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserCorewebvitalsCumulativelayoutshiftScore:
                    result = AggregateMeasurement(measurement, CumulativeLayoutShiftScore);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserDocumentCompleteTime:
                    if (KnownMSecZero < _documentCompleteTimeMSec)
                    {
                        result = AggregateMeasurement(measurement, _documentCompleteTimeMSec);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserDomContentLoadedEventTime:
                    result = AggregateMeasurement(measurement, _domContentLoadedEventTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserDomInteractiveTime:
                    result = AggregateMeasurement(measurement, _domInteractiveTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserDomTime:
                    if (KnownMSecZero < _domTimeMSec)
                    {
                        result = AggregateMeasurement(measurement, _domTimeMSec);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserFilmStripImageCount:
                    // The film strip count is aggregated even when it is 0, so every object
                    // contributes a sample.
                    measurement.Aggregate(_countFilmStripImages);
                    result = true;
                    break;
                case AvailablePartitionTestReportMetricType.BrowserFirstContentfulPaintTime:
                    result = AggregateMeasurement(measurement, _firstContentfulPaintTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserFirstContentfulPaintScore:
                    result = AggregateMeasurement(measurement, FirstContentfulPaintScore);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserFirstPaintTime:
                    result = AggregateMeasurement(measurement, _firstPaintTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.SyntheticNodeBrowserStatisticsCachedRequestCount:
                    if (RequestStatsData != null)
                    {
                        measurement.Aggregate(RequestStatsData.CountCached);
                        result = true;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.SyntheticNodeBrowserStatisticsCachedRequestPercent:
                    if (0 < CountItems)
                    {
                        // Passes the cached count and CountItems as numerator and denominator. The
                        // zero-items guard keeps the division out of reach.
                        result = AggregatePercentageMeasurement(measurement, RequestStatsData?.CountCached ?? 0, CountItems);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.SyntheticNodeBrowserStatisticsNotCachedRequestCount:
                    if (0 < CountItems)
                    {
                        // Items minus cached requests, floored at 0 and widened to long before
                        // aggregation.
                        measurement.Aggregate((long)Math.Max(0, CountItems - (RequestStatsData?.CountCached ?? 0)));
                        result = true;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserLargestContentfulPaintScore:
                    result = AggregateMeasurement(measurement, LargestContentfulPaintScore);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserLargestContentfulPaintTime:
                    result = AggregateMeasurement(measurement, _largestContentfulPaintTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserLegacyExperienceScore:
                    if (LegacyExperienceScore != null)
                    {
                        result = AggregateMeasurement(measurement, LegacyExperienceScore);
                    }
                    else if (_versionSNB < 12)
                    {
                        // The same apdex fallback as in GetMetricValue: 100 times the generated
                        // score, or 0 when the page was unavailable. Nothing is aggregated without
                        // apdex data.
                        ApdexData apdex = helperData.GetMonitorSyntheticExperienceScoreApdex();
                        if (apdex != null)
                        {
                            double score = IsPageAvailable ? apdex.GenerateScore(TotalTimeMSec) : 0;
                            measurement.Aggregate(100 * score);
                            result = true;
                        }
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserLoadEventTime:
                    result = AggregateMeasurement(measurement, _loadEventTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserScreenCapturesAvailable:
                    result = IncrementMeasurement(measurement, (0 < _countFilmStripImages));
                    break;
                case AvailablePartitionTestReportMetricType.BrowserSessionCompleted:
                    result = IncrementMeasurement(measurement, HasCapturedImageFinal);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserErrorsAvailable:
                    result = IncrementMeasurement(measurement, (0 < _countScriptErrors));
                    break;
                case AvailablePartitionTestReportMetricType.BrowserScreenCaptureCount:
                    measurement.Aggregate(_countScreenCaptures);
                    result = true;
                    break;
                case AvailablePartitionTestReportMetricType.BrowserErrorCount:
                    measurement.Aggregate(_countScriptErrors);
                    result = true;
                    break;
                case AvailablePartitionTestReportMetricType.ScoreSpeedIndex:
                    // Cast to long, so the whole uint range fits without the int cap used by
                    // GetMetricValue.
                    result = AggregateMeasurement(measurement, (long?)_speedIndex);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserStartRenderingTime:
                    if (KnownMSecZero < _startRenderingTimeMSec)
                    {
                        result = AggregateMeasurement(measurement, _startRenderingTimeMSec);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.ScoreCoreWebVitalsExperienceScore:
                    if (CoreWebVitalsExperienceScore != null)
                    {
                        result = AggregateMeasurement(measurement, CoreWebVitalsExperienceScore);
                    }
                    else
                    {
                        // With no experience score of its own, the base class decides what to
                        // aggregate.
                        result = base.AggregateMeasurement(measurement, metricType, helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserTimeToInteractive:
                    result = AggregateMeasurement(measurement, _timeToInteractiveMSec);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserTimeToTitle:
                    if (KnownMSecZero < _titleTimeMSec)
                    {
                        result = AggregateMeasurement(measurement, _titleTimeMSec);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BrowserTotalBlockingTime:
                    result = AggregateMeasurement(measurement, TotalBlockingTime);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserTotalBlockingTimeScore:
                    result = AggregateMeasurement(measurement, TotalBlockingTimeScore);
                    break;
                case AvailablePartitionTestReportMetricType.BrowserVisuallyCompleteTime:
                    result = AggregateMeasurement(measurement, _visuallyCompleteTimeMSec);
                    break;
                default:
                    // Every metric type this class does not handle is passed to the base
                    // implementation.
                    result = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Expands a report macro keyword, matched without regard to case by lowercasing it first.
        /// A null result means the keyword is unknown here; the base class then receives the
        /// lowercased keyword and decides. Missing values expand to an empty string, which still
        /// counts as handled, because the return value tests only for null.
        /// </summary>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            keyword = keyword.ToLowerInvariant();
            switch (keyword)
            {
                case "averageframespersecond":
                    // Plain ToString without a culture argument, so the decimal separator follows
                    // the current culture.
                    result = _averageFramesPerSecond.HasValue ? _averageFramesPerSecond.Value.ToString() : string.Empty;
                    break;
                case "browsererrorstring":
                    result = BrowserErrorString ?? string.Empty;
                    break;
                case "counterfilmstripimages":
                    result = _countFilmStripImages.ToString();
                    break;
                case "counterjsfailures":
                    result = _countScriptErrors.ToString();
                    break;
                case "cumulativelayoutshift":
                case "cls":
                    // Interpolating a null nullable yields an empty string, so a missing shift
                    // expands to nothing. Otherwise the value is printed with three decimals in
                    // the current culture, for example 0.1 gives 0.100.
                    result = $"{_cumulativeLayoutShift:f3}";
                    break;
                case "cumulativelayoutshiftscore":
                    // One decimal: a score of 87.24 expands to 87.2.
                    result = CumulativeLayoutShiftScore.HasValue ? CumulativeLayoutShiftScore.Value.ToString("f1") : string.Empty;
                    break;
                case "jsfailurestop":
                    // Joins the top SerializedScriptErrorMaxCount errors with "; ", using each
                    // metric's ToString. With no errors the result is empty.
                    result = HasScriptErrors ? string.Join("; ", _scriptErrors.GetTopDictionaryScriptErrors(SerializedScriptErrorMaxCount).Values) : string.Empty;
                    break;
                case "scorecorewebvitalsexperiencescore":
                    result = CoreWebVitalsExperienceScore.HasValue ? CoreWebVitalsExperienceScore.Value.ToString("f1") : string.Empty;
                    break;
                case "scorefirstcontentfulpaintscore":
                    result = FirstContentfulPaintScore.HasValue ? FirstContentfulPaintScore.Value.ToString("f1") : string.Empty;
                    break;
                case "scorelargestcontentfulpaintscore":
                    result = LargestContentfulPaintScore.HasValue ? LargestContentfulPaintScore.Value.ToString("f1") : string.Empty;
                    break;
                case "scorelegacyexperiencescore":
                    result = LegacyExperienceScore.HasValue ? LegacyExperienceScore.Value.ToString("f1") : string.Empty;
                    break;
                case "scorespeedindex":
                    result = _speedIndex.HasValue ? _speedIndex.Value.ToString() : string.Empty;
                    break;
                case "timingabovethefold":
                    result = _aboveTheFoldTimeMSec.HasValue ? _aboveTheFoldTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingdocumentcomplete":
                    // Document complete must be above 0 here, while the DOM, render-start and
                    // title macros compare against KnownMSecZero.
                    result = 0 < _documentCompleteTimeMSec.GetValueOrDefault() ? _documentCompleteTimeMSec.ToString() : string.Empty;
                    break;
                case "timingdomcontentloadedevent":
                    result = _domContentLoadedEventTimeMSec.HasValue ? _domContentLoadedEventTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingdominteractive":
                    result = _domInteractiveTimeMSec.HasValue ? _domInteractiveTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingdomload":
                    // A null time fails the lifted comparison, so .Value is reached only when a
                    // value exists.
                    result = KnownMSecZero < _domTimeMSec ? _domTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingfirstcontentfulpaint":
                case "timingfirstcontentfulpainttime":
                    result = _firstContentfulPaintTimeMSec.HasValue ? _firstContentfulPaintTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingfirstpaint":
                case "timingfirstpainttime":
                    result = _firstPaintTimeMSec.HasValue ? _firstPaintTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timinglargestcontentfulpaint":
                case "timinglargestcontentfulpainttime":
                    result = _largestContentfulPaintTimeMSec.HasValue ? _largestContentfulPaintTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingloadevent":
                    result = _loadEventTimeMSec.HasValue ? _loadEventTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingrenderstart":
                    // GetValueOrDefault turns null into 0 before both the comparison and the
                    // formatting.
                    result = KnownMSecZero < _startRenderingTimeMSec.GetValueOrDefault() ? _startRenderingTimeMSec.GetValueOrDefault().ToString() : string.Empty;
                    break;
                case "timingtimetointeractive":
                    result = _timeToInteractiveMSec.HasValue ? _timeToInteractiveMSec.Value.ToString() : string.Empty;
                    break;
                case "timingtimetotitle":
                    result = KnownMSecZero < _titleTimeMSec.GetValueOrDefault() ? _titleTimeMSec.GetValueOrDefault().ToString() : string.Empty;
                    break;
                case "timingvisuallycomplete":
                case "timingvisuallycompletetime":
                    result = _visuallyCompleteTimeMSec.HasValue ? _visuallyCompleteTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "totalblockingtime":
                    result = TotalBlockingTime.HasValue ? TotalBlockingTime.Value.ToString() : string.Empty;
                    break;
                case "totalblockingtimescore":
                    result = TotalBlockingTimeScore.HasValue ? TotalBlockingTimeScore.Value.ToString("f1") : string.Empty;
                    break;
                default:
                    // The result from the base call is kept, and its null or non-null value
                    // becomes this method's return value.
                    base.HandleMacros(keyword, parameters, out result);
                    break;
            }

            return result != null;
        }

        /// <summary>
        /// Gives the base class a browser-typed object for the next step, so chained steps carry
        /// browser fields as well.
        /// </summary>
        protected override SyntheticNodeEmulatedRawData CreateNextStepRawData()
        {
            return new SyntheticNodeBrowserRawData();
        }

        /// <summary>
        /// Reads the next step as this same type with BinaryFileUtility.ReadObject and stores it in
        /// the base's _nextStepRawData. The local variable starts as null for ReadObject to fill.
        /// </summary>
        protected override void ReadNextStepRawData(BinaryReader reader)
        {
            SyntheticNodeBrowserRawData rawData = null;
            BinaryFileUtility.ReadObject(reader, ref rawData, false);
            _nextStepRawData = rawData;
        }

        /// <summary>
        /// Emits 26 header cells. GetMonitorContentAdditional must emit its cells in exactly this
        /// order for columns to line up, and the base headers follow after them.
        /// </summary>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            HtmlWriter result = new HtmlWriter();
            result.Th("Above-The-Fold-Time");
            result.Th("Average-Frames-Per-Second");
            result.Th("Count<br/>Script-Errors");
            result.Th("Count<br/>Film-Strip<br/>Images");
            result.Th("Count<br/>Screen<br/>Captures");
            result.Th("Core-Web-Vitals<br/>Experience<br/>Score");
            result.Th("Cumulative<br/>Layout-Shift");
            // ReSharper disable StringLiteralTypo
            result.Th("Cumulative<br/>Layout-Shift<br/>Score");
            result.Th("Document-Complete-Time");
            result.Th("DOM-Content-Loaded-Event-Time");
            result.Th("DOM-Interactive-Time");
            result.Th("DOM-Time");
            result.Th("First<br/>Contentful-Paint-Time");
            result.Th("First<br/>Contentful-Paint<br/>Score");
            result.Th("First-Paint-Time");
            result.Th("Largest<br/>Contentful-Paint-Time");
            result.Th("Largest<br/>Contentful-Paint<br/>Score");
            result.Th("Legacy<br/>Experience<br/>Score");
            result.Th("Load-Event-Time");
            result.Th("Speed-Index");
            result.Th("Start-Rendering-Time");
            result.Th("Time-To-Interactive");
            result.Th("Title-Time");
            result.Th("Total-Blocking-Time");
            result.Th("Total-Blocking-Time<br/>Score");
            result.Th("Visually-Complete-Time");
            // ReSharper restore StringLiteralTypo
            result.Append(base.GetMonitorHeaderAdditional(format));
            return result.ToString();
        }

        /// <summary>
        /// Emits one cell per header column, in the same order, with "&amp;nbsp;" for missing
        /// values so the table keeps its shape. Most times use n0 and most scores f1 under the
        /// invariant culture, so 12345 prints as 12,345 and 87.24 as 87.2. The base cells follow.
        /// </summary>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter result = new HtmlWriter();
            // ReSharper disable PossibleInvalidOperationException
            result.Td(_aboveTheFoldTimeMSec.HasValue ? _aboveTheFoldTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            // Frames per second is printed with three decimals; the raw cumulative layout shift
            // cell uses the same precision.
            result.Td(_averageFramesPerSecond.HasValue ? _averageFramesPerSecond.Value.ToString("f3", CultureInfo.InvariantCulture) : "&nbsp;");
            // Count cells always hold a number, 0 included, because the count fields are not
            // nullable.
            result.Td(_countScriptErrors);
            result.Td(_countFilmStripImages);
            result.Td(_countScreenCaptures);
            result.Td(CoreWebVitalsExperienceScore.HasValue ? CoreWebVitalsExperienceScore.Value.ToString("f1", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(_cumulativeLayoutShift.HasValue ? $"{_cumulativeLayoutShift.Value:f3}" : "&nbsp;");
            result.Td(CumulativeLayoutShiftScore.HasValue ? CumulativeLayoutShiftScore.Value.ToString("f1", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(_documentCompleteTimeMSec.HasValue ? _documentCompleteTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(_domContentLoadedEventTimeMSec.HasValue ? _domContentLoadedEventTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(_domInteractiveTimeMSec.HasValue ? _domInteractiveTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(_domTimeMSec.HasValue ? _domTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(_firstContentfulPaintTimeMSec.HasValue ? _firstContentfulPaintTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(FirstContentfulPaintScore.HasValue ? FirstContentfulPaintScore.Value.ToString("f1", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(_firstPaintTimeMSec.HasValue ? _firstPaintTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(_largestContentfulPaintTimeMSec.HasValue ? $"{_largestContentfulPaintTimeMSec.Value:n0}" : "&nbsp;");
            result.Td(LargestContentfulPaintScore.HasValue ? LargestContentfulPaintScore.Value.ToString("f1", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(LegacyExperienceScore.HasValue ? LegacyExperienceScore.Value.ToString("f1", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(_loadEventTimeMSec.HasValue ? _loadEventTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(_speedIndex.HasValue ? _speedIndex.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(_startRenderingTimeMSec.HasValue ? _startRenderingTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(_timeToInteractiveMSec.HasValue ? _timeToInteractiveMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(_titleTimeMSec.HasValue ? _titleTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(TotalBlockingTime.HasValue ? TotalBlockingTime.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(TotalBlockingTimeScore.HasValue ? TotalBlockingTimeScore.Value.ToString("f1", CultureInfo.InvariantCulture) : "&nbsp;");
            result.Td(_visuallyCompleteTimeMSec.HasValue ? _visuallyCompleteTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            // ReSharper restore PossibleInvalidOperationException
            result.Append(base.GetMonitorContentAdditional(format));
            return result.ToString();
        }
    }
}
