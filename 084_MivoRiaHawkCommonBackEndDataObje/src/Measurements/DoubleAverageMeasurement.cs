/*
 * Keeps a running count, sum, minimum and maximum of double values so that an average can be
 * derived on demand, and merges in other measurements of several kinds. Single values enter
 * through Aggregate(double). Other measurements enter through AggregateLight, which folds ratios
 * in as single values and merges averages field by field. The fields are stored after the base
 * class's fields in a fixed binary order that ReadNoEndOfRecord must mirror. Randomize and
 * GetVersionParameters build test data from keyed parameter ranges and chain onto the base class
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    public class DoubleAverageMeasurement : Measurement, IEquatable<DoubleAverageMeasurement>, IRandomize, IAverageMeasurement
    {
        #region Data

        public const byte CurrentVersionValueAverage = 1;

        public const string ClassName = "DoubleAverageMeasurement";

        /// <summary>
        /// Keys are prefixed with ClassName so that this level's entries do not clash with the keys
        /// that the base class and the sampled subclass put into the shared parameter dictionary.
        /// </summary>
        public const string RandomizeVersionAverageKey = ClassName + ".Version";

        public const string RandomizeMaxKey = ClassName + ".Max";

        public const string RandomizeMinKey = ClassName + ".Min";

        public const string RandomizeTotalKey = ClassName + ".Total";

        private static readonly RandomizeParameter RandomizeVersionAverage = new RandomizeParameter(RandomizeVersionAverageKey, CurrentVersionValueAverage);

        private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter(RandomizeMaxKey, 500, 5000);
        private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 0, 250);
        private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter(RandomizeTotalKey, 1000, 1000000);

        private byte _versionAverage = CurrentVersionValueAverage;
        private double _max;
        private double _min;
        /// <summary>
        /// Sum of every value aggregated; it is protected so that the sampled subclass can seed it
        /// directly from a single sample.
        /// </summary>
        protected double _total;
        private bool _isUsedForDataView;

        public bool IsUsedForDataView
        {
            get { return this._isUsedForDataView; }
            set { this._isUsedForDataView = value; }
        }

        public double Average
        {
            // Example: total 12 over counter 3 gives 4. With counter 0 it returns 0.0 instead of
            // dividing by zero, while AverageNullable returns null for the same case.
            get { return 0 < this._counter ? this._total / this._counter : 0.0; }
        }

        public double Max
        {
            get { return this._max; }
            set { this._max = value; }
        }

        public double Min
        {
            get { return this._min; }
            set { this._min = value; }
        }

        public double Total
        {
            get { return this._total; }
            set { this._total = value; }
        }

        public byte VersionAverage
        {
            get { return this._versionAverage; }
            // Runs the byte through ValidateVersionForReading against CurrentVersionValueAverage;
            // ReadNoEndOfRecord and Randomize both assign through this setter, so the check
            // applies to both.
            private set { this._versionAverage = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueAverage); }
        }

        #endregion Data

        #region Public Properties

        public double? AverageNullable
        {
            // The nullable getters report no value whenever the counter is zero or less, which
            // lets callers tell an empty measurement from one whose values really are 0.
            get { return (0 >= this._counter ? new double?() : this._total / this._counter); }
        }

        public double? MaxNullable
        {
            get { return (0 >= this._counter ? new double?() : this._max); }
        }

        public override MeasurementClassType MeasurementClass
        {
            get
            {
                return MeasurementClassType.DoubleAverage;
            }
        }

        public double? MinNullable
        {
            get { return (0 >= this._counter ? new double?() : this._min); }
        }

        public override double TotalDouble
        {
            get { return this._total; }
        }

        public override double? TotalDoubleNullable
        {
            get { return (0 >= this._counter ? new double?() : this._total); }
        }

        public override long TotalLong
        {
            // The cast truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
            get { return (long)this._total; }
        }

        public double? WeightedAverageNullable
        {
            get { return this.AverageNullable; }
        }

        #endregion Public Properties

        #region Constructors
        public DoubleAverageMeasurement()
        {
        }

        /// <summary>
        /// Records one value: counter 1, with total, min and max all set to that value.
        /// </summary>
        public DoubleAverageMeasurement(double value) : this(1, value, value, value, false)
        {
        }

        /// <summary>
        /// Takes the raw aggregates as given, with no check that min is at most max or that total
        /// agrees with counter.
        /// </summary>
        public DoubleAverageMeasurement(long counter, double total, double min, double max, bool isUsedForDataView = false)
            : base(counter)
        {
            this._max = max;
            this._min = min;
            this._total = total;
            this._isUsedForDataView = isUsedForDataView;
        }

        public DoubleAverageMeasurement(DoubleAverageMeasurement copyFrom)
            : base(copyFrom)
        {
            this._versionAverage = copyFrom._versionAverage;
            this._max = copyFrom._max;
            this._min = copyFrom._min;
            this._total = copyFrom._total;
            this._isUsedForDataView = copyFrom._isUsedForDataView;
        }

        #endregion Constructors

        #region Static Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Applies the base class's version adjustments first and then this level's version
            // key, so each layer of the hierarchy contributes its own entry.
            IDictionary<string, RandomizeParameter> newParameters = Measurement.GetVersionParameters(version, parameters);
            return (RandomizeUtility.GetVersionParameters(version, newParameters, CurrentVersionValueAverage, RandomizeVersionAverageKey));
        }

        #endregion Static Methods

        #region Public Methods

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // ValidateVersionForWriting receives the field by ref, and its result is the byte that
            // gets written. The three doubles follow as total, min, max, which ReadNoEndOfRecord
            // reads back in the same order; reordering either side misreads stored records.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref this._versionAverage, CurrentVersionValueAverage));
            writer.Write(this._total);
            writer.Write(this._min);
            writer.Write(this._max);
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            this.VersionAverage = reader.ReadByte();
            this._total = reader.ReadDouble();
            this._min = reader.ReadDouble();
            this._max = reader.ReadDouble();
        }

        public override void Aggregate(IMeasurement measurement)
        {
            // Full and light aggregation are the same operation for this type.
            this.AggregateLight(measurement);
        }

        public override void AggregateLight(IMeasurement measurement)
        {
            // A measurement without a counter value contributes nothing.
            if (false == measurement.CounterNullable.HasValue)
                return;
            // The ratio interfaces are tested before IAverageMeasurement, so a type that
            // implements both is folded in as its single ratio value and counted once. A null
            // ratio is skipped.
            if (measurement is IRatioMeasurement)
            {
                this.AggregateNullable(((IRatioMeasurement)measurement).RatioNullable);
                return;
            }
            if (measurement is IRatioMeasurementDouble)
            {
                IRatioMeasurementDouble ratio = (IRatioMeasurementDouble)measurement;
                this.AggregateNullable(ratio.RatioNullable);
                return;
            }
            if (measurement is IAverageMeasurement)
            {
                IAverageMeasurement avg = (IAverageMeasurement)measurement;
                // Totals add, and min and max take the other side's extremes when they are more
                // extreme or when this instance is still empty. Example: this {counter 2, min 3,
                // max 7} merged with {min 1, max 5} ends with min 1 and max 7.
                this._total += avg.TotalDouble;
                double? valueNullable = avg.MinNullable;
                if (valueNullable.HasValue)
                {
                    double d = valueNullable.Value;
                    // The zero-counter test lets the first merge replace the default 0 extremes.
                    // It runs before base.Aggregate, so it sees this instance's count as it stood
                    // before the merge.
                    if ((d < this._min) || (0 == this._counter))
                    {
                        this._min = d;
                    }
                }
                valueNullable = avg.MaxNullable;
                if (valueNullable.HasValue)
                {
                    double d = valueNullable.Value;
                    if ((d > this._max) || (0 == this._counter))
                    {
                        this._max = d;
                    }
                }
                base.Aggregate(measurement);
            }
            else if (measurement is GlimpseSimpleDoubleMeasurement)
            {
                GlimpseSimpleDoubleMeasurement queryMeasurement = measurement as GlimpseSimpleDoubleMeasurement;
                if (null != queryMeasurement)
                {
                    _total += queryMeasurement.TotalDouble;
                    _counter += queryMeasurement.Counter;
                }
            }
        }

        public override void Aggregate(long amount)
        {
            // Converts the amount to double and goes through the virtual double overload.
            this.Aggregate((double)amount);
        }

        /// <summary>
        /// Routes through the virtual Aggregate(double), so a subclass override receives the value.
        /// </summary>
        private void AggregateNullable(double? amount)
        {
            if (amount.HasValue)
                this.Aggregate(amount.Value);
        }

        public override void Aggregate(double amount)
        {
            this._total += amount;
            // On the first value (counter 0), min and max are both overwritten, since their
            // cleared value 0 would otherwise win. Example: starting empty, the values 5 and 9
            // give total 14, min 5 and max 9.
            if ((amount < this._min) || (0 == this._counter))
            {
                this._min = amount;
            }
            if ((amount > this._max) || (0 == this._counter))
            {
                this._max = amount;
            }
            this.IncrementCounter();
        }

        public override void Clear()
        {
            base.Clear();
            // The aggregation methods overwrite these zeros on the first value, as long as the
            // counter reads 0.
            this._total = 0;
            this._min = 0;
            this._max = 0;
        }

        public override object Clone()
        {
            return new DoubleAverageMeasurement(this);
        }

        public bool Equals(DoubleAverageMeasurement other)
        {
            // Compares the version and the three aggregates after the base fields;
            // IsUsedForDataView does not take part.
            bool rc = base.Equals(other) && this._versionAverage.Equals(other._versionAverage) && this._max.Equals(other._max) && this._min.Equals(other._min)
                && this._total.Equals(other._total);
            return (rc);
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first so that when the randomized counter is zero, min, max and total
            // stay at 0 instead of keeping earlier values.
            this.Clear();
            base.Randomize(parameters);
            this.VersionAverage = RandomizeUtility.RandomByte(parameters, RandomizeVersionAverage);
            if (0 < _counter)
            {
                _max = RandomizeUtility.RandomDouble(parameters, RandomizeMax);
                _min = RandomizeUtility.RandomDouble(parameters, RandomizeMin);
                _total = RandomizeUtility.RandomDouble(parameters, RandomizeTotal);
            }
        }

        #endregion Public Methods
    }
}
