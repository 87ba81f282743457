/*
 * Describes a synthetic node's cookie collection: a byte count, a cookie count and a nullable list
 * of full cookie metrics, keyed 'cb', 'cc' and 'dc'. All three are flagged CanOmitInIString, and
 * Version has no attribute.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System.Collections.Generic;
    using MivoRia.Agent.Foundation.Container.Attributes;

    public interface ISyntheticNodeCookieDictionary
    {
        [FromSerialization(Name = "cb", CanOmitInIString = true)]
        int CountBytes { get; }

        /// <summary>
        /// CountCookies is a byte, so it holds at most 255 whatever the list length. CountBytes is
        /// an int.
        /// </summary>
        [FromSerialization(Name = "cc", CanOmitInIString = true)]
        byte CountCookies { get; }

        [FromSerialization(Name = "dc", CanOmitInIString = true)]
        IReadOnlyList<ISyntheticNodeCookieMetric>? DictionaryCookies { get; }

        byte Version { get; }
    }

    public interface ISyntheticNodeCookieDictionaryMutable
    {
        [FromMutableSerialization(Name = "cb", CanOmitInIString = true)]
        int CountBytes { get; set; }

        [FromMutableSerialization(Name = "cc", CanOmitInIString = true)]
        byte CountCookies { get; set; }

        [FromMutableSerialization(Name = "dc", CanOmitInIString = true)]
        [FromMutableSerializationAddMethodWithCollection]
        IList<ISyntheticNodeCookieMetric>? DictionaryCookies { get; set; }

        byte Version { get; set; }
    }
}
