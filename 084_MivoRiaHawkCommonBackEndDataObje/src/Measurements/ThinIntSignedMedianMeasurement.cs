/*
 * Reports the IntSignedMedian class type, and aggregates single amounts through the inherited
 * AggregateSigned instead of ConvertTimingToInt.
 */
using System;
using MivoRia.Common.Core.Randomize;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    public class ThinIntSignedMedianMeasurement : ThinIntMedianMeasurement
    {
        public override MeasurementClassType MeasurementClass
        {
            get { return MeasurementClassType.IntSignedMedian; }
        }

        public ThinIntSignedMedianMeasurement()
        { }

        public ThinIntSignedMedianMeasurement(int value)
            : base(value)
        { }

        public ThinIntSignedMedianMeasurement(ThinIntSignedMedianMeasurement copyFrom)
            : base(copyFrom)
        {
           
        }

        /// <summary>
        /// AggregateSigned supplies the converted value through its out parameter, and that value
        /// is appended to the inherited sample list.
        /// </summary>
        public override void Aggregate(long amount)
        {
            int newValue;
            AggregateSigned(amount, out newValue);

            _listMeasurements.Add(newValue);
        }

        public override object Clone()
        {
            return new ThinIntSignedMedianMeasurement(this);
        }
    }
}
