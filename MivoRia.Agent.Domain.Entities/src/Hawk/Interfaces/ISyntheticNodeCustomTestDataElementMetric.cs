/*
 * Describes a custom metric: an int id and a float value, both defaulting to -1. As with
 * dimensions, key 'v' names Value and Version carries no attribute.
 */
using MivoRia.Agent.Foundation.Container.Attributes;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface ISyntheticNodeCustomTestDataElementMetric
    {
        [FromSerialization(Name = "id")]
        int Id { get; }

        [FromSerialization(Name = "v")]
        float Value { get; }

        byte Version { get; }
    }

    public interface ISyntheticNodeCustomTestDataElementMetricMutable
    {
        [FromMutableSerialization(Name = "id", Default = (int)-1)]
        int Id { get; set; }

        [FromMutableSerialization(Name = "v", Default = (float)-1)]
        float Value { get; set; }

        byte Version { get; set; }
    }
}
