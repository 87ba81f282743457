/*
 * Look-back offsets numbered one to seven as ordinals, not hours, so Hours24Ago stores 5; None is
 * zero.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableHistoricalCompareTimeframe
    {
        None = 0,
        Hour1Ago = 1,
        Hours3Ago = 2,
        Hours6Ago = 3,
        Hours12Ago = 4,
        Hours24Ago = 5,
        Hours48Ago = 6,
        Days7Ago = 7
    }
}
