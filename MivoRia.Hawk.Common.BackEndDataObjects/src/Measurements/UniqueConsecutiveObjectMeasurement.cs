/*
 * Counts changes in a stream of non-null objects: each object unequal by Equals to the previous
 * one adds 1 through the base Aggregate, and nulls are ignored.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    public class UniqueConsecutiveObjectMeasurement : Measurement
    {
        private object _lastObject;
        public void Aggregate(object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (!(_lastObject?.Equals(obj) == true))
            {
                base.Aggregate(1);
                _lastObject = obj;
            }
        }

    }
}
