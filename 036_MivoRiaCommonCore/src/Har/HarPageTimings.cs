/*
 * Holds a page's timing figures as eleven optional values, nine integers and two floats, where
 * null means the figure is absent. Write emits only the values that are set, and always uses the
 * long JSON key names. Read first calls Clear, then accepts either the short or the long key for
 * each value, preferring the short one, and skips any value of zero. Equals treats a missing value
 * and zero as the same, which fits with Read dropping zeros. Randomize also starts from Clear and
 * then fills each value independently.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
    /// <summary>
    /// Implements the Write/Read/Randomize/Clear contract also used by HarPageTimingsContainer and
    /// HarPostData, so instances can be nested in those JSON and random generation paths.
    /// </summary>
    public class HarPageTimings : IEquatable<HarPageTimings>, IJsonReaderWriter, IRandomize
    {
        #region randomize keys

        /// <summary>
        /// Public key strings, each passed to the constructor of its matching static
        /// RandomizeParameter below; RandomizeHasValueKey names the one parameter that every
        /// field's presence draw shares.
        /// </summary>
        public const string RandomizeHasValueKey = "HarPageTimings.HasValue";
        public const string RandomizeOnAverageFramesPerSecondKey = "HarPageTimings.OnAverageFramesPerSecond";
        public const string RandomizeOnContentLoadKey = "HarPageTimings.OnContentLoad";
        public const string RandomizeOnFirstPaintKey = "HarPageTimings.OnFirstPaint";
        public const string RandomizeOnFirstContentfulPaintKey = "HarPageTimings.OnFirstContentfulPaint";
        public const string RandomizeOnLoadKey = "HarPageTimings.OnLoad";
        public const string RandomizeOnRenderStartKey = "HarPageTimings.OnRenderStart";
        public const string RandomizeOnStopKey = "HarPageTimings.OnStop";
        public const string RandomizeOnTimeToInteractiveKey = "HarPageTimings.OnTimeToInteractive";
        public const string RandomizeOnVisuallyCompleteKey = "HarPageTimings.OnVisuallyComplete";
        public const string RandomizeOnLargestContentfulPaintKey = "HarPageTimings.OnLargestContentfulPaint";
        public const string RandomizeOnCumulativeLayoutShiftKey = "HarPageTimings.OnCumulativeLayoutShift";
        
#endregion

        #region json keys

        /// <summary>
        /// Long and short JSON names for each value. Write uses only the long names. Read tries the
        /// short name first and falls back to the long one, so a document holding both uses the
        /// short entry. The layout shift key has no "on" prefix, even though its constant name
        /// does.
        /// </summary>
        internal const string JsonKeyAverageFramesPerSecond = "averageFramesPerSecond";
        internal const string JsonKeyAverageFramesPerSecondAbbreviated = "fps";
        internal const string JsonKeyOnContentLoad = "onContentLoad";
        internal const string JsonKeyOnContentLoadAbbreviated = "content";
        internal const string JsonKeyOnCumulativeLayoutShift = "cumulativeLayoutShift";
        internal const string JsonKeyOnCumulativeLayoutShiftAbbreviated = "cls";
        internal const string JsonKeyOnFirstPaint = "onFirstPaint";
        internal const string JsonKeyOnFirstPaintAbbreviated = "fp";
        internal const string JsonKeyOnFirstContentfulPaint = "onFirstContentfulPaint";
        internal const string JsonKeyOnFirstContentfulPaintAbbreviated = "fcp";
        internal const string JsonKeyOnLargestContentfulPaint = "onLargestContentfulPaint";
        internal const string JsonKeyOnLargestContentfulPaintAbbreviated = "lcp";
        internal const string JsonKeyOnLoad = "onLoad";
        internal const string JsonKeyOnLoadAbbreviated = "load";
        internal const string JsonKeyOnRenderStart = "onRenderStart";
        internal const string JsonKeyOnRenderStartAbbreviated = "render";
        internal const string JsonKeyOnStop = "onStop";
        internal const string JsonKeyOnStopAbbreviated = "stop";
        internal const string JsonKeyOnTimeToInteractive = "onTimeToInteractive";
        internal const string JsonKeyOnTimeToInteractiveAbbreviated = "tti";
        internal const string JsonKeyOnVisuallyComplete = "onVisuallyComplete";
        internal const string JsonKeyOnVisuallyCompleteAbbreviated = "vct";

        #endregion

        #region randomizer parameters

        /// <summary>
        /// Shared by all eleven presence draws in Randomize; each draw is a separate call, so the
        /// fields are chosen present or absent independently of one another.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasValue = new(RandomizeHasValueKey, 1, 1, 1,
            1, 0);
        /// <summary>
        /// One parameter per value, each built with its matching key constant; the two float fields
        /// pass theirs to RandomFloat and the nine integer fields to RandomInt.
        /// </summary>
        private static readonly RandomizeParameter RandomizeOnAverageFramesPerSecond =
            new(RandomizeOnAverageFramesPerSecondKey, -1, 240);
        private static readonly RandomizeParameter RandomizeOnContentLoad = new(RandomizeOnContentLoadKey, -1,
            10000);
        private static readonly RandomizeParameter RandomizeOnCumulativeLayoutShift =
            new(RandomizeOnCumulativeLayoutShiftKey, 0, 1);
        private static readonly RandomizeParameter RandomizeOnFirstPaint =
            new(RandomizeOnFirstPaintKey, -1, 30000);
        private static readonly RandomizeParameter RandomizeOnFirstContentfulPaint =
            new(RandomizeOnFirstContentfulPaintKey, -1, 30000);
        private static readonly RandomizeParameter RandomizeOnLargestContentfulPaint =
            new(RandomizeOnLargestContentfulPaintKey, -1, 30000);

        private static readonly RandomizeParameter RandomizeOnLoad = new(RandomizeOnLoadKey, -1, 30000);
        private static readonly RandomizeParameter RandomizeOnRenderStart = new(RandomizeOnRenderStartKey, -1, 2000);
        private static readonly RandomizeParameter RandomizeOnStop = new(RandomizeOnStopKey, -1, 30000);

        private static readonly RandomizeParameter RandomizeOnTimeToInteractive =
            new(RandomizeOnTimeToInteractiveKey, -1, 30000);

        private static readonly RandomizeParameter RandomizeOnVisuallyComplete =
            new(RandomizeOnVisuallyCompleteKey, -1, 30000);

        #endregion

        #region data


        /// <summary>
        /// Backing fields; null means the figure was never set or was cleared, and such fields are
        /// left out of the JSON entirely rather than written as null.
        /// </summary>
        private float? _averageFramesPerSecond;
        private int? _onContentLoad;
        private float? _cumulativeLayoutShift;
        private int? _onFirstPaint;
        private int? _onFirstContentfulPaint;
        private int? _onLargestContentfulPaint;
        private int? _onLoad;
        private int? _onRenderStart;
        private int? _onStop;
        private int? _onTimeToInteractive;
        private int? _onVisuallyComplete;


        #endregion

        #region properties

        /// <summary>
        /// One of the two float values; Read takes it through FloatObject rather than
        /// IntegerObject, and Write wraps it as a float without the long cast the integer timings
        /// get.
        /// </summary>
        public float? AverageFramesPerSecond
        {
            get => _averageFramesPerSecond;
            set => _averageFramesPerSecond = value;
        }

        public int? OnContentLoad
        {
            get => _onContentLoad;
            set => _onContentLoad = value;
        }

        /// <summary>
        /// The second float value; Read stores it only when FloatObject is not zero, so a layout
        /// shift of exactly 0 comes back as null after a round trip.
        /// </summary>
        public float? CumlativeLayoutShift
        {
            get => _cumulativeLayoutShift;
            set => _cumulativeLayoutShift = value;
        }

        public int? OnFirstPaint
        {
            get => _onFirstPaint;
            set => _onFirstPaint = value;
        }

        public int? OnFirstContentfulPaint
        {
            get => _onFirstContentfulPaint;
            set => _onFirstContentfulPaint = value;
        }

        public int? OnLargestContentfulPaint
        {
            get => _onLargestContentfulPaint;
            set => _onLargestContentfulPaint = value;
        }

        public int? OnLoad
        {
            get => _onLoad;
            set => _onLoad = value;
        }

        public int? OnRenderStart
        {
            get => _onRenderStart;
            set => _onRenderStart = value;
        }

        public int? OnStop
        {
            get => _onStop;
            set => _onStop = value;
        }

        public int? OnTimeToInteractive
        {
            get => _onTimeToInteractive;
            set => _onTimeToInteractive = value;
        }

        public int? OnVisuallyComplete
        {
            get => _onVisuallyComplete;
            set => _onVisuallyComplete = value;
        }

        #endregion
        
        /// <summary>
        /// Leaves every value null, so Write produces a JSON object with no entries.
        /// </summary>
        public HarPageTimings() {}

        /// <summary>
        /// Sets only the four timings named; the other seven stay null and Write omits them.
        /// </summary>
        public HarPageTimings(int? onContentLoad, int? onLoad, int? onRenderStart, int? onStop)
        {
            _onContentLoad = onContentLoad;
            _onLoad = onLoad;
            _onRenderStart = onRenderStart;
            _onStop = onStop;
        }
        
        /// <summary>
        /// Parameter order differs from field order: the four core timings come first, then first
        /// paint, first contentful paint, frame rate, time to interactive, visually complete,
        /// largest contentful paint and layout shift. Most arguments are int?, so a swapped
        /// positional argument still compiles; named arguments avoid that.
        /// </summary>
        public HarPageTimings(int? onContentLoad, int? onLoad, int? onRenderStart, int? onStop, int? onFirstPaint, int? onFirstContentfulPaint, float? averageFramesPerSecond, int? onTimeToInteractive, int? onVisuallyComplete, int? onLargestContentfulPaint, float? cumulativeLayoutShift)
        {
            _averageFramesPerSecond = averageFramesPerSecond;
            _onContentLoad = onContentLoad;
            _onFirstPaint = onFirstPaint;
            _onFirstContentfulPaint = onFirstContentfulPaint;
            _onLoad = onLoad;
            _onRenderStart = onRenderStart;
            _onStop = onStop;
            _onTimeToInteractive = onTimeToInteractive;
            _onVisuallyComplete = onVisuallyComplete;
            _onLargestContentfulPaint = onLargestContentfulPaint;
            _cumulativeLayoutShift = cumulativeLayoutShift;
        }

        public void Write(out JsonObject writer)
        {
            // The 5 is only the starting capacity; the dictionary grows if more of the eleven
            // values are set.
            var childWriter = new Dictionary<string, JsonObject>(5);
            writer                                            = new JsonObject(childWriter);
            // Each value is added only when it has a value, so an absent field leaves no key
            // instead of a JSON null.
            if (_averageFramesPerSecond.HasValue)
                childWriter[JsonKeyAverageFramesPerSecond] = new JsonObject(_averageFramesPerSecond.Value);
            // Float values are wrapped as floats, with no cast.
            if (_cumulativeLayoutShift.HasValue)
                childWriter[JsonKeyOnCumulativeLayoutShift] = new JsonObject(_cumulativeLayoutShift.Value);
            // Integer timings are widened to long before wrapping; int to long cannot lose data.
            if (_onContentLoad.HasValue)
                childWriter[JsonKeyOnContentLoad] = new JsonObject((long)_onContentLoad.Value);
            if (_onFirstPaint.HasValue)
                childWriter[JsonKeyOnFirstPaint] = new JsonObject((long)_onFirstPaint.Value);
            if (_onFirstContentfulPaint.HasValue)
                childWriter[JsonKeyOnFirstContentfulPaint] = new JsonObject((long)_onFirstContentfulPaint.Value);
            if (_onLargestContentfulPaint.HasValue)
                childWriter[JsonKeyOnLargestContentfulPaint] = new JsonObject((long)_onLargestContentfulPaint.Value);
            if (_onLoad.HasValue) childWriter[JsonKeyOnLoad] = new JsonObject((long)_onLoad.Value);
            if (_onRenderStart.HasValue)
                childWriter[JsonKeyOnRenderStart] = new JsonObject((long)_onRenderStart.Value);
            if (_onStop.HasValue) childWriter[JsonKeyOnStop] = new JsonObject((long)_onStop.Value);
            if (_onTimeToInteractive.HasValue)
                childWriter[JsonKeyOnTimeToInteractive] = new JsonObject((long)_onTimeToInteractive.Value);
            if (_onVisuallyComplete.HasValue)
                childWriter[JsonKeyOnVisuallyComplete] = new JsonObject((long)_onVisuallyComplete.Value);
        }

        public void Read(JsonObject reader)
        {
            // Clearing first means any value whose key is missing, or present as zero, ends up
            // null instead of keeping what the object held before Read.
            Clear();
            JsonObject childReader;
            var dictionary = reader.DictionaryObject;
            // If the reader holds no dictionary, nothing below runs and every value stays null
            // from the Clear above.
            if (dictionary != null)
            {
                // The short key is tried first, and the long key only when it is missing, because
                // || stops at the first true result. A zero value counts as absent, so writing 0
                // and reading it back gives null; Equals still counts that pair as equal.
                if ((dictionary.TryGetValue(JsonKeyAverageFramesPerSecondAbbreviated, out childReader)
                        || dictionary.TryGetValue(JsonKeyAverageFramesPerSecond, out childReader))
                    && childReader.FloatObject != 0)
                    _averageFramesPerSecond = (float?)childReader.FloatObject;
                if ((dictionary.TryGetValue(JsonKeyOnCumulativeLayoutShiftAbbreviated, out childReader)
                        || dictionary.TryGetValue(JsonKeyOnCumulativeLayoutShift, out childReader))
                    && childReader.FloatObject != 0)
                    _cumulativeLayoutShift = (float?)childReader.FloatObject;
                // The zero test runs on the raw IntegerObject before it is cast down to int for
                // storage.
                if ((dictionary.TryGetValue(JsonKeyOnContentLoadAbbreviated, out childReader)
                        || dictionary.TryGetValue(JsonKeyOnContentLoad, out childReader))
                    && childReader.IntegerObject != 0)
                    _onContentLoad = (int)childReader.IntegerObject;
                if ((dictionary.TryGetValue(JsonKeyOnFirstPaintAbbreviated, out childReader)
                        || dictionary.TryGetValue(JsonKeyOnFirstPaint, out childReader))
                    && childReader.IntegerObject != 0)
                    _onFirstPaint = (int)childReader.IntegerObject;
                if ((dictionary.TryGetValue(JsonKeyOnFirstContentfulPaintAbbreviated, out childReader)
                        || dictionary.TryGetValue(JsonKeyOnFirstContentfulPaint, out childReader))
                    && childReader.IntegerObject != 0)
                    _onFirstContentfulPaint = (int)childReader.IntegerObject;
                if ((dictionary.TryGetValue(JsonKeyOnLargestContentfulPaintAbbreviated, out childReader)
                        || dictionary.TryGetValue(JsonKeyOnLargestContentfulPaint, out childReader))
                    && childReader.IntegerObject != 0)
                    _onLargestContentfulPaint = (int)childReader.IntegerObject;
                if ((dictionary.TryGetValue(JsonKeyOnLoadAbbreviated, out childReader)
                        || dictionary.TryGetValue(JsonKeyOnLoad, out childReader))
                    && childReader.IntegerObject != 0)
                    _onLoad = (int)childReader.IntegerObject;
                if ((dictionary.TryGetValue(JsonKeyOnRenderStartAbbreviated, out childReader)
                        || dictionary.TryGetValue(JsonKeyOnRenderStart, out childReader))
                    && childReader.IntegerObject != 0)
                    _onRenderStart = (int)childReader.IntegerObject;
                if ((dictionary.TryGetValue(JsonKeyOnStopAbbreviated, out childReader)
                        || dictionary.TryGetValue(JsonKeyOnStop, out childReader))
                    && childReader.IntegerObject != 0)
                    _onStop = (int)childReader.IntegerObject;
                if ((dictionary.TryGetValue(JsonKeyOnTimeToInteractiveAbbreviated, out childReader)
                        || dictionary.TryGetValue(JsonKeyOnTimeToInteractive, out childReader))
                    && childReader.IntegerObject != 0)
                    _onTimeToInteractive = (int)childReader.IntegerObject;
                if ((dictionary.TryGetValue(JsonKeyOnVisuallyCompleteAbbreviated, out childReader)
                        || dictionary.TryGetValue(JsonKeyOnVisuallyComplete, out childReader))
                    && childReader.IntegerObject != 0)
                    _onVisuallyComplete = (int)childReader.IntegerObject;
            }
        }

        /// <summary>
        /// Compares all eleven values after GetValueOrDefault, so null and zero match: 0 on one
        /// side and null on the other counts as equal. The float values use float.Equals, under
        /// which NaN equals NaN.
        /// </summary>
        public bool Equals(HarPageTimings other)
        {
            // && stops at the first differing value, so later values are not compared once one
            // differs.
            var result = _averageFramesPerSecond.GetValueOrDefault().Equals(other._averageFramesPerSecond.GetValueOrDefault())
                         && _cumulativeLayoutShift.GetValueOrDefault().Equals(other._cumulativeLayoutShift.GetValueOrDefault())
                         && _onContentLoad.GetValueOrDefault().Equals(other._onContentLoad.GetValueOrDefault())
                         && _onLoad.GetValueOrDefault().Equals(other._onLoad.GetValueOrDefault())
                         && _onFirstPaint.GetValueOrDefault().Equals(other._onFirstPaint.GetValueOrDefault())
                         && _onFirstContentfulPaint.GetValueOrDefault().Equals(other._onFirstContentfulPaint.GetValueOrDefault())
                         && _onLargestContentfulPaint.GetValueOrDefault().Equals(other._onLargestContentfulPaint.GetValueOrDefault())
                         && _onRenderStart.GetValueOrDefault().Equals(other._onRenderStart.GetValueOrDefault())
                         && _onStop.GetValueOrDefault().Equals(other._onStop.GetValueOrDefault())
                         && _onTimeToInteractive.GetValueOrDefault().Equals(other._onTimeToInteractive.GetValueOrDefault())
                         && _onVisuallyComplete.GetValueOrDefault().Equals(other._onVisuallyComplete.GetValueOrDefault());
            return result;
        }

        /// <summary>
        /// Starts from Clear so every value not chosen ends null. For each of the eleven values it
        /// first draws a boolean with the shared RandomizeHasValue parameter. Only when that is
        /// true does it draw the value from the field's own parameter. This runs in field order
        /// from frame rate to visually complete.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            // The caller's parameters dictionary is passed unchanged to every RandomizeUtility
            // call, together with the field's static default.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _averageFramesPerSecond = RandomizeUtility.RandomFloat(parameters,
                    RandomizeOnAverageFramesPerSecond);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _cumulativeLayoutShift = RandomizeUtility.RandomFloat(parameters, RandomizeOnCumulativeLayoutShift);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _onContentLoad = RandomizeUtility.RandomInt(parameters, RandomizeOnContentLoad);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _onFirstPaint = RandomizeUtility.RandomInt(parameters, RandomizeOnFirstPaint);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _onFirstContentfulPaint = RandomizeUtility.RandomInt(parameters, RandomizeOnFirstContentfulPaint);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _onLargestContentfulPaint = RandomizeUtility.RandomInt(parameters, RandomizeOnLargestContentfulPaint);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _onLoad = RandomizeUtility.RandomInt(parameters, RandomizeOnLoad);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _onRenderStart = RandomizeUtility.RandomInt(parameters, RandomizeOnRenderStart);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _onStop = RandomizeUtility.RandomInt(parameters, RandomizeOnStop);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _onTimeToInteractive = RandomizeUtility.RandomInt(parameters, RandomizeOnTimeToInteractive);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _onVisuallyComplete = RandomizeUtility.RandomInt(parameters, RandomizeOnVisuallyComplete);
        }

        /// <summary>
        /// Resets all eleven values to null; Read and Randomize both call it before filling
        /// anything in.
        /// </summary>
        public void Clear()
        {
            _averageFramesPerSecond = null;
            _onContentLoad = null;
            _cumulativeLayoutShift = null;
            _onFirstPaint = null;
            _onFirstContentfulPaint = null;
            _onLargestContentfulPaint = null;
            _onLoad = null;
            _onRenderStart = null;
            _onStop = null;
            _onTimeToInteractive = null;
            _onVisuallyComplete = null;
        }
    }
}
