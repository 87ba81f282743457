/*
 * Describes a content zone built on shared base zone data ('bz'), plus an int zone id and a byte
 * host count. Its own version uses key 'v2' with a default of 3, and the settable base defaults to
 * null.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using MivoRia.Agent.Foundation.Container.Attributes;

    public interface ISyntheticNodeContentZoneData
    {
        [FromSerialization(Name = "bz")]
        IBaseZoneData _Base { get; }

        [FromSerialization(Name = "cid")]
        int ContentZoneId { get; }

        /// <summary>
        /// CountHosts is a byte, so the count caps at 255 hosts.
        /// </summary>
        [FromSerialization(Name = "ths", CanOmitInIString = true)]
        byte CountHosts { get; }

        [FromSerialization(Name = "v2")]
        byte VersionContentZone { get; }
    }

    public interface ISyntheticNodeContentZoneDataMutable
    {
        [FromMutableSerialization(Name = "bz", Default = null)]
        IBaseZoneData _Base { get; set; }

        [FromMutableSerialization(Name = "cid")]
        int ContentZoneId { get; set; }

        [FromMutableSerialization(Name = "ths", CanOmitInIString = true)]
        byte CountHosts { get; set; }

        [FromMutableSerialization(Name = "v2", Default = (byte) 3)]
        byte VersionContentZone { get; set; }
    }
}
