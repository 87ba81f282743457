/*
 * Median measurement that also aggregates single items, returns an item by index and gives a
 * dictionary keyed by location id.
 */
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	public interface IMedianMeasurement : IThinMedianMeasurement
	{
		object GetItem(int index);
		void Aggregate(IMeasurementItem item);
		IDictionary<short, IMedianMeasurement> GetTrimTimingLocationDictionary();
	}
}
