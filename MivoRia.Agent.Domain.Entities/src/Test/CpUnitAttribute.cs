using MivoRia.Agent.Domain.ValueTypes.General;

namespace MivoRia.Agent.Domain.Entities.Test;

/// <summary>
/// Marker with no data. Default AttributeUsage applies: any target, once per member, inherited.
/// </summary>
public class CpUnitAttribute : Attribute
{
    public CpUnitAttribute()
    { }

    /// <summary>
    /// Unit of the plain number the member holds in the CP export.
    /// </summary>
    public Unit Unit { get; set; }
}
