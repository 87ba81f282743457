/*
 * Holds a nullable list of content zones under 'cz', while Version has no attribute. Despite the
 * Dictionary name the collection is a list. The settable list is marked
 * FromMutableSerializationAddMethodWithCollection.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System.Collections.Generic;

    using MivoRia.Agent.Foundation.Container.Attributes;

    public interface ISyntheticNodeContentZoneDictionary
    {
        [FromSerialization(Name = "cz", CanOmitInIString = true)]
        IReadOnlyList<ISyntheticNodeContentZoneData>? DictionaryContentZones { get; }

        byte Version { get; }
    }

    public interface ISyntheticNodeContentZoneDictionaryMutable
    {
        [FromMutableSerialization(Name = "cz", CanOmitInIString = true)]
        [FromMutableSerializationAddMethodWithCollection]
        IList<ISyntheticNodeContentZoneData>? DictionaryContentZones { get; set; }

        byte Version { get; set; }
    }
}
