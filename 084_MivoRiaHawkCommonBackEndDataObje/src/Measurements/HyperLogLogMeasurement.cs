/*
 * Counts distinct values in one of two modes. Small cardinalities use an exact HashSet of 32-bit
 * hashes, and larger ones use a HyperLogLog sketch once the set holds _thresholdSize entries.
 * Every value is reduced to a uint through GetHashCode before it is counted. Measurements can also
 * be merged set-into-set, sketch-into-sketch, or set-into-sketch. The code paths that switch to
 * the sketch, through StartHyperLogLog or a merged sketch, set the hash set to null, and Counter
 * reads whichever structure is present. The binary and JSON forms both write the threshold and
 * then either the hash list or the sketch, and the readers restore the matching mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    public class HyperLogLogMeasurement : BaseVersionedDataAutoMember, IEquatable<HyperLogLogMeasurement>, IMeasurement
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "HyperLogLogMeasurement";
        /// <summary>
        /// Randomization picks 512, 1024 or 2048. Binary output stores this value as a short.
        /// </summary>
        [AutoMember(RndDoubleValues = new double[] { 512, 1024, 2048 })]
        private int _thresholdSize = 128;
        [AutoMember(MonitorDisplayOverride = nameof(GetMonitorContentLowVolumeCounter))]
        private HashSet<uint> _lowVolumeCounter;
        [AutoMember()]
        private HyperLogLog _highVolumeCounter;

        public override byte CurrentVersion => CurrentVersionValue;

        public long Counter
        {
            // A non-null set wins even when it is empty, which it is after Clear, so the result is
            // 0 then and not the sketch estimate.
            get => _lowVolumeCounter?.Count ?? _highVolumeCounter?.EstimatedCount() ?? 0;
            set {  /* NoOp */ }
        }
        public double CounterDouble
        {
            get => Counter;
            set {  /* NoOp */ }
        }
        /// <summary>
        /// Unlike Counter, this returns null when neither structure exists.
        /// </summary>
        public double? CounterNullable => _lowVolumeCounter?.Count ?? _highVolumeCounter?.EstimatedCount();
        public MeasurementClassType MeasurementClass => MeasurementClassType.HyperLogLog;
        public double? WeightedCounterNullable => CounterNullable;
        public HashSet<uint> LowVolumeCounter => _lowVolumeCounter;
        public HyperLogLog HighVolumeCounter => _highVolumeCounter;


        public HyperLogLogMeasurement() : this(DefaultSize)
        {

        }

        public HyperLogLogMeasurement(int size)
        {
            // A size of 4 per threshold entry: the default 512 gives 128, and 200000 gives 50000,
            // which is capped to 32767. StartHyperLogLog multiplies the threshold by 4 again to
            // pick the sketch precision.
            _thresholdSize = Math.Min(MaxThresholdSize, size / 4);
        }

        public HyperLogLogMeasurement(HyperLogLog hyperLogLog)
        {
            // The sketch is kept by reference, not copied, and the threshold stays at its field
            // default of 128.
            _highVolumeCounter = hyperLogLog;
        }

        public HyperLogLogMeasurement(HashSet<uint> hashSet)
        {
            // The caller's set is kept by reference, so later aggregation adds to that same set.
            _lowVolumeCounter = hashSet;
        }

        public HyperLogLogMeasurement(HyperLogLogMeasurement copyFrom)
        {
            _thresholdSize = copyFrom._thresholdSize;
            // New containers are built here, so aggregating into the copy does not touch the
            // source's set.
            if (copyFrom._lowVolumeCounter != null)
                _lowVolumeCounter = new HashSet<uint>(copyFrom._lowVolumeCounter);
            if (copyFrom._highVolumeCounter != null)
                _highVolumeCounter = new HyperLogLog(copyFrom._highVolumeCounter);
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, "HyperLogLogMeasurement.Version");

        public static string GetMonitorContentLowVolumeCounter(HashSet<uint> value) => value != null ? $"Count: {value.Count}" : string.Empty;

        public override object Clone() => new HyperLogLogMeasurement(this);

        public void Aggregate(string s) => AggregateValue(s);
        /// <summary>
        /// The fraction is truncated first, so 3.7 and 3.2 count as the same value 3.
        /// </summary>
        public void Aggregate(double value) => Aggregate((long)value);

        /// <summary>
        /// Only a 32-bit hash is counted, so distinct longs with equal hash codes count once.
        /// </summary>
        public void Aggregate(long value) => Aggregate((uint)value.GetHashCode());

        public void AggregateValue(object obj)
        {
            if (obj != null) Aggregate((uint)obj.GetHashCode());
        }

        public void Aggregate(IMeasurement measurement)
        {
            // The Unique* measurement types push their own values into this instance. Any other
            // measurement type is ignored without error.
            if (measurement is HyperLogLogMeasurement)
                Aggregate((HyperLogLogMeasurement)measurement);
            else if (measurement is UniqueIntMeasurement)
                ((UniqueIntMeasurement)measurement).AggregateInto(this);
            else if (measurement is UniqueLongMeasurement)
                ((UniqueLongMeasurement)measurement).AggregateInto(this);
            else if (measurement is UniqueShortMeasurement)
                ((UniqueShortMeasurement)measurement).AggregateInto(this);
            else if (measurement is UniqueStringMeasurement)
                ((UniqueStringMeasurement)measurement).AggregateInto(this);
        }

        public void Aggregate(HyperLogLogMeasurement other)
        {
            // Merging is skipped silently when the thresholds differ, and aggregating into itself
            // is a no-op.
            if (_thresholdSize != other._thresholdSize || ReferenceEquals(this, other))
                return;
            var otherHighVolumeCounter = other._highVolumeCounter;
            // If the other side is in sketch mode, its set is ignored and only the sketch is
            // merged.
            var otherLowVolumeCounter = otherHighVolumeCounter == null ? other._lowVolumeCounter : null;
            Aggregate(otherHighVolumeCounter, otherLowVolumeCounter);
        }

        public void Aggregate(HyperLogLog hyperLogLog, HashSet<uint> hashSet)
        {
            // An incoming sketch forces sketch mode. It is copied or merged, and then any exact
            // hashes held here are folded into it before the set is dropped.
            if (hyperLogLog != null)
            {
                if (_highVolumeCounter == null)
                    _highVolumeCounter = new HyperLogLog(hyperLogLog);
                else
                    _highVolumeCounter.Merge(hyperLogLog);
                if (_lowVolumeCounter != null)
                {
                    foreach (var i in _lowVolumeCounter)
                        _highVolumeCounter.Merge(i);
                    _lowVolumeCounter = null;
                }
            }
            else if (hashSet != null)
            {
                // Already in sketch mode, the incoming hashes are merged one by one.
                if (_highVolumeCounter != null)
                {
                    foreach (var i in hashSet)
                        _highVolumeCounter.Merge(i);
                }
                else if (_lowVolumeCounter == null)
                {
                    // The incoming set is copied without a threshold check. A set at or above the
                    // threshold switches on the next new hash added, or on a binary write if it
                    // exceeds 32767.
                    _lowVolumeCounter = new HashSet<uint>(hashSet);
                }
                else
                {
                    foreach (var i in hashSet)
                        _lowVolumeCounter.Add(i);
                    // After the union, reaching the threshold moves everything into a sketch.
                    if (_thresholdSize <= _lowVolumeCounter.Count)
                        StartHyperLogLog();
                }
            }
        }

        public void AggregateLight(IMeasurement measurement) => Aggregate(measurement);

        public override void Clear()
        {
            // The set instance survives emptied, so later values go back into exact mode and
            // Counter reports 0.
            _lowVolumeCounter?.Clear();
            _highVolumeCounter = null;
        }

        public void DecrementCounter()
        {
        }

        public void IncrementCounter(long incr = 1)
        {
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // After the base randomization, at most one structure is kept: the set wins if both
            // exist, and a random sketch is made if neither does.
            if (_lowVolumeCounter != null && _highVolumeCounter != null)
                _highVolumeCounter = null;
            else if (_lowVolumeCounter == null && _highVolumeCounter == null)
                _highVolumeCounter = RandomizeUtility.RandomizeObject<HyperLogLog>(parameters);
            var count = _lowVolumeCounter?.Count;
            // A null count compares false, so this switch happens only for a set strictly larger
            // than the threshold.
            if (count > _thresholdSize)
                StartHyperLogLog();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write((short)_thresholdSize);
            // The entry count is written as a short, so a set larger than 32767 entries is
            // converted to a sketch before writing.
            if (_highVolumeCounter == null && _lowVolumeCounter?.Count > MaxThresholdSize)
                StartHyperLogLog();
            if (_highVolumeCounter == null)
            {
                var counter = _lowVolumeCounter?.Count ?? 0;
                writer.Write((short)counter);
                if (counter > 0)
                    foreach (var counted in _lowVolumeCounter)
                        writer.Write(counted);
            }
            else
            {
                // -1 marks sketch mode for Read(BinaryReader). A count of 0 or more means that
                // many uint hashes follow.
                writer.Write((short)-1);
                _highVolumeCounter.Write(writer);
            }
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public void Write(out JsonObject w)
        {
            var d = new Dictionary<string, JsonObject>();
            Write(d);
            w = new JsonObject(d);
        }

        public override void Write(IDictionary<string, JsonObject> w)
        {
            base.WriteWithKeyCasing(w, false);
            w[JsonKeyThresholdSize] = new JsonObject((long)_thresholdSize);
            if (_highVolumeCounter == null)
            {
                var counter = _lowVolumeCounter?.Count ?? 0;
                // An empty or missing set writes no "l" key at all, so it reads back as no set.
                if (0 < counter)
                {
                    var list = new List<JsonObject>(counter);
                    foreach (var counted in _lowVolumeCounter)
                        list.Add(new JsonObject((long)counted));
                    w[JsonKeyLowVolumeCounter] = new JsonObject(list);
                }
            }
            else
            {
                w[JsonKeyHighVolumeCounter] = JsonObject.ConvertObjectToJsonObject(_highVolumeCounter);
            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            _thresholdSize = reader.ReadInt16();
            var counter = reader.ReadInt16();
            if (0 <= counter)
            {
                // Exact mode resets any sketch and reuses an existing set. With a count of 0 and
                // no set, the set stays null and Counter still reads 0.
                _lowVolumeCounter?.Clear();
                _highVolumeCounter = null;
                if (counter > 0)
                {
                    if (_lowVolumeCounter == null)
                        _lowVolumeCounter = new HashSet<uint>();
                    for (var i = 0; i < counter; i++)
                        _lowVolumeCounter.Add(reader.ReadUInt32());
                }
            }
            else
            {
                _lowVolumeCounter = null;
                // An existing sketch is cleared and reused. Otherwise a new one is created before
                // it reads its own data.
                if (_highVolumeCounter == null)
                    _highVolumeCounter = new HyperLogLog();
                else
                    _highVolumeCounter.Clear();
                _highVolumeCounter.Read(reader);
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public void Read(JsonObject r)
        {
            // Clear runs first so no sketch survives a JSON read of an exact-mode value.
            Clear();
            if (r?.IsDictionary ?? false)
                Read(r.DictionaryObject);
        }

        public override void Read(IDictionary<string, JsonObject> r)
        {
            base.ReadWithKeyCasing(r, false);
            JsonObject o;
            if (r.TryGetValue(JsonKeyThresholdSize, out o))
                _thresholdSize = (int)o.IntegerObject;
            if (r.TryGetValue(JsonKeyLowVolumeCounter, out o))
            {
                var l = o.ArrayObject;
                var counter = l?.Count ?? 0;
                if (0 < counter)
                {
                    // Hashes were written as longs widened from uint, so the cast back restores
                    // them unchanged.
                    _lowVolumeCounter = new HashSet<uint>();
                    for (var i = 0; i < counter; i++)
                        _lowVolumeCounter.Add((uint)l[i].IntegerObject);
                }
                else
                {
                    // A present but empty list still yields exact mode with a count of 0.
                    _lowVolumeCounter = new HashSet<uint>();
                }
            }
            else if (r.TryGetValue(JsonKeyHighVolumeCounter, out o))
            {
                _lowVolumeCounter = null;
                _highVolumeCounter = new HyperLogLog();
                _highVolumeCounter.Read(o);
            }
        }

        private void Aggregate(uint hash)
        {
            if (_highVolumeCounter != null)
            {
                _highVolumeCounter.Merge(hash);
            }
            else
            {
                if (_lowVolumeCounter == null)
                    _lowVolumeCounter = new HashSet<uint>();
                // Only a newly added hash checks the threshold. With the default of 128, the 128th
                // distinct hash triggers the switch.
                if (_lowVolumeCounter.Add(hash) && _thresholdSize <= _lowVolumeCounter.Count)
                    StartHyperLogLog();
            }
        }

        private void StartHyperLogLog()
        {
            // p = round(log2(threshold*4)). A threshold of 128 gives log2(512) = 9 and an error of
            // 1.04/sqrt(512) ≈ 0.046. A threshold of 32767 gives p = 17 and an error ≈ 0.0029.
            var p = Math.Round(Math.Log(_thresholdSize * 4) / Math.Log(2));
            var error = 1.04 / Math.Sqrt(Math.Pow(2, p));
            _highVolumeCounter = new HyperLogLog(error);
            // Every caller reaches this point only with a non-null set. A null set would make the
            // foreach throw.
            foreach (var counted in _lowVolumeCounter)
                _highVolumeCounter.Merge(counted);
            _lowVolumeCounter = null;
        }

        /// <summary>
        /// Compares the AutoMember fields: the threshold, the set and the sketch.
        /// </summary>
        public bool Equals(HyperLogLogMeasurement other) => ObjectUtility.AutoMemberEquals(this, other);

        public const int DefaultSize = 512;
        /// <summary>
        /// Equals short.MaxValue, the largest threshold and set count that the binary short fields
        /// can hold.
        /// </summary>
        private const int MaxThresholdSize = 32767;

        private const string JsonKeyHighVolumeCounter = "h";
        private const string JsonKeyLowVolumeCounter = "l";
        private const string JsonKeyThresholdSize = "t";
    }
}
