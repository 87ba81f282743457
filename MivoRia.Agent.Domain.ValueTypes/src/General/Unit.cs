namespace MivoRia.Agent.Domain.ValueTypes.General;

/// <summary>
/// Unit of a plain number in the core server's "CP" export (see CpUnitAttribute).
/// GeneralUnits and TimeUnits name the members by group.
/// </summary>
public enum Unit
{
    None = 0,
    Byte,
    Bytes,
    Count,
    Milliseconds,
    Seconds,
    Minutes
}

public static class GeneralUnits
{
    public const Unit Byte = Unit.Byte;
    public const Unit Bytes = Unit.Bytes;
    public const Unit Count = Unit.Count;
}
