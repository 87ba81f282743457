/*
 * Base contract for aggregatable measurements: an implementer folds in another measurement, fully
 * or through the light variant, or a single double or long, keeps a counter readable as long,
 * double or nullable, increments it by an amount or decrements it, reports its
 * MeasurementClassType and clears.
 */
using System;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	public interface IMeasurement : ICloneable
	{
		long Counter { get; set; }
		double CounterDouble { get; set; }
		double? CounterNullable { get; }
		MeasurementClassType MeasurementClass { get; }
		double? WeightedCounterNullable { get; }

		void Aggregate(IMeasurement measurement);
		void AggregateLight(IMeasurement measurement);
		void Aggregate(double value);
		void Aggregate(long value);
		void Clear();
		void DecrementCounter();
		void IncrementCounter(long incr);
	}
}
