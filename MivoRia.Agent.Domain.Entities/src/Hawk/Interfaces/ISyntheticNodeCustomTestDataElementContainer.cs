/*
 * Splits custom test data into dimensions (id with string value) and metrics (id with float
 * value), under keys 'dt' and 'mt'. Both lists may be null. The settable side flags them
 * CanOmitInIString and FromMutableSerializationAddMethodWithCollection. Version has no attribute.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System.Collections.Generic;

    using MivoRia.Agent.Foundation.Container.Attributes;

    public interface ISyntheticNodeCustomTestDataElementContainer
    {
        [FromSerialization(Name = "dt")]
        IReadOnlyList<ISyntheticNodeCustomTestDataElementDimension>? ListDimensions { get; }

        [FromSerialization(Name = "mt")]
        IReadOnlyList<ISyntheticNodeCustomTestDataElementMetric>? ListMetrics { get; }

        byte Version { get; }
    }

    public interface ISyntheticNodeCustomTestDataElementContainerMutable
    {
        [FromMutableSerialization(Name = "dt", CanOmitInIString = true)]
        [FromMutableSerializationAddMethodWithCollection]
        IList<ISyntheticNodeCustomTestDataElementDimension>? ListDimensions { get; set; }

        [FromMutableSerialization(Name = "mt", CanOmitInIString = true)]
        [FromMutableSerializationAddMethodWithCollection]
        IList<ISyntheticNodeCustomTestDataElementMetric>? ListMetrics { get; set; }

        byte Version { get; set; }
    }
}
