/*
 * Keeps a running count, weighted total, minimum and maximum of numeric samples, and derives a
 * mean from them on demand. Samples enter through Add or Aggregate(double), and whole instances
 * merge through Aggregate(AverageData). The counter gates the other values: when it is not
 * positive, total, min and max are zeroed or left unset and are neither written nor read. The
 * binary and JSON forms therefore carry the counter before the three values, and must be read back
 * in that same order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    public class AverageData : BaseVersionedData,
        ICloneable, IEquatable<AverageData>, IJsonReaderWriter, IRandomize
    {
        /// <summary>
        /// Returned by CurrentVersion and passed as the single value of the version randomize
        /// parameter.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        public const string ClassName = "AverageData";
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Per-field bounds that Randomize hands to RandomizeUtility, each paired with one of the
        /// key constants below.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCounter = new RandomizeParameter(RandomizeCounterKey, 100, 999);
        private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter(RandomizeMaxKey, 10000, 99999);
        private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 0, 100);
        private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter(RandomizeTotalKey, 100000, 999999);
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCounterKey = ClassName + ".Counter";
        public const string RandomizeMaxKey = ClassName + ".Max";
        public const string RandomizeMinKey = ClassName + ".Min";
        public const string RandomizeTotalKey = ClassName + ".Total";
        /// <summary>
        /// Size of the full JSON array: version, counter, total, min and max. An empty instance
        /// writes only the first two.
        /// </summary>
        private const int JsonSizeV1 = 5;
        #region Members
        private double _max;
        private double _min;
        private double _total;
        /// <summary>
        /// Number of samples; total, min and max mean something only while it is above zero.
        /// </summary>
        private long _counter;
        #endregion
        #region Public Methods
        /// <inheritdoc />
        [DataMember]
        public long Counter
        {
            get => _counter;
            set => _counter = value;
        }
        /// <inheritdoc />
        [DataMember]
        public double Max
        {
            get => _max; set => _max = value;
        }
        /// <inheritdoc />
        [DataMember]
        public double Min
        {
            get => _min; set => _min = value;
        }
        /// <inheritdoc />
        [DataMember]
        public double Total
        {
            get => _total; set => _total = value;
        }
        /// <summary>
        /// Null when there are no samples, so callers can tell an empty total from a real total of
        /// zero.
        /// </summary>
        public double? TotalNullable => (_counter <= 0 ? new double?() : _total);
        /// <inheritdoc />
        [DataMember]
        public double? AverageNullable
        {
            // Mean of the samples, for example Total 300 over Counter 4 gives 75, and null when
            // Counter is zero or negative. The setter discards its value, so assigning this member
            // never changes the derived mean.
            get => (_counter > 0)
                ? _total / _counter
                : new double?();
            set { }
        }

        /// <inheritdoc />
        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="AverageData"/> class.
        /// </summary>
        public AverageData()
        {
        }/// <summary>
         /// Initializes a new instance of the <see cref="AverageData"/> class.
         /// </summary>
        public AverageData(long counter, double total, double min, double max)
        {
            _counter = counter;
            // Without a positive counter the other fields keep their zero defaults, so an empty
            // instance ignores the supplied total, min and max.
            if (_counter > 0)
            {
                _min = min;
                _max = max;
                _total = total;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AverageData"/> class.
        /// </summary>
        /// <param name="copyFrom">The copy from.</param>
        public AverageData(AverageData copyFrom)
            : base(copyFrom)
        {
            _counter = copyFrom._counter;

            // Copies the values only when the source has samples, following the same
            // empty-instance rule as the other constructor.
            if (_counter > 0)
            {
                _min = copyFrom._min;
                _max = copyFrom._max;
                _total = copyFrom._total;
            }
        }

        /// <summary>
        /// Passes the requested version and parameters to RandomizeUtility, together with this
        /// class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <inheritdoc />
        public object Clone()
        {
            return new AverageData(this);
        }
        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            // Writes the base state first, then the counter, then the three values only for a
            // non-empty instance. Read consumes them in exactly this order, so changing the order
            // on one side alone breaks the stream.
            base.Write(writer);
            BinaryFileUtility.WriteCounter(writer, _counter);

            if (_counter > 0)
            {
                writer.Write(_total);
                writer.Write(_min);
                writer.Write(_max);
            }
            BinaryFileUtility.WriteEndOfRecord(writer);
        }
        public void Write(out JsonObject writer)
        {
            // The capacity covers the full five-element form; an empty instance produces a
            // two-element array of version and counter.
            List<JsonObject> json = new List<JsonObject>(JsonSizeV1);

            byte version = Version;
            json.Add(new JsonObject((long)version));
            json.Add(new JsonObject(_counter));

            if (_counter > 0)
            {
                json.Add(new JsonObject(_total));
                json.Add(new JsonObject(_min));
                json.Add(new JsonObject(_max));
            }
            writer = new JsonObject(json);
        }
        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            byte version = Version;
            // The counter decides whether three doubles follow. For an empty record the fields are
            // reset, so stale values in a reused instance do not survive.
            _counter = BinaryFileUtility.ReadCounter(reader);

            if (_counter > 0)
            {
                _total = reader.ReadDouble();
                _min = reader.ReadDouble();
                _max = reader.ReadDouble();
            }
            else
            {
                _total = 0;
                _min = 0;
                _max = 0;
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public void Read(JsonObject reader)
        {
            // Element order is fixed: version and counter, then total, min and max only when the
            // counter is positive.
            reader.ValidateArray(JsonSizeV1);
            var array = reader.ArrayObject;
            int index = 0;

            Version = (byte)array[index++].IntegerObject;
            _counter = (array[index++].IntegerObject);

            if (_counter > 0)
            {
                _total = array[index++].FloatObject;
                _min = array[index++].FloatObject;
                _max = array[index++].FloatObject;
            }
            else
            {
                _total = 0;
                _min = 0;
                _max = 0;
            }
        }

        /// <summary>
        /// Returns true if the object is equal to the current object.
        /// </summary>
        /// <param name="other">Object to test for equality.</param>
        /// <returns>Flag: True if object is equal, otherwise False.</returns>
        public bool Equals(AverageData other)
        {
            // Compares the base state and all four stored fields; the derived mean needs no
            // separate check.
            return base.Equals(other)
                   && _counter.Equals(other._counter)
                   && _total.Equals(other._total)
                   && _min.Equals(other._min)
                   && _max.Equals(other._max)
                   ;
        }
        /// <inheritdoc />
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Draws the version and counter first, and draws the three values only for a positive
            // counter, which keeps randomized instances within the empty-instance rule.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _counter = RandomizeUtility.RandomLong(parameters, RandomizeCounter);

            if (_counter > 0)
            {
                _total = RandomizeUtility.RandomDouble(parameters, RandomizeTotal);
                _min = RandomizeUtility.RandomDouble(parameters, RandomizeMin);
                _max = RandomizeUtility.RandomDouble(parameters, RandomizeMax);
            }
            else
            {
                _total = 0;
                _min = 0;
                _max = 0;
            }
        }

        /// <inheritdoc />
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // An empty instance yields an empty table body. Values use two decimals with invariant
            // grouping, so 1234.5 shows as 1,234.50.
            if (_counter > 0)
            {
                writer.TableKeyValueRecord("Average", AverageNullable.GetValueOrDefault().ToString("n2", CultureInfo.InvariantCulture));
                writer.TableKeyValueRecord("Counter", _counter);
                writer.TableKeyValueRecord("Total", _total.ToString("n2", CultureInfo.InvariantCulture));
                writer.TableKeyValueRecord("Min", _min.ToString("n2", CultureInfo.InvariantCulture));
                writer.TableKeyValueRecord("Max", _max.ToString("n2", CultureInfo.InvariantCulture));
            }
            return writer.ToString();
        }

        /// <summary>
        /// Adds a sample weighted by incr: the total grows by amount times incr, and the counter by
        /// incr truncated to a whole number. When the counter was exactly zero, the sample sets
        /// both min and max. Starting empty, Add(10, 2) gives Total 20, Min 10, Max 10 and Counter
        /// 2; a following Add(4, 1) gives Total 24, Min 4, Counter 3 and an average of 8.
        /// </summary>
        public void Add(double amount, double incr)
        {
            bool firstZero = (_counter == 0);
            Total += (amount * incr);
            if (amount < Min || firstZero)
                Min = amount;
            if (amount > Max || firstZero)
                Max = amount;
            Increment(incr);
        }
        public void Clear()
        {
            _counter = 0;
            _total = 0;
            _min = 0;
            _max = 0;
        }
        /// <summary>
        /// If this instance is empty, it takes all four of the other's fields as they are.
        /// Otherwise an empty other is ignored, and a non-empty one widens min and max and adds to
        /// counter and total. For example, counter 2, total 20, min 5, max 15 merged with counter
        /// 3, total 30, min 2, max 12 gives counter 5, total 50, min 2, max 15 and an average of
        /// 10.
        /// </summary>
        public void Aggregate(AverageData data)
        {
            if (_counter > 0)
            {
                if (data._counter <= 0)
                    return;
                if (data._max > _max)
                    _max = data._max;
                if (data._min < _min)
                    _min = data._min;
                _counter += data._counter;
                _total += data._total;
            }
            else
            {
                _max = data._max;
                _min = data._min;
                _counter = data._counter;
                _total = data._total;
            }
        }
        /// <summary>
        /// Single-sample form of Add, with a weight of one.
        /// </summary>
        public void Aggregate(double value) => Add(value, 1.0d);
        /// <summary>
        /// The cast truncates toward zero, so Increment(2.7) adds 2 and a weight below one adds
        /// nothing.
        /// </summary>
        public void Increment(double incr) => _counter += (long)incr;
        #endregion
    }
}
