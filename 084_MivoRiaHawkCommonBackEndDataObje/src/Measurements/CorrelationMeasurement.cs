/*
 * Keeps running sums of paired samples (sum of x, x², y, y² and x·y), with the sample count held
 * by the base Measurement counter, and derives the Pearson correlation, sample variances and means
 * from those sums when asked. Single pairs are added through the two-value Aggregate overloads,
 * and whole instances merge by adding their sums, so partial results combine exactly as if every
 * pair had been fed to one object. The correlation is cached in a nullable field that Aggregate
 * and Clear reset. Binary write and read must handle the base record, then a version byte, then
 * the five sums, in the same order. The monitor methods render the derived values as HTML or
 * comma-separated text and leave out statistics that a count of 0 or 1 cannot support.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable()]
    [System.Runtime.Serialization.DataContract()]

    public class CorrelationMeasurement : Measurement, IComparable<CorrelationMeasurement>, IEquatable<CorrelationMeasurement>, IMonitorHeaderContentFooterPivoted
    {
        #region Constants

        /// <summary>
        /// Version written after the base record; readers validate the stored byte against this
        /// value.
        /// </summary>
        public const Byte CurrentVersionValueCorrelation = 0x01;

        private const string ClassName = "CorrelationMeasurement";

        #region Randomize keys

        /// <summary>
        /// Keys for the per-field RandomizeParameter entries, all prefixed with the class name so
        /// they sit beside the base class keys in one dictionary.
        /// </summary>
        public const string RandomizeVersionCorrelationKey = ClassName + ".Version";

        public const string RandomizeSumXKey = ClassName + ".SumX";
        public const string RandomizeSumOfSquaresXKey = ClassName + ".SumOfSquaresX";

        public const string RandomizeSumYKey = ClassName + ".SumY";
        public const string RandomizeSumXYKey = ClassName + ".SumXY";
        public const string RandomizeCountKey = ClassName + ".Count";

        #endregion Randomize keys

        #endregion Constants

        #region Members

        /// <summary>
        /// Zero until a read assigns it or a write passes it by reference to
        /// ValidateVersionForWriting.
        /// </summary>
        private Byte _versionCorrelation = 0;

        /// <summary>
        /// Running sums over every aggregated pair; with the count they are enough to rebuild mean,
        /// variance and correlation without keeping the samples.
        /// </summary>
        private Double _sumX = 0;
        private Double _sumOfSquaresX = 0;

        private Double _sumY = 0;
        private Double _sumOfSquaresY = 0;
        private Double _sumXY = 0;

        /// <summary>
        /// Cached correlation; null means it must be recomputed from the sums on the next read of
        /// Correlation.
        /// </summary>
        private Double? _correlation = null;

        #endregion Members

        #region Properties

        public Byte VersionCorrelation
        {
            get { return _versionCorrelation; }
            set
            {
                // Incoming version bytes, as read from a stream, go through the base validator
                // before they are stored.
                _versionCorrelation = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueCorrelation);
            }
        }

        /// <summary>
        /// Means are sum divided by count, with 0 returned when no pairs have been aggregated.
        /// </summary>
        public Double AverageX { get { return GetAverage(_sumX, Counter); } }
        public Double AverageY { get { return GetAverage(_sumY, Counter); } }

        /// <summary>
        /// The only DataMember in the class; its getter computes lazily from the sums.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        public Double Correlation
        {
            get
            {
                if (!_correlation.HasValue)
                {
                    Int64 count = Counter;
                    // One pair or none has no defined correlation, so 0 is cached instead.
                    if (count <= 1)
                    {
                        _correlation = 0;
                    }
                    else
                    {
                        // Pearson r is Sxy / sqrt(Sxx·Syy), where Sxy = Σxy − ΣxΣy/n. For the
                        // pairs (1,2),(2,4),(3,6): Σx=6, Σy=12, Σxy=28, Σx²=14, Σy²=56, n=3, so
                        // the numerator is 28 − 72/3 = 4.
                        Double numerator = _sumXY - (_sumX * _sumY) / count;
                        // Continuing the example: (14 − 36/3)·(56 − 144/3) = 2·8 = 16, and its
                        // square root 4 gives r = 4/4 = 1.
                        Double denominator = (_sumOfSquaresX - (_sumX * _sumX) / count) * (_sumOfSquaresY - (_sumY * _sumY) / count);
                        // The product is zero when all x or all y values are equal; the result is
                        // then cached as 0 rather than dividing by zero.
                        if (denominator == 0)
                            _correlation = 0;
                        else
                            _correlation = numerator / Math.Sqrt(denominator);
                    }
                }

                return _correlation.Value;
            }
            set { }
        }

        /// <summary>
        /// Sample variances use the n − 1 divisor, so at least two pairs are needed to get a
        /// non-zero value.
        /// </summary>
        public Double VarianceX { get { return GetVariance(_sumX, _sumOfSquaresX, Counter); } }
        public Double VarianceY { get { return GetVariance(_sumY, _sumOfSquaresY, Counter); } }
        public override MeasurementClassType MeasurementClass => MeasurementClassType.Correlation;

        #endregion Properties

        #region Construction and Destruction

        public CorrelationMeasurement()
            : base()
        {
        }

        /// <summary>
        /// Copy constructor behind Clone; it also copies the cached correlation, so the copy needs
        /// no recompute.
        /// </summary>
        public CorrelationMeasurement(CorrelationMeasurement other)
            : base(other)
        {
            _versionCorrelation = other._versionCorrelation;

            _sumX = other._sumX;
            _sumOfSquaresX = other._sumOfSquaresX;
            _sumY = other._sumY;
            _sumOfSquaresY = other._sumOfSquaresY;
            _sumXY = other._sumXY;

            _correlation = other._correlation;
        }

        #endregion Construction and Destruction

        #region Misc. Static Methods

        /// <summary>
        /// Chains the base class version parameters, then lets RandomizeUtility add the entry for
        /// this class's own version key.
        /// </summary>
        public new static IDictionary<string, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> p = Measurement.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, p, CurrentVersionValueCorrelation, RandomizeVersionCorrelationKey);
        }

        private static Double GetAverage(Double sum, Int64 count)
        {
            if (count <= 0)
                return 0;

            return sum / count;
        }

        private static Double GetVariance(Double sum, Double sumOfSquares, Int64 count)
        {
            // For x = 1,2,3: (14 − 36/3) / (3 − 1) = 2/2 = 1.
            if (count <= 1)
                return 0;

            // var = [sum(x^2) - sum(x)^2/n] / (n - 1)
            return (sumOfSquares - (sum * sum) / count) / (count - 1);
        }

        /// <summary>
        /// Two decimals with the invariant culture, so 0.456 becomes "0.46" on every machine.
        /// </summary>
        static string MonitorDoubleFormat(Double value)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0:F2}", value);
        }

        #endregion

        #region Misc. Instance Methods

        public override object Clone()
        {
            return new CorrelationMeasurement(this);
        }

        /// <summary>
        /// Inputs that are not a CorrelationMeasurement are ignored entirely, including the base
        /// counter. A match adds all five sums and the base state, then drops the cached
        /// correlation.
        /// </summary>
        public override void Aggregate(IMeasurement measurement)
        {
            CorrelationMeasurement measurementAverage = measurement as CorrelationMeasurement;
            if (measurementAverage != null)
            {
                base.Aggregate(measurement);

                _sumX += measurementAverage._sumX;
                _sumOfSquaresX += measurementAverage._sumOfSquaresX;
                _sumY += measurementAverage._sumY;
                _sumOfSquaresY += measurementAverage._sumOfSquaresY;
                _sumXY += measurementAverage._sumXY;

                _correlation = null;
            }
        }

        /// <summary>
        /// Adds one (x, y) pair: each sum and square is updated, the cache is cleared, and the base
        /// counter goes up by one.
        /// </summary>
        public void Aggregate(Double value1, Double value2)
        {
            _sumX += value1;
            _sumOfSquaresX += value1 * value1;

            _sumY += value2;
            _sumOfSquaresY += value2 * value2;

            _sumXY += value1 * value2;

            _correlation = null;

            IncrementCounter(1);
        }

        /// <summary>
        /// Same steps as the Double overload; the squares and product are computed as Int64 before
        /// they are added to the Double sums.
        /// </summary>
        public void Aggregate(Int64 value1, Int64 value2)
        {
            _sumX += value1;
            _sumOfSquaresX += value1 * value1;

            _sumY += value2;
            _sumOfSquaresY += value2 * value2;

            _sumXY += value1 * value2;

            _correlation = null;

            IncrementCounter(1);
        }

        /// <summary>
        /// Resets the base state and every sum; the version byte is left unchanged.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _sumX = 0;
            _sumOfSquaresX = 0;
            _sumY = 0;
            _sumOfSquaresY = 0;
            _sumXY = 0;

            _correlation = null;
        }

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The version is passed by reference, so the helper can set the field before its value
            // is written.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionCorrelation, CurrentVersionValueCorrelation));

            writer.Write(_sumX);
            writer.Write(_sumOfSquaresX);
            writer.Write(_sumY);
            writer.Write(_sumOfSquaresY);
            writer.Write(_sumXY);
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // Goes through the property setter so the read version byte is validated; the five
            // doubles must follow in the same order as WriteNoEndOfRecord writes them.
            VersionCorrelation = reader.ReadByte();

            _sumX = reader.ReadDouble();
            _sumOfSquaresX = reader.ReadDouble();
            _sumY = reader.ReadDouble();
            _sumOfSquaresY = reader.ReadDouble();
            _sumXY = reader.ReadDouble();
        }

        public bool Equals(CorrelationMeasurement other)
        {
            // Compares the version and the raw sums, not the cached correlation, so two objects
            // with equal sums are equal whether or not either has computed r yet.
            bool equals = base.Equals(other)
                && this._versionCorrelation == other._versionCorrelation
                && this._sumX == other._sumX
                && this._sumOfSquaresX == other._sumOfSquaresX
                && this._sumY == other._sumY
                && this._sumOfSquaresY == other._sumOfSquaresY
                && this._sumXY == other._sumXY;

            return equals;
        }

        #endregion Misc. Instance Methods

        #region IRandomize Members

        private static readonly RandomizeParameter RandomizeVersionCorrelation = new RandomizeParameter(RandomizeVersionCorrelationKey, CurrentVersionValueCorrelation);

        /// <summary>
        /// Default ranges for randomized sums, used when the caller's dictionary has no entry for a
        /// key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSumX = new RandomizeParameter(RandomizeSumXKey, 0, 100);
        private static readonly RandomizeParameter RandomizeSumOfSquaresX = new RandomizeParameter(RandomizeSumOfSquaresXKey, 0, 100);

        private static readonly RandomizeParameter RandomizeSumY = new RandomizeParameter(RandomizeSumYKey, 0, 100);
        private static readonly RandomizeParameter RandomizeSumOfSquaresY = new RandomizeParameter(RandomizeSumOfSquaresXKey, 0, 100);
        private static readonly RandomizeParameter RandomizeSumXY = new RandomizeParameter(RandomizeSumXYKey, 0, 100);

        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 0, 100);

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first so that, when the randomized counter is zero, all sums stay at
            // zero.
            Clear();
            base.Randomize(parameters);

            _versionCorrelation = RandomizeUtility.RandomByte(parameters, RandomizeVersionCorrelation);

            Int64 count = Counter;
            if (count > 0)
            {
                _sumX = RandomizeUtility.RandomDouble(parameters, RandomizeSumX);
                // Each sum of squares is capped at sum²/count, and sumXY at sumX·sumY/count,
                // taking whichever of the random draw and the cap is smaller.
                _sumOfSquaresX = Math.Min(RandomizeUtility.RandomDouble(parameters, RandomizeSumOfSquaresX), _sumX * _sumX / count);

                _sumY = RandomizeUtility.RandomDouble(parameters, RandomizeSumY);
                _sumOfSquaresY = Math.Min(RandomizeUtility.RandomDouble(parameters, RandomizeSumOfSquaresY), _sumY * _sumY / count);
                _sumXY = Math.Min(RandomizeUtility.RandomDouble(parameters, RandomizeSumXY), _sumX * _sumY / count);
            }
        }

        #endregion IRandomize Members

        public virtual string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            return GetMonitorHeaderPivoted(format, false);
        }

        /// <summary>
        /// Inner mode omits the table/row wrapper in HTML and the trailing ",\r\n" in text, so a
        /// containing monitor can place these columns inside its own row.
        /// </summary>
        protected string GetMonitorHeaderPivoted(MonitorFormat format, bool isInnerMonitor)
        {
            HtmlWriter writer = new HtmlWriter();

            if (format == MonitorFormat.Html)
            {
                if (!isInnerMonitor)
                    writer.Table().Tr();

                // The column order here must match the cell order written by
                // GetMonitorContentPivoted.
                writer.Th("Correlation").Th("Count").Th("Variance-X").Th("Variance-Y")
                        .Th("Average-X").Th("Average-Y");

                if (!isInnerMonitor)
                    writer.TrEnd();
            }
            else
            {
                string lineFormat = "Correlation,Count,Variance-X,Variance-Y,Average-X,Average-Y";
                if (!isInnerMonitor)
                    writer.Append(String.Format(CultureInfo.InvariantCulture, "{0},\r\n", lineFormat));
                else
                    writer.Append(lineFormat);
            }

            return writer.ToString();
        }

        public virtual string GetMonitorContentPivoted(MonitorFormat format)
        {
            return GetMonitorContentPivoted(format, false);
        }

        protected string GetMonitorContentPivoted(MonitorFormat format, bool isInnerMonitor)
        {
            HtmlWriter writer = new HtmlWriter();
            if (format == MonitorFormat.Html)
            {
                if (!isInnerMonitor)
                    writer.Tr();

                Int64 count = Counter;

                // Correlation is shown only from two pairs up; otherwise a blank cell keeps the
                // columns aligned with the header.
                if (count <= 1)
                    writer.Td("&nbsp;");
                else
                    writer.Td(MonitorDoubleFormat(Correlation), "right");

                writer.Td(count, "right");

                if (count > 1)
                {
                    writer.Td(MonitorDoubleFormat(VarianceX), "right");
                    writer.Td(MonitorDoubleFormat(VarianceY), "right");
                    writer.Td(MonitorDoubleFormat(AverageX), "right");
                    writer.Td(MonitorDoubleFormat(AverageY), "right");
                }
                else
                {
                    writer.Td("&nbsp;");
                    writer.Td("&nbsp;");

                    // Count 0 leaves all four remaining cells blank; count 1 shows the means,
                    // since one pair has a defined average but no variance.
                    if (count == 0)
                    {
                        writer.Td("&nbsp;");
                        writer.Td("&nbsp;");
                    }
                    else
                    {
                        writer.Td(MonitorDoubleFormat(AverageX), "right");
                        writer.Td(MonitorDoubleFormat(AverageY), "right");
                    }
                }

                if (!isInnerMonitor)
                    writer.TrEnd();
            }
            else
            {
                string lineFormat = "{0},{1},{2},{3},{4},{5}{6}";
                string eolCommaFormat = isInnerMonitor ? string.Empty : ",\r\n";
                Int64 count = Counter;

                // The text form follows the same rules as the HTML branch: count 0 fills only the
                // count field, count 1 adds the averages, and two or more fill every field.
                if (count == 0)
                {
                    writer.AppendFormat(lineFormat, string.Empty, count, string.Empty, string.Empty, string.Empty, string.Empty, eolCommaFormat);
                }
                else if (count == 1)
                {
                    writer.AppendFormat(lineFormat, string.Empty, count, string.Empty, string.Empty,
                                MonitorDoubleFormat(AverageX), MonitorDoubleFormat(AverageY), eolCommaFormat);
                }
                else
                {
                    writer.AppendFormat(lineFormat, MonitorDoubleFormat(Correlation), count, MonitorDoubleFormat(VarianceX), MonitorDoubleFormat(VarianceY),
                                MonitorDoubleFormat(AverageX), MonitorDoubleFormat(AverageY), eolCommaFormat);
                }
            }

            return writer.ToString();
        }

        #region Implementation of IMonitorContent

        /// <summary>
        /// Unpivoted key/value layout with the same thresholds: correlation and variances need at
        /// least two pairs, averages at least one.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            Int64 count = Counter;
            if (format == MonitorFormat.Html)
            {
                writer.TableKeyValueRecord("Correlation", count >= 2 ? MonitorDoubleFormat(Correlation) : "&nbsp;")
                    .TableKeyValueRecord("Count", count)
                    .TableKeyValueRecord("VarianceX", count >= 2 ? MonitorDoubleFormat(VarianceX) : "&nbsp;")
                    .TableKeyValueRecord("VarianceY", count >= 2 ? MonitorDoubleFormat(VarianceY) : "&nbsp;")
                    .TableKeyValueRecord("AverageX", count >= 1 ? MonitorDoubleFormat(AverageX) : "&nbsp;")
                    .TableKeyValueRecord("AverageY", count >= 1 ? MonitorDoubleFormat(AverageY) : "&nbsp;");
            }
            else
            {
                writer.AppendFormat("Correlation,{0}", count >= 2 ? MonitorDoubleFormat(Correlation) : string.Empty)
                        .AppendFormat("Count,{0}", count)
                        .AppendFormat("VarianceX,{0}", count >= 2 ? MonitorDoubleFormat(VarianceX) : string.Empty)
                        .AppendFormat("VarianceY,{0}", count >= 2 ? MonitorDoubleFormat(VarianceY) : string.Empty)
                        .AppendFormat("AverageX,{0}", count >= 1 ? MonitorDoubleFormat(AverageX) : string.Empty)
                        .AppendFormat("AverageY,{0}", count >= 1 ? MonitorDoubleFormat(AverageY) : string.Empty);
            }

            return writer.ToString();
        }

        #endregion Implementation of IMonitorContent

        #region IComparable<CorrelationMeasurement> Members

        /// <summary>
        /// Comparison is made so that the highest absolute value of correlation comes first
        /// </summary>
        public int CompareTo(CorrelationMeasurement other)
        {
            // Only instances with two or more pairs are ranked by |r|. An instance with fewer
            // pairs sorts after one that has them, and two such instances compare equal.
            bool thisGoodStatistic = this.Counter >= 2;
            bool otherGoodStatistic = other.Counter >= 2;

            if (thisGoodStatistic && otherGoodStatistic)
            {
                // The arguments are reversed to sort in descending order: this r = 0.3 against
                // other r = −0.8 compares 0.8 to 0.3, giving a positive result, so this sorts
                // after other.
                return Math.Abs(other.Correlation).CompareTo(Math.Abs(this.Correlation));
            }
            else if (!thisGoodStatistic && !otherGoodStatistic)
            {
                return 0;
            }
            else
            {
                return thisGoodStatistic ? -1 : 1;
            }
        }

        #endregion IComparable<CorrelationMeasurement> Members
        /// <summary>
        /// Fisher z = ½·ln((1 + r)/(1 − r)); for r = 0.5 that is ½·ln 3 ≈ 0.549.
        /// </summary>
        public double GetFisherTransformTestStatistic()
        {

            double value = Correlation;
            // At |r| = 1 the logarithm diverges, so Double.MaxValue is returned instead, whatever
            // the sign of r.
            if (Math.Abs(value) == 1)
                return Double.MaxValue;
            return 0.5 * (Math.Log((1 + value) / (1 - value)));
        }
    }
}
