/*
 * Models cookie data in two layers. A flyweight holds key, value and version. A full metric wraps
 * a flyweight in _Base ('bse') and adds an expiry time. Both layers use key 'f' for their version,
 * with defaults 1 for the flyweight and 2 for the full metric.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System;

    using MivoRia.Agent.Foundation.Container.Attributes;

    public interface ISyntheticNodeCookieMetric
    {
        [FromSerialization(Name = "bse")]
        ISyntheticNodeCookieMetricFlyweight _Base { get; }

        /// <summary>
        /// ExpiresUtc is a non-nullable DateTime flagged CanOmitInIString.
        /// </summary>
        [FromSerialization(Name = "ex", CanOmitInIString = true)]
        DateTime ExpiresUtc { get; }

        [FromSerialization(Name = "f")]
        byte VersionFull { get; }
    }

    public interface ISyntheticNodeCookieMetricFlyweight
    {
        [FromSerialization(Name = "kk", CanOmitInIString = true)]
        string CookieKey { get; }

        [FromSerialization(Name = "vv", CanOmitInIString = true)]
        string CookieValue { get; }

        [FromSerialization(Name = "f")]
        byte Version { get; }
    }

    public interface ISyntheticNodeCookieMetricFlyweightMutable
    {
        /// <summary>
        /// Key and value each declare a string default in the settable flyweight.
        /// </summary>
        [FromMutableSerialization(Name = "kk", Default = "")]
        string CookieKey { get; set; }

        [FromMutableSerialization(Name = "vv", Default = "")]
        string CookieValue { get; set; }

        [FromMutableSerialization(Name = "f", Default = (byte)1)]
        byte Version { get; set; }
    }

    public interface ISyntheticNodeCookieMetricMutable
    {
        [FromMutableSerialization(Name = "bse", Default = null)]
        ISyntheticNodeCookieMetricFlyweight _Base { get; set; }

        [FromMutableSerialization(Name = "ex", CanOmitInIString = true)]
        DateTime ExpiresUtc { get; set; }

        [FromMutableSerialization(Name = "f", Default = (byte)2)]
        byte VersionFull { get; set; }
    }
}
