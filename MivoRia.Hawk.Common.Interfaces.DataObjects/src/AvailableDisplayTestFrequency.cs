/*
 * Test intervals stored as ordinal codes, not minutes: Minutes5 is 2 and Minutes4 is 15, and the
 * implicit Continuous500ms and Continuous1000ms take 19 and 20.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableDisplayTestFrequency
	{
		None = 0,
		Minutes1 = 1,
		Minutes5 = 2,
		Minutes10 = 3,
		Minutes15 = 4,
		Minutes20 = 5,
		Minutes30 = 6,
		Minutes60 = 7,
		Hours2 = 8,
		Hours3 = 9,
		Hours4 = 10,
		Hours6 = 11,
		Hours8 = 12,
		Hours12 = 13,
		Hours24 = 14,
		Minutes4 = 15,
		Minutes2 = 16,
		Minutes3 = 17,
		Continuous200ms = 18,
		Continuous500ms,
		Continuous1000ms
	}
}
