/*
 * Maps a bgp_peer row for LINQ to SQL, describing one peer by name, address, ASN id, status,
 * registry, collector and location ids. Unlike several other mapped classes here, it has no
 * ChangeLogId and implements only the change and create date interfaces, not IDataObject. The
 * continent is the one required location level; country, state and city may be null.
 */
using System;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using DataObjects = MivoRia.Hawk.Common.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "bgp_peer")]
    public class BgpPeer : IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// The database assigns Id on insert, and AutoSync.OnInsert writes it back into the object.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "name", DbType = "VARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        /// <summary>
        /// Int16 matches SMALLINT, so ids above 32767 cannot be held.
        /// </summary>
        [Column(Name = "synthetic_location_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int16 SyntheticLocationId { get; set; }

        /// <summary>
        /// Stored as text of up to 64 characters; the class does not parse or validate the address.
        /// </summary>
        [Column(Name = "ip_address", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string IpAddress { get; set; }

        [Column(Name = "asn_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int AsnId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// RegistryId and CollectorId are TINYINT columns held as byte, 0 to 255, the same type as
        /// the Id of BgpPeerRegistry and BgpPeerCollector.
        /// </summary>
        [Column(Name = "registry_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte RegistryId { get; set; }

        [Column(Name = "collector_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte CollectorId { get; set; }

        [Column(Name = "continent_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ContinentId { get; set; }

        [Column(Name = "country_id", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int16? CountryId { get; set; }
        
        [Column(Name = "state_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? StateId { get; set; }
        
        [Column(Name = "city_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CityId { get; set; }

        [Column(Name = "bgp_peer_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? BgpPeerTypeId { get; set; }

        /// <summary>
        /// A non-nullable int, so an object with no flags set saves 0.
        /// </summary>
        [Column(Name = "bgp_peer_bit_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int BgpPeerBitFlags { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Neither IsDbGenerated nor AutoSync is set, so the INSERT writes whatever value the
        /// object holds.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
    }
}
