/*
 * Values held in a short, each equal to the number in its name; for example, HeightHundred is 800.
 * The default 0 has no name.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableFilmstripFrequency : short
	{
		TwoHundred = 200,
		ThreeHundred = 300,
		FourHundred = 400,
		FiveHundred = 500,
		HeightHundred = 800,
		OneThousand = 1000,
		FifteenHundred = 1500,
		TwoThousand = 2000
	}
}
