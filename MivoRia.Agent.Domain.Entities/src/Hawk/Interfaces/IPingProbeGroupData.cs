/*
 * Describes a group of probes tied to one IP address. It holds the address, an optional host name,
 * city, country and state ids, a matched prefix, a list of uint ASN values and the IPingProbeData
 * entries themselves. The settable twin defaults Version to 2 and marks both lists
 * FromMutableSerializationAddMethodWithCollection.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System.Collections.Generic;
    using System.Net;

    using MivoRia.Agent.Foundation.Container.Attributes;
    using MivoRia.Agent.Foundation.Object.Interfaces;

    public interface IPingProbeGroupData : ISerializable
    {
        /// <summary>
        /// Flagged IpAddress but, unlike IPingData's address, not AddressPossiblyNull, so no null
        /// allowance is declared for it.
        /// </summary>
        [FromSerialization(Name = "ad", SerializationFlags = RecordFieldSerializationFlags.IpAddress)]
        IPAddress Address { get; }

        /// <summary>
        /// CityId, CountryId and StateId are non-nullable here, while IPingData holds city and
        /// state as nullable. This type also uses 'cnt' for country instead of IPingData's 'cou'.
        /// </summary>
        [FromSerialization(Name = "cit", CanOmitInIString = true)]
        int CityId { get; }

        [FromSerialization(Name = "cnt", CanOmitInIString = true)]
        byte CountryId { get; }

        [FromSerialization(Name = "hn", CanOmitInIString = true)]
        string HostName { get; }

        /// <summary>
        /// ASN values are a uint list here, whereas IPingData keeps them as one string.
        /// </summary>
        [FromSerialization(Name = "as", CanOmitInIString = true)]
        IReadOnlyList<uint> ListAsnValues { get; }

        [FromSerialization(Name = "pd", CanOmitInIString = true)]
        IReadOnlyList<IPingProbeData> ListProbeData { get; }

        [FromSerialization(Name = "pf", CanOmitInIString = true)]
        string MatchedPrefix { get; }

        [FromSerialization(Name = "sta", CanOmitInIString = true)]
        short StateId { get; }

        [FromSerialization(Name = "v")]
        byte Version { get; }
    }

    public interface IPingProbeGroupDataMutable
    {
        [FromMutableSerialization(Name = "ad", SerializationFlags = RecordFieldSerializationFlags.IpAddress)]
        IPAddress Address { get; set; }

        [FromMutableSerialization(Name = "cit", CanOmitInIString = true)]
        int CityId { get; set; }

        [FromMutableSerialization(Name = "cnt", CanOmitInIString = true)]
        byte CountryId { get; set; }

        [FromMutableSerialization(Name = "hn", CanOmitInIString = true)]
        string HostName { get; set; }

        [FromMutableSerialization(Name = "as", CanOmitInIString = true)]
        [FromMutableSerializationAddMethodWithCollection]
        IList<uint> ListAsnValues { get; set; }

        [FromMutableSerialization(Name = "pd", CanOmitInIString = true)]
        [FromMutableSerializationAddMethodWithCollection]
        IList<IPingProbeData> ListProbeData { get; set; }

        [FromMutableSerialization(Name = "pf", CanOmitInIString = true)]
        string MatchedPrefix { get; set; }

        [FromMutableSerialization(Name = "sta", CanOmitInIString = true)]
        short StateId { get; set; }

        [FromMutableSerialization(Name = "v", Default = (byte) 2)]
        byte Version { get; set; }
    }
}
