using MivoRia.Agent.Domain.ValueTypes.General;

namespace MivoRia.Agent.Domain.ValueTypes.Time;

/// <summary>
/// The time members of Unit.
/// </summary>
public static class TimeUnits
{
    public const Unit Milliseconds = Unit.Milliseconds;
    public const Unit Seconds = Unit.Seconds;
    public const Unit Minutes = Unit.Minutes;
}
