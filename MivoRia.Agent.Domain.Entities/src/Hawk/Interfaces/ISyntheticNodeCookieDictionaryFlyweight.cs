/*
 * Has the same shape and keys as ISyntheticNodeCookieDictionary. Its list holds
 * ISyntheticNodeCookieMetricFlyweight items, which carry key, value and version but no expiry
 * time.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System.Collections.Generic;

    using MivoRia.Agent.Foundation.Container.Attributes;

    public interface ISyntheticNodeCookieDictionaryFlyweight
    {
        [FromSerialization(Name = "cb", CanOmitInIString = true)]
        int CountBytes { get; }

        [FromSerialization(Name = "cc", CanOmitInIString = true)]
        byte CountCookies { get; }

        /// <summary>
        /// Named Dictionary yet typed as a list, so the type itself does not prevent two entries
        /// with the same cookie key.
        /// </summary>
        [FromSerialization(Name = "dc", CanOmitInIString = true)]
        IReadOnlyList<ISyntheticNodeCookieMetricFlyweight>? DictionaryCookies { get; }

        byte Version { get; }
    }

    public interface ISyntheticNodeCookieDictionaryFlyweightMutable
    {
        [FromMutableSerialization(Name = "cb", CanOmitInIString = true)]
        int CountBytes { get; set; }

        [FromMutableSerialization(Name = "cc", CanOmitInIString = true)]
        byte CountCookies { get; set; }

        [FromMutableSerialization(Name = "dc", CanOmitInIString = true)]
        [FromMutableSerializationAddMethodWithCollection]
        IList<ISyntheticNodeCookieMetricFlyweight>? DictionaryCookies { get; set; }

        byte Version { get; set; }
    }
}
