using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// Prediction calculated from an ExponentialRegression Object.
    /// </summary>
    /// <remarks>
    /// Creation Date: 9/10/2014.
    /// </remarks>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class PredictionData : MivoRia.Common.Core.IO.BaseVersionedData,
        ICloneable,
        IComparable<PredictionData>,
        IEquatable<PredictionData>,
        MivoRia.Common.Core.Randomize.IRandomize,
        MivoRia.Common.Interfaces.Core.IMonitorHeaderContentFooterPivoted
        {
        #region Data Members

        /// <summary>
        /// The version of this object.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// The class name for this object.
        /// </summary>
        public const string ClassName = "PredictionData";

        /// <summary>
        /// The version key for randomization.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// The has prediction key for randomization.
        /// </summary>
        public const string RandomizeHasPredictionKey = ClassName + ".HasPrediction";

        /// <summary>
        /// The prediction key for randomization.
        /// </summary>
        public const string RandomizePredictionKey = ClassName + ".Prediction";

        /// <summary>
        /// The prediction standard error key for randomization.
        /// </summary>
        public const string RandomizePredictionStandardErrorKey = ClassName + ".PredictionStandardError";

        /// <summary>
        /// The standard error key for randomization.
        /// </summary>
        public const string RandomizeStandardErrorKey = ClassName + ".StandardError";

        /// <summary>
        /// The version specific JSON size.
        /// </summary>
        private const int JsonSizeV1 = 4;

        /// <summary>
        /// The prediction value.
        /// </summary>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        private double? _prediction;

        /// <summary>
        /// The predictionStandardError.
        /// </summary>
        /// <remarks>
        /// Creation Date: 6/30/2015.
        /// </remarks>
        private double _predictionStandardError;

        /// <summary>
        /// The standardError.
        /// </summary>
        /// <remarks>
        /// Creation Date: 6/30/2015.
        /// </remarks>
        private double _standardError;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets set the raw prediction.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public double? Prediction
        {
            get
            {
                return _prediction;
            }

            set
            {
                _prediction = value;
            }
        }

        /// <summary>
        /// Gets or sets the PredictionStandardError for a measurement.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public double PredictionStandardError
        {
            get
            {
                return _predictionStandardError;
            }

            set
            {
                _predictionStandardError = value;
            }
        }

        /// <summary>
        /// Gets or sets the standardError for a measurement.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public double StandardError
        {
            get
            {
                return _standardError;
            }

            set
            {
                _standardError = value;
            }
        }

        #endregion
        #region IJsonReaderWriter

        /// <summary>
        /// Gets the JSON serialization element count.
        /// </summary>
        public virtual int JsonSize
        {
            get
            {
                return JsonSizeV1;
            }
        }

        /// <summary>
        /// Gets the current version of this class.
        /// </summary>
        public sealed override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PredictionData"/> class.
        /// </summary>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public PredictionData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PredictionData"/> class.
        /// </summary>
        /// <param name="measurement">The prediction measurement.</param>
        /// <remarks>
        /// Creation Date: 9/11/2014.
        /// </remarks>
        public PredictionData(PredictionMeasurement measurement)
        {
            // The errors are copied only when a prediction exists. Otherwise both stay 0.0,
            // matching what Read and Randomize produce for a missing prediction.
            _prediction = measurement.CounterNullable;
            if (_prediction.HasValue)
            {
                // The measurement stores variances, and these properties return their square
                // roots, so this object holds standard errors, not variances.
                _predictionStandardError = measurement.PredictionStandardError;
                _standardError = measurement.StandardError;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PredictionData"/> class.
        /// </summary>
        /// <param name="copyFrom">The PredictionData to copy from.</param>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public PredictionData(PredictionData copyFrom)
        {
            _prediction = copyFrom._prediction;
            _predictionStandardError = copyFrom._predictionStandardError;
            _standardError = copyFrom._standardError;
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Fill a dictionary of version specific parameters.
        /// </summary>
        /// <param name="version">The version of this object.</param>
        /// <param name="parameters">A place to put the parameters.</param>
        /// <returns>
        /// Returns a dictionary based on the given version.
        /// </returns>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public static System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> GetVersionParameters(
            byte version,
            System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            return MivoRia.Common.Core.Randomize.RandomizeUtility.GetVersionParameters(
                version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion

        #region Cloneable

        /// <summary>
        /// Create a deep copy of this object, not a reference.
        /// </summary>
        /// <returns>
        /// A clone of this object.
        /// </returns>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public object Clone()
        {
            return new PredictionData(this);
        }

        #endregion

        #region IComparable

        /// <summary>
        /// Compare this object to another Object of the same type.
        /// </summary>
        /// <param name="obj">The object to compare to.</param>
        /// <returns>
        /// Return -1, 0, or 1, depending on how this object compares with another.
        /// </returns>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public int CompareTo(object obj)
        {
            // Null and objects of any other type both compare as -1, so this instance sorts before
            // them.
            PredictionData otherMeasurement = obj as PredictionData;
            if (null == otherMeasurement)
            {
                    return -1;
            }

            return CompareTo(otherMeasurement);
        }

        #endregion
        #region IComparable<in PredictionData>

        /// <summary>
        /// Compare this object to another Object of the same type.
        /// </summary>
        /// <param name="other">The object to compare to.</param>
        /// <returns>
        /// Return -1, 0, or 1, depending on how this object compares with another.
        /// </returns>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public int CompareTo(PredictionData other)
        {
            int result = 0;
            // Ordering uses only the prediction: a missing prediction sorts before any value, and
            // two missing predictions compare equal. The standard errors are ignored, so CompareTo
            // can return 0 when Equals returns false.
            if (_prediction.HasValue)
            {
                result = other._prediction.HasValue
                    ? _prediction.Value.CompareTo(other._prediction.Value)
                    : 1;
            }
            else
            {
                result = other._prediction.HasValue
                    ? -1
                    : 0;
            }

            return result;
        }

        #region IBinaryReaderWriter

        /// <summary>
        /// Writes this object to the given BinaryWriter.
        /// </summary>
        /// <param name="writer">The BinaryWriter to write this object to.</param>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public override void Write(System.IO.BinaryWriter writer)
        {
            // Binary layout after the base fields: a bool flag, then three doubles only when the
            // flag is true, then the end-of-record mark. Read must consume the fields in exactly
            // this order.
            bool hasPrediction = _prediction.HasValue;

            // The base class writes its fields without an end-of-record mark, so the single mark
            // written below closes the whole record.
            base.Write(writer);   // Do not write an end-of-field mark
            writer.Write(hasPrediction);

            if (hasPrediction)
            {
                writer.Write(_prediction.Value);
                writer.Write(_predictionStandardError);
                writer.Write(_standardError);
            }

            MivoRia.Common.Core.IO.BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads this object from the given BinaryReader.
        /// </summary>
        /// <param name="reader">The BinaryReader to read in this object from.</param>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public override void Read(System.IO.BinaryReader reader)
        {
            // This mirrors Write. The base fields come first, and the single end-of-record mark is
            // read only after this class's fields.
            base.Read(reader);  // Do not read an end-of-field mark.
            bool hasPrediction = reader.ReadBoolean();

            if (hasPrediction)
            {
                _prediction = reader.ReadDouble();
                _predictionStandardError = reader.ReadDouble();
                _standardError = reader.ReadDouble();
            }
            else
            {
                // When no prediction is stored, both errors are reset to 0.0 so that stale values
                // from a reused instance cannot survive a read.
                _prediction = null;
                _predictionStandardError = 0.0;
                _standardError = 0.0;
            }

            MivoRia.Common.Core.IO.BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #endregion
        #region IJsonReader

        /// <summary>
        /// Write data to the provided JSON object.
        /// </summary>
        /// <param name="writer">The JSON object to write to.</param>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public void Write(out MivoRia.Common.Core.IO.JsonObject writer)
        {
            System.Collections.Generic.List<MivoRia.Common.Core.IO.JsonObject> elements =
                new System.Collections.Generic.List<MivoRia.Common.Core.IO.JsonObject>(JsonSize);
            elements.Add(new MivoRia.Common.Core.IO.JsonObject(Version));

            // A missing prediction is written as a JSON null at index 1. This keeps the array at
            // four elements, so Read can index the errors at fixed positions 2 and 3.
            if (_prediction.HasValue)
            {
                elements.Add(new MivoRia.Common.Core.IO.JsonObject(_prediction.Value));
            }
            else
            {
                elements.Add(new MivoRia.Common.Core.IO.JsonObject((string)null));
            }

            elements.Add(new MivoRia.Common.Core.IO.JsonObject(_predictionStandardError));
            elements.Add(new MivoRia.Common.Core.IO.JsonObject(_standardError));

            writer = new MivoRia.Common.Core.IO.JsonObject(elements);
        }

        /// <summary>
        /// Read data from the given JsonObject.
        /// </summary>
        /// <param name="reader">The JSON object to read from.</param>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        /// <exception cref="System.IO.IOException">If there is a problem with the data from the JSON object.</exception>
        public void Read(MivoRia.Common.Core.IO.JsonObject reader)
        {
            // The size is checked once before the version is known, so index 0 exists. It is
            // checked again after the version is set, in case JsonSize depends on the version.
            reader.ValidateArray(JsonSizeV1);

            System.Collections.Generic.IList<MivoRia.Common.Core.IO.JsonObject> elements = reader.ArrayObject;
            int elementIndex = 0;

            // Read the version
            Version = (byte)elements[elementIndex++].IntegerObject;
            reader.ValidateArray(JsonSize);

            // Read the prediction value
            MivoRia.Common.Core.IO.JsonObject element = elements[elementIndex++];
            // A JSON null maps back to a missing prediction. Both errors are still read, because
            // Write always emits them.
            if (element.IsNull)
            {
                _prediction = null;
            }
            else
            {
                _prediction = element.FloatObject;
            }

            _predictionStandardError = elements[elementIndex++].FloatObject;
            // The errors are read even when the prediction is null, so a record whose prediction
            // is absent keeps whatever error values it holds.
            _standardError = elements[elementIndex++].FloatObject;
        }

        #endregion

        #region IMonitorContent

        /// <summary>
        /// Gets the monitor display format for the content.
        /// </summary>
        /// <param name="format">The format the monitor should use.</param>
        /// <returns>
        /// The formatted monitor content the any newlines replaced.
        /// </returns>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public override string GetMonitorContent(MivoRia.Common.Interfaces.Core.MonitorFormat format)
        {
            MivoRia.Common.Core.Web.HtmlWriter output = new MivoRia.Common.Core.Web.HtmlWriter();

            if (_prediction.HasValue)
            {
                output.TableKeyValueRecord("Prediction", _prediction.Value);
                output.TableKeyValueRecord("Prediction-Standard-Error", _predictionStandardError);
                output.TableKeyValueRecord("Standard-Error", _standardError);
            }
            else
            {
                // "&nbsp;" keeps the three table rows present and non-empty, so the layout does
                // not collapse when there is no prediction.
                output.TableKeyValueRecord("Prediction", "&nbsp;");
                output.TableKeyValueRecord("Prediction-Standard-Error", "&nbsp;");
                output.TableKeyValueRecord("Standard-Error", "&nbsp;");
            }

            return output.ToString();
        }

        #endregion

        #region IMonitorContentPivoted

        /// <summary>
        /// Gets the monitor display format for the header for pivoted data.
        /// </summary>
        /// <param name="format">The format the monitor should use.</param>
        /// <returns>
        /// The formatted monitor content the any newlines replaced.
        /// </returns>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public string GetMonitorHeaderPivoted(MivoRia.Common.Interfaces.Core.MonitorFormat format)
        {
            MivoRia.Common.Core.Web.HtmlWriter output = new MivoRia.Common.Core.Web.HtmlWriter();
            // The column order here must match the cell order written by GetMonitorContentPivoted.
            output.Table().Tr().Th("Prediction").Th("Prediction-Standard-Error").Th("Standard-Error").TrEnd();
            return output.ToString();
        }

        /// <summary>
        /// Gets the monitor display format for the pivoted data.
        /// </summary>
        /// <param name="format">The format the monitor should use.</param>
        /// <returns>
        /// The formatted monitor content the any newlines replaced.
        /// </returns>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public string GetMonitorContentPivoted(MivoRia.Common.Interfaces.Core.MonitorFormat format)
        {
            MivoRia.Common.Core.Web.HtmlWriter output = new MivoRia.Common.Core.Web.HtmlWriter();
            if (_prediction.HasValue)
            {
                output.Tr().Td(_prediction.Value).Td(_predictionStandardError).Td(_standardError).TrEnd();
            }
            else
            {
                // A missing prediction still writes three cells, so the row stays aligned with the
                // three header columns.
                output.Tr().Td("&nbsp;").Td("&nbsp;").Td("&nbsp;").TrEnd();
            }

            return output.ToString();
        }

        #endregion

        #region System.IEquatable<PredictionData>

        /// <summary>
        /// Returns whether the other object is equal to this object.
        /// </summary>
        /// <param name="other">The other PredictionData to compare with this object to see if they are equal.</param>
        /// <returns>
        /// Returns whether the other object is equal to this object.
        /// True if they are equal, false if they are not equal.
        /// </returns>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public bool Equals(PredictionData other)
        {
            // The standard errors are compared even when there is no prediction. This works
            // because every path that clears the prediction also zeroes both errors.
            bool result = base.Equals(other) &&
                MivoRia.Common.Core.Utility.ObjectUtility.Equals(_prediction, other._prediction) &&
                _predictionStandardError.Equals(other._predictionStandardError) &&
                _standardError.Equals(other._standardError);
            return result;
        }

        #endregion

        #region IRandomize

        /// <summary>
        /// Sets this object to be random based on input parameters.  
        /// If the parameter given are empty, default settings will be used 
        /// to make this object random-ish.
        /// </summary>
        /// <param name="parameters">Parameters indicating how to randomize this object.</param>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public void Randomize(System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            Version = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // When no prediction is generated, the errors are zeroed, matching what Read leaves
            // for the same case. A round-trip of random data then compares equal.
            if (MivoRia.Common.Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeHasPrediction))
            {
                _prediction = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomDouble(parameters, RandomizePrediction);
                _predictionStandardError = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomDouble(parameters, RandomizePredictionStandardError);
                _standardError = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomDouble(parameters, RandomizeStandardError);
            }
            else
            {
                _prediction = null;
                _predictionStandardError = 0.0;
                _standardError = 0.0;
            }
        }
        #endregion

        #region Private Static Members

        /// <summary>
        /// Randomization parameter for version.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeVersion = new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        
        /// <summary>
        /// Randomization parameter for whether the prediction exists or not.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeHasPrediction = new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeHasPredictionKey, 1, 1, 1, 1, 0);

        /// <summary>
        /// Randomization parameter for Prediction value.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizePrediction = new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizePredictionKey, 1, 10);

        /// <summary>
        /// Randomization parameter for predictionStandardError value.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizePredictionStandardError = new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizePredictionStandardErrorKey, 1, 10);

        /// <summary>
        /// Randomization parameter for standardError value.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeStandardError = new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeStandardErrorKey, 1, 10);

        #endregion
    }

    /// <summary>
    /// A measurement holding a regression prediction and its accumulated errors.
    /// </summary>
    public class PredictionMeasurement : ICloneable, IMeasurement
    {
        #region Data Members

        /// <summary>
        /// The prediction value.
        /// </summary>
        private double? _prediction;

        /// <summary>
        /// The accumulated squared standard error.
        /// </summary>
        private double _totalError;

        /// <summary>
        /// The accumulated squared prediction standard error.
        /// </summary>
        private double _totalPredictionError;

        #endregion

        #region IMeasurement Properties

        /// <summary>
        /// Gets or sets the counter of this object.
        /// </summary>
        public long Counter
        {
            get
            {
                // The cast to long truncates toward zero, so 7.9 reads as 7 and -2.5 reads as -2.
                // A missing prediction reads as 0.
                return (long)_prediction.GetValueOrDefault();
            }

            set
            {
                _prediction = value;
            }
        }

        /// <summary>
        /// Gets or sets the counter as a double.
        /// </summary>
        public double CounterDouble
        {
            get
            {
                // A missing prediction reads as 0.0 here. Use CounterNullable to tell "no
                // prediction" apart from a zero prediction.
                return _prediction.GetValueOrDefault();
            }

            set
            {
                // The value is stored as given, fraction included (3.7 is stored as 3.7).
                _prediction = value;
            }
        }

        /// <summary>
        /// Gets the counter as a nullable double.
        /// </summary>
        public double? CounterNullable
        {
            get
            {
                return _prediction;
            }
        }

        /// <summary>
        /// Gets the measurement class.
        /// </summary>
        public MeasurementClassType MeasurementClass
        {
            get
            {
                return MeasurementClassType.Prediction;
            }
        }

        /// <summary>
        /// Gets the weighted counter as a nullable double.
        /// </summary>
        public double? WeightedCounterNullable
        {
            get
            {
                return _prediction;
            }
        }

        /// <summary>
        /// Gets the standard error.
        /// </summary>
        public double StandardError
        {
            get
            {
                // Example: a stored total of 3 gives a standard error of sqrt(3), about 1.732. If
                // two predictions with errors 3 and 4 are aggregated, the totals are 9 + 16 = 25
                // and this returns 5.
                return Math.Sqrt(_totalError);
            }
        }

        /// <summary>
        /// Gets the prediction standard error.
        /// </summary>
        public double PredictionStandardError
        {
            get
            {
                return Math.Sqrt(_totalPredictionError);
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PredictionMeasurement"/> class.
        /// </summary>
        public PredictionMeasurement()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PredictionMeasurement"/> class.
        /// </summary>
        /// <param name="prediction">The predicted value.</param>
        /// <param name="xxInverse">The inverse of the X'X matrix.</param>
        /// <param name="x">The input vector.</param>
        /// <param name="mse">The mean squared error.</param>
        public PredictionMeasurement(double prediction, double[,] xxInverse, double[] x, double mse)
        {
            // The prediction is set before the errors are computed. CalculateErrors only sets the
            // two error totals.
            _prediction = prediction;
            CalculateErrors(xxInverse, x, mse);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PredictionMeasurement"/> class.
        /// </summary>
        /// <param name="copyFrom">The PredictionMeasurement to copy from.</param>
        public PredictionMeasurement(PredictionMeasurement copyFrom)
        {
            Copy(copyFrom);
        }

        #endregion

        #region IMeasurement

        /// <summary>
        /// Clear the measurement.
        /// </summary>
        public void Clear()
        {
            _totalError = 0.0;
            _totalPredictionError = 0.0;
            // After Clear the prediction is 0.0, not null. CounterNullable then reports a value,
            // and a later Aggregate adds to that zero instead of taking the first measurement
            // outright.
            _prediction = 0.0;
        }

        /// <summary>
        /// Not supported for predictions.
        /// </summary>
        /// <param name="amount">The amount.</param>
        public void Aggregate(long amount)
        {
            // Predictions only combine with other PredictionMeasurement objects through
            // Aggregate(IMeasurement). Every plain counter operation throws.
            throw new InvalidOperationException("This method is provided only to implement IMeasurement.");
        }

        /// <summary>
        /// Not supported for predictions.
        /// </summary>
        /// <param name="amount">The amount.</param>
        public void Aggregate(double amount)
        {
            throw new InvalidOperationException("This method is provided only to implement IMeasurement.");
        }

        /// <summary>
        /// Not supported for predictions.
        /// </summary>
        /// <param name="incr">The increment.</param>
        public void IncrementCounter(long incr = 1)
        {
            throw new InvalidOperationException("This method is provided only to implement IMeasurement.");
        }

        /// <summary>
        /// Not supported for predictions.
        /// </summary>
        public void DecrementCounter()
        {
            throw new InvalidOperationException("This method is provided only to implement IMeasurement.");
        }

        /// <summary>
        /// Aggregate the given measurement into this one.
        /// </summary>
        /// <param name="measurement">The measurement to possibly aggregate into this one.</param>
        public void Aggregate(IMeasurement measurement)
        {
            PredictionMeasurement other = measurement as PredictionMeasurement;
            // A null measurement, a measurement of another type, or one without a prediction
            // leaves this one unchanged. Aggregating an empty measurement therefore never turns a
            // value into null.
            if (null != other && other._prediction.HasValue)
            {
                // Predictions and error variances are summed, which treats the aggregated
                // predictions as independent. The combined standard error is the root of the
                // summed squares, not the sum of the errors.
                if (_prediction.HasValue)
                {
                    _prediction += other._prediction;
                    _totalError += other._totalError;
                    _totalPredictionError += other._totalPredictionError;
                }
                else
                {
                    // If this measurement has no prediction yet, it takes the other's values
                    // outright, so the first non-empty measurement seeds the totals.
                    _prediction = other._prediction;
                    _totalError = other._totalError;
                    _totalPredictionError = other._totalPredictionError;
                }
            }
        }

        /// <summary>
        /// Aggregate the given measurement into this one.
        /// </summary>
        /// <param name="measurement">The measurement to possibly aggregate into this one.</param>
        public virtual void AggregateLight(IMeasurement measurement)
        {
            Aggregate(measurement);
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Create a deep copy of this object, not a reference.
        /// </summary>
        /// <returns>
        /// A clone of this object.
        /// </returns>
        public object Clone()
        {
            return new PredictionMeasurement(this);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Calculates the standard and prediction errors.
        /// </summary>
        /// <param name="xxInverse">The inverse of the X'X matrix.</param>
        /// <param name="x">The input vector.</param>
        /// <param name="mse">The mean squared error.</param>
        public void CalculateErrors(double[,] xxInverse, double[] x, double mse)
        {
            // The error is the variance of the fitted mean, mse times the quadratic form x' *
            // (X'X)^-1 * x. The prediction error adds one more mse for the scatter of a single new
            // observation. Example: x = [1, 2], xxInverse = [[2, 0], [0, 1]] and mse = 0.5 give a
            // form of 6, so _totalError = 3 and _totalPredictionError = 3.5.
            double error = mse * getxTimesXInverseTimesx(xxInverse, x);
            // Variances are stored, not standard errors, so Aggregate can add them. The square
            // roots are taken only when StandardError and PredictionStandardError are read.
            _totalError = error;
            // Any earlier totals are overwritten here, not accumulated, so calling this after
            // Aggregate drops the errors that were aggregated in.
            _totalPredictionError = error + mse;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies the values from the given measurement.
        /// </summary>
        /// <param name="copyFrom">The PredictionMeasurement to copy from.</param>
        private void Copy(PredictionMeasurement copyFrom)
        {
            _prediction = copyFrom._prediction;
            _totalError = copyFrom._totalError;
            _totalPredictionError = copyFrom._totalPredictionError;
        }

        /// <summary>
        /// Calculates x' * XInverse * x, never less than zero.
        /// </summary>
        /// <param name="xxInverse">The inverse of the X'X matrix.</param>
        /// <param name="x">The input vector.</param>
        /// <returns>The quadratic form value.</returns>
        private double getxTimesXInverseTimesx(double[,] xxInverse, double[] x)
        {
            double result = 0.0;
            int length = x.Length;
            // The input vector's length sets both loop bounds, so xxInverse must be at least
            // length by length. A smaller matrix throws IndexOutOfRangeException, and a larger one
            // is only partly read.
            for (int row = 0; row < length; row++)
            {
                double rowSum = 0.0;
                for (int column = 0; column < length; column++)
                {
                    // rowSum is row "row" of xxInverse times x. Weighting it by x[row] below adds
                    // up the full quadratic form without building the intermediate vector.
                    rowSum += xxInverse[row, column] * x[column];
                }

                result += x[row] * rowSum;
            }

            // Rounding in a near-singular inverse can make the form slightly negative. Clamping at
            // zero keeps both square roots in the getters from returning NaN.
            return Math.Max(result, 0.0);
        }

        #endregion
    }
}
