/*
 * Holds one regression prediction together with two variance terms, so that predictions can be
 * combined and their standard errors read. The full constructor stores the prediction and derives
 * both variances from the inverse of the X-transpose-X matrix, the predictor vector and the mean
 * squared error. Aggregate sums predictions and variances from other instances. The counting
 * methods from IMeasurement throw.
 */
using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	public class PredictionMeasurement : ICloneable, IMeasurement
	{
		private double? _prediction = null;
		private double _totalError;
		private double _totalPredictionError;

		/// <summary>
		/// The cast truncates toward zero, so 2.7 reads as 2 and -2.7 as -2, and an unset
		/// prediction reads as 0.
		/// </summary>
		public long Counter { get { return (long)(_prediction ?? 0); } set { _prediction = value; } }

		/// <summary>
		/// The setter stores the value as given, so 2.7 is kept as 2.7.
		/// </summary>
		public double CounterDouble { get { return _prediction ?? 0; } set { _prediction = value; } }

		public double? CounterNullable { get { return _prediction; } }

		public MeasurementClassType MeasurementClass { get { return MeasurementClassType.Prediction; } }

		public double? WeightedCounterNullable { get { return _prediction; } }

		/// <summary>
		/// The fields hold variances, and each error property takes the square root only when read.
		/// </summary>
		public double StandardError { get { return Math.Sqrt(_totalError); } }

		public double PredictionStandardError { get { return Math.Sqrt(_totalPredictionError); } }

		public PredictionMeasurement() {}

		public PredictionMeasurement(double prediction, double[,] xxInverse, double[] x, double mse)
		{
			_prediction = prediction;
			CalculateErrors(xxInverse, x, mse);
		}

		public PredictionMeasurement(PredictionMeasurement copyFrom)
		{
			Copy(copyFrom);
		}

		public void Clear()
		{
			_totalError = 0;
			_totalPredictionError = 0;
			// The prediction becomes 0 rather than null, so a later Aggregate adds to it instead
			// of replacing it.
			_prediction = 0;
		}

		public void Aggregate(long amount)
		{
			throw new InvalidOperationException("This method is provided only to implement IMeasurement.");
		}

		public void Aggregate(double amount)
		{
			throw new InvalidOperationException("This method is provided only to implement IMeasurement.");
		}

		public void IncrementCounter(long incr = 1)
		{
			throw new InvalidOperationException("This method is provided only to implement IMeasurement.");
		}

		public void DecrementCounter()
		{
			throw new InvalidOperationException("This method is provided only to implement IMeasurement.");
		}

		public void Aggregate(IMeasurement measurement)
		{
			PredictionMeasurement predMeasurement = measurement as PredictionMeasurement;
			// A source of another measurement type, or one with no prediction, is ignored.
			if (predMeasurement != null && predMeasurement._prediction.HasValue)
			{
				if (_prediction.HasValue)
				{
					// The variances are summed, so the standard error of the combined prediction
					// is the square root of the summed variances.
					_prediction += predMeasurement._prediction;
					_totalError += predMeasurement._totalError;
					_totalPredictionError += predMeasurement._totalPredictionError;
				}
				else
				{
					_prediction = predMeasurement._prediction;
					_totalError = predMeasurement._totalError;
					_totalPredictionError = predMeasurement._totalPredictionError;
				}
			}
		}

		public virtual void AggregateLight(IMeasurement measurement)
		{
			Aggregate(measurement);
		}

		public void CalculateErrors(double[,] xxInverse, double[] x, double mse)
		{
			// For example, mse 4 and a quadratic form of 0.25 give a total error of 1 and a
			// prediction error of 5, so the standard errors are 1 and about 2.236.
			double nonPredError = mse*getxTimesXInverseTimesx(xxInverse, x);
			_totalError = nonPredError;
			_totalPredictionError = nonPredError + mse;
			return;
		}

		public Object Clone()
		{
			return new PredictionMeasurement(this);
		}

		private void Copy(PredictionMeasurement copyFrom)
		{
			_prediction = copyFrom._prediction;
			_totalError = copyFrom._totalError;
			_totalPredictionError = copyFrom._totalPredictionError;
		}

		/// <summary>
		/// Computes x' times the inverse times x, reading both dimensions of the matrix up to
		/// x.Length. A negative result is clamped to 0 so that Math.Sqrt stays defined.
		/// </summary>
		private double getxTimesXInverseTimesx(double[,] xxInverse, double[] x)
		{
			double returnValue = 0.0;
			double tempValue;
			int rowColumnSize = x.Length;
			for (int i = 0; i < rowColumnSize; i++)
			{
				tempValue = 0;
				for (int j = 0; j < rowColumnSize; j++)
				{
					tempValue += xxInverse[i, j]*x[j];
				}
				returnValue += x[i]*tempValue;
			}
			return Math.Max(returnValue, 0);
		}
	}
}
