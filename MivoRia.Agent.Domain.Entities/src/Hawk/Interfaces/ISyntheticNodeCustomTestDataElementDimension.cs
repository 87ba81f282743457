/*
 * Describes a custom dimension: an int id defaulting to -1 and a string value with a declared
 * default. Here key 'v' names Value, not Version, which carries no attribute.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using MivoRia.Agent.Foundation.Container.Attributes;

    public interface ISyntheticNodeCustomTestDataElementDimension
    {
        [FromSerialization(Name = "id")]
        int Id { get; }

        [FromSerialization(Name = "v")]
        string Value { get; }

        byte Version { get; }
    }

    public interface ISyntheticNodeCustomTestDataElementDimensionMutable
    {
        [FromMutableSerialization(Name = "id", Default = -1)]
        int Id { get; set; }

        [FromMutableSerialization(Name = "v", Default = "")]
        string Value { get; set; }

        byte Version { get; set; }
    }
}
