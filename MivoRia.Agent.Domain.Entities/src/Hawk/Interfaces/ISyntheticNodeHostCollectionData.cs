/*
 * Holds per-host timing built on shared base zone data ('bz'). It covers DNS, connect, send, wait
 * and receive times in milliseconds, an optional SSL time and an optional name. Its own version
 * uses key 'v2' with a default of 3. The settable base defaults to null.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using MivoRia.Agent.Foundation.Container.Attributes;

    public interface ISyntheticNodeHostCollectionData
    {
        [FromSerialization(Name = "bz")]
        IBaseZoneData _Base { get; }

        [FromSerialization(Name = "ca")]
        int ConnectTimeMSec { get; }

        [FromSerialization(Name = "dn")]
        int DnsTimeMSec { get; }

        [FromSerialization(Name = "n", CanOmitInIString = true)]
        string? NameForSerialization { get; }

        /// <summary>
        /// Receive and send times are flagged CanOmitInIString and declare no default, while DNS,
        /// connect and wait times default to 0.
        /// </summary>
        [FromSerialization(Name = "ra", CanOmitInIString = true)]
        int ReceiveTimeMSec { get; }

        [FromSerialization(Name = "sa", CanOmitInIString = true)]
        int SendTimeMSec { get; }

        /// <summary>
        /// SslTimeMSec is nullable, so a host record can carry no SSL figure, while every other
        /// time is a plain int.
        /// </summary>
        [FromSerialization(Name = "ss", CanOmitInIString = true)]
        int? SslTimeMSec { get; }

        [FromSerialization(Name = "v2")]
        byte VersionHostCollection { get; }

        [FromSerialization(Name = "wa")]
        int WaitTimeMSec { get; }
    }

    public interface ISyntheticNodeHostCollectionDataMutable
    {
        [FromMutableSerialization(Name = "bz", Default = null)]
        IBaseZoneData _Base { get; set; }

        [FromMutableSerialization(Name = "ca", Default = 0)]
        int ConnectTimeMSec { get; set; }

        [FromMutableSerialization(Name = "dn", Default = 0)]
        int DnsTimeMSec { get; set; }

        [FromMutableSerialization(Name = "n", CanOmitInIString = true)]
        string? NameForSerialization { get; set; }

        [FromMutableSerialization(Name = "ra", CanOmitInIString = true)]
        int ReceiveTimeMSec { get; set; }

        [FromMutableSerialization(Name = "sa", CanOmitInIString = true)]
        int SendTimeMSec { get; set; }

        [FromMutableSerialization(Name = "ss", CanOmitInIString = true)]
        int? SslTimeMSec { get; set; }

        [FromMutableSerialization(Name = "v2", Default = (byte)3)]
        byte VersionHostCollection { get; set; }

        [FromMutableSerialization(Name = "wa", Default = 0)]
        int WaitTimeMSec { get; set; }
    }
}
