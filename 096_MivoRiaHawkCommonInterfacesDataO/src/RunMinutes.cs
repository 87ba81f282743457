/*
 * Run intervals whose value is the length in minutes, e.g. Hours2 = 120 and Hours24 = 1440, that
 * is 24 × 60.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum RunMinutes
    {
        Minutes1 = 1,

        Minutes4 = 4,

        Minutes5 = 5,

        Minutes10 = 10,

        Minutes15 = 15,

        Minutes20 = 20,

        Minutes30 = 30,

        Minutes60 = 60,

        Hours2 = 120,

        Hours3 = 180,

        Hours4 = 240,

        Hours6 = 360,

        Hours8 = 480,

        Hours12 = 720,

        Hours24 = 1440
    }
}
