using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// This measurement tracks a metric which can either be a string, int, long, IPAddress.
    /// The main usage for this measurement is for unique counter.
    /// </summary>
    [Serializable, DataContract]
    public class HyperLogLogMeasurement : BaseVersionedDataAutoMember, IEquatable<HyperLogLogMeasurement>, IMeasurement
    {
        /// <summary>
        /// The current file version.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// The class name.
        /// </summary>
        public const string ClassName = "HyperLogLogMeasurement";

        /// <summary>
        /// The default threshold size for hybrid implementation.
        /// </summary>
        public const int DefaultSize = 512;

        /// <summary>
        /// The max allowed threshold value.
        /// </summary>
        private const int MaxThresholdSize = 32767;

        /// <summary>
        /// The JSON key for high volume.
        /// </summary>
        private const string JsonKeyHighVolumeCounter = "h";

        /// <summary>
        /// The JSON key for low volume.
        /// </summary>
        private const string JsonKeyLowVolumeCounter = "l";

        /// <summary>
        /// The JSON key for threshold volume.
        /// </summary>
        private const string JsonKeyThresholdSize = "t";

        /// <summary>
        /// The Low volume counter, it's less then the threshold.
        /// We save all the counter values in this HashSet.
        /// When the counter will be equal to the Threshold we will switch to HyperLogLog.
        /// </summary>
        [AutoMember(MonitorDisplayOverride = nameof(GetMonitorContentLowVolumeCounter))]
        private HashSet<uint> _lowVolumeCounter;

        /// <summary>
        /// The High Volume counter, we used it when the counter is higher as the threshold value.
        /// </summary>
        [AutoMember]
        private HyperLogLog _highVolumeCounter;

        /// <summary>
        /// The current version field.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// We count by calculated Unique counter returned by the Store.
        /// </summary>
        public long Counter
        {
            // The exact set wins when present. Only when it is null does the HyperLogLog estimate
            // apply, and with neither counter present the count is 0.
            get { return _lowVolumeCounter?.Count ?? _highVolumeCounter?.EstimatedCount() ?? 0; }
            // The setter ignores the value because the count is always derived from the stored
            // hashes.
            set { }
        }

        /// <summary>
        /// The <see cref="Counter"/> as a double value.
        /// </summary>
        public double CounterDouble
        {
            get { return Counter; }
            set { }
        }

        /// <summary>
        /// The <see cref="Counter"/> as a nullable double value, null when no counter exists.
        /// </summary>
        public double? CounterNullable
        {
            // Unlike Counter, this returns null rather than 0 when neither counter exists.
            get { return _lowVolumeCounter?.Count ?? _highVolumeCounter?.EstimatedCount(); }
        }

        /// <summary>
        /// The measurement class of this object.
        /// </summary>
        public MeasurementClassType MeasurementClass
        {
            get { return MeasurementClassType.HyperLogLog; }
        }

        /// <summary>
        /// This property used for charting.
        /// </summary>
        public double? WeightedCounterNullable
        {
            get { return CounterNullable; }
        }

        /// <summary>
        /// The low volume counter.
        /// </summary>
        public HashSet<uint> LowVolumeCounter
        {
            get { return _lowVolumeCounter; }
        }

        /// <summary>
        /// The high volume counter.
        /// </summary>
        public HyperLogLog HighVolumeCounter
        {
            get { return _highVolumeCounter; }
        }
        
        /// <summary>
        /// The default constructor of <see cref="HyperLogLogMeasurement"/>.
        /// </summary>
        public HyperLogLogMeasurement()
            : this(DefaultSize)
        {
        }

        /// <summary>
        /// The "hint" value of <see cref="_thresholdSize"/>, in case it's null it's a hint of proper value (See "Size logic")
        /// in order for this type to switch internally between the low volume to high volume.
        /// </summary>
        [AutoMember(RndDoubleValues = new[] { 512.0, 1024, 2048 })]
        private int _thresholdSize = 128;

        /// <summary>
        /// The constructor for HyperLogLogMeasurement with a custom threshold value.
        /// </summary>
        /// <param name="size">Indicate the threshold in which we need to decide between the HashSet and the HyperLogLog values.</param>
        public HyperLogLogMeasurement(int size)
        {
            // The stored threshold is a quarter of the requested size, capped at 32767 so it fits
            // the Int16 written by Write. Example: the default size 512 gives a threshold of 128,
            // and a size of 200000 gives 32767. A size below 4 gives 0, so the first added hash
            // already starts the HyperLogLog.
            _thresholdSize = Math.Min(MaxThresholdSize, size / 4);
        }

        /// <summary>
        /// The constructor of <see cref="HyperLogLogMeasurement"/> for HyperLogLog implementor.
        /// </summary>
        /// <param name="hyperLogLog">The HyperLogLog metric's hash value.</param>
        public HyperLogLogMeasurement(HyperLogLog hyperLogLog)
        {
            _highVolumeCounter = hyperLogLog;
        }

        /// <summary>
        /// The constructor of <see cref="HyperLogLogMeasurement"/> for HasSet implementor.
        /// </summary>
        /// <param name="hashSet">The HashSet of the records.</param>
        public HyperLogLogMeasurement(HashSet<uint> hashSet)
        {
            _lowVolumeCounter = hashSet;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="copyFrom">The object to copy.</param>
        public HyperLogLogMeasurement(HyperLogLogMeasurement copyFrom)
        {
            _thresholdSize = copyFrom._thresholdSize;

            //check which type it's a HashSet or a HyperLogLog values
            if (copyFrom._lowVolumeCounter != null)
            {
                _lowVolumeCounter = new HashSet<uint>(copyFrom._lowVolumeCounter);
            }

            if (copyFrom._highVolumeCounter != null)
            {
                _highVolumeCounter = new HyperLogLog(copyFrom._highVolumeCounter);
            }
        }

        /// <summary>
        /// Clone HyperLogLogMeasurement.
        /// </summary>
        /// <param name="version">The version to clone.</param>
        /// <param name="parameters">The list of parameters.</param>
        /// <returns>Value from the parameters.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
                ClassName + ".Version");
        }

        /// <summary>
        /// See monitor.
        /// </summary>
        /// <param name="value">The low volume counter.</param>
        /// <returns>The object low volume counter's summary description.</returns>
        public static string GetMonitorContentLowVolumeCounter(HashSet<uint> value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return $"Count: {value.Count}";
        }

        /// <summary>
        /// Cloneable interface.
        /// </summary>
        /// <returns>Copy of this object as object.</returns>
        public override object Clone()
        {
            return new HyperLogLogMeasurement(this);
        }

        /// <summary>
        /// Aggregate implementation.
        /// </summary>
        /// <param name="s"></param>
        public void Aggregate(string s)
        {
            AggregateValue(s);
        }


        /// <summary>
        /// Aggregate implementation.
        /// </summary>
        /// <param name="value"></param>
        public void Aggregate(double value)
        {
            // The double is truncated to a long before hashing, so 1.2 and 1.9 count as the same
            // value.
            Aggregate((long)value);
        }

        /// <summary>
        /// Aggregate implementation.
        /// </summary>
        /// <param name="value"></param>
        public void Aggregate(long value)
        {
            // Long values are reduced to a 32-bit hash, so two different longs with the same hash
            // code are counted once.
            Aggregate((uint)value.GetHashCode());
        }

        /// <summary>
        /// Aggregation implementation.
        /// </summary>
        public void AggregateValue(object obj)
        {
            if (obj == null)
            {
                return;
            }

            // Hashing goes through GetHashCode, so distinct objects with equal hash codes count as
            // one value.
            Aggregate((uint)obj.GetHashCode());
        }

        /// <inheritdoc/>
        public void Aggregate(IMeasurement measurement)
        {
            if (measurement is HyperLogLogMeasurement measurementHyperLogLog)
            {
                Aggregate(measurementHyperLogLog);
            }
            else if (measurement is UniqueIntMeasurement uniqueIntMeasurement)
            {
                 uniqueIntMeasurement.AggregateInto(this);
            }
            else if (measurement is UniqueLongMeasurement uniqueLongMeasurement)
            {
                uniqueLongMeasurement.AggregateInto(this);
            }
            else if (measurement is UniqueShortMeasurement uniqueShortMeasurement)
            {
                uniqueShortMeasurement.AggregateInto(this);
            }
            else if (measurement is UniqueStringMeasurement uniqueStringMeasurement)
            {
                uniqueStringMeasurement.AggregateInto(this);
            }
        }

        /// <summary>
        /// <see cref="IMeasurement.Aggregate(IMeasurement)"/>.
        /// </summary>
        /// <param name="other">Second measurement of type <see cref="HyperLogLogMeasurement"/>.</param>
        public void Aggregate(HyperLogLogMeasurement other)
        {
            //If the thresholdSize differs or it's the same measurement we don't do anything.
            if (_thresholdSize != other._thresholdSize || this == other)
            {
                return;
            }

            HyperLogLog hyperLogLog = other._highVolumeCounter;
            // When the other side already holds an estimator, its exact set is ignored, because
            // only one of the two is expected to be populated.
            HashSet<uint> hashSet = hyperLogLog == null ? other._lowVolumeCounter : null;

            Aggregate(hyperLogLog, hashSet);
        }

        /// <summary>
        /// Aggregate two <see cref="HyperLogLog"/> or <see cref="HashSet{T}"/>.
        /// </summary>
        /// <param name="hyperLogLog">An Aggregation of HyperLogLog.</param>
        /// <param name="hashSet">An Aggregation of HashSet.</param>
        public void Aggregate(HyperLogLog hyperLogLog, HashSet<uint> hashSet)
        {
            if (hyperLogLog != null)
            {
                // The incoming estimator is copied rather than referenced, so later merges here
                // never change the other measurement.
                if (_highVolumeCounter == null)
                {
                    //make new copy from the incoming hyper log log.
                    _highVolumeCounter = new HyperLogLog(hyperLogLog);
                }
                else
                {
                    _highVolumeCounter.Merge(hyperLogLog);
                }

                //Check if we are holding some values in _lowVolumeCounter, add it to the current one and release it.
                if (_lowVolumeCounter != null)
                {
                    foreach (uint _ in _lowVolumeCounter)
                    {
                        _highVolumeCounter.Merge(_);
                    }

                    _lowVolumeCounter = null;
                }
            }
            else if (hashSet != null)
            {
                if (_highVolumeCounter == null)
                {
                    if (_lowVolumeCounter == null)
                    {
                        // This path copies the set and returns without checking the threshold, so
                        // an incoming set at or above the threshold stays exact until the next
                        // add.
                        _lowVolumeCounter = new HashSet<uint>(hashSet);
                        return;
                    }

                    foreach (uint hash in hashSet)
                    {
                        _lowVolumeCounter.Add(hash);
                    }

                    //Check if the our low volume is in the threshold limit, in case it's add it to high volume and release low volume.
                    if (_lowVolumeCounter.Count >= _thresholdSize)
                    {
                        StartHyperLogLog();
                    }
                }
                else
                {
                    foreach (uint hash in hashSet)
                    {
                        _highVolumeCounter.Merge(hash);
                    }
                }
            }
        }

        /// <summary>
        /// <see cref="IMeasurement.AggregateLight(IMeasurement)"/>
        /// </summary>
        public void AggregateLight(IMeasurement measurement)
        {
            Aggregate(measurement);
        }

        /// <summary>
        /// <see cref="BaseVersionedData.Clear()"/>
        /// </summary>
        public override void Clear()
        {
            // The exact set is emptied but kept, so Counter reports 0 from it instead of falling
            // through to the estimator.
            _lowVolumeCounter?.Clear();
            _highVolumeCounter = null;
        }

        /// <summary>
        /// <see cref="IMeasurement.DecrementCounter"/>
        /// </summary>
        public void DecrementCounter()
        {
            
        }

        /// <summary>
        /// <see cref="IMeasurement.IncrementCounter"/>
        /// </summary>
        public void IncrementCounter(long incr = 1)
        {
            
        }

        /// <summary>
        /// <see cref="IRandomize.Randomize"/>.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            //On read from file we don't know which to use, we base on this assumption to make it correct.
            if (_lowVolumeCounter != null && _highVolumeCounter != null)
            {
                _highVolumeCounter = null;
            }
            else if (_lowVolumeCounter == null && _highVolumeCounter == null)
            {
                _highVolumeCounter = RandomizeUtility.RandomizeObject<HyperLogLog>(parameters);
            }

            //Check if it fit's with the base assumption.
            if (_lowVolumeCounter?.Count > _thresholdSize)
            {
                StartHyperLogLog();
            }
        }

        /// <summary>
        /// <see cref="BaseVersionedData.Write(BinaryWriter)"/>
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The threshold is written as a short, which the 32767 cap in the constructor keeps in
            // range.
            writer.Write((short)_thresholdSize);

            if (_highVolumeCounter == null && _lowVolumeCounter?.Count > MaxThresholdSize)
            {
                StartHyperLogLog();
            }

            //If _highVolumeCounter is not null save it otherwise save the _lowVolume counter.
            if (_highVolumeCounter == null)
            {
                //If _lowVolumeCounter is null, there is no problem to write 0.
                int hashesCount = _lowVolumeCounter?.Count ?? 0;
                // The count is written as a short, and -1 marks that an estimator follows instead
                // of hashes. Read depends on this same layout and order.
                writer.Write((short)hashesCount);
                if (hashesCount > 0)
                {
                    foreach (uint w in _lowVolumeCounter)
                    {
                        writer.Write(w);
                    }
                }
            }
            else
            {
                writer.Write((short)-1);
                _highVolumeCounter.Write(writer);
            }

            // The end-of-record marker must come last so ReadEndOfRecord lines up on read.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Writes this record to JSON.
        /// </summary>
        /// <param name="w">The written JSON object.</param>
        public void Write(out JsonObject w)
        {
            var dict = new Dictionary<string, JsonObject>();
            Write(dict);
            w = new JsonObject(dict);
        }

        /// <summary>
        /// Writes this record to JSON.
        /// </summary>
        /// <param name="w">The JSON dictionary to write into.</param>
        public override void Write(IDictionary<string, JsonObject> w)
        {
            WriteWithKeyCasing(w, false);
            w[JsonKeyThresholdSize] = new JsonObject((long)_thresholdSize);

            //If _highVolumeCounter is not null save it otherwise save the _lowVolume counter.
            if (_highVolumeCounter == null)
            {
                //If _lowVolumeCounter is null, there is no problem to write 0.
                int hashesCount = _lowVolumeCounter?.Count ?? 0;
                // An empty or missing exact set writes no "l" key, so on read neither key is found
                // and both counters stay null after Clear.
                if (hashesCount > 0)
                {
                    var arr = new List<JsonObject>(hashesCount);
                    foreach (uint w2 in _lowVolumeCounter)
                    {
                        arr.Add(new JsonObject((long)w2));
                    }
                    w[JsonKeyLowVolumeCounter] = new JsonObject(arr);
                }
            }
            else
            {
                // The "h" key is written only when there is no exact set, and Read checks "l"
                // first, matching this either-or layout.
                w[JsonKeyHighVolumeCounter] = JsonObject.ConvertObjectToJsonObject(_highVolumeCounter);
            }
        }

        /// <summary>
        /// <see cref="BaseVersionedData.Read(BinaryReader)"/>
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // The threshold is taken from the stream, not the constructor, so a read object merges
            // only with measurements written using the same threshold.
            _thresholdSize = reader.ReadInt16();
            short count = reader.ReadInt16();

            //If it's positive value save it as HashSet, otherwise save it as HyperLogLog.
            if (count >= 0)
            {
                // Existing state is reset before reading, so earlier contents never mix with the
                // new record.
                _lowVolumeCounter?.Clear();
                _highVolumeCounter = null;

                if (count > 0)
                {
                    if (_lowVolumeCounter == null)
                    {
                        _lowVolumeCounter = new HashSet<uint>();
                    }

                    //no need to use the Aggregate method, since it's the same measure type.
                    for (int i = 0; i < count; ++i)
                    {
                        _lowVolumeCounter.Add(reader.ReadUInt32());
                    }
                }
            }
            else //Here we save it into the _highVolumeCounter.
            {
                _lowVolumeCounter = null;

                if (_highVolumeCounter == null)
                {
                    _highVolumeCounter = new HyperLogLog();
                }
                else
                {
                    // The existing estimator is cleared and reused rather than replaced before its
                    // contents are read.
                    _highVolumeCounter.Clear();
                }
                _highVolumeCounter.Read(reader);
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Reads this record from JSON.
        /// </summary>
        public void Read(JsonObject r)
        {
            // Clear runs before the dictionary read, so a missing key leaves an empty measurement
            // rather than stale data.
            Clear();
            if (r?.IsDictionary == true)
            {
                Read(r.DictionaryObject);
            }
        }

        /// <summary>
        /// Reads this record to JSON.
        /// </summary>
        public override void Read(IDictionary<string,JsonObject> r)
        {
            ReadWithKeyCasing(r, false);

            if (r.TryGetValue(JsonKeyThresholdSize, out JsonObject jsonObject))
            {
                // The JSON threshold is taken as is, without the cap applied by the constructor.
                _thresholdSize = (int) jsonObject.IntegerObject;
            }

            if (r.TryGetValue(JsonKeyLowVolumeCounter, out jsonObject))
            {
                IList<JsonObject> jsonObjects = jsonObject.ArrayObject;
                int jsonObjectsCount = jsonObjects?.Count ?? 0;
                if (jsonObjectsCount > 0)
                {
                    _lowVolumeCounter = new HashSet<uint>();
                    // no need to use the Aggregate method, since it's the same measure type.
                    for (int i = 0; i < jsonObjectsCount; ++i)
                    {
                        // The value was written as a long from a uint, so casting back to uint
                        // restores the original hash.
                        _lowVolumeCounter.Add((uint) jsonObjects[i].IntegerObject);
                    }
                }
                else
                {
                    _lowVolumeCounter = new HashSet<uint>();
                }
            }
            else if (r.TryGetValue(JsonKeyHighVolumeCounter, out jsonObject))
            {
                _lowVolumeCounter = null;
                _highVolumeCounter = new HyperLogLog();
                _highVolumeCounter.Read(jsonObject);
            }
        }

        /// <summary>
        /// <see cref="IEquatable{T}.Equals(T)"/>
        /// </summary>
        /// <param name="other"></param>
        public bool Equals(HyperLogLogMeasurement other)
        {
            return this.AutoMemberEquals(other);
        }

        /// <summary>
        /// Aggregate HyperLogLog by a hash value.
        /// </summary>
        /// <param name="hash">An hash value.</param>
        private void Aggregate(uint hash)
        {
            //If it's null we haven't reach the threshold value yet.
            if (_highVolumeCounter == null)
            {
                if (_lowVolumeCounter == null)
                {
                    _lowVolumeCounter = new HashSet<uint>();
                }

                //Check if we reach the threshold value
                if (_lowVolumeCounter.Add(hash))
                {
                    // Reaching the threshold switches storage to the estimator. Example: with
                    // threshold 128, the 128th distinct hash starts the HyperLogLog.
                    if (_lowVolumeCounter.Count >= _thresholdSize)
                    {
                        StartHyperLogLog();
                    }
                }
            }
            else
            {
                _highVolumeCounter.Merge(hash);
            }
        }

        /// <summary>
        /// Start the HyperLogLog implementation.
        /// </summary>
        private void StartHyperLogLog()
        {
            // Recovers the original size as a power of two and picks the error rate for that many
            // registers. Example: threshold 128 gives log2(512) = 9, so 2^9 = 512 registers and an
            // error rate of 1.04 / sqrt(512), about 0.046.
            double size = Math.Round(Math.Log(_thresholdSize * 4) / Math.Log(2));
            double errorRate = 1.04 / Math.Sqrt(Math.Pow(2, size));
            _highVolumeCounter = new HyperLogLog(errorRate);

            //Reset low counter.
            foreach (uint uintHash in _lowVolumeCounter)
            {
                _highVolumeCounter.Merge(uintHash);
            }

            // After this point only one of the two counters is non-null, which Counter, Write and
            // both Aggregate paths rely on.
            _lowVolumeCounter = null;
        }
    }

    /// <summary>
    /// Represents an average record with int
    /// </summary>
    [Serializable]
    public class IntAverageMeasurement : Measurement, IEquatable<IntAverageMeasurement>, IAverageMeasurement
    {
        /// <summary>
        /// The current average version value.
        /// </summary>
        public const byte CurrentVersionValueAverage = 1;

        /// <summary>
        /// Average class name.
        /// </summary>
        public const string ClassName = "IntAverageMeasurement";

        #region Randomize Tags Int

        /// <summary>
        /// Key for Version property to pass to RandomizeUtility methods.
        /// </summary>
        public const string RandomizeVersionAverageKey = ClassName + ".Version";

        /// <summary>
        /// Key for Max property to pass to RandomizeUtility methods.
        /// </summary>
        public const string RandomizeMaxKey = ClassName + ".Max";

        /// <summary>
        /// Key for Min property to pass to RandomizeUtility methods.
        /// </summary>
        public const string RandomizeMinKey = ClassName + ".Min";

        /// <summary>
        /// Key for Total property to pass to RandomizeUtility methods.
        /// </summary>
        public const string RandomizeTotalKey = ClassName + ".Total";

        /// <summary>
        /// Parameter for the Version property to data.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionAverage = new RandomizeParameter(
            RandomizeVersionAverageKey, CurrentVersionValueAverage);

        /// <summary>
        /// Parameter for the Max property to data.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter(RandomizeMaxKey, 500, 5000);

        /// <summary>
        /// Parameter for the Min property to data.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 0, 250);

        /// <summary>
        /// Parameter for the Total property to data.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter(RandomizeTotalKey, 1000,
            1000000);

        #endregion Randomize Keys

        /// <summary>
        /// Max value
        /// </summary>
        private int _max;

        /// <summary>
        /// Min value
        /// </summary>
        private int _min;

        /// <summary>
        /// Total value
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051")]
        protected long _total;

        /// <summary>
        /// Gets average value
        /// </summary>
        public double Average => 0L >= _counter ? 0 : (double)_total / _counter;

        /// <summary>
        /// Gets or sets the latest maximum
        /// </summary>
        public int Max
        {
            get => _max;
            set => _max = value;
        }

        /// <summary>
        /// Gets or sets the lowest minimum
        /// </summary>
        public int Min
        {
            get => _min;
            set => _min = value;
        }

        /// <summary>
        /// Gets or sets the total value.
        /// </summary>
        public long Total
        {
            get => _total;
            set => _total = value;
        }

        /// <summary>
        /// Private field, we use it for keeping backward compatible, since base measurement
        /// has already some version; which include this future.
        /// </summary>
        private byte _versionAverage;

        /// <summary>
        /// Gets or sets the version value.
        /// </summary>
        public byte VersionAverage
        {
            get => _versionAverage;
            private set =>
                _versionAverage = ValidateVersionForReading(value, CurrentVersionValueAverage);
        }

        public double? AverageNullable
        {
            get
            {
                if (0L >= _counter)
                {
                    return null;
                }

                return (double)_total / _counter;
            }
        }

        public double? MaxNullable
        {
            get
            {
                if (0L >= _counter)
                {
                    return null;
                }

                return _max;
            }
        }

        public override MeasurementClassType MeasurementClass => MeasurementClassType.IntAverage;

        public double? MinNullable
        {
            get
            {
                if (0L >= _counter)
                {
                    return null;
                }

                return _min;
            }
        }

        public override double TotalDouble => _total;

        public override double? TotalDoubleNullable
        {
            get
            {
                if (_counter <= 0)
                {
                    return null;
                }

                return (double)_total;
            }
        }

        public override long TotalLong => _total;

        public double? WeightedAverageNullable
        {
            get { return AverageNullable; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IntAverageMeasurement()
        {
            _versionAverage = CurrentVersionValueAverage;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IntAverageMeasurement(long counter, int total)
            : this(counter, total, total, total)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IntAverageMeasurement(long counter, long total, int min, int max)
            : base(counter)
        {
            _versionAverage = CurrentVersionValueAverage;
            _max = max;
            _min = min;
            _total = total;
        }

        /// <summary>
        /// Copy constructor, <see cref="ICloneable.Clone"/>
        /// </summary>
        /// <param name="copyFrom">Value to copy from</param>
        public IntAverageMeasurement(IntAverageMeasurement copyFrom)
            : base(copyFrom)
        {
            _versionAverage = copyFrom._versionAverage;
            _max = copyFrom._max;
            _min = copyFrom._min;
            _total = copyFrom._total;
        }

        /// <summary>
        /// Get the randomize parameters based on a version.
        /// </summary>
        /// <param name="version">The version to apply.</param>
        /// <param name="parameters">Parameters list.</param>
        public new static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> v = Measurement.GetVersionParameters(version, parameters);

            return RandomizeUtility.GetVersionParameters(version, v, CurrentVersionValueAverage,
                RandomizeVersionAverageKey);
        }

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The version byte must come right after the base fields, followed by total, min and
            // max. ReadNoEndOfRecord reads them in this same order.
            writer.Write(ValidateVersionForWriting(ref _versionAverage, CurrentVersionValueAverage));
            writer.Write(_total);
            writer.Write(_min);
            writer.Write(_max);
        }

        /// <summary>
        /// Read from a binary file
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // Assigned through the property so an unsupported version is rejected during the read.
            VersionAverage = reader.ReadByte();
            _total = reader.ReadInt64();
            _min = reader.ReadInt32();
            _max = reader.ReadInt32();
        }

        public override void Aggregate(IMeasurement measurement)
        {
            AggregateLight(measurement);
        }

        public override void AggregateLight(IMeasurement measurement)
        {
            //If the counter is 0, there are no values to aggregate.
            if (measurement.Counter == 0)
            {
                return;
            }

            if (measurement is IntAverageMeasurement intAverageMeasurement)
            {
                _total += intAverageMeasurement._total;

                // Initials
                if (intAverageMeasurement._min < _min || _counter == 0)
                {
                    _min = intAverageMeasurement._min;
                }

                // Initial
                if (intAverageMeasurement._max > _max || _counter == 0)
                {
                    _max = intAverageMeasurement._max;
                }

                // The base aggregate runs last, because the checks above look at _counter while it
                // still holds the count from before the merge.
                base.Aggregate(measurement);
            }
            else if (measurement is IAverageMeasurement averageMeasurement)
            {
                _total += averageMeasurement.TotalLong;

                double? min = averageMeasurement.MinNullable;
                double? max = averageMeasurement.MaxNullable;

                if (min != null)
                {
                    // Other average types report min and max as doubles, so they are clamped to
                    // the int range before casting. Example: a long minimum of -5e9 becomes
                    // int.MinValue.
                    int minInt = (int)Math.Max(int.MinValue, min.Value);
                    if (minInt < _min || _counter == 0)
                    {
                        _min = minInt;
                    }
                }

                if (max != null)
                {
                    int maxInt = (int)Math.Min(int.MaxValue, max.Value);
                    if (maxInt > _max || _counter == 0)
                    {
                        _max = maxInt;
                    }
                }

                base.Aggregate(measurement);
            }
            else if (measurement is GlimpseSimpleMeasurement glimpseSimpleMeasurement)
            {
                //UDP the total
                _total += glimpseSimpleMeasurement.Total;
                //UDP the counter
                _counter += glimpseSimpleMeasurement.Counter;
            }
        }

        /// <inheritdoc/>
        public override void Aggregate(long amount)
        {
            // Unsigned aggregation clamps the sample to the range 0 to int.MaxValue. Example: -7
            // counts as 0, and 3e9 counts as 2147483647.
            long fix = Math.Min(Math.Max(0, amount), int.MaxValue);
            _total += (int)fix;
            if (fix < _min || _counter == 0)
            {
                _min = (int)fix;
            }

            if (fix > _max || _counter == 0)
            {
                _max = (int)fix;
            }

            // The counter is incremented last, so the _counter == 0 checks above still see the
            // first sample.
            IncrementCounter();
        }

        public void AggregateSigned(long amount, out int value)
        {
            // The signed variant clamps to the full int range and returns the clamped value
            // through the out parameter.
            long fix = Math.Min(Math.Max(int.MinValue, amount), int.MaxValue);
            _total += (int)fix;
            if (fix < _min || _counter == 0)
            {
                _min = (int)fix;
            }

            if (fix > _max || _counter == 0)
            {
                _max = (int)fix;
            }

            value = (int)fix;
            IncrementCounter();
        }

        public override void Clear()
        {
            base.Clear();
            _total = 0;
            _min = 0;
            _max = 0;
        }

        public override object Clone()
        {
            return new IntAverageMeasurement(this);
        }

        public bool Equals(IntAverageMeasurement other)
        {
            bool ret = base.Equals(other) &&
                       _versionAverage.Equals(other._versionAverage) &&
                       _max.Equals(other._max) &&
                       _min.Equals(other._min) &&
                       _total.Equals(other._total);

            return ret;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first so values left from an earlier state do not survive when the random
            // counter comes out as zero.
            Clear();
            base.Randomize(parameters);
            VersionAverage = RandomizeUtility.RandomByte(parameters, RandomizeVersionAverage);

            // Min, max and total are set only when the random counter is positive, keeping an
            // empty measurement at zeros.
            if (0 < _counter)
            {
                _max = RandomizeUtility.RandomInt(parameters, RandomizeMax);
                _min = RandomizeUtility.RandomInt(parameters, RandomizeMin);
                _total = RandomizeUtility.RandomLong(parameters, RandomizeTotal);
            }
        }
    }

    /// <summary>
    /// Represents an average record.
    /// </summary>
    [Serializable]
    public class LongAverageMeasurement : Measurement, IEquatable<LongAverageMeasurement>, IAverageMeasurement
    {
        /// <summary>
        /// The current average version value.
        /// </summary>
        public const byte CurrentVersionValueAverage = 1;

        /// <summary>
        /// Average class name.
        /// </summary>
        public const string ClassName = "LongAverageMeasurement";

        #region Randomize Tags Int

        /// <summary>
        /// Key for Version property to pass to RandomizeUtility methods.
        /// </summary>
        public const string RandomizeVersionAverageKey = ClassName + ".Version";

        /// <summary>
        /// Key for Max property to pass to RandomizeUtility methods.
        /// </summary>
        public const string RandomizeMaxKey = ClassName + ".Max";

        /// <summary>
        /// Key for Min property to pass to RandomizeUtility methods.
        /// </summary>
        public const string RandomizeMinKey = ClassName + ".Min";

        /// <summary>
        /// Key for Total property to pass to RandomizeUtility methods.
        /// </summary>
        public const string RandomizeTotalKey = ClassName + ".Total";

        /// <summary>
        /// Parameter for the Version property to data.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionAverage = new RandomizeParameter(
            RandomizeVersionAverageKey, CurrentVersionValueAverage);

        /// <summary>
        /// Parameter for the Max property to data.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter(RandomizeMaxKey, 500, 5000);

        /// <summary>
        /// Parameter for the Min property to data.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 0, 250);

        /// <summary>
        /// Parameter for the Total property to data.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter(RandomizeTotalKey, 1000,
            1000000);

        #endregion Randomize Keys

        /// <summary>
        /// Max value
        /// </summary>
        private long _max;

        /// <summary>
        /// Min value
        /// </summary>
        private long _min;

        /// <summary>
        /// Total value
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051")]
        protected long _total;

        /// <summary>
        /// Gets average value
        /// </summary>
        public double Average => 0L >= _counter ? 0 : (double)_total / _counter;

        /// <summary>
        /// Gets or sets the latest maximum
        /// </summary>
        public long Max
        {
            get => _max;
            set => _max = value;
        }

        /// <summary>
        /// Gets or sets the lowest minimum
        /// </summary>
        public long Min
        {
            get => _min;
            set => _min = value;
        }

        /// <summary>
        /// Gets or sets the total value.
        /// </summary>
        public long Total
        {
            get => _total;
            set => _total = value;
        }

        /// <summary>
        /// Private field, we use it for keeping backward compatible, since base measurement
        /// has already some version; which include this future.
        /// </summary>
        private byte _versionAverage;

        /// <summary>
        /// Gets or sets the version value.
        /// </summary>
        public byte VersionAverage
        {
            get => _versionAverage;
            private set => _versionAverage =
                ValidateVersionForReading(value, CurrentVersionValueAverage);
        }

        public double? AverageNullable
        {
            get
            {
                if (0L >= _counter)
                {
                    return null;
                }

                return (double)_total / _counter;
            }
        }

        public double? MaxNullable
        {
            get
            {
                if (0L >= _counter)
                {
                    return null;
                }

                return _max;
            }
        }

        public double? MinNullable
        {
            get
            {
                if (0L >= _counter)
                {
                    return null;
                }

                return _min;
            }
        }

        public override MeasurementClassType MeasurementClass => MeasurementClassType.LongAverage;

        public override double TotalDouble => _total;

        public override double? TotalDoubleNullable
        {
            get
            {
                if (_counter <= 0)
                {
                    return null;
                }

                return (double)_total;
            }
        }

        public override long TotalLong => _total;

        public double? WeightedAverageNullable
        {
            get { return AverageNullable; }
        }

        /// <summary>
        /// Construct
        /// </summary>
        public LongAverageMeasurement()
        {
            _versionAverage = CurrentVersionValueAverage;
        }

        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="counter"></param>
        /// <param name="total"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public LongAverageMeasurement(uint counter, long total, long min, long max)
            : base(counter)
        {
            _versionAverage = CurrentVersionValueAverage;
            _max = max;
            _min = min;
            _total = total;
        }

        /// <summary>
        /// Copy constructor, <see cref="ICloneable.Clone"/>
        /// </summary>
        /// <param name="copyFrom">Value to copy from</param>
        public LongAverageMeasurement(LongAverageMeasurement copyFrom)
            : base(copyFrom)
        {
            _versionAverage = copyFrom._versionAverage;
            _max = copyFrom._max;
            _min = copyFrom._min;
            _total = copyFrom._total;
        }

        /// <summary>
        /// Get the randomize parameters based on a version.
        /// </summary>
        /// <param name="version">The version to apply.</param>
        /// <param name="parameters">Parameters list.</param>
        public new static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> v = Measurement.GetVersionParameters(version, parameters);

            return RandomizeUtility.GetVersionParameters(version, v, CurrentVersionValueAverage,
                RandomizeVersionAverageKey);
        }

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            writer.Write(ValidateVersionForWriting(ref _versionAverage, CurrentVersionValueAverage));
            writer.Write(_total);
            writer.Write(_min);
            writer.Write(_max);
        }

        /// <summary>
        /// Read from a binary file
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            VersionAverage = reader.ReadByte();
            _total = reader.ReadInt64();
            _min = reader.ReadInt64();
            _max = reader.ReadInt64();
        }

        public override void Aggregate(IMeasurement measurement)
        {
            AggregateLight(measurement);
        }

        public override void AggregateLight(IMeasurement measurement)
        {
            if (measurement.Counter == 0)
            {
                return;
            }

            if (measurement is LongAverageMeasurement longAverageMeasurement)
            {
                _total += longAverageMeasurement._total;
                if (longAverageMeasurement._min < _min || _counter == 0)
                {
                    _min = longAverageMeasurement._min;
                }

                if (longAverageMeasurement._max > _max || _counter == 0)
                {
                    _max = longAverageMeasurement._max;
                }

                base.Aggregate(measurement);
            }
            else if (measurement is IAverageMeasurement averageMeasurement)
            {
                _total += averageMeasurement.TotalLong;

                double? min = averageMeasurement.MinNullable;
                double? max = averageMeasurement.MaxNullable;

                if (min != null)
                {
                    // The double from another average type is clamped before the cast to long.
                    // Precision beyond about 2^53 is lost in that conversion.
                    long minLong = (long)Math.Max(long.MinValue, min.Value);
                    if (minLong < _min || _counter == 0)
                    {
                        _min = minLong;
                    }
                }

                if (max != null)
                {
                    long maxLong = (long)Math.Min(long.MaxValue, max.Value);
                    if (maxLong > _max || _counter == 0)
                    {
                        _max = maxLong;
                    }
                }

                base.Aggregate(measurement);
            }
            else if (measurement is GlimpseSimpleMeasurement glimpseSimpleMeasurement)
            {
                //UDP the total
                _total += glimpseSimpleMeasurement.Total;
                //UDP the counter
                _counter += glimpseSimpleMeasurement.Counter;
            }
        }

        /// <inheritdoc cref="IMeasurement.Aggregate(long)"/>
        public override void Aggregate(long amount)
        {
            // Negative samples count as 0, for the total as well as for min and max.
            amount = Math.Max(0, amount);
            _total += amount;
            if (amount < _min || _counter == 0)
            {
                _min = amount;
            }

            if (amount > _max || _counter == 0)
            {
                _max = amount;
            }

            IncrementCounter();
        }

        /// <summary>
        /// Only the total clamps the numerator at 0. Min and max take the raw numerator, and the
        /// counter grows by the denominator. Example: numerator 30 with denominator 3 adds 30 to
        /// the total and 3 to the counter, so it adds 10 to the average per counted unit.
        /// </summary>
        public void Aggregate(long numerator, long denominator)
        {
            _total += Math.Max(0, numerator);
            if (numerator < _min || _counter == 0)
            {
                _min = numerator;
            }

            if (numerator > _max || _counter == 0)
            {
                _max = numerator;
            }

            IncrementCounter(denominator);
        }

        public override void Clear()
        {
            base.Clear();
            _total = 0L;
            _min = 0L;
            _max = 0L;
        }

        public override object Clone()
        {
            return new LongAverageMeasurement(this);
        }

        public bool Equals(LongAverageMeasurement other)
        {
            bool ret = base.Equals(other) &&
                       _versionAverage.Equals(other._versionAverage) &&
                       _max.Equals(other._max) &&
                       _min.Equals(other._min) &&
                       _total.Equals(other._total);

            return ret;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            base.Randomize(parameters);
            VersionAverage = RandomizeUtility.RandomByte(parameters, RandomizeVersionAverage);

            if (0 < _counter)
            {
                _max = RandomizeUtility.RandomLong(parameters, RandomizeMax);
                _min = RandomizeUtility.RandomLong(parameters, RandomizeMin);
                _total = RandomizeUtility.RandomLong(parameters, RandomizeTotal);
            }
        }
    }
}
