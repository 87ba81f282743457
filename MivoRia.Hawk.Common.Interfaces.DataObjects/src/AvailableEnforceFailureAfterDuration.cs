/*
 * Timeout choices held in a short, where each value is the number of seconds; for example, Minute1
 * is 60.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableEnforceFailureAfterDuration : short
	{
		Seconds5 = 5,
		Seconds10 = 10,
		Seconds15 = 15,
		Seconds20 = 20,
		Seconds30 = 30,
		Minute1 = 60,
		Seconds90 = 90,
		Minutes2 = 120
	}
}
