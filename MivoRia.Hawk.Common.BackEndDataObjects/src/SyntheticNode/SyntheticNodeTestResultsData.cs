/*
 * Holds one browser test step's results on top of what the base result class holds: page timings,
 * web-vital scores, script errors, film-strip images, a final image and Sonic data. Steps form a
 * chain through NextStep. Each *Transaction property folds one metric over this step and the later
 * steps, mostly by summing values from logable steps, while layout shift and speed index are
 * averaged. Write and Read stream this level's fields after the base fields in one fixed order
 * gated by a version byte, and Randomize fills test data under the same gates, so the three must
 * change together. The copy constructor, Clone and Equals cover the persisted fields, and the
 * alert, monitor and step-details methods read those same fields.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Har;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Both serialization attributes apply. For data-contract serialization only members marked
    /// DataMember take part, so the version, the Chrome message lists, the blocked and stop times,
    /// the screenshot log and every Transaction property are left out of it. The binary Write and
    /// Read path has its own field list and its own version byte.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SyntheticNodeTestResultsData : SyntheticNodeEmulatedTestResultsData, IDomTestResultsWaterfallData, IEquatable<SyntheticNodeTestResultsData>, IScreenShotResultsData
    {
        public const string ClassName = "SyntheticNodeTestResultsData";

        /// <summary>
        /// This is the highest version this code writes and reads. Write, Read and Randomize gate
        /// fields on thresholds from above 1 up to above 16. Raising this value therefore means
        /// adding one new innermost gate in all three methods, and then a matching random parameter
        /// and a field in the copy constructor, Clear and Equals.
        /// </summary>
        public const byte CurrentVersionValueSNB = 17;

        /// <summary>
        /// Each key is the class name, a dot and the field it drives. The keys name entries in the
        /// parameters dictionary that Randomize passes to RandomizeUtility, and
        /// GetVersionParameters uses the version key. Renaming a key breaks any caller that stores
        /// values under the old name.
        /// </summary>
        public const string RandomizeVersionSNBKey = "SyntheticNodeTestResultsData.Version";
        public const string RandomizeAboveTheFoldTimeKey = "SyntheticNodeTestResultsData.AboveTheFoldTimeMSec";
        public const string RandomizeAverageFramesPerSecondKey = "SyntheticNodeTestResultsData.AverageFramesPerSecond";
        public const string RandomizeCountFilmStripImagesKey = "SyntheticNodeTestResultsData.CountFilmStripImages";
        public const string RandomizeCumulativeLayoutShiftKey = "SyntheticNodeTestResultsData.CumulativeLayoutShift";
        public const string RandomizeCumulativeLayoutShiftScoreKey = "SyntheticNodeTestResultsData.CumulativeLayoutShiftScore";
        public const string RandomizeCoreWebVitalsExperienceScoreKey = "SyntheticNodeTestResultsData.CoreWebVitalsExperienceScore";
        public const string RandomizeDocumentCompleteTimeMSecKey = "SyntheticNodeTestResultsData.DocumentCompleteTimeMSec";
        public const string RandomizeDomContentLoadedEventTimeMSecKey = "SyntheticNodeTestResultsData.DomContentLoadedEventTimeMSec";
        public const string RandomizeDomInteractiveTimeMSecKey = "SyntheticNodeTestResultsData.DomInteractiveTimeMSec";
        public const string RandomizeDomTimeMSecKey = "SyntheticNodeTestResultsData.DomTimeMSec";
        public const string RandomizeFirstContentfulPaintScoreKey = "SyntheticNodeTestResultsData.FirstContentfulPaintScore";
        public const string RandomizeFirstContentfulPaintTimeMSecKey = "SyntheticNodeTestResultsData.FirstContentfulPaintTimeMSec";
        public const string RandomizeFirstPaintTimeMSecKey = "SyntheticNodeTestResultsData.FirstPaintTimeMSec";
        public const string RandomizeHasFinalImageKey = "SyntheticNodeTestResultsData.HasFinalImage";
        public const string RandomizeHasScriptErrorsKey = "SyntheticNodeTestResultsData.HasScriptErrors";
        public const string RandomizeHasSonicDataKey = "SyntheticNodeTestResultsData.HasSonicData";
        public const string RandomizeHasTotalBlockingTimeKey = "SyntheticNodeTestResultsData.HasTotalBlockingTime";
        public const string RandomizeHasWebVitalMetricsKey = "SyntheticNodeTestResultsData.HasWebVitalMetrics";
        public const string RandomizeLargestContentfulPaintScoreKey = "SyntheticNodeTestResultsData.LargestContentfulPaintScore";
        public const string RandomizeLargestContentfulPaintTimeMSecKey = "SyntheticNodeTestResultsData.LargestContentfulPaintTimeMSec";
        public const string RandomizeLegacyExperienceScoreKey = "SyntheticNodeTestResultsData.LegacyExperienceScore";
        public const string RandomizeLoadEventTimeMSecKey = "SyntheticNodeTestResultsData.LoadEventTimeMSec";
        public const string RandomizeSpeedIndexKey = "SyntheticNodeTestResultsData.SpeedIndex";
        public const string RandomizeStartRenderingTimeMSecKey = "SyntheticNodeTestResultsData.StartRenderingTimeMSec";
        public const string RandomizeTimeToInteractiveMSecKey = "SyntheticNodeTestResultsData.TimeToInteractiveMSec";
        public const string RandomizeTitleTimeMSecKey = "SyntheticNodeTestResultsData.TitleTimeMSec";
        public const string RandomizeTotalBlockingTimeMSecKey = "SyntheticNodeTestResultsData.TotalBlockingTimeMSec";
        public const string RandomizeTotalBlockingTimeScoreKey = "SyntheticNodeTestResultsData.TotalBlockingTimeScore";
        public const string RandomizeVisuallyCompleteTimeMSecKey = "SyntheticNodeTestResultsData.VisuallyCompleteTimeMSec";

        /// <summary>
        /// Holds the current version as its value. RandomByte draws the version for Randomize from
        /// it, and GetVersionParameters passes the same key when a caller asks for parameters of a
        /// given version.
        /// </summary>
        static readonly RandomizeParameter RandomizeVersionSNB = new RandomizeParameter(RandomizeVersionSNBKey, CurrentVersionValueSNB);

        /// <summary>
        /// These are the default draws that Randomize pairs with the caller's parameters dictionary
        /// through RandomizeUtility. Each one is bound to one of the keys above and is used only
        /// under the version gate of the field it fills.
        /// </summary>
        static readonly RandomizeParameter RandomizeAboveTheFoldTime = new RandomizeParameter(RandomizeAboveTheFoldTimeKey, 100, 5000);
        static readonly RandomizeParameter RandomizeAverageFramesPerSecond = new RandomizeParameter(RandomizeAverageFramesPerSecondKey, 10, 120);
        /// <summary>
        /// RandomByte reads this parameter for the number of film-strip images, and RandomizeList
        /// in Randomize then builds that many images for a logable step.
        /// </summary>
        static readonly RandomizeParameter RandomizeCountFilmStripImages = new RandomizeParameter(RandomizeCountFilmStripImagesKey, 0, 0, 0, 0, 0, 1, 2, 3, 4, 5);
        static readonly RandomizeParameter RandomizeCumulativeLayoutShift = new RandomizeParameter(RandomizeCumulativeLayoutShiftKey, 0, 1);
        static readonly RandomizeParameter RandomizeCumulativeLayoutShiftScore = new RandomizeParameter(RandomizeCumulativeLayoutShiftScoreKey, 0, 100);
        static readonly RandomizeParameter RandomizeCoreWebVitalsExperienceScore = new RandomizeParameter(RandomizeCoreWebVitalsExperienceScoreKey, 0, 100);
        static readonly RandomizeParameter RandomizeDocumentCompleteTimeMSec = new RandomizeParameter(RandomizeDocumentCompleteTimeMSecKey, 100, 5000);

        static readonly RandomizeParameter RandomizeDomContentLoadedEventTimeMSec = new RandomizeParameter(RandomizeDomContentLoadedEventTimeMSecKey, 100, 2000);
        static readonly RandomizeParameter RandomizeDomInteractiveTimeMSec = new RandomizeParameter(RandomizeDomInteractiveTimeMSecKey, 100, 2000);
        static readonly RandomizeParameter RandomizeDomTimeMSec = new RandomizeParameter(RandomizeDomTimeMSecKey, 100, 2000);
        static readonly RandomizeParameter RandomizeFirstContentfulPaintTimeMSec = new RandomizeParameter(RandomizeFirstContentfulPaintTimeMSecKey, 1, 10000);
        static readonly RandomizeParameter RandomizeFirstPaintTimeMsec = new RandomizeParameter(RandomizeFirstPaintTimeMSecKey, 1, 10000);
        static readonly RandomizeParameter RandomizeFirstContentfulPaintScore = new RandomizeParameter(RandomizeFirstContentfulPaintScoreKey, 0, 100);
        /// <summary>
        /// Each flag key is the score key with ".Has" added. One parameters dictionary can
        /// therefore hold both whether a score appears and what value it takes, without the two
        /// entries clashing.
        /// </summary>
        static readonly RandomizeParameter RandomizeHasCumulativeLayoutShiftScore = new BooleanRandomizeParameter(RandomizeCumulativeLayoutShiftScoreKey + ".Has", 75);
        static readonly RandomizeParameter RandomizeHasCoreWebVitalsExperienceScore = new BooleanRandomizeParameter(RandomizeCoreWebVitalsExperienceScoreKey + ".Has", 50);
        static readonly RandomizeParameter RandomizeHasFirstContentfulPaintScore = new BooleanRandomizeParameter(RandomizeFirstContentfulPaintScoreKey + ".Has", 75);
        static readonly RandomizeParameter RandomizeHasLargestContentfulPaintScore = new BooleanRandomizeParameter(RandomizeLargestContentfulPaintScoreKey + ".Has", 75);
        static readonly RandomizeParameter RandomizeHasLegacyExperienceScore = new BooleanRandomizeParameter(RandomizeLegacyExperienceScoreKey + ".Has", 75);
        static readonly RandomizeParameter RandomizeHasTotalBlockingTimeScore = new BooleanRandomizeParameter(RandomizeTotalBlockingTimeScoreKey + ".Has", 75);
        /// <summary>
        /// These two are plain parameters, not BooleanRandomizeParameter like the flags around
        /// them, yet Randomize reads both through RandomBoolean.
        /// </summary>
        static readonly RandomizeParameter RandomizeHasFinalImage = new RandomizeParameter(RandomizeHasFinalImageKey, 0, 0, 0, 0, 1);
        static readonly RandomizeParameter RandomizeHasScriptErrors = new RandomizeParameter(RandomizeHasScriptErrorsKey, 0, 0, 0, 0, 1);
        /// <summary>
        /// This gates Sonic data in Randomize together with hasLoaded, so a step that did not load
        /// never gets random Sonic data.
        /// </summary>
        static readonly RandomizeParameter RandomizeHasSonicData = new BooleanRandomizeParameter(RandomizeHasSonicDataKey, 10);
        static readonly RandomizeParameter RandomizeHasTotalBlockingTime = new BooleanRandomizeParameter(RandomizeHasTotalBlockingTimeKey, 50);
        static readonly RandomizeParameter RandomizeHasWebVitalMetrics = new BooleanRandomizeParameter(RandomizeHasWebVitalMetricsKey, 25);
        static readonly RandomizeParameter RandomizeLargestContentfulPaintTimeMSec = new RandomizeParameter(RandomizeLargestContentfulPaintTimeMSecKey, 0, 2000);
        static readonly RandomizeParameter RandomizeLargestContentfulPaintScore = new RandomizeParameter(RandomizeLargestContentfulPaintScoreKey, 0, 100);
        static readonly RandomizeParameter RandomizeLegacyExperienceScore = new RandomizeParameter(RandomizeLegacyExperienceScoreKey, 0, 100);
        static readonly RandomizeParameter RandomizeLoadEventTimeMSec = new RandomizeParameter(RandomizeLoadEventTimeMSecKey, 100, 2000);
        static readonly RandomizeParameter RandomizeSpeedIndex = new RandomizeParameter(RandomizeSpeedIndexKey, 1000, 10000);
        static readonly RandomizeParameter RandomizeStartRenderingTimeMSec = new RandomizeParameter(RandomizeStartRenderingTimeMSecKey, 250, 7500);
        static readonly RandomizeParameter RandomizeTimeToInteractiveMSec = new RandomizeParameter(RandomizeTimeToInteractiveMSecKey, 1, 10000);
        static readonly RandomizeParameter RandomizeTitleTimeMSec = new RandomizeParameter(RandomizeTitleTimeMSecKey, 100, 500);
        static readonly RandomizeParameter RandomizeTotalBlockingTimeMSec = new RandomizeParameter(RandomizeTotalBlockingTimeMSecKey, 100, 500);
        static readonly RandomizeParameter RandomizeTotalBlockingTimeScore = new RandomizeParameter(RandomizeTotalBlockingTimeScoreKey, 0, 100);
        static readonly RandomizeParameter RandomizeVisuallyCompleteTimeMSec = new RandomizeParameter(RandomizeVisuallyCompleteTimeMSecKey, 1, 10000);

        /// <summary>
        /// The field starts at the current version, so a new object writes the newest layout. Only
        /// Read, Randomize through the private setter, the unit-test property and the copy
        /// constructor change it afterwards.
        /// </summary>
        byte _versionSNB = CurrentVersionValueSNB;
        /// <summary>
        /// The nullable timings stay null when no value was captured. The transaction sums, the
        /// step-details line and the monitor table all treat null as missing and skip it, rather
        /// than showing zero.
        /// </summary>
        int? _aboveTheFoldTimeMSec;
        float? _averageFramesPerSecond;
        float? _cumulativeLayoutShift;
        /// <summary>
        /// The four plain timings (document complete, DOM, start rendering and title) default to
        /// zero. Clear resets them to zero, and their transaction sums never return null.
        /// </summary>
        int _documentCompleteTimeMSec;
        int? _domContentLoadedEventTimeMSec;
        int? _domInteractiveTimeMSec;
        int _domTimeMSec;
        int? _firstContentfulPaintTimeMSec;
        int? _firstPaintTimeMSec;
        int? _largestContentfulPaintTimeMSec;
        int? _loadEventTimeMSec;
        int _startRenderingTimeMSec;
        int? _timeToInteractiveMSec;
        int _titleTimeMSec;
        int? _visuallyCompleteTimeMSec;
        /// <summary>
        /// These three lists have no DataMember and no binary slot, and the copy constructor does
        /// not copy them. A clone or a freshly read object therefore starts with them null whatever
        /// the source held.
        /// </summary>
        List<string> _listChromeExceptions;
        List<string> _listChromeWarnings;
        List<string> _listChromeErrors;
        /// <summary>
        /// Images are kept in the order they were added. AddFilmStripImage allows up to 300, while
        /// CountFilmStripImages reports at most 255. UpdateFilmStripDownloadedBytes expects them to
        /// be in time order.
        /// </summary>
        List<SyntheticNodeSnapshotImageData> _listFilmStripImages;
        SonicData _sonicData;
        /// <summary>
        /// This stays null until the first script error is added or a dictionary is assigned. Every
        /// count and Has property reads a null dictionary as zero errors.
        /// </summary>
        SyntheticNodeScriptErrorDictionary _scriptErrorDictionary;
        SyntheticNodeSnapshotImageData _finalImage;
        /// <summary>
        /// The speed index is a ushort, so values range from 0 to 65535. SpeedIndexTransaction sums
        /// these values in a uint before averaging them.
        /// </summary>
        ushort? _speedIndex;
        /// <summary>
        /// Blocked time is only stored and read back. Stop time reaches output only as the stop-sec
        /// part of GetStepDetailsInfo, and only when it is above zero.
        /// </summary>
        int _pageBlockedTimeMSec;
        int _stopTimeMSec;
        ScreenShotHarLog _screenShotHarLog;

        #region Constructor

        /// <summary>
        /// All metrics start at their defaults: nullables are null, plain ints are zero, the lists
        /// are null and the version is current.
        /// </summary>
        public SyntheticNodeTestResultsData()
            : base()
        {
        }

        /// <summary>
        /// The flag is only forwarded to the base constructor; no field of this level depends on
        /// it.
        /// </summary>
        public SyntheticNodeTestResultsData(bool applySyntheticNodeMachineName)
            : base(applySyntheticNodeMachineName)
        {
        }

        /// <summary>
        /// Builds a copy of one step. Value fields are assigned directly, and the images and Sonic
        /// data become new objects. A null copyFrom fails when its first field here is read.
        /// </summary>
        public SyntheticNodeTestResultsData(SyntheticNodeTestResultsData copyFrom)
            : base(copyFrom)
        {
            // The version is copied as is, so a clone writes the same binary layout as its source,
            // even an older one read from a stream.
            _versionSNB = copyFrom._versionSNB;

            _aboveTheFoldTimeMSec = copyFrom._aboveTheFoldTimeMSec;
            _averageFramesPerSecond = copyFrom._averageFramesPerSecond;
            _cumulativeLayoutShift = copyFrom._cumulativeLayoutShift;
            // The score auto-properties have no named fields, so they are copied through their
            // properties; float? values copy by value.
            CumulativeLayoutShiftScore = copyFrom.CumulativeLayoutShiftScore;
            CoreWebVitalsExperienceScore = copyFrom.CoreWebVitalsExperienceScore;
            _documentCompleteTimeMSec = copyFrom._documentCompleteTimeMSec;
            _domContentLoadedEventTimeMSec = copyFrom._domContentLoadedEventTimeMSec;
            _domInteractiveTimeMSec = copyFrom._domInteractiveTimeMSec;
            _domTimeMSec = copyFrom._domTimeMSec;
            _firstContentfulPaintTimeMSec = copyFrom._firstContentfulPaintTimeMSec;
            FirstContentfulPaintScore = copyFrom.FirstContentfulPaintScore;
            _firstPaintTimeMSec = copyFrom._firstPaintTimeMSec;
            _largestContentfulPaintTimeMSec = copyFrom._largestContentfulPaintTimeMSec;
            LargestContentfulPaintScore = copyFrom.LargestContentfulPaintScore;
            LegacyExperienceScore = copyFrom.LegacyExperienceScore;
            _loadEventTimeMSec = copyFrom._loadEventTimeMSec;
            // Sonic data, script errors and images are cloned, so the copy shares no mutable
            // object with the source; the chain of later steps is handled by the base constructor.
            _sonicData = (SonicData)(copyFrom._sonicData?.Clone());
            _speedIndex = copyFrom._speedIndex;
            _startRenderingTimeMSec = copyFrom._startRenderingTimeMSec;
            _timeToInteractiveMSec = copyFrom._timeToInteractiveMSec;
            _titleTimeMSec = copyFrom._titleTimeMSec;
            TotalBlockingTimeMSec = copyFrom.TotalBlockingTimeMSec;
            TotalBlockingTimeScore = copyFrom.TotalBlockingTimeScore;
            _visuallyCompleteTimeMSec = copyFrom._visuallyCompleteTimeMSec;

            // The dictionary is cloned only when it has errors; an empty one on the source leaves
            // the copy with none, so the copy may differ from the source on that point.
            if (0 < copyFrom.CountScriptErrors)
            {
                // The cast relies on the dictionary's Clone returning the same type. A count above
                // zero also means the source dictionary exists, because CountScriptErrors reads a
                // null dictionary as zero.
                _scriptErrorDictionary = (SyntheticNodeScriptErrorDictionary)copyFrom._scriptErrorDictionary.Clone();
            }

            // The full list count is used here, as AddFilmStripImage allows up to 300 images,
            // more than a byte holds.
            int copyCountFilmStripImages = copyFrom._listFilmStripImages != null ? copyFrom._listFilmStripImages.Count : 0;

            if (0 < copyCountFilmStripImages)
            {
                // The list is sized to the source count up front, so it does not have to grow
                // while the copy loop runs.
                _listFilmStripImages = new List<SyntheticNodeSnapshotImageData>(copyCountFilmStripImages);

                for (int index = 0; index < copyCountFilmStripImages; ++index)
                {
                    // Each image is a new object built from the source image, so the two lists
                    // never hold the same image objects.
                    _listFilmStripImages.Add(new SyntheticNodeSnapshotImageData(copyFrom._listFilmStripImages[index]));
                }
            }

            // A null final image stays null on the copy, which keeps HasSnapshot and HasFinalImage
            // the same on both objects.
            if (copyFrom._finalImage != null)
            {
                _finalImage = new SyntheticNodeSnapshotImageData(copyFrom._finalImage);
            }
        }

        #endregion

        #region DataMembers

        /// <summary>
        /// Steps are chained as a singly linked list, and every later step must be of this type so
        /// the transaction properties can cast it; any other type throws here.
        /// </summary>
        public override SyntheticNodeEmulatedTestResultsData NextStep
        {
            get => base.NextStep;
            set
            {
                // Null ends the chain and is always accepted. A check against this exact class is
                // what lets the Transaction properties below cast the next step safely.
                if (value != null && !(value is SyntheticNodeTestResultsData))
                {
                    throw new InvalidOperationException("The 'NextStep' must be either null or a 'SyntheticNodeTestResultsData' object.");
                }
                else
                {
                    base.NextStep = value;
                }
            }
        }

        /// <summary>
        /// Callers can only read this property. In this class only Randomize goes through the
        /// private setter, so a random version above the current one is rejected there.
        /// </summary>
        public byte VersionSNB
        {
            get => _versionSNB;
            // Setting through here checks the value against the current version, so a value above
            // what this code can read is caught; the unit-test property below skips that check.
            private set => _versionSNB = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSNB);
        }

        /// <summary>
        /// This reads and writes the same field as VersionSNB. A test can thus force Write, Read
        /// and Randomize down the branch of any stored version.
        /// </summary>
        public byte VersionSNBForUnitTest
        {
            get => _versionSNB;
            set => _versionSNB = value;
        }

        [DataMember]
        public int? AboveTheFoldTimeMSec
        {
            get => _aboveTheFoldTimeMSec;
            set => _aboveTheFoldTimeMSec = value;
        }

        /// <summary>
        /// Sums this step and all later steps, skipping steps that are not logable. The result is
        /// null only when no step in the chain has a value; for example 300, null and 200 give 500.
        /// The same pattern holds for the other nullable transaction sums below.
        /// </summary>
        public int? AboveTheFoldTimeMSecTransaction
        {
            get
            {
                // A step that is not logable starts at null, so it adds nothing. For example, a
                // non-logable 300 followed by a logable 200 gives 200, and a logable 300 followed
                // by a logable 200 gives 500.
                int? result = IsLogable ? _aboveTheFoldTimeMSec : null;

                if (_nextStep != null)
                {
                    // A next step of another type is skipped, and so is everything after it,
                    // because the recursion only continues through steps of this class.
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        // Each later step recurses in turn, so the call depth grows with the
                        // number of chained steps.
                        int? nextResult = nextSNStep.AboveTheFoldTimeMSecTransaction;

                        if (nextResult.HasValue)
                        {
                            // A null current value counts as zero once a later step has a value,
                            // so the sum starts from that later value.
                            result = result.GetValueOrDefault() + nextResult.Value;
                        }
                    }
                }

                return result;
            }
        }

        [DataMember]
        public float? AverageFramesPerSecond
        {
            get => _averageFramesPerSecond;
            set => _averageFramesPerSecond = value;
        }

        /// <summary>
        /// This adds the rates of every step rather than averaging them; for example steps of 30
        /// and 60 fps give 90.
        /// </summary>
        public float? AverageFramesPerSecondTransaction
        {
            get
            {
                // The same null-start rule as the other nullable sums applies. A non-logable
                // step's frame rate is left out, and the result stays null only if no logable step
                // has a rate.
                float? result = IsLogable ? _averageFramesPerSecond : null;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        float? nextResult = nextSNStep.AverageFramesPerSecondTransaction;

                        if (nextResult.HasValue)
                        {
                            result = result.GetValueOrDefault() + nextResult.Value;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// The count is capped at 255 so the byte cast cannot wrap. For example, 300 images report
        /// 255, while the real list length is still 300.
        /// </summary>
        public byte CountFilmStripImages => (byte)Math.Min(_listFilmStripImages != null ? _listFilmStripImages.Count : 0, byte.MaxValue);

        public byte CountFilmStripImagesTransaction
        {
            get
            {
                // This starts from this step's count whether or not the step is logable, unlike
                // the timing sums, which skip steps that are not logable.
                byte result = CountFilmStripImages;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        // Capped at 255 so the byte does not wrap; for example 200 and 100 images
                        // give 255.
                        result = (byte)Math.Min(result + nextSNStep.CountFilmStripImagesTransaction, byte.MaxValue);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// This count is for this step only; there is no transaction form. A null dictionary reads
        /// as zero, so it is safe before any error is added.
        /// </summary>
        public byte CountUniqueScriptErrors => _scriptErrorDictionary == null ? (byte)0 : _scriptErrorDictionary.CountUniqueScriptErrors;

        [DataMember]
        public float? CumulativeLayoutShift
        {
            get => _cumulativeLayoutShift;
            set => _cumulativeLayoutShift = value;
        }

        /// <summary>
        /// Averages, over logable steps with a value, rather than summing, rounded to three
        /// decimals; for example 0.1 and 0.25 give 0.175. Null when no step has a value.
        /// </summary>
        public float? CumulativeLayoutShiftTransaction
        {
            get
            {
                float? result = null;
                float? loopValue;
                // The float sum and count cover only steps that had a value. A logable step with
                // null does not pull the average down, and a non-logable step is ignored.
                float averageFloat = 0;
                int averageFloatCount = 0;

                SyntheticNodeTestResultsData loopStep = this;

                while (loopStep != null)
                {
                    if (loopStep.IsLogable)
                    {
                        loopValue = loopStep._cumulativeLayoutShift;

                        if (loopValue.HasValue)
                        {
                            ++averageFloatCount;
                            averageFloat += loopValue.Value;
                        }
                    }

                    // A next step of another type ends the walk, so only the leading run of this
                    // type counts.
                    loopStep = loopStep._nextStep as SyntheticNodeTestResultsData;
                }

                if (0 < averageFloatCount)
                {
                    // Math.Min against float.MaxValue only bounds the cast back to float. The
                    // division and the rounding to three places happen in double, so 0.35 over 2
                    // gives 0.175.
                    result = (float)Math.Min(float.MaxValue, Math.Round((double)(averageFloat / averageFloatCount), 3));
                }

                return result;
            }
        }

        /// <summary>
        /// None of the five score properties has a transaction form, so each step keeps its own
        /// score and nothing sums or averages scores across the chain.
        /// </summary>
        [DataMember]
        public float? CumulativeLayoutShiftScore { get; set; }

        [DataMember]
        public float? CoreWebVitalsExperienceScore { get; set; }

        [DataMember]
        public int DocumentCompleteTimeMSec
        {
            get => _documentCompleteTimeMSec;
            set => _documentCompleteTimeMSec = value;
        }

        /// <summary>
        /// Non-nullable sum: steps that are not logable add zero, and the total is never null. An
        /// int overflow is not guarded against.
        /// </summary>
        public int DocumentCompleteTimeMSecTransaction
        {
            get
            {
                // This works like the other non-nullable sums. For example, a logable 1000, a
                // non-logable 800 and a logable 500 give 1500.
                int result = IsLogable ? _documentCompleteTimeMSec : 0;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        result += nextSNStep.DocumentCompleteTimeMSecTransaction;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Null as soon as any logable step in the chain has not loaded; a step that is not logable
        /// adds zero and does not void the sum. For example 1000 loaded, then a logable step not
        /// loaded, gives null rather than 1000.
        /// </summary>
        public int? DocumentCompleteTimeMSecTransactionWithLoadChecks
        {
            get
            {
                // The value starts at zero rather than null, so a non-logable step passes zero on
                // and does not void the chain. For example, a loaded 1000, a non-logable step and
                // a loaded 500 give 1500.
                int? result = 0;

                if (IsLogable)
                {
                    if (HasLoaded)
                    {
                        result = _documentCompleteTimeMSec;
                    }
                    else
                    {
                        return null;
                    }
                }

                // Once this step already returned null above, the rest of the chain is not
                // visited.
                if ((_nextStep != null) && result.HasValue)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        int? nextResult = nextSNStep.DocumentCompleteTimeMSecTransactionWithLoadChecks;

                        if (nextResult.HasValue)
                        {
                            result = result.GetValueOrDefault() + nextResult.Value;
                        }
                        else
                        {
                            // A null from the rest of the chain means a logable step there had not
                            // loaded, so the whole sum is dropped rather than returned partly
                            // summed.
                            return null;
                        }
                    }
                }

                return result;
            }
        }

        [DataMember]
        public int? DomContentLoadedEventTimeMSec
        {
            get => _domContentLoadedEventTimeMSec;
            set => _domContentLoadedEventTimeMSec = value;
        }

        public int? DomContentLoadedEventTimeMSecTransaction
        {
            get
            {
                int? result = IsLogable ? _domContentLoadedEventTimeMSec : null;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        int? nextResult = nextSNStep.DomContentLoadedEventTimeMSecTransaction;

                        if (nextResult.HasValue)
                        {
                            result = result.GetValueOrDefault() + nextResult.Value;
                        }
                    }
                }

                return result;
            }
        }

        [DataMember]
        public int? DomInteractiveTimeMSec
        {
            get => _domInteractiveTimeMSec;
            set => _domInteractiveTimeMSec = value;
        }

        public int? DomInteractiveTimeMSecTransaction
        {
            get
            {
                int? result = IsLogable ? _domInteractiveTimeMSec : null;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        int? nextResult = nextSNStep.DomInteractiveTimeMSecTransaction;

                        if (nextResult.HasValue)
                        {
                            result = result.GetValueOrDefault() + nextResult.Value;
                        }
                    }
                }

                return result;
            }
        }

        [DataMember]
        public int DomTimeMSec
        {
            get => _domTimeMSec;
            set => _domTimeMSec = value;
        }

        /// <summary>
        /// This non-nullable sum follows the same rule as the document-complete sum: a step that is
        /// not logable adds zero, and a next step of another type stops the walk.
        /// </summary>
        public int DomTimeMSecTransaction
        {
            get
            {
                int result = IsLogable ? _domTimeMSec : 0;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        result += nextSNStep.DomTimeMSecTransaction;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Same rule as the document-complete check: any logable step that has not loaded voids the
        /// whole sum.
        /// </summary>
        public int? DomTimeMSecTransactionWithLoadChecks
        {
            get
            {
                int? result = 0;

                if (IsLogable)
                {
                    if (HasLoaded)
                    {
                        // The value is read through the property here, while the document-complete
                        // check reads the field directly; both return the same stored value.
                        result = DomTimeMSec;
                    }
                    else
                    {
                        return null;
                    }
                }

                if ((_nextStep != null) && result.HasValue)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        int? nextResult = nextSNStep.DomTimeMSecTransactionWithLoadChecks;

                        if (nextResult.HasValue)
                        {
                            result = result.GetValueOrDefault() + nextResult.Value;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Setting this also changes HasSnapshot, HasFinalImage and HasScreenCapture, which only
        /// test whether it is null. No version check is applied to the image here.
        /// </summary>
        [DataMember]
        public SyntheticNodeSnapshotImageData FinalImage
        {
            get => _finalImage;
            set => _finalImage = value;
        }

        [DataMember]
        public int? FirstContentfulPaintTimeMSec
        {
            get => _firstContentfulPaintTimeMSec;
            set => _firstContentfulPaintTimeMSec = value;
        }

        public int? FirstContentfulPaintTimeMSecTransaction
        {
            get
            {
                int? result = IsLogable ? _firstContentfulPaintTimeMSec : null;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        int? nextResult = nextSNStep.FirstContentfulPaintTimeMSecTransaction;

                        if (nextResult.HasValue)
                        {
                            result = result.GetValueOrDefault() + nextResult.Value;
                        }
                    }
                }

                return result;
            }
        }

        [DataMember]
        public float? FirstContentfulPaintScore { get; set; }

        [DataMember]
        public int? FirstPaintTimeMSec
        {
            get => _firstPaintTimeMSec;
            set => _firstPaintTimeMSec = value;
        }

        public int? FirstPaintTimeMSecTransaction
        {
            get
            {
                int? result = IsLogable ? _firstPaintTimeMSec : null;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        int? nextResult = nextSNStep.FirstPaintTimeMSecTransaction;

                        if (nextResult.HasValue)
                        {
                            result = result.GetValueOrDefault() + nextResult.Value;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// The capped count is used here, and it is above zero whenever the list holds at least one
        /// image.
        /// </summary>
        public override bool HasFilmStrip => (0 < CountFilmStripImages);

        public override bool HasFilmStripTransaction
        {
            get
            {
                bool result = HasFilmStrip;

                // The search stops at the first step that has a film strip; later steps are not
                // checked.
                if (!result && _nextStep != null)
                {
                    // The call goes through the base type, so the search continues into steps of
                    // other classes, unlike the metric sums, which stop at the first step of
                    // another class.
                    result = _nextStep.HasFilmStripTransaction;
                }

                return result;
            }
        }

        /// <summary>
        /// This runs the same test as HasSnapshot, which only checks whether a final image is set.
        /// </summary>
        public bool HasFinalImage => HasSnapshot;

        [DataMember]
        public int? LargestContentfulPaintTimeMSec
        {
            get => _largestContentfulPaintTimeMSec;
            set => _largestContentfulPaintTimeMSec = value;
        }

        public int? LargestContentfulPaintTimeMSecTransaction
        {
            get
            {
                int? result = IsLogable ? _largestContentfulPaintTimeMSec : null;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        int? nextResult = nextSNStep.LargestContentfulPaintTimeMSecTransaction;

                        if (nextResult.HasValue)
                        {
                            result = result.GetValueOrDefault() + nextResult.Value;
                        }
                    }
                }

                return result;
            }
        }

        [DataMember]
        public float? LargestContentfulPaintScore { get; set; }

        [DataMember]
        public float? LegacyExperienceScore { get; set; }

        /// <summary>
        /// The Chrome lists are set and read only as whole lists; this class never adds to them,
        /// and Clear leaves them as they are.
        /// </summary>
        public List<string> ListChromeErrors
        {
            get => _listChromeErrors;
            set => _listChromeErrors = value;
        }

        public List<string> ListChromeWarnings
        {
            get => _listChromeWarnings;
            set => _listChromeWarnings = value;
        }

        public List<string> ListChromeExceptions
        {
            get => _listChromeExceptions;
            set => _listChromeExceptions = value;
        }

        [DataMember]
        public int? LoadEventTimeMSec
        {
            get => _loadEventTimeMSec;
            set => _loadEventTimeMSec = value;
        }

        public int? LoadEventTimeMSecTransaction
        {
            get
            {
                int? result = IsLogable ? _loadEventTimeMSec : null;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        int? nextResult = nextSNStep.LoadEventTimeMSecTransaction;

                        if (nextResult.HasValue)
                        {
                            result = result.GetValueOrDefault() + nextResult.Value;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Assigning null here clears every script-error count. HasScriptErrors then becomes false,
        /// which in turn changes what HasErrorCheck returns.
        /// </summary>
        [DataMember]
        public SyntheticNodeScriptErrorDictionary ScriptErrorDictionary
        {
            get => _scriptErrorDictionary;
            set => _scriptErrorDictionary = value;
        }


        [DataMember]
        public ushort? SpeedIndex
        {
            get => _speedIndex;
            set => _speedIndex = value;
        }

        /// <summary>
        /// Averages the speed index over logable steps with a value and rounds to the nearest whole
        /// number; for example 1200 and 1301 give 1250.5, which rounds to 1250 by the default
        /// banker's rounding. The sum is kept as uint so several ushort values cannot overflow it.
        /// </summary>
        public ushort? SpeedIndexTransaction
        {
            get
            {
                // The result stays null unless at least one logable step has a speed index. Steps
                // with null are skipped, not counted as zero.
                ushort? result = null;
                ushort? loopValue;
                uint averageInt = 0;
                int averageIntCount = 0;

                SyntheticNodeTestResultsData loopStep = this;

                while (loopStep != null)
                {
                    if (loopStep.IsLogable)
                    {
                        loopValue = loopStep._speedIndex;

                        if (loopValue.HasValue)
                        {
                            ++averageIntCount;
                            averageInt += loopValue.Value;
                        }
                    }

                    loopStep = loopStep._nextStep as SyntheticNodeTestResultsData;
                }

                if (0 < averageIntCount)
                {
                    // The average of ushort values can never exceed ushort.MaxValue, so the cap
                    // only guards the cast.
                    result = (ushort)Math.Min(ushort.MaxValue, Math.Round((double)averageInt / averageIntCount));
                }

                return result;
            }
        }

        [DataMember]
        public int StartRenderingTimeMSec
        {
            get => _startRenderingTimeMSec;
            set => _startRenderingTimeMSec = value;
        }

        public int StartRenderingTimeMSecTransaction
        {
            get
            {
                int result = IsLogable ? _startRenderingTimeMSec : 0;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        result += nextSNStep.StartRenderingTimeMSecTransaction;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// A start-render time counts when the page loaded or at least one domain or content byte
        /// was seen; otherwise it is null, not zero.
        /// </summary>
        public int? StartRenderingTimeMSecWithLoadChecks
        {
            get
            {
                int? result = null;

                // CountDomains and the page metric come from the base class. The same three tests
                // gate the random start time in Randomize, so a random object only has one where
                // this property would return it.
                if (HasLoaded || (0 < CountDomains) || (0 < PageMetric.GetContentBytes()))
                {
                    result = _startRenderingTimeMSec;
                }

                return result;
            }
        }

        /// <summary>
        /// A step that is not logable adds zero; a logable step with no start-render time voids the
        /// whole sum.
        /// </summary>
        public int? StartRenderingTimeMSecTransactionWithLoadChecks
        {
            get
            {
                // IsLogable chooses between this step's checked value and zero. For example, a
                // logable step with no load, no domains and no bytes gives null here, and the rest
                // of the chain is not visited.
                int? result = IsLogable ? StartRenderingTimeMSecWithLoadChecks : 0;

                if ((_nextStep != null) && result.HasValue)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        int? nextResult = nextSNStep.StartRenderingTimeMSecTransactionWithLoadChecks;

                        if (nextResult.HasValue)
                        {
                            result = result.GetValueOrDefault() + nextResult.Value;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }

                return result;
            }
        }

        [DataMember]
        public int? TimeToInteractiveMSec
        {
            get => _timeToInteractiveMSec;
            set => _timeToInteractiveMSec = value;
        }

        public int? TimeToInteractiveMSecTransaction
        {
            get
            {
                int? result = IsLogable ? _timeToInteractiveMSec : null;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        int? nextResult = nextSNStep.TimeToInteractiveMSecTransaction;

                        if (nextResult.HasValue)
                        {
                            result = result.GetValueOrDefault() + nextResult.Value;
                        }
                    }
                }

                return result;
            }
        }

        [DataMember]
        public int TitleTimeMSec
        {
            get => _titleTimeMSec;
            set => _titleTimeMSec = value;
        }

        public int TitleTimeMSecTransaction
        {
            get
            {
                int result = IsLogable ? _titleTimeMSec : 0;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        result += nextSNStep.TitleTimeMSecTransaction;
                    }
                }

                return result;
            }
        }

        [DataMember]
        public int? TotalBlockingTimeMSec { get; set; }

        public int? TotalBlockingTimeMSecTransaction
        {
            get
            {
                // This reads the auto-property, since total blocking time has no named field, and
                // otherwise follows the same nullable-sum rule.
                int? result = IsLogable ? TotalBlockingTimeMSec : null;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        int? nextResult = nextSNStep.TotalBlockingTimeMSecTransaction;

                        if (nextResult.HasValue)
                        {
                            result = result.GetValueOrDefault() + nextResult.Value;
                        }
                    }
                }

                return result;
            }
        }

        [DataMember]
        public float? TotalBlockingTimeScore { get; set; }

        [DataMember]
        public int? VisuallyCompleteTimeMSec
        {
            get => _visuallyCompleteTimeMSec;
            set => _visuallyCompleteTimeMSec = value;
        }

        public int? VisuallyCompleteTimeMSecTransaction
        {
            get
            {
                int? result = IsLogable ? _visuallyCompleteTimeMSec : null;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        int? nextResult = nextSNStep.VisuallyCompleteTimeMSecTransaction;

                        if (nextResult.HasValue)
                        {
                            result = result.GetValueOrDefault() + nextResult.Value;
                        }
                    }
                }

                return result;
            }
        }

        public override byte CountScriptErrors => _scriptErrorDictionary == null ? (byte)0 : _scriptErrorDictionary.CountScriptErrors;

        public override byte CountScriptErrorsTransaction
        {
            get
            {
                // Unlike the timing sums, error counts include every step whether or not it is
                // logable. The sum is still capped below.
                byte result = CountScriptErrors;

                if (_nextStep != null)
                {
                    if (_nextStep is SyntheticNodeTestResultsData nextSNStep)
                    {
                        // The count is capped at 255 so the byte does not wrap.
                        result = (byte)Math.Min(result + nextSNStep.CountScriptErrorsTransaction, byte.MaxValue);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Either kind of image is enough: a film strip alone or a final image alone makes this
        /// true.
        /// </summary>
        public override bool HasScreenCapture => ((_finalImage != null) || (0 < CountFilmStripImages));

        public override bool HasScreenCaptureTransaction
        {
            get
            {
                bool result = HasScreenCapture;

                if (!result && (_nextStep != null))
                {
                    // Like the film-strip search, this goes through the base type, so it crosses
                    // into steps of other classes and stops at the first step that has a capture.
                    result = _nextStep.HasScreenCaptureTransaction;
                }

                return result;
            }
        }

        public override bool HasScriptErrors => (0 < CountScriptErrors);

        public override bool HasScriptErrorsTransaction
        {
            get
            {
                bool result = HasScriptErrors;

                if (!result && (_nextStep != null))
                {
                    // The search stops at the first step with script errors. A step of another
                    // class answers through its own override.
                    result = _nextStep.HasScriptErrorsTransaction;
                }

                return result;
            }
        }

        public override bool HasSnapshot => _finalImage != null;

        public override bool HasSnapshotTransaction
        {
            get
            {
                bool result = HasSnapshot;

                if (!result && (_nextStep != null))
                {
                    // This follows the same walk as the other Has transactions: it stops at the
                    // first step with a final image and crosses steps of any class.
                    result = _nextStep.HasSnapshotTransaction;
                }

                return result;
            }
        }

        /// <summary>
        /// A list set here skips AddFilmStripImage's null check and 300-image limit, so it can hold
        /// nulls or more images than that method allows.
        /// </summary>
        [DataMember]
        public List<SyntheticNodeSnapshotImageData> ListFilmStripImages
        {
            get => _listFilmStripImages;
            set => _listFilmStripImages = value;
        }

        /// <summary>
        /// Sonic data is written only from version 12. The copy constructor clones it, while Equals
        /// compares it through ObjectUtility.Equals.
        /// </summary>
        [DataMember]
        public SonicData SonicData
        {
            get => _sonicData;
            set => _sonicData = value;
        }

        public int PageBlockedTimeMSec
        {
            get => _pageBlockedTimeMSec;
            set => _pageBlockedTimeMSec = value;
        }

        /// <summary>
        /// The screenshot log is only held here: it is not written, copied, cleared or compared.
        /// </summary>
        public ScreenShotHarLog ScreenShotHarLogObject
        {
            get => _screenShotHarLog;
            set => _screenShotHarLog = value;
        }

        public int StopTimeMSec
        {
            get => _stopTimeMSec;
            set => _stopTimeMSec = value;
        }

        #endregion

        #region Static Parameter Methods

        /// <summary>
        /// Builds the parameter set for a random object of a chosen version. The parent's
        /// parameters come first, and RandomizeUtility then adds this level's version under
        /// RandomizeVersionSNBKey, with the current version passed alongside.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
            byte version,
            IDictionary<string, RandomizeParameter> parameters
            )
        {
            // The parent's parameters are always built for version 13, whatever version is asked
            // for here; only this level's parameters follow the requested version.
            IDictionary<string, RandomizeParameter> p1 = SyntheticNodeEmulatedTestResultsData.GetVersionParameters(
                13,
                parameters
                );

            return RandomizeUtility.GetVersionParameters(version, p1, CurrentVersionValueSNB, RandomizeVersionSNBKey);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Orders waterfall metrics by full total time, shortest first, for the film-strip byte
        /// walk.
        /// </summary>
        static int CompareWaterfallMetricsByTotalTimeMSecFull(
            SyntheticNodeWaterfallMetric metric1,
            SyntheticNodeWaterfallMetric metric2
            )
        {
            // List.Sort is not stable, so requests with equal full total times keep no set order
            // relative to each other.
            int result = metric1.TotalTimeMSecFull.CompareTo(metric2.TotalTimeMSecFull);
            return result;
        }

        public override void Write(BinaryWriter writer)
        {
            // The base fields come first, and Read calls base.Read first for the same reason.
            // Swapping the order would shift every byte that follows.
            base.Write(writer);

            // The version byte is written before any field of this level because Read takes it
            // first and uses it to decide which later fields exist.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionSNB, CurrentVersionValueSNB));

            // DOM time and the script-error dictionary exist in every version, so they sit ahead
            // of the first gate and are always written.
            writer.Write(_domTimeMSec);
            // The dictionary is written with WriteObject, and Read restores it with ReadObject at
            // the same position.
            BinaryFileUtility.WriteObject(writer, _scriptErrorDictionary);

            // Every field from here on is written only when the stored version exceeds a
            // threshold, and Read tests the same thresholds in the same order, so a new field must
            // go at the innermost level behind a new version check and must be matched in Read
            // exactly, or every later byte is misread.
            if (_versionSNB > 1)
            {
                // From version 9 the film-strip list uses the second collection layout; older
                // versions keep the first, and Read picks the matching reader from the same check.
                if (_versionSNB > 8)
                {
                    BinaryFileUtility.WriteCollection2<SyntheticNodeSnapshotImageData>(writer, _listFilmStripImages);
                }
                else
                {
                    BinaryFileUtility.WriteCollection1<SyntheticNodeSnapshotImageData>(writer, _listFilmStripImages);
                }

                // In both collection layouts the final image follows the film strip, and it exists
                // from version 2 on.
                BinaryFileUtility.WriteObject(writer, _finalImage);

                if (_versionSNB > 2)
                {
                    writer.Write(_startRenderingTimeMSec);

                    if (_versionSNB > 3)
                    {
                        writer.Write(_documentCompleteTimeMSec);

                        if (_versionSNB > 4)
                        {
                            writer.Write(_titleTimeMSec);

                            if (_versionSNB > 5)
                            {
                                // Versions 6 and 7 alone carry the command-failure string and the
                                // verify-failure list; from version 8 on they are skipped here and
                                // in Read, and the version 11 fields follow straight after the
                                // title time.
                                if (_versionSNB <= 7)
                                {
                                    BinaryFileUtility.WriteVarString2(writer, _transactionCommandFailure);

                                    if (_versionSNB > 6)
                                    {
                                        // The count is a byte, so this layout can hold at most 255
                                        // verify failures; Read reads the same byte before the
                                        // strings.
                                        byte countNonEmpty = CountTransactionVerifyFailures;
                                        writer.Write(countNonEmpty);

                                        if (0 < countNonEmpty)
                                        {
                                            for (byte index = 0; index < countNonEmpty; ++index)
                                            {
                                                BinaryFileUtility.WriteVarString1(writer, _listTransactionVerifyFailures[index]);
                                            }
                                        }
                                    }
                                }

                                if (_versionSNB > 10)
                                {
                                    // Each nullable goes through WriteNullable, and Read calls
                                    // ReadNullable into a field of the same type in the same slot.
                                    // Changing a field's type here without changing it in Read
                                    // misreads the stream.
                                    BinaryFileUtility.WriteNullable(writer, _aboveTheFoldTimeMSec);
                                    BinaryFileUtility.WriteNullable(writer, _domContentLoadedEventTimeMSec);
                                    BinaryFileUtility.WriteNullable(writer, _domInteractiveTimeMSec);
                                    BinaryFileUtility.WriteNullable(writer, _loadEventTimeMSec);
                                    // The speed index is written as a nullable ushort, matching
                                    // the ushort? field that Read fills at this position.
                                    BinaryFileUtility.WriteNullable(writer, _speedIndex);

                                    if (_versionSNB > 11)
                                    {
                                        BinaryFileUtility.WriteObject(writer, _sonicData);

                                        if (_versionSNB > 12)
                                        {
                                            BinaryFileUtility.WriteNullable(writer, _timeToInteractiveMSec);
                                            BinaryFileUtility.WriteNullable(writer, _firstPaintTimeMSec);
                                            BinaryFileUtility.WriteNullable(writer, _firstContentfulPaintTimeMSec);
                                            BinaryFileUtility.WriteNullable(writer, _visuallyCompleteTimeMSec);
                                            BinaryFileUtility.WriteNullable(writer, _averageFramesPerSecond);

                                            if (_versionSNB > 13)
                                            {
                                                BinaryFileUtility.WriteNullable(writer, _cumulativeLayoutShift);
                                                BinaryFileUtility.WriteNullable(writer, _largestContentfulPaintTimeMSec);

                                                if (_versionSNB > 14)
                                                {
                                                    // Total blocking time is written through its
                                                    // auto-property, because there is no field to name.
                                                    BinaryFileUtility.WriteNullable(writer, TotalBlockingTimeMSec);

                                                    if (_versionSNB > 15)
                                                    {
                                                        BinaryFileUtility.WriteNullable(writer, CoreWebVitalsExperienceScore);
                                                        BinaryFileUtility.WriteNullable(writer, FirstContentfulPaintScore);
                                                        BinaryFileUtility.WriteNullable(writer, LargestContentfulPaintScore);
                                                        BinaryFileUtility.WriteNullable(writer, TotalBlockingTimeScore);
                                                        BinaryFileUtility.WriteNullable(writer, CumulativeLayoutShiftScore);

                                                        if (_versionSNB > 16)
                                                        {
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
                }
            }
        }

        public override void Read(BinaryReader reader)
        {
            // This mirrors Write: the same gates in the same order. Each branch must read exactly
            // the bytes that Write emits for that version.
            base.Read(reader);
            // The version byte is read straight into the field, without the check the VersionSNB
            // setter applies, so every branch below follows the version stored in the stream.
            _versionSNB = reader.ReadByte();

            _domTimeMSec = reader.ReadInt32();
            BinaryFileUtility.ReadObject<SyntheticNodeScriptErrorDictionary>(reader, ref _scriptErrorDictionary, false);

            if (_versionSNB > 1)
            {
                if (_versionSNB > 8)
                {
                    // Layout 2 is used from version 9 and layout 1 below it, the same split as in
                    // Write.
                    BinaryFileUtility.ReadList2<SyntheticNodeSnapshotImageData>(reader, ref _listFilmStripImages);
                }
                else
                {
                    BinaryFileUtility.ReadList1<SyntheticNodeSnapshotImageData>(reader, ref _listFilmStripImages);
                }

                BinaryFileUtility.ReadObject<SyntheticNodeSnapshotImageData>(reader, ref _finalImage, false);

                if (_versionSNB > 2)
                {
                    _startRenderingTimeMSec = reader.ReadInt32();

                    if (_versionSNB > 3)
                    {
                        _documentCompleteTimeMSec = reader.ReadInt32();

                        if (_versionSNB > 4)
                        {
                            _titleTimeMSec = reader.ReadInt32();

                            if (_versionSNB > 5)
                            {
                                if (_versionSNB <= 7)
                                {
                                    // Only a stream of version 6 or 7 fills the command failure
                                    // and the verify-failure list here; newer streams skip both.
                                    BinaryFileUtility.ReadVarString2(reader, ref _transactionCommandFailure);

                                    if (_versionSNB > 6)
                                    {
                                        byte countNonEmpty = reader.ReadByte();

                                        if (0 < countNonEmpty)
                                        {
                                            string readString = null;
                                            // The list is sized to the byte count read just before
                                            // it. A count of zero leaves the list as it was.
                                            _listTransactionVerifyFailures = new List<string>((int)countNonEmpty);

                                            for (byte index = 0; index < countNonEmpty; ++index)
                                            {
                                                BinaryFileUtility.ReadVarString1(reader, ref readString);
                                                _listTransactionVerifyFailures.Add(readString);
                                            }
                                        }
                                    }
                                }

                                if (_versionSNB > 10)
                                {
                                    // These five fields arrive in the same order Write emits them,
                                    // from above-the-fold time through speed index.
                                    BinaryFileUtility.ReadNullable(reader, out _aboveTheFoldTimeMSec);
                                    BinaryFileUtility.ReadNullable(reader, out _domContentLoadedEventTimeMSec);
                                    BinaryFileUtility.ReadNullable(reader, out _domInteractiveTimeMSec);
                                    BinaryFileUtility.ReadNullable(reader, out _loadEventTimeMSec);
                                    BinaryFileUtility.ReadNullable(reader, out _speedIndex);

                                    if (_versionSNB > 11)
                                    {
                                        // Sonic data is read with ReadObject into its field, the
                                        // same way as the script-error dictionary and final image.
                                        BinaryFileUtility.ReadObject<SonicData>(reader, ref _sonicData, false);

                                        if (_versionSNB > 12)
                                        {
                                            BinaryFileUtility.ReadNullable(reader, out _timeToInteractiveMSec);
                                            BinaryFileUtility.ReadNullable(reader, out _firstPaintTimeMSec);
                                            BinaryFileUtility.ReadNullable(reader, out _firstContentfulPaintTimeMSec);
                                            BinaryFileUtility.ReadNullable(reader, out _visuallyCompleteTimeMSec);
                                            BinaryFileUtility.ReadNullable(reader, out _averageFramesPerSecond);

                                            if (_versionSNB > 13)
                                            {
                                                BinaryFileUtility.ReadNullable(reader, out _cumulativeLayoutShift);
                                                BinaryFileUtility.ReadNullable(reader, out _largestContentfulPaintTimeMSec);

                                                if (_versionSNB > 14)
                                                {
                                                    // The auto-properties have no backing field that can
                                                    // be passed as an out argument, so the value is read
                                                    // into a local and then assigned.
                                                    BinaryFileUtility.ReadNullable(reader, out int? val);
                                                    TotalBlockingTimeMSec = val;

                                                    if (_versionSNB > 15)
                                                    {
                                                        // The five scores are read in the order Write emits
                                                        // them: experience score, first contentful paint,
                                                        // largest contentful paint, total blocking time,
                                                        // then layout shift; reordering either side swaps
                                                        // the values silently.
                                                        BinaryFileUtility.ReadNullable(reader, out float? valFloat);
                                                        CoreWebVitalsExperienceScore = valFloat;
                                                        BinaryFileUtility.ReadNullable(reader, out valFloat);
                                                        FirstContentfulPaintScore = valFloat;
                                                        BinaryFileUtility.ReadNullable(reader, out valFloat);
                                                        LargestContentfulPaintScore = valFloat;
                                                        BinaryFileUtility.ReadNullable(reader, out valFloat);
                                                        TotalBlockingTimeScore = valFloat;
                                                        BinaryFileUtility.ReadNullable(reader, out valFloat);
                                                        CumulativeLayoutShiftScore = valFloat;

                                                        if (_versionSNB > 16)
                                                        {
                                                            BinaryFileUtility.ReadNullable(reader, out valFloat);
                                                            LegacyExperienceScore = valFloat;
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
            }
        }

        /// <summary>
        /// Resets every field of this level, but not the version, the Chrome message lists, the
        /// blocked or stop times, or the screenshot log.
        /// </summary>
        public override void Clear()
        {
            // The base is cleared first, then this level: nullables go back to null and plain ints
            // to zero.
            base.Clear();

            _aboveTheFoldTimeMSec = null;
            _averageFramesPerSecond = null;
            _cumulativeLayoutShift = null;
            CumulativeLayoutShiftScore = null;
            CoreWebVitalsExperienceScore = null;
            _documentCompleteTimeMSec = 0;
            _domContentLoadedEventTimeMSec = null;
            _domInteractiveTimeMSec = null;
            _domTimeMSec = 0;
            _finalImage = null;
            FirstContentfulPaintScore = null;
            _firstContentfulPaintTimeMSec = null;
            _firstPaintTimeMSec = null;
            LargestContentfulPaintScore = null;
            _largestContentfulPaintTimeMSec = null;
            LegacyExperienceScore = null;
            _listFilmStripImages = null;
            _loadEventTimeMSec = null;
            _scriptErrorDictionary = null;
            _sonicData = null;
            _speedIndex = null;
            _startRenderingTimeMSec = 0;
            _timeToInteractiveMSec = null;
            TotalBlockingTimeMSec = null;
            TotalBlockingTimeScore = null;
            _titleTimeMSec = 0;
            _visuallyCompleteTimeMSec = null;
        }

        public override object Clone()
        {
            // This clones through the copy constructor, so the clone gets new image and Sonic data
            // objects and leaves the members that are never written null.
            return new SyntheticNodeTestResultsData(this);
        }

        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            // Any other subclass compares unequal, and so does null, since the type test fails for
            // it.
            return other is SyntheticNodeTestResultsData ? Equals((SyntheticNodeTestResultsData)other) : false;
        }

        /// <summary>
        /// Compares every persisted field and the film-strip images. The Chrome lists, blocked
        /// time, stop time and screenshot log are left out, as they are not written either.
        /// </summary>
        public bool Equals(SyntheticNodeTestResultsData other)
        {
            // The versions must match too, so the same data stored at two versions compares
            // unequal.
            bool result = base.Equals(other)
                && (_versionSNB.Equals(other._versionSNB))
                && (_aboveTheFoldTimeMSec.Equals(other._aboveTheFoldTimeMSec))
                && (_averageFramesPerSecond.Equals(other._averageFramesPerSecond))
                && ((_listFilmStripImages?.Count ?? 0).Equals(other._listFilmStripImages?.Count ?? 0))
                && (_cumulativeLayoutShift.Equals(other._cumulativeLayoutShift))
                && (CumulativeLayoutShiftScore.Equals(other.CumulativeLayoutShiftScore))
                && (CoreWebVitalsExperienceScore.Equals(other.CoreWebVitalsExperienceScore))
                && (_documentCompleteTimeMSec.Equals(other._documentCompleteTimeMSec))
                && (_domContentLoadedEventTimeMSec.Equals(other._domContentLoadedEventTimeMSec))
                && (_domInteractiveTimeMSec.Equals(other._domInteractiveTimeMSec))
                && (_domTimeMSec.Equals(other._domTimeMSec))
                && (ObjectUtility.Equals(_finalImage, other._finalImage))
                && (FirstContentfulPaintScore.Equals(other.FirstContentfulPaintScore))
                && (_firstContentfulPaintTimeMSec.Equals(other._firstContentfulPaintTimeMSec))
                && (_firstPaintTimeMSec.Equals(other._firstPaintTimeMSec))
                && (_largestContentfulPaintTimeMSec.Equals(other._largestContentfulPaintTimeMSec))
                && (LargestContentfulPaintScore.Equals(other.LargestContentfulPaintScore))
                && (LegacyExperienceScore.Equals(other.LegacyExperienceScore))
                && (_loadEventTimeMSec.Equals(other._loadEventTimeMSec))
                && (ObjectUtility.Equals(_scriptErrorDictionary, other._scriptErrorDictionary))
                && (ObjectUtility.Equals(_sonicData, other._sonicData))
                && (_speedIndex.Equals(other._speedIndex))
                && (_startRenderingTimeMSec.Equals(other._startRenderingTimeMSec))
                && (_timeToInteractiveMSec.Equals(other._timeToInteractiveMSec))
                && (_titleTimeMSec.Equals(other._titleTimeMSec))
                && (TotalBlockingTimeMSec.Equals(other.TotalBlockingTimeMSec))
                && (TotalBlockingTimeScore.Equals(other.TotalBlockingTimeScore))
                && (_visuallyCompleteTimeMSec.Equals(other._visuallyCompleteTimeMSec))
                ;

            // The scalar test only compares film-strip counts; this loop compares the images
            // themselves, index by index, and stops at the first mismatch.
            int count = _listFilmStripImages != null ? _listFilmStripImages.Count : 0;

            if (result && (0 < count))
            {
                for (int index = 0; index < count; ++index)
                {
                    // The counts already matched in the scalar test, so indexing the other list
                    // stays in range; with a count of zero the loop never runs.
                    result = _listFilmStripImages[index].Equals(other._listFilmStripImages[index]);

                    if (!result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Random data follows the same version gates as Write, so a random object only fills
        /// fields its chosen version can store. Most page timings are filled only when the page
        /// loaded.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // hasLoaded is taken once, after the base call, and every gate below reuses that
            // value.
            base.Randomize(parameters);

            // The version is drawn first because every later branch depends on it.
            VersionSNB = RandomizeUtility.RandomByte(parameters, RandomizeVersionSNB);

            // This is drawn whatever the version, because the script-error dictionary exists in
            // every layout.
            bool randomHasScriptErrors = RandomizeUtility.RandomBoolean(parameters, RandomizeHasScriptErrors);
            bool hasLoaded = HasLoaded;

            if (randomHasScriptErrors)
            {
                _scriptErrorDictionary = new SyntheticNodeScriptErrorDictionary();
                _scriptErrorDictionary.Randomize(parameters);
            }

            if (hasLoaded)
            {
                // DOM time is drawn only for a loaded step; otherwise it keeps whatever value it
                // held before.
                _domTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDomTimeMSec);
            }

            if (_versionSNB > 1)
            {
                if (IsLogable)
                {
                    // Film strips are drawn only for logable steps, while the final image below is
                    // drawn either way.
                    RandomizeUtility.RandomizeList<SyntheticNodeSnapshotImageData>(ref _listFilmStripImages, RandomizeUtility.RandomByte(parameters, RandomizeCountFilmStripImages), true);
                }

                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasFinalImage))
                {
                    _finalImage = RandomizeUtility.RandomizeObject<SyntheticNodeSnapshotImageData>(parameters);
                }

                if (_versionSNB > 2)
                {
                    if (hasLoaded || (0 < CountDomains) || (0 < PageMetric.GetContentBytes()))
                    {
                        _startRenderingTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeStartRenderingTimeMSec);
                    }

                    if (_versionSNB > 3)
                    {
                        if (hasLoaded)
                        {
                            _documentCompleteTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDocumentCompleteTimeMSec);
                        }

                        if (_versionSNB > 4)
                        {
                            if (hasLoaded)
                            {
                                _titleTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeTitleTimeMSec);
                            }

                            if (_versionSNB > 5)
                            {
                                if (_versionSNB <= 7)
                                {
                                    if (_nextStep == null)
                                    {
                                        // A command failure is drawn only when this step has no
                                        // next step at the time Randomize runs.
                                        TransactionCommandFailure = RandomizeUtility.RandomString(parameters, RandomizeTransactionCommandFailure);
                                    }

                                    if (_versionSNB > 6)
                                    {
                                        // At most three verify failures are generated, whatever
                                        // the parameter gives.
                                        byte countNonEmpty = Math.Min((byte)3, RandomizeUtility.RandomByte(parameters, RandomizeCountTransactionVerifyFailures));

                                        if (0 < countNonEmpty)
                                        {
                                            _listTransactionVerifyFailures = new List<string>((int)countNonEmpty);

                                            for (byte index = 0; index < countNonEmpty; ++index)
                                            {
                                                // The list was just sized to the capped count, and
                                                // each call passes false, so at most three strings
                                                // are added.
                                                AddTransactionVerifyFailure(RandomizeUtility.RandomString(parameters, RandomizeTransactionVerifyFailure), false);
                                            }
                                        }
                                    }
                                }

                                if (_versionSNB > 10)
                                {
                                    // These plain percentages do not use the parameter dictionary,
                                    // so callers cannot override them through the parameters.
                                    if (hasLoaded && RandomizeUtility.RandomBoolean(75))
                                    {
                                        // These five are drawn together, so a random object has
                                        // either all of them or none.
                                        _aboveTheFoldTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeAboveTheFoldTime);
                                        _domContentLoadedEventTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDomContentLoadedEventTimeMSec);
                                        _domInteractiveTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDomInteractiveTimeMSec);
                                        _loadEventTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLoadEventTimeMSec);
                                        _speedIndex = RandomizeUtility.RandomUShort(parameters, RandomizeSpeedIndex);
                                    }

                                    if (_versionSNB > 11)
                                    {
                                        if (hasLoaded && RandomizeUtility.RandomBoolean(parameters, RandomizeHasSonicData))
                                        {
                                            _sonicData = RandomizeUtility.RandomizeObject<SonicData>(parameters);
                                        }

                                        if (_versionSNB > 12)
                                        {
                                            if (hasLoaded && RandomizeUtility.RandomBoolean(75))
                                            {
                                                // These five are also drawn as a group under their
                                                // own 75 percent chance, independent of the group
                                                // above.
                                                _timeToInteractiveMSec = RandomizeUtility.RandomInt(parameters, RandomizeTimeToInteractiveMSec);
                                                _firstPaintTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeFirstPaintTimeMsec);
                                                _firstContentfulPaintTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeFirstContentfulPaintTimeMSec);
                                                _visuallyCompleteTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeVisuallyCompleteTimeMSec);
                                                _averageFramesPerSecond = RandomizeUtility.RandomFloat(parameters, RandomizeAverageFramesPerSecond);
                                            }

                                            if (_versionSNB > 13)
                                            {
                                                if (hasLoaded && RandomizeUtility.RandomBoolean(parameters, RandomizeHasWebVitalMetrics))
                                                {
                                                    // Layout shift and largest contentful paint share
                                                    // one flag, so both are present or both are absent.
                                                    _cumulativeLayoutShift = RandomizeUtility.RandomFloat(parameters, RandomizeCumulativeLayoutShift);
                                                    _largestContentfulPaintTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLargestContentfulPaintTimeMSec);
                                                }

                                                if (_versionSNB > 14)
                                                {
                                                    if (hasLoaded && RandomizeUtility.RandomBoolean(parameters, RandomizeHasTotalBlockingTime))
                                                    {
                                                        TotalBlockingTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeTotalBlockingTimeMSec);
                                                    }

                                                    if (_versionSNB > 15)
                                                    {
                                                        // The separate scores are drawn only when the
                                                        // experience score was drawn, so a random object
                                                        // never holds a separate score without it.
                                                        if (hasLoaded && RandomizeUtility.RandomBoolean(parameters, RandomizeHasCoreWebVitalsExperienceScore))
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

                                                        if (_versionSNB > 16)
                                                        {
                                                            // The legacy score is drawn independently of the
                                                            // experience score, so it can appear without the
                                                            // other scores.
                                                            if (hasLoaded && RandomizeUtility.RandomBoolean(parameters, RandomizeHasLegacyExperienceScore))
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
                }
            }
        }

        /// <summary>
        /// This clears headers, response content and both kinds of image.
        /// </summary>
        public override void ResetCapturedData()
        {
            ResetCapturedData(true, true, true, true);
        }

        /// <summary>
        /// Both kinds of image are always dropped here; only the two base flags can be chosen.
        /// </summary>
        public override void ResetCapturedData(bool headers, bool responseContent)
        {
            ResetCapturedData(headers, responseContent, true, true);
        }

        /// <summary>
        /// Drops the images as well as what the base class clears; both image flags default to true
        /// in the shorter overloads.
        /// </summary>
        public void ResetCapturedData(bool headers, bool responseContent, bool finalImage, bool filmStripImages)
        {
            // The base part runs first, and then each image kind is cleared only if its flag is
            // set.
            base.ResetCapturedData(headers, responseContent);

            if (finalImage)
            {
                _finalImage = null;
            }

            if (filmStripImages)
            {
                _listFilmStripImages = null;
            }
        }

        /// <summary>
        /// Each step of this class creates browser raw data.
        /// </summary>
        public override BaseSyntheticNodeRawData CreateRawData()
        {
            return new SyntheticNodeBrowserRawData();
        }

        /// <summary>
        /// For an item with a metric type, the value comes from the MetricTypeId switch, otherwise
        /// from AlertSubtypeId. When forceTransactionValue is set, it overrides the item's own
        /// UseTransactionValue.
        /// </summary>
        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            int? result = null;

            bool isLogable = IsLogable;
            // For example, forceTransactionValue false with an item set for transactions returns
            // only this step's value; a null argument falls back to the item's flag.
            bool useTransactionValue = forceTransactionValue ?? alertGroupItem.UseTransactionValue;

            // Only a logable, fully loaded step gives its own value; otherwise the result stays
            // null, though the transaction branch below still runs.
            if (isLogable && PageMetric.IsLoadedFull)
            {
                // Without a metric type, only DOM time and document complete are answered here;
                // every other subtype goes to the base.
                if (!alertGroupItem.MetricTypeId.HasValue)
                {
                    switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                    {
                        case AvailableAlertSubtype.DomTimeMSec:
                            result = _domTimeMSec;
                            break;
                        case AvailableAlertSubtype.DocumentCompleteTimeMsec:
                            result = _documentCompleteTimeMSec;
                            break;
                        // Subtypes not handled here go to the base class, which then also handles
                        // the transaction part, so the recursion below is skipped for them.
                        default:
                            return base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
                    }
                }
                else
                {
                    switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value)
                    {
                        case AvailablePartitionTestReportMetricType.SNBAboveTheFoldTimeMSec:
                            result = _aboveTheFoldTimeMSec;
                            break;
                        case AvailablePartitionTestReportMetricType.SNBDocumentCompleteTimeMsec:
                            result = _documentCompleteTimeMSec;
                            break;
                        case AvailablePartitionTestReportMetricType.SNBDomContentLoadTimeMSec:
                            result = _domContentLoadedEventTimeMSec;
                            break;
                        case AvailablePartitionTestReportMetricType.SNBDomInteractiveTimeMSec:
                            result = _domInteractiveTimeMSec;
                            break;
                        case AvailablePartitionTestReportMetricType.SNBDomTimeMSec:
                            result = _domTimeMSec;
                            break;
                        case AvailablePartitionTestReportMetricType.SNBFirstContentfulPaintTimeMSec:
                            result = _firstContentfulPaintTimeMSec;
                            break;
                        case AvailablePartitionTestReportMetricType.SNBFirstPaintTimeMSec:
                            result = _firstPaintTimeMSec;
                            break;
                        case AvailablePartitionTestReportMetricType.SNBLargestContentfulPaintTimeMSec:
                            result = _largestContentfulPaintTimeMSec;
                            break;
                        case AvailablePartitionTestReportMetricType.SNBLoadEventTimeMSec:
                            result = _loadEventTimeMSec;
                            break;
                        case AvailablePartitionTestReportMetricType.SNBTimeToInteractiveTimeMSec:
                            result = _timeToInteractiveMSec;
                            break;
                        case AvailablePartitionTestReportMetricType.SNBTitleTimeMSec:
                            result = _titleTimeMSec;
                            break;
                        case AvailablePartitionTestReportMetricType.SNBTransactionTime:
                            result = _startRenderingTimeMSec;
                            break;
                        case AvailablePartitionTestReportMetricType.SNBTotalBlockingTimeMSec:
                            result = TotalBlockingTimeMSec;
                            break;
                        case AvailablePartitionTestReportMetricType.SNBVisuallyCompleteTimeMSec:
                            result = _visuallyCompleteTimeMSec;
                            break;
                        default:
                            return base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
                    }
                }
            }

            // In transaction mode a null from any later step makes the whole sum null, so one step
            // without the metric voids the transaction value. If this step is not logable or not
            // fully loaded, its own result stays null and the sum is null too.
            if (useTransactionValue && _nextStep != null)
            {
                // Each later step applies the same rules, including its own logable and loaded
                // checks, and recurses on its own next step. For example, 800 here and 700 from
                // the rest give 1500.
                int? recursiveValue = _nextStep.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
                // Lifted addition: null plus any value is null, so result only holds a value when
                // both this step and the rest of the chain do.
                result = recursiveValue.HasValue ? result + recursiveValue : null;
            }

            return result;
        }

        public override byte? GetAlertScriptFailures(FeederAlertGroupItem alertGroupItem)
        {
            // A step that is not logable yields null rather than zero, which keeps it apart from a
            // step with no script errors.
            byte? result = IsLogable ? (byte?)CountScriptErrors : null;

            // Unlike GetAlertResponseTime, this always follows the item's UseTransactionValue;
            // there is no override argument.
            if (alertGroupItem.UseTransactionValue)
            {
                if (IsLogable && !result.HasValue)
                {
                    // getting past this line means the Error Alert wasn't triggered, so result will always be tested as just ErrorCode;
                }
                else
                {
                    // The sum walks on only through later steps, each adding its own count under
                    // the same logable rule.
                    if (_nextStep != null)
                    {
                        // A next step of another type gives null here, which clears the result as
                        // well.
                        byte? recursiveValue = (_nextStep as SyntheticNodeTestResultsData)?.GetAlertScriptFailures(alertGroupItem);

                        if (recursiveValue.HasValue)
                        {
                            // The transaction total is capped at 255 to fit a byte; for example
                            // 200 plus 100 gives 255, not a wrapped value.
                            result = result.HasValue ? (byte)Math.Min(byte.MaxValue, result.Value + recursiveValue.Value) : recursiveValue;
                        }
                        else
                        {
                            result = null;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The total time is the later of the last metric's end and document complete.
        /// </summary>
        public override int UpdateTotalTime()
        {
            // The old total is kept so that the error-code cases below can restore it.
            int oldValue = TotalTimeMSec;

            // For example, a last metric ending at 4200 with document complete at 3900 gives 4200.
            TotalTimeMSec = Math.Max(EndTimeOfLastMetric, DocumentCompleteTimeMSec);

            // For these error codes a shrinking total is undone, so a larger total set earlier
            // survives; code 50107 gets this only when document complete is zero.
            switch (ErrorCode)
            {
                case 50022:
                case 50005:
                case 50107 when DocumentCompleteTimeMSec == 0:
                    // For example, with code 50022, an old total of 6000 and a new 4200, the 6000
                    // is kept.
                    if (oldValue > TotalTimeMSec)
                    {
                        TotalTimeMSec = oldValue;
                    }
                    break;
            }

            return TotalTimeMSec;
        }

        /// <summary>
        /// Writes a single CRLF-terminated line in the invariant culture, so the output is the same
        /// on any machine locale. Times are shown in seconds with three decimals, and optional
        /// parts appear only when they have a value.
        /// </summary>
        public override string GetStepDetailsInfo()
        {
            var output = new StringBuilder();

            // Placeholders 5 and 9 to 19 are optional parts, each an empty string when its value
            // is missing. Times are milliseconds divided by 1000, so 1234 ms prints as 1.234.
            // Frames per second and speed index use n0, so 59.6 prints as 60.
            output.AppendFormat(
                CultureInfo.InvariantCulture,
                "Step-Details:  total-sec={0:f3}, dom-sec={1:f3}, render-sec={2:f3}, doc-complete-sec={3:f3}, title-sec={4:f3}{5}, domains={6}, urls={7}, total-bytes={8}{9}{10}{11}{12}{13}{14}{15}{16}{17}{18}{19}",
                (Math.Round(TotalTimeMSec / 1000.0, 3)),
                (Math.Round(DomTimeMSec / 1000.0, 3)),
                (Math.Round(StartRenderingTimeMSec / 1000.0, 3)),
                (Math.Round(DocumentCompleteTimeMSec / 1000.0, 3)),
                (Math.Round(TitleTimeMSec / 1000.0, 3)),
                (0 < _stopTimeMSec) ? string.Format(CultureInfo.InvariantCulture, ", stop-sec={0:f3}", (Math.Round(_stopTimeMSec / 1000.0, 3))) : string.Empty,
                GetDomainCount(),
                GetUrlCount(),
                ByteLengthTotalPage,
                _aboveTheFoldTimeMSec.HasValue ? string.Format(CultureInfo.InvariantCulture, ", after-fold={0:f3}", (Math.Round(_aboveTheFoldTimeMSec.Value / 1000.0, 3))) : string.Empty,
                _averageFramesPerSecond.HasValue ? string.Format(CultureInfo.InvariantCulture, ", average-frames-per-sec={0:n0}", (Math.Round(_averageFramesPerSecond.Value, 3))) : string.Empty,
                _domContentLoadedEventTimeMSec.HasValue ? string.Format(CultureInfo.InvariantCulture, ", dom-content-load={0:f3}", (Math.Round(_domContentLoadedEventTimeMSec.Value / 1000.0, 3))) : string.Empty,
                _domInteractiveTimeMSec.HasValue ? string.Format(CultureInfo.InvariantCulture, ", dom-interactive={0:f3}", (Math.Round(_domInteractiveTimeMSec.Value / 1000.0, 3))) : string.Empty,
                _firstContentfulPaintTimeMSec.HasValue ? string.Format(CultureInfo.InvariantCulture, ", first-contentful-paint-time={0:f3}", (Math.Round(_firstContentfulPaintTimeMSec.Value / 1000.0, 3))) : string.Empty,
                _firstPaintTimeMSec.HasValue ? string.Format(CultureInfo.InvariantCulture, ", first-paint-time={0:f3}", (Math.Round(_firstPaintTimeMSec.Value / 1000.0, 3))) : string.Empty,
                _loadEventTimeMSec.HasValue ? string.Format(CultureInfo.InvariantCulture, ", load-event={0:f3}", (Math.Round(_loadEventTimeMSec.Value / 1000.0, 3))) : string.Empty,
                _speedIndex.HasValue ? string.Format(CultureInfo.InvariantCulture, ", speed-idx={0:n0}", _speedIndex.Value) : string.Empty,
                _timeToInteractiveMSec.HasValue ? string.Format(CultureInfo.InvariantCulture, ", time-to-interactive={0:f3}", (Math.Round(_timeToInteractiveMSec.Value / 1000.0, 3))) : string.Empty,
                TotalBlockingTimeMSec.HasValue ? string.Format(CultureInfo.InvariantCulture, ", total-blocking-time={0:f3}", (Math.Round(TotalBlockingTimeMSec.Value / 1000.0, 3))) : string.Empty,
                _visuallyCompleteTimeMSec.HasValue ? string.Format(CultureInfo.InvariantCulture, ", visually-complete-time={0:f3}", (Math.Round(_visuallyCompleteTimeMSec.Value / 1000.0, 3))) : string.Empty
            );

            // The counts and times below are appended only when above zero, so a step with none of
            // them ends right after the optional parts.
            int urlErrorCount = GetUrlErrorCount();

            if (0 < urlErrorCount)
            {
                output.AppendFormat(CultureInfo.InvariantCulture, ", url-errors={0}", urlErrorCount);
            }

            int alertGroupItemCount = CountTriggeredAlertGroupItems;

            if (0 < alertGroupItemCount)
            {
                output.AppendFormat(CultureInfo.InvariantCulture, ", alerts={0}", alertGroupItemCount);
            }

            int scriptErrorCount = CountScriptErrors;

            if (0 < scriptErrorCount)
            {
                output.AppendFormat(CultureInfo.InvariantCulture, ", script-errors={0}", scriptErrorCount);
            }

            int wireTimeMSec = WireTimeMSec;

            if (0 < wireTimeMSec)
            {
                output.AppendFormat(CultureInfo.InvariantCulture, ", wire-sec={0:f3}", (Math.Round(wireTimeMSec / 1000.0, 3)));
            }

            int clientTimeMSec = ClientTimeMSec;

            if (0 < clientTimeMSec)
            {
                output.AppendFormat(CultureInfo.InvariantCulture, ", client-sec={0:f3}", (Math.Round(clientTimeMSec / 1000.0, 3)));
            }

            if (_cumulativeLayoutShift.HasValue)
            {
                output.Append($", cls={_cumulativeLayoutShift.Value:f3}");
            }

            if (_largestContentfulPaintTimeMSec.HasValue)
            {
                // Largest contentful paint is printed in plain milliseconds, unlike the
                // second-based times above.
                output.Append($", lcp={_largestContentfulPaintTimeMSec.Value}");
            }

            if (CoreWebVitalsExperienceScore.HasValue)
            {
                // Scores print with one decimal place.
                output.Append($", cwv-exp-score={CoreWebVitalsExperienceScore.Value:f1}");
            }

            if (FirstContentfulPaintScore.HasValue)
            {
                output.Append($", fcp-score={FirstContentfulPaintScore.Value:f1}");
            }

            if (LargestContentfulPaintScore.HasValue)
            {
                output.Append($", lcp-score={LargestContentfulPaintScore.Value:f1}");
            }

            if (TotalBlockingTimeScore.HasValue)
            {
                output.Append($", tbt-score={TotalBlockingTimeScore.Value:f1}");
            }

            if (CumulativeLayoutShiftScore.HasValue)
            {
                output.Append($", cls-score={CumulativeLayoutShiftScore.Value:f1}");
            }

            if (LegacyExperienceScore.HasValue)
            {
                output.Append($", legacy-exp-score={LegacyExperienceScore:f1}");
            }

            output.Append("\r\n");

            return output.ToString();
        }


        /// <summary>
        /// Checks this level's version and then the version of each child object that is present.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            // This level is checked through the VersionSNB property, with "VersionSNB" as the name
            // passed along.
            BinaryFileUtility.ValidateVersion(this, "VersionSNB", VersionSNB, CurrentVersionValueSNB);

            _scriptErrorDictionary?.ValidateVersion();
            // Film-strip images go through the list helper; each single child object is checked
            // only when present.
            BinaryFileUtility.ValidateListVersion<SyntheticNodeSnapshotImageData>(_listFilmStripImages);
            _finalImage?.ValidateVersion();
            _sonicData?.ValidateVersion();
        }

        #endregion

        #region Protected Methods

        protected override SyntheticNodeEmulatedTestResultsData CreateNextStep()
        {
            // New steps are created as this class, which the NextStep setter accepts.
            return new SyntheticNodeTestResultsData();
        }

        protected override void GetMonitorContent(HtmlWriter writer)
        {
            // None is the format passed to every nested content call below.
            MonitorFormat format = MonitorFormat.None;

            base.GetMonitorContent(writer);

            // The four plain timings always appear, even at zero. The nullable metrics and scores
            // below appear only when they have a value.
            writer.TableKeyValueRecord("DOM-Time (msec)", _domTimeMSec);
            writer.TableKeyValueRecord("Start-Rendering-Time (msec)", _startRenderingTimeMSec);
            writer.TableKeyValueRecord("Document-Complete-Time (msec)", _documentCompleteTimeMSec);
            writer.TableKeyValueRecord("Title-Time (msec)", _titleTimeMSec);

            if (_aboveTheFoldTimeMSec.HasValue)
            {
                writer.TableKeyValueRecord("Above-The-Fold-Time (msec)", _aboveTheFoldTimeMSec.Value);
            }

            if (_averageFramesPerSecond.HasValue)
            {
                writer.TableKeyValueRecord("Average-Frames-Per-Second (fps)", (Math.Round(_averageFramesPerSecond.Value, 3)));
            }

            if (_cumulativeLayoutShift.HasValue)
            {
                writer.TableKeyValueRecord("Cumulative-Layout-Shift", (Math.Round(_cumulativeLayoutShift.Value, 3)));
            }

            if (_domContentLoadedEventTimeMSec.HasValue)
            {
                writer.TableKeyValueRecord("DOM-Content-Loaded-Event-Time (msec)", _domContentLoadedEventTimeMSec.Value);
            }

            if (_domInteractiveTimeMSec.HasValue)
            {
                writer.TableKeyValueRecord("DOM-Interactive-Time (msec)", _domInteractiveTimeMSec.Value);
            }

            if (_firstContentfulPaintTimeMSec.HasValue)
            {
                writer.TableKeyValueRecord("First-Contentful-Paint-Time (msec)", _firstContentfulPaintTimeMSec.Value);
            }

            if (_firstPaintTimeMSec.HasValue)
            {
                writer.TableKeyValueRecord("First-Paint-Time (msec)", _firstPaintTimeMSec.Value);
            }

            if (_largestContentfulPaintTimeMSec.HasValue)
            {
                writer.TableKeyValueRecord("Largest-Contentful-Paint (msec)", _largestContentfulPaintTimeMSec.Value);
            }

            if (_loadEventTimeMSec.HasValue)
            {
                writer.TableKeyValueRecord("Load-Event-Time (msec)", _loadEventTimeMSec.Value);
            }

            if (_speedIndex.HasValue)
            {
                writer.TableKeyValueRecord("Speed-Index", _speedIndex.Value);
            }

            if (_timeToInteractiveMSec.HasValue)
            {
                writer.TableKeyValueRecord("Time-To-Interactive (msec)", _timeToInteractiveMSec.Value);
            }

            if (TotalBlockingTimeMSec.HasValue)
            {
                writer.TableKeyValueRecord("Total-Blocking-Time (msec)", TotalBlockingTimeMSec.Value);
            }

            if (_visuallyCompleteTimeMSec.HasValue)
            {
                writer.TableKeyValueRecord("Visually-Complete-Time (msec)", _visuallyCompleteTimeMSec.Value);
            }

            if (CoreWebVitalsExperienceScore.HasValue)
            {
                // Scores are rounded to one decimal place for display only; the stored value is
                // not changed.
                writer.TableKeyValueRecord("Core-Web-Vitals-Experience-Score", Math.Round(CoreWebVitalsExperienceScore.Value, 1));
            }

            if (FirstContentfulPaintScore.HasValue)
            {
                writer.TableKeyValueRecord("First-Contentful-Paint-Score", Math.Round(FirstContentfulPaintScore.Value, 1));
            }

            if (LargestContentfulPaintScore.HasValue)
            {
                writer.TableKeyValueRecord("Largest-Contentful-Paint-Score", Math.Round(LargestContentfulPaintScore.Value, 1));
            }

            if (LegacyExperienceScore.HasValue)
            {
                writer.TableKeyValueRecord("Legacy-Experience-Score", Math.Round(LegacyExperienceScore.Value, 1));
            }

            if (TotalBlockingTimeScore.HasValue)
            {
                writer.TableKeyValueRecord("Total-Blocking-Time-Score", Math.Round(TotalBlockingTimeScore.Value, 1));
            }

            if (CumulativeLayoutShiftScore.HasValue)
            {
                writer.TableKeyValueRecord("Cumulative-Layout-Shift-Score", Math.Round(CumulativeLayoutShiftScore.Value, 1));
            }

            // Script errors are listed only when there are any, which also guarantees the
            // dictionary exists.
            if (0 < CountScriptErrors)
            {
                writer.TableKeyValueRecord("Script-Errors", _scriptErrorDictionary.GetMonitorContent(format));
            }

            if (0 < CountFilmStripImages)
            {
                // The film-strip row uses the capped count, so it appears whenever at least one
                // image is held.
                writer.TableKeyValueRecord("Film-Strip-Images", MonitorQuerySingleton.GetMonitorHeaderContentFooter<SyntheticNodeSnapshotImageData>(format, _listFilmStripImages, -1));
            }

            if (_finalImage != null)
            {
                writer.TableKeyValueRecord("Final-Image", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _finalImage));
            }

            if (_sonicData != null)
            {
                writer.TableKeyValueRecord("Sonic-Data", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _sonicData));
            }
        }

        /// <summary>
        /// A step with script errors counts as an error even when the base check finds none.
        /// </summary>
        protected override bool HasErrorCheck(bool ignoreSystemError)
        {
            // The base check is evaluated first, and script errors are checked only if it returns
            // false.
            return base.HasErrorCheck(ignoreSystemError) || HasScriptErrors;
        }

        #endregion

        #region Methods

        public string GetCsvOutputScriptErrors()
        {
            // Null, rather than an empty string, is returned when no script error was ever added.
            if (_scriptErrorDictionary == null)
            {
                return null;
            }

            return _scriptErrorDictionary.GetCsvOutput();
        }

        #endregion

        #region Script Error Methods

        /// <summary>
        /// Creates the dictionary on first use; the result is whatever the dictionary's Add
        /// returns.
        /// </summary>
        public bool AddScriptError(SyntheticNodeScriptErrorMetric metric)
        {
            // The first call creates the dictionary; later calls add to the same one.
            if (_scriptErrorDictionary == null)
            {
                _scriptErrorDictionary = new SyntheticNodeScriptErrorDictionary();
            }

            return _scriptErrorDictionary.Add(metric);
        }

        #endregion Script Error Methods

        #region Film Strip Methods

        public bool AddFilmStripImage(ushort index, ushort height, ushort width, int timeOffsetMsec)
        {
            // The image is built from its parts and goes through the same null check and 300-image
            // limit.
            return AddFilmStripImage(new SyntheticNodeSnapshotImageData(index, height, width, timeOffsetMsec));
        }

        /// <summary>
        /// A null image throws instead of being skipped.
        /// </summary>
        public bool AddFilmStripImage(SyntheticNodeSnapshotImageData image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            if (_listFilmStripImages == null)
            {
                // A capacity of 32 is only a starting size; the list still grows up to the
                // 300-image limit.
                _listFilmStripImages = new List<SyntheticNodeSnapshotImageData>(32);
            }

            // Adding stops at 300 images; the call then returns false and the image is dropped.
            const int maximumImageCount = 300;

            // With 299 images held the add succeeds; with 300 it returns false.
            bool result = maximumImageCount > _listFilmStripImages.Count;

            if (result)
            {
                _listFilmStripImages.Add(image);
            }

            return result;
        }

        public bool RemoveFilmStripImage(int index)
        {
            // The upper bound uses the full list count, so every held image can be removed.
            bool result = 0 <= index && index < (_listFilmStripImages?.Count ?? 0);

            if (result)
            {
                _listFilmStripImages.RemoveAt(index);
            }

            return result;
        }

        /// <summary>
        /// Marks each film-strip image with the bytes of all waterfall requests finished before its
        /// time offset. Requests are sorted by full time, and their times are added up to make a
        /// moving end point. For example, with images at 150 and 400 ms and requests of 100 ms and
        /// 200 ms, the first image gets the first request's bytes. The second image moves past the
        /// 300 ms end point as well and gets the bytes of both requests.
        /// </summary>
        public void UpdateFilmStripDownloadedBytes()
        {
            int filmStripCount = _listFilmStripImages != null ? _listFilmStripImages.Count : 0;

            // With no images there is nothing to mark, so the method returns before fetching any
            // requests.
            if (filmStripCount == 0)
            {
                return;
            }

            // The requests must come back as a List; any other collection makes the cast give
            // null, which returns early like an empty list.
            List<SyntheticNodeWaterfallMetric> waterfallMetricList = GetListWaterfallMetrics(false, true, false) as List<SyntheticNodeWaterfallMetric>;

            int metricCount = waterfallMetricList != null ? waterfallMetricList.Count : 0;

            if (metricCount == 0)
            {
                return;
            }

            // The sort must come before the walk, because the end point only moves forward.
            waterfallMetricList.Sort(CompareWaterfallMetricsByTotalTimeMSecFull);

            int filmStripIndex = 0;
            int metricIndex = 0;

            SyntheticNodeSnapshotImageData image = null;
            // The first request is taken before the loop, and its full time sets the first end
            // point.
            SyntheticNodeWaterfallMetric metric = waterfallMetricList[metricIndex++];
            int downloadedBytes = 0;
            int imageMaxTimeOffsetMSec = metric.TotalTimeMSecFull;

            for (; filmStripIndex < filmStripCount; ++filmStripIndex)
            {
                image = _listFilmStripImages[filmStripIndex];

                // Images are assumed to be in time order; an earlier image after a later one keeps
                // the larger byte total already reached.
                while ((metric != null) && (image.TimeOffsetMSec >= imageMaxTimeOffsetMSec))
                {
                    // Each request's bytes count once, when the walk passes its end point;
                    // GetTotalBytesWithCacheCheck supplies the byte value.
                    downloadedBytes += metric.GetTotalBytesWithCacheCheck();

                    metric = metricIndex < metricCount ? waterfallMetricList[metricIndex++] : null;
                    // When the requests run out, metric becomes null and the end point stops
                    // moving, so every later image gets the full total.
                    imageMaxTimeOffsetMSec += metric?.TotalTimeMSecFull ?? 0;
                }

                // Every image gets the running total, even one before the first end point, which
                // gets zero.
                image.CompletedResponseBytes = downloadedBytes;
            }

            // Only the last image's capture file gets the page's total bytes, clamped to the int
            // range; a null total counts as zero.
            if (image != null)
            {
                ImageCaptureData captureData = image.ImageCapture;
                CaptureFileData captureFileData = captureData?.CaptureFileDataObject;

                if (captureFileData != null)
                {
                    // For example, a page total of 3,000,000,000 bytes stores int.MaxValue, and a
                    // negative total stores zero.
                    captureFileData.TotalDownloadedBytes = (int)Math.Min((long)int.MaxValue, Math.Max(0L, ByteLengthTotalPage ?? 0L));
                }
            }
        }

        #endregion Film Strip Methods
    }
}
