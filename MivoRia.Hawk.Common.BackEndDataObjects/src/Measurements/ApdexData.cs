/*
 * Holds one versioned Apdex measurement: a satisfied threshold, a frustration ratio that sets the
 * tolerating limit, sample counts, and a 0–100 score. CheckTolerance sorts samples into satisfied
 * or tolerating against _threshold and the derived _toleratingThreshold. Counter is kept
 * separately, and frustrated is whatever remains of it. GenerateScore turns the counts into the
 * byte score. Binary IO, JSON IO and Randomize branch on Version the same way: version 2 and up
 * adds the ratio, and version 3 and up adds the satisfied and tolerating counts.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using static MivoRia.Common.Core.Randomize.RandomizeUtility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    [SuppressMessage("Microsoft.Naming", "CA1704")] // Spelling out Apdex is nicer.
    public class ApdexData : BaseVersionedData, ICloneable, IEquatable<ApdexData>, IJsonReaderWriter, IRandomize
    {
        /// <summary>
        /// Newest layout version; with it, serialization includes the ratio and both counts.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        public const string ClassName = "ApdexData";
        public const string RandomizeVersionKey = "ApdexData.Version";
        public const string RandomizeCounterKey = "ApdexData.Counter";
        public const string RandomizeCountSatisfiedKey = "ApdexData.CountSatisfied";
        public const string RandomizeCountToleratingKey = "ApdexData.CountTolerating";
        public const string RandomizeFrustrationRatioKey = "ApdexData.FrustrationRatio";
        public const string RandomizeScoreKey = "ApdexData.Score";
        public const string RandomizeThresholdKey = "ApdexData.Threshold";
        /// <summary>
        /// Element counts of the JSON array: version, threshold, counter and score make 4, the
        /// ratio makes 5, and the two counts make 7.
        /// </summary>
        private const int JsonSizeV1 = 4;
        private const int JsonSizeV2 = 5;
        private const int JsonSizeV3 = 4 + 3;
        /// <summary>
        /// Default value or bounds that Randomize draws from for each field, keyed by the public
        /// key names above.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
            RandomizeVersionKey, (long)CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeCounter = new RandomizeParameter(
            RandomizeCounterKey, 5000, 10000);
        private static readonly RandomizeParameter RandomizeCountSatisfied = new RandomizeParameter(
            RandomizeCountSatisfiedKey, 4000, 5000);
        private static readonly RandomizeParameter RandomizeCountTolerating = new RandomizeParameter(
            RandomizeCountToleratingKey, 1000, 2000);
        private static readonly RandomizeParameter RandomizeFrustrationRatio = new RandomizeParameter(
            RandomizeFrustrationRatioKey, 2, 5);
        private static readonly RandomizeParameter RandomizeScore = new RandomizeParameter(
            RandomizeScoreKey, 0, 100);
        private static readonly RandomizeParameter RandomizeThreshold = new RandomizeParameter(
            RandomizeThresholdKey, 1, 10000);
        private byte _score;
        private float _threshold;
        private float _frustrationRatio;
        private int _counter;
        private int _countSatisfied;
        private int _countTolerating;
        /// <summary>
        /// Derived cache equal to ratio times threshold, kept outside serialization and Equals;
        /// e.g. threshold 500 and ratio 4 give 2000. Every path that changes either input must
        /// recompute it.
        /// </summary>
        private float _toleratingThreshold;

        [DataMember]
        public byte Score { get => _score; set => _score = value; }

        [DataMember]
        public float FrustrationRatio
        {
            get => _frustrationRatio;
            set
            {
                // The stored ratio is whatever Validate returns, and the tolerating limit is
                // recomputed from it so it stays consistent whichever property is set last.
                _frustrationRatio = FeederApdexThreshold.FrustrationRatioLimits.Validate(value);
                _toleratingThreshold = _frustrationRatio * _threshold;
            }
        }

        [DataMember]
        public float Threshold
        {
            get => _threshold;
            set
            {
                _threshold = value;
                _toleratingThreshold = _frustrationRatio * _threshold;
            }
        }

        [DataMember]
        public int Counter { get => _counter; set => _counter = value; }

        /// <summary>
        /// Remainder after satisfied and tolerating, e.g. counter 100, satisfied 70, tolerating 20
        /// give 10; it is negative if the counts exceed Counter.
        /// </summary>
        public int CountFrustrated => (_counter - (_countSatisfied + _countTolerating));

        [DataMember]
        public int CountSatisfied { get => _countSatisfied; set => _countSatisfied = value; }

        [DataMember]
        public int CountTolerating { get => _countTolerating; set => _countTolerating = value; }

        /// <summary>
        /// Every percentile uses CounterNonNullable as its denominator.
        /// </summary>
        public double PercentileFrustrated => MathUtility.GetPercentage(CountFrustrated, CounterNonNullable, 3);

        public double PercentileNotFrustrated
            => MathUtility.GetPercentage(CounterNonNullable - CountFrustrated, CounterNonNullable, 3);

        public double PercentileSatisfied => MathUtility.GetPercentage(CounterSatisfied, CounterNonNullable, 3);

        public double PercentileTolerating => MathUtility.GetPercentage(CounterTolerating, CounterNonNullable, 3);

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Versions 0 and 1 share the four-element layout, and any version of 3 or more maps to
        /// seven elements.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704")] // coding spelling not international
        public virtual int JsonSize => Version switch
        {
            0 => JsonSizeV1,
            1 => JsonSizeV1,
            2 => JsonSizeV2,
            _ => JsonSizeV3
        };

        public double CounterNonNullable => _counter;

        /// <summary>
        /// Null when Counter is zero or negative, so callers can tell "no samples" from a real
        /// count.
        /// </summary>
        public double? CounterNullable => 0 >= _counter ? (double?)null : (double)_counter;

        /// <summary>
        /// Clamps values above int.MaxValue before narrowing into the int field.
        /// </summary>
        public long CounterSatisfied { get => _countSatisfied; set => _countSatisfied = (int)Math.Min(int.MaxValue, value); }

        public long CounterTolerating { get => _countTolerating; set => _countTolerating = (int)Math.Min(int.MaxValue, value); }

        public ApdexData() { }

        /// <summary>
        /// Uses a frustration ratio of 4, so the tolerating limit is four times the threshold.
        /// </summary>
        public ApdexData(float threshold) : this(threshold, 4f, 0, 0) { }

        public ApdexData(float threshold, float frustrationRatio)
            : this(threshold, frustrationRatio, 0, 0) { }

        public ApdexData(float threshold, float frustrationRatio, int counter) : this(
            threshold, frustrationRatio, counter, 0)
        { }

        /// <summary>
        /// Both property setters recompute the tolerating limit, so it ends up as frustrationRatio
        /// × threshold; both counts start at zero.
        /// </summary>
        public ApdexData(float threshold, float frustrationRatio, int counter, byte score)
        {
            FrustrationRatio = frustrationRatio;
            Threshold = threshold;
            _counter = counter;
            _score = score;
        }

        /// <summary>
        /// The ratio field is assigned before the Threshold setter runs, so the recomputed
        /// tolerating limit uses the copied ratio rather than zero.
        /// </summary>
        public ApdexData(ApdexData copyFrom) : base(copyFrom)
        {
            _frustrationRatio = copyFrom._frustrationRatio;
            Threshold = copyFrom._threshold;
            _counter = copyFrom._counter;
            _countSatisfied = copyFrom._countSatisfied;
            _countTolerating = copyFrom._countTolerating;
            _score = copyFrom._score;
        }

        /// <summary>
        /// Takes only the counts, narrowed to int; threshold and ratio stay 0, so the tolerating
        /// limit is 0. The score is derived from the copied counts.
        /// </summary>
        public ApdexData(ApdexMeasurement copyFrom)
        {
            _counter = (int)copyFrom.Counter;
            _countSatisfied = (int)copyFrom.CountSatisfied;
            _countTolerating = (int)copyFrom.CountTolerating;
            GenerateScore();
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
            byte version, IDictionary<string, RandomizeParameter> parameters)
            => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

        /// <summary>
        /// Standard Apdex: (satisfied + tolerating/2) / total, scaled to 0–100. E.g. 100, 70, 20
        /// give 0.8, which becomes 80. It returns 0 when the total is not positive or the counts
        /// exceed it. The tiny addend makes exact halves round up: 8, 1, 0 give 12.5, which becomes
        /// 13.
        /// </summary>
        public static byte GenerateScore(long countTotal, long countSatisfied, long countTolerating)
        {
            byte score = 0;
            if ((0 < countTotal) && ((countSatisfied + countTolerating) <= countTotal))
            {
                double r = (countSatisfied + (countTolerating / 2.0)) / countTotal;
                score = (byte)Math.Max(0, Math.Round(100.0 * r + 0.000001, 0));
            }
            return score;
        }

        /// <summary>
        /// Deep copy through the copy constructor.
        /// </summary>
        public object Clone() => new ApdexData(this);

        /// <inheritdoc/>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter page = new HtmlWriter();
            page.Table().Tr()
                .Th("Threshold").Th("Frustration-Ratio").Th("Counter").Th("Score")
                .Th("Count-Satisfied").Th("Count-Tolerating")
                .TrEnd();
            return page.ToString();
        }

        /// <inheritdoc/>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter page = new HtmlWriter();
            page.Tr()
                .Td(_threshold.ToString("f2", CultureInfo.InvariantCulture), "right")
                .Td(_frustrationRatio.ToString("f2", CultureInfo.InvariantCulture), "right")
                .Td(_counter.ToString("n3", CultureInfo.InvariantCulture), "right")
                .Td(_score.ToString(CultureInfo.InvariantCulture), "right")
                .Td(_countSatisfied.ToString(CultureInfo.InvariantCulture), "right")
                .Td(_countTolerating.ToString(CultureInfo.InvariantCulture), "right")
                .TrEnd();
            return page.ToString();
        }

        /// <summary>
        /// Field order after the base data must mirror Read(BinaryReader): threshold, counter,
        /// score, then the ratio for version 2 and up, then both counts for version 3 and up.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_threshold);
            writer.Write(_counter);
            writer.Write(_score);
            byte v = Version;
            if (1 < v)
            {
                writer.Write(_frustrationRatio);
                if (2 < v)
                {
                    writer.Write(_countSatisfied);
                    writer.Write(_countTolerating);
                }
            }
        }

        /// <summary>
        /// Writes a flat array whose first element is Version; Read(JsonObject) consumes it by
        /// position in the same order.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            List<JsonObject> objects = new List<JsonObject>(JsonSize)
            {
                new JsonObject((long)Version),
                new JsonObject(_threshold),
                new JsonObject((long)_counter),
                new JsonObject((long)_score)
            };
            byte v = Version;
            if (1 < v)
            {
                objects.Add(new JsonObject(_frustrationRatio));
                if (2 < v)
                {
                    objects.Add(new JsonObject((long)_countSatisfied));
                    objects.Add(new JsonObject((long)_countTolerating));
                }
            }
            writer = new JsonObject((IList<JsonObject>)objects);
        }

        /// <summary>
        /// Branches on Version as it stands after base.Read. Counts reset to zero first so older
        /// layouts leave no stale values, and the tolerating limit is recomputed last because
        /// fields are assigned directly.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            _threshold = reader.ReadSingle();
            _counter = reader.ReadInt32();
            _score = reader.ReadByte();
            byte v = Version;
            _countSatisfied = 0;
            _countTolerating = 0;
            if (1 < v)
            {
                _frustrationRatio = reader.ReadSingle();
                if (2 < v)
                {
                    _countSatisfied = reader.ReadInt32();
                    _countTolerating = reader.ReadInt32();
                }
            }
            else
            {
                // Versions below 2 carry no ratio, so the default is used.
                _frustrationRatio = FeederApdexThreshold.FrustrationRatioLimits.DefaultFloat;
            }
            _toleratingThreshold = _frustrationRatio * _threshold;
        }

        /// <summary>
        /// Validates against the four-element layout, then reads extra elements only as Version
        /// requires. Both branches go through the FrustrationRatio setter, which refreshes the
        /// tolerating limit using the threshold already read.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            int index = 0;
            IList<JsonObject> objects = reader.ArrayObject;
            Version = (byte)objects[index++].IntegerObject;
            _threshold = (float)objects[index++].FloatObject;
            _counter = (int)objects[index++].IntegerObject;
            _score = (byte)objects[index++].IntegerObject;
            byte v = Version;
            _countSatisfied = 0;
            _countTolerating = 0;
            if (1 < v)
            {
                FrustrationRatio = (float)objects[index++].FloatObject;
                if (2 < v)
                {
                    _countSatisfied = (int)objects[index++].IntegerObject;
                    _countTolerating = (int)objects[index++].IntegerObject;
                }
            }
            else
            {
                FrustrationRatio = FeederApdexThreshold.FrustrationRatioLimits.DefaultFloat;
            }
        }

        /// <summary>
        /// Compares the base data and the six stored fields; the derived tolerating limit is left
        /// out.
        /// </summary>
        public bool Equals(ApdexData other)
            => 
                base.Equals(other) && _threshold.Equals(other._threshold) && _counter.Equals(other._counter)
                && _countSatisfied.Equals(other._countSatisfied) && _countTolerating.Equals(other._countTolerating)
                && _score.Equals(other._score) && _frustrationRatio.Equals(other._frustrationRatio);

        /// <summary>
        /// Fills fields from the parameter bounds in version order. The counts are then clamped
        /// into Counter, e.g. counter 5200, satisfied 4500, tolerating 1500 give tolerating 700.
        /// The score is drawn independently of the counts.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = parameters.RandomByte(RandomizeVersion);
            Threshold = parameters.RandomFloat(RandomizeThreshold);
            _counter = parameters.RandomInt(RandomizeCounter);
            _score = parameters.RandomByte(RandomizeScore);
            byte v = Version;
            _countSatisfied = 0;
            _countTolerating = 0;
            if (1 < v)
            {
                FrustrationRatio = parameters.RandomFloat(RandomizeFrustrationRatio);
                if (2 < v)
                {
                    _countSatisfied = parameters.RandomInt(RandomizeCountSatisfied);
                    _countTolerating = parameters.RandomInt(RandomizeCountTolerating);
                    if (_countSatisfied > _counter)
                    {
                        _countSatisfied = _counter;
                    }
                    if ((_countTolerating + _countSatisfied) > _counter)
                    {
                        _countTolerating = Math.Max(0, _counter - _countSatisfied);
                    }
                }
            }
            else
            {
                _frustrationRatio = FeederApdexThreshold.FrustrationRatioLimits.DefaultFloat;
            }
        }

        /// <summary>
        /// Per-sample Apdex weight: with threshold 500 and ratio 4, a value of 400 gives 1, 1500
        /// gives 0.5, and 2500 gives 0.
        /// </summary>
        public float GenerateScore(double value)
        {
            float score = 0;
            if (value <= _threshold)
            {
                score = 1;
            }
            else if (value <= _toleratingThreshold)
            {
                score = 0.5f;
            }
            return score;
        }

        /// <summary>
        /// Sums all three counts and recomputes the score; this instance keeps its own threshold
        /// and ratio, and a null argument changes nothing.
        /// </summary>
        public void Aggregate(ApdexData other)
        {
            if (null == other) { return; }
            _counter += other._counter;
            _countSatisfied += other._countSatisfied;
            _countTolerating += other._countTolerating;
            GenerateScore();
        }

        /// <summary>
        /// Never touches Counter, so the caller must increment it separately; frustrated samples
        /// are counted only implicitly as the remainder.
        /// </summary>
        public void CheckTolerance(double value)
        {
            if (value <= _threshold)
            {
                _countSatisfied++;
            }
            else if (value <= _toleratingThreshold)
            {
                _countTolerating++;
            }
        }

        /// <summary>
        /// Same classification, weighted by count so that many identical samples can be added at
        /// once.
        /// </summary>
        public void CheckTolerance(double value, int count)
        {
            if (value <= _threshold)
            {
                _countSatisfied += count;
            }
            else if (value <= _toleratingThreshold)
            {
                _countTolerating += count;
            }
        }

        /// <summary>
        /// Call after any change to the counts, because Score is not updated automatically.
        /// </summary>
        public void GenerateScore() => _score = GenerateScore(_counter, _countSatisfied, _countTolerating);
    }
}
