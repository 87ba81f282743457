/*
 * Three ordered network scores, from Bad at 0 to Good at 2, so a higher value means a better
 * score.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseUserNetworkScore
    {
        Bad,
        Unstable,
        Good
    }
}
