/*
 * Holds Apdex counts for one threshold and turns them into a score from 0 to 100. CheckTolerance
 * sorts single samples into satisfied or tolerating, Aggregate merges in sums from other
 * instances, and GenerateScore derives the byte score from the counter and the two counts. The
 * threshold and frustration ratio setters keep a cached tolerating threshold in step, and the
 * per-sample checks read that cached value. Binary and JSON forms carry the same fields, and the
 * stored Version decides which trailing fields exist: version 1 has threshold, counter and score,
 * version 2 adds the ratio, and version 3 adds the two counts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	/// The ApdexData class is used to score frustration.
    /// 
    /// Scoring:
    /// Satisfied: value <= threshold
    /// Tolerating: threshold < value <= threshold * FrustrationRatio
    /// Frustrated: threshold * FrustrationRatio < value
    /// 
    /// ApdexUser = (Satisfied + (Tolerating/2)) / Total
	/// </summary>
	[Serializable]
	[DataContract]
	public class ApdexData :
		BaseVersionedData,
		ICloneable, IEquatable<ApdexData>, IJsonReaderWriter, IRandomize
	{
		/// <summary>
		/// Score from 0 to 100 as produced by the static GenerateScore; setting the counts does not
		/// update it, only GenerateScore() and Aggregate recompute it.
		/// </summary>
		private byte _score;
		private float _threshold;
		private float _frustrationRatio;
		/// <summary>
		/// Total number of samples; frustrated samples are not stored but derived as counter minus
		/// satisfied and tolerating.
		/// </summary>
		private int _counter;
		private int _countSatisfied;
		private int _countTolerating;
		/// <summary>
		/// Cached upper bound of the tolerating band, threshold * frustration ratio; it is never
		/// serialized, so the setters and binary Read recompute it.
		/// </summary>
		private float _toleratingThreshold;

		public ApdexData()
		{
		}
		/// <summary>
		/// Requests a frustration ratio of 4 and a zero counter; the ratio still passes through the
		/// FrustrationRatio setter's limit check.
		/// </summary>
		public ApdexData(float threshold) :
            this(threshold, 4.0f, 0)
		{
        }
		public ApdexData(float threshold, float frustrationRatio) :
            this(threshold, frustrationRatio, 0)
		{
        }
        public ApdexData(float threshold, float frustrationRatio, int counter) :
            this(threshold, frustrationRatio, counter, 0)
        {
        }
        public ApdexData(float threshold, float frustrationRatio, int counter, byte score)
        {
			// Both values go through the setters, so the ratio is limit-checked and the second
			// setter leaves the tolerating threshold computed from both values.
			FrustrationRatio = frustrationRatio;
			Threshold = threshold;
            _counter = counter;
			_score = score;
        }
		public ApdexData(ApdexData copyFrom) :
			base(copyFrom)
		{
			// The ratio field is copied before the Threshold setter below runs, so the tolerating
			// threshold is recomputed from the copied ratio; the ratio is not re-validated.
			_frustrationRatio = copyFrom._frustrationRatio;
			Threshold = copyFrom._threshold;
			_counter = copyFrom._counter;
            _countSatisfied = copyFrom._countSatisfied;
            _countTolerating = copyFrom._countTolerating;
			_score = copyFrom._score;
		}
		/// <summary>
		/// Takes only the counts from the measurement, cast from uint to int, and derives the score
		/// from them; threshold and ratio keep their zero defaults.
		/// </summary>
		public ApdexData(ApdexMeasurement copyFrom)
		{
            _counter = (int)copyFrom.Counter;
            _countSatisfied = (int)copyFrom.CountSatisfied;
            _countTolerating = (int)copyFrom.CountTolerating;
            GenerateScore();
        }

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Delegates to RandomizeUtility with this class's current version and version key,
			// giving the parameters for randomizing a given version.
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		///<summary>
		/// generate a score 
        /// 0 = frustrated
		///</summary>
		public static byte GenerateScore(long countTotal, long countSatisfied, long countTolerating)
		{
			// The score stays 0 when there are no samples or when satisfied plus tolerating
			// exceeds the total, so an empty or inconsistent set scores as fully frustrated.
			byte score = 0;

			if ((0 < countTotal) && (countTotal >= (countSatisfied + countTolerating)))
			{
				// Tolerating samples count half: total 10, satisfied 6 and tolerating 2 give (6 +
				// 1) / 10 = 0.7, a score of 70. The result lies in 0..1, so the byte cast cannot
				// overflow. Math.Round rounds halves to even by default, so total 200 with one
				// satisfied gives 0.5, which rounds to 0 without the small offset and to 1 with
				// it.
				double partAtp = (double)(countSatisfied + (double)countTolerating / 2.0) / (double)countTotal;
				//uses 1e-6 to round values on the rounding boundary up
				score = (byte)Math.Max(0.0, Math.Round((100.0 * partAtp) + 1e-6, 0));
			}
			return score;
        }
        #region ICloneable Members

		public object Clone()
		{
			// Returns a full copy through the copy constructor, including the base versioned data.
			return new ApdexData(this);
		}

		#endregion
		#region IMonitor Members

		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();
			// Opens the table and its header row; the columns must stay in the same order as the
			// cells written by GetMonitorContent.
			html.Table().
				Tr().
				Th("Threshold").
				Th("Frustration-Ratio").
				Th("Counter").
				Th("Score").
                Th("Count-Satisfied").
                Th("Count-Tolerating").
				TrEnd();
			return html.ToString();

		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();

			// Writes one row per instance; the counter uses format n3, which prints group
			// separators and three decimals, so 1234 appears as 1,234.000.
			html.Tr().
				Td(_threshold.ToString("f2", CultureInfo.InvariantCulture), "right").
				Td(_frustrationRatio.ToString("f2", CultureInfo.InvariantCulture), "right").
				Td(_counter.ToString("n3", CultureInfo.InvariantCulture), "right").
				Td(_score.ToString(CultureInfo.InvariantCulture), "right").
				Td(_countSatisfied.ToString(CultureInfo.InvariantCulture), "right").
				Td(_countTolerating.ToString(CultureInfo.InvariantCulture), "right").
				TrEnd();
			return html.ToString();

		}

		#endregion
		#region IVersion Members

        [DataMember]
		public byte Score
		{
			get { return _score; }
            set { _score = value; }
		}

        [DataMember]
		public float FrustrationRatio
		{
			get { return _frustrationRatio; }
			// Limit-checks the value through FeederApdexThreshold before storing it, then
			// refreshes the cached tolerating threshold.
			set
			{
				_frustrationRatio = FeederApdexThreshold.FrustrationRatioLimits.Validate(value);
                // generate toleratingThreshold
                _toleratingThreshold = _frustrationRatio * _threshold;
			}
        }

        [DataMember]
        public float Threshold
        {
            get { return _threshold; }
            // No limit check here; only the tolerating threshold is refreshed, so threshold 2 with
            // ratio 4 gives 8.
            set
            {
                _threshold = value;
                // generate toleratingThreshold
                _toleratingThreshold = _frustrationRatio * _threshold;
            }
        }

        [DataMember]
        public int Counter
        {
            get { return _counter; }
            set { _counter = value; }
        }
        /// <summary>
        /// Derived, not stored: a counter of 100 with 70 satisfied and 20 tolerating gives 10.
        /// </summary>
        public int CountFrustrated
        {
            get { return _counter - (_countSatisfied + _countTolerating); }
        }
        [DataMember]
        public int CountSatisfied
        {
            get { return _countSatisfied; }
            set { _countSatisfied = value; }
        }
        [DataMember]
        public int CountTolerating
        {
            get { return _countTolerating; }
            set { _countTolerating = value; }
        }

        #endregion
		#region IBaseVersionedData Members

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        #endregion
        #region IJsonReaderWriter

        public const byte CurrentVersionValue = 3;
		public const string ClassName = "ApdexData";
        /// <summary>
        /// Number of JSON array elements for the current Version: 4 up to version 1, 5 for version
        /// 2 and 7 from version 3. Write uses it as the list capacity.
        /// </summary>
        public virtual int JsonSize
        {
            get
            {
                byte version = Version;
                return 
                    (2 < version)
                    ? JsonSizeV3
                        : ((1 < version)
                            ? JsonSizeV2
                            : JsonSizeV1);
            }
        }
		#endregion
		#region Serializable

		/// <summary>
		/// Element counts per version: version, threshold, counter and score; then the frustration
		/// ratio is added; then the satisfied and tolerating counts.
		/// </summary>
		const int JsonSizeV1 = 4;
        const int JsonSizeV2 = 5;
        const int JsonSizeV3 = 7;
		/// <summary>
		/// The field order here is the binary format and must match Read; fields of later versions
		/// are only appended, so an older layout is a prefix of a newer one.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			writer.Write(_threshold);
			writer.Write(_counter);
			writer.Write(_score);

            byte version = Version;
			if (1 < version)
			{
				writer.Write(_frustrationRatio);
                if (2 < version)
                {
                    writer.Write(_countSatisfied);
                    writer.Write(_countTolerating);
                }
			}
		}

		public void Write(out JsonObject writer)
		{
            // A JSON array led by the version, then the same fields in the same order as the
            // binary writer, so Read(JsonObject) can decode it by position.
            List<JsonObject> jsons = new List<JsonObject>(JsonSize)
            {
                new JsonObject((long)Version),
                new JsonObject(_threshold),
                new JsonObject((long)_counter),
                new JsonObject((long)_score)
            };

            byte version = Version;
            if (1 < version)
            {
                jsons.Add(new JsonObject(_frustrationRatio));
                if (2 < version)
                {
                    jsons.Add(new JsonObject((long)_countSatisfied));
                    jsons.Add(new JsonObject((long)_countTolerating));
                }
            }

            writer = new JsonObject(jsons);
		}

		public override void Read(BinaryReader reader)
		{
			// Reads the base part first, as Write does, and then uses Version to decide which
			// trailing fields follow.
			base.Read(reader);
			_threshold = reader.ReadSingle();
			_counter = reader.ReadInt32();
			_score = reader.ReadByte();
            byte version = Version;
            // The counts are reset so that data older than version 3 does not keep counts left
            // from an earlier state of this object.
            _countSatisfied = 0;
            _countTolerating = 0;
            if (1 < version)
			{
				_frustrationRatio = reader.ReadSingle();
                if (2 < version)
                {
                    _countSatisfied = reader.ReadInt32();
                    _countTolerating = reader.ReadInt32();
                }
			}
			else
			{
				// Version 1 data carries no ratio, so the default from the frustration ratio
				// limits is used.
				_frustrationRatio = FeederApdexThreshold.FrustrationRatioLimits.DefaultFloat;
			}
			// Refreshed here because the fields above are assigned directly and bypass the
			// setters.
			_toleratingThreshold = _frustrationRatio * _threshold;
		}

		public void Read(JsonObject reader)
		{
			// At least the four version-1 elements are required; the leading element sets Version,
			// which then decides how many more elements are read by position.
			reader.ValidateArray(JsonSizeV1);

			IList<JsonObject> jsons = reader.ArrayObject;
			int index = 0;
			Version = (byte)jsons[index++].IntegerObject;
			_threshold = (float)jsons[index++].FloatObject;
			_counter = (int)jsons[index++].IntegerObject;
            _score = (byte)jsons[index++].IntegerObject;
            byte version = Version;
            _countSatisfied = 0;
            _countTolerating = 0;
            if (1 < version)
			{
				// The setter is used here, so the ratio is limit-checked and, with _threshold
				// already read, the tolerating threshold is refreshed.
				FrustrationRatio = (float)jsons[index++].FloatObject;
                if (2 < version)
                {
                    _countSatisfied = (int)jsons[index++].IntegerObject;
                    _countTolerating = (int)jsons[index++].IntegerObject;
                }
            }
			else
			{
				FrustrationRatio = FeederApdexThreshold.FrustrationRatioLimits.DefaultFloat;
			}
		}
		#endregion
		#region "Pairs"
        public double PercentileFrustrated
        {
			// All percentages use CounterNonNullable as the base and pass 3 as the last argument
			// to MathUtility.GetPercentage.
			get { return MathUtility.GetPercentage(CountFrustrated, CounterNonNullable, 3); }
        }

        public double PercentileNotFrustrated
        {
			// Counts every sample that is satisfied or tolerating.
			get { return MathUtility.GetPercentage(CounterNonNullable - CountFrustrated, CounterNonNullable, 3); }
        }

        public double PercentileSatisfied
        {
			get { return MathUtility.GetPercentage(CounterSatisfied, CounterNonNullable, 3); }
        }

        public double PercentileTolerating
        {
			get { return MathUtility.GetPercentage(CounterTolerating, CounterNonNullable, 3); }
        }

        public double CounterNonNullable
        {
            get { return _counter; }
        }

        public double? CounterNullable
        {
            // Null for a zero or negative counter, so callers can tell "no samples" apart from a
            // real value.
            get { return (0 >= _counter) ? null : (double?)_counter; }
        }

		public long CounterSatisfied
		{
			get { return _countSatisfied; }
			// Accepts a long but stores an int, capped at int.MaxValue: 3,000,000,000 is stored as
			// 2,147,483,647.
			set { _countSatisfied = (int)Math.Min(int.MaxValue, value); }
		}

		public long CounterTolerating
		{
			get { return _countTolerating; }
			set { _countTolerating = (int)Math.Min(int.MaxValue, value); }
		}
		#endregion
        #region Randomize

		/// <summary>
		/// Keys that name the randomize parameters below; each is prefixed with the class name.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeCounterKey = ClassName + ".Counter";
        public const string RandomizeCountSatisfiedKey = ClassName + ".CountSatisfied";
        public const string RandomizeCountToleratingKey = ClassName + ".CountTolerating";
        public const string RandomizeFrustrationRatioKey = ClassName + ".FrustrationRatio";
		public const string RandomizeScoreKey = ClassName + ".Score";
		public const string RandomizeThresholdKey = ClassName + ".Threshold";

		/// <summary>
		/// Defaults: the version comes from a list holding only the current version, the counter
		/// lies between 5000 and 10000, satisfied between 4000 and 5000 and tolerating between 1000
		/// and 2000, so the clamp in Randomize often applies.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
		private static readonly RandomizeParameter RandomizeCounter = new RandomizeParameter(RandomizeCounterKey, 5000, 10000);
		private static readonly RandomizeParameter RandomizeCountSatisfied = new RandomizeParameter(RandomizeCountSatisfiedKey, 4000, 5000);
		private static readonly RandomizeParameter RandomizeCountTolerating = new RandomizeParameter(RandomizeCountToleratingKey, 1000, 2000);
		private static readonly RandomizeParameter RandomizeFrustrationRatio = new RandomizeParameter(RandomizeFrustrationRatioKey, 2, 5);
		private static readonly RandomizeParameter RandomizeScore = new RandomizeParameter(RandomizeScoreKey, 0, 100);
		private static readonly RandomizeParameter RandomizeThreshold = new RandomizeParameter(RandomizeThresholdKey, 1, 10000);


		#region IEquatable<ApdexData> Members

		public bool Equals(ApdexData other)
		{
			// Compares every serialized field plus the base data; the cached tolerating threshold
			// is left out because it follows from threshold and ratio.
			bool equals =
				base.Equals(other) &&
				_threshold.Equals(other._threshold) &&
				_counter.Equals(other._counter) &&
				_countSatisfied.Equals(other._countSatisfied) &&
				_countTolerating.Equals(other._countTolerating) &&
				_score.Equals(other._score) &&
				_frustrationRatio.Equals(other._frustrationRatio);
			return equals;

		}

		#endregion
		#region IRandomize Members

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// The version is drawn first because it decides which further fields get random
			// values; older versions get zero counts, and version 1 gets the default ratio.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			Threshold = RandomizeUtility.RandomFloat(parameters, RandomizeThreshold);
			_counter = RandomizeUtility.RandomInt(parameters, RandomizeCounter);
			_score = RandomizeUtility.RandomByte(parameters, RandomizeScore);

            byte version = Version;
            _countSatisfied = 0;
            _countTolerating = 0;
            if (1 < version)
            {
                FrustrationRatio = RandomizeUtility.RandomFloat(parameters, RandomizeFrustrationRatio);
                if (2 < version)
                {
                    _countSatisfied = RandomizeUtility.RandomInt(parameters, RandomizeCountSatisfied);
                    _countTolerating = RandomizeUtility.RandomInt(parameters, RandomizeCountTolerating);
                    // keep the counts within the counter
                    if (_countSatisfied > _counter) _countSatisfied = _counter;
                    // Example: counter 5000, satisfied 4800 and tolerating 1500 sum to 6300, so
                    // tolerating drops to 200 and the frustrated count becomes 0.
                    if ((_countTolerating + _countSatisfied) > _counter)
                        _countTolerating = Math.Max(0, _counter - _countSatisfied);
                }
            }
            else
            {
                _frustrationRatio = FeederApdexThreshold.FrustrationRatioLimits.DefaultFloat;
            }
        }

		#endregion
		#endregion
        #region Logic
        public float GenerateScore(double value)
        {
            // Weight of one sample, matching the score formula: 1 within the threshold, 0.5 within
            // the tolerating threshold and 0 above it; with threshold 1 and ratio 4, a value of 3
            // gives 0.5.
            float score = 0.0f;
            if (value <= _threshold) score = 1.0f;
            else if (value <= _toleratingThreshold) score = 0.5f;

            return score;
        }

        public void Aggregate(ApdexData other)
        {
            // is empty so no effect
            if (other == null) return;
            // Adds the counter and the counts of the other instance, then recomputes the score;
            // this instance keeps its own threshold and ratio.
            _counter += other._counter;
            _countSatisfied += other._countSatisfied;
            _countTolerating += other._countTolerating;

            GenerateScore(); 
        }
        // pass the value to score
        public void CheckTolerance(double value)
        {
            // below threshold = satisfied
            if (value <= _threshold) _countSatisfied++;
            // below toleratingThreshold = tolerating
            else if (value <= _toleratingThreshold) _countTolerating++;
        }
        // pass the value to score
        public void CheckTolerance(double value, int count)
        {
            // below threshold = satisfied
            if (value <= _threshold) _countSatisfied += count;
            // below toleratingThreshold = tolerating
            else if (value <= _toleratingThreshold) _countTolerating += count;
        }

        public void GenerateScore()
        {
            // Recomputes the score from the current counter and counts. CheckTolerance only raises
            // the satisfied or tolerating count, so the counter has to be raised separately before
            // this call for frustrated samples to count.
            _score = GenerateScore(Counter, CountSatisfied, CountTolerating);
        }
        #endregion
    }
}
