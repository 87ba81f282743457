/*
 * Read-only unsigned 32-bit counter, separate from IMeasurement's long Counter.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	public interface ICounter
	{
		uint Counter { get; }
	}
}
