/*
 * Holds the host timing records as a nullable list under 'hc', while Version has no attribute.
 * Only the settable list is flagged CanOmitInIString and marked
 * FromMutableSerializationAddMethodWithCollection.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System.Collections.Generic;

    using MivoRia.Agent.Foundation.Container.Attributes;

    public interface ISyntheticNodeHostCollectionDictionary
    {
        [FromSerialization(Name = "hc")]
        IReadOnlyList<ISyntheticNodeHostCollectionData>? DictionaryHostCollections { get; }

        byte Version { get; }
    }

    public interface ISyntheticNodeHostCollectionDictionaryMutable
    {
        [FromMutableSerialization(Name = "hc", CanOmitInIString = true)]
        [FromMutableSerializationAddMethodWithCollection]
        IList<ISyntheticNodeHostCollectionData>? DictionaryHostCollections { get; set; }

        byte Version { get; set; }
    }
}
