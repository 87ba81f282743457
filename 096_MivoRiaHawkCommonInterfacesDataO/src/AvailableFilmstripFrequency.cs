/*
 * Filmstrip frequency choices stored as short values from 200 to 2000; the numbers are stored
 * directly, not as indexes.
 */
using System.ComponentModel.DataAnnotations;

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
