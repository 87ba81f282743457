using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	/// IntSignedAverageMeasurement : Use this measurement to record and calculate a simple signed integer average.
	/// </summary>
	[Serializable]
    public class IntSignedAverageMeasurement : IntAverageMeasurement
	{
		/// <summary>
		/// return the measurement class
		/// </summary>
		public override MeasurementClassType MeasurementClass
		{
			get
			{
				return MeasurementClassType.IntSignedAverage;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IntSignedAverageMeasurement" /> serialized object.
		/// </summary>
		public IntSignedAverageMeasurement()
			: base()
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="IntSignedAverageMeasurement" /> class by copying another IntSignedAverageMeasurement.
		/// </summary>
		/// <param name="copyFrom">Source measurement</param>
		public IntSignedAverageMeasurement(IntSignedAverageMeasurement copyFrom)
			: base(copyFrom)
        {
        }

		/// <summary>
		/// Aggregates a new amount into the measurement.
		/// </summary>
		/// <param name="amount">Amount to aggregate.</param>
		public override void Aggregate(long amount)
		{
			// Routes through the signed path so negative amounts are kept instead of being raised
			// to 0 as in the base class; the converted value is not used.
			AggregateSigned(amount, out int ramount);
		}

		/// <summary>
		/// Clone this instance.
		/// </summary>
		/// <returns>New IntSignedAverageMeasurement</returns>
		public override object Clone()
		{
			return new IntSignedAverageMeasurement(this);
		}
	}
}
