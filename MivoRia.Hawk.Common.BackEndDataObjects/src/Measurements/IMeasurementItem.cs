/*
 * Measurement item tagged with a settable synthetic location id; IMedianMeasurement aggregates
 * such items.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	public interface IMeasurementItem
	{
		short SyntheticLocationId { get; set; }
	}
}
