/*
 * Maps result rows and tables to classes for LINQ to SQL through Column and Table attributes.
 * Classes with a Table attribute bind to a named table and declare, per column, the key,
 * nullability and whether it joins the optimistic concurrency check. CompanySearch, DomainSearch,
 * GlobalIspSearch and PointsUsage carry Column members but no Table attribute and report a
 * ChangeLogId of -1. On the table classes that implement IDataObject, ChangeLogId returns Id
 * widened to long. Columns marked IsDbGenerated with AutoSync.OnInsert are filled by the database
 * and copied back into the object once the insert is submitted.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// With no Table attribute this class cannot be used as a Table&lt;T&gt; of a DataContext; only
    /// Id and Name are column-mapped, both declared non-null.
    /// </summary>
    public class CompanySearch : IDataObject
    {
        #region IDataObject members

        /// <summary>
        /// Returns the constant -1 rather than Id; the setter discards any value, so reading after
        /// an assignment still gives -1.
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                return -1;
            }
            set
            {
                //do nothing
            }
        }
        #endregion

        [Column(Name = "id", DbType = "INT", CanBeNull = false)]
        public int Id{
            get;
            set;
        }

        [Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false)]
        public string Name
        {
            get;
            set;
        }

    }

    /// <summary>
    /// Same shape as CompanySearch: an Id and Name pair, no Table attribute, and a ChangeLogId
    /// fixed at -1 whatever is assigned.
    /// </summary>
    public class DomainSearch : IDataObject
    {
        #region IDataObject members

        public long ChangeLogId
        {
            get
            {
                return -1;
            }
            set
            {
                //do nothing
            }
        }
        #endregion

        [Column(Name = "id", DbType = "INT", CanBeNull = false)]
        public int Id
        {
            get;
            set;
        }

        [Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false)]
        public string Name
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Same shape as CompanySearch and DomainSearch, with a ChangeLogId that ignores assignment and
    /// always reads -1.
    /// </summary>
    public class GlobalIspSearch : IDataObject
    {
        #region IDataObject members

        public long ChangeLogId
        {
            get
            {
                return -1;
            }
            set
            {
                //do nothing
            }
        }
        #endregion

        [Column(Name = "id", DbType = "INT", CanBeNull = false)]
        public int Id
        {
            get;
            set;
        }

        [Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false)]
        public string Name
        {
            get;
            set;
        }
    }

    [Table(Name = "bandwidth_throttle_settings")]
    public class BandwidthThrottleSettings : IDataObject, IChangeAndCreateDate
    {
        #region IDataObject members

        /// <summary>
        /// Returns Id, which stays 0 until the inserted row's generated key is synced back by
        /// AutoSync.OnInsert.
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                return Id;
            }
        }

        #endregion

        [Column(Name = "id", DbType = "int", 
            CanBeNull = false, IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id
        {
            get;
            set;
        }

        [Column(Name = "name", DbType = "nvarchar(64)",
            CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Stored as int, so the largest latency that fits is 2,147,483,647.
        /// </summary>
        [Column(Name = "latency_msec", DbType = "int",
            CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int LatencyMSec
        {
            get;
            set;
        }

        /// <summary>
        /// The int column caps both rates at 2,147,483,647 bits per second, about 2.1 Gbit/s; a
        /// value of 1,000,000 stands for 1 Mbit/s.
        /// </summary>
        [Column(Name = "download_bits_per_sec", DbType = "int",
            CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DownloadBitsPerSec
        {
            get;
            set;
        }

        [Column(Name = "upload_bits_per_sec", DbType = "int",
            CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int UploadBitsPerSec
        {
            get;
            set;
        }

        [Column(Name = "change_date", DbType = "datetime",
            CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "int",
            CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Not marked IsDbGenerated, so the object's value is part of the INSERT, and
        /// AutoSync.OnInsert then reloads what the database stored.
        /// </summary>
        [Column(Name = "create_date", DbType = "datetime",
            CanBeNull = false, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "int",
            CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }

    /// <summary>
    /// Implements only IChangeAndCreateDate, not IDataObject, so it exposes no ChangeLogId.
    /// </summary>
    [Table(Name = "bgp_peer")]
    public class BgpPeer : IChangeAndCreateDate
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        
        [Column(Name = "name", DbType = "VARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "synthetic_location_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short SyntheticLocationId { get; set; }
        
        [Column(Name = "ip_address", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string IpAddress { get; set; }
        
        [Column(Name = "asn_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int AsnId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// RegistryId and CollectorId are TINYINT bytes, the same type as the Id of BgpPeerRegistry
        /// and BgpPeerCollector below, so each holds 0 through 255.
        /// </summary>
        [Column(Name = "registry_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte RegistryId { get; set; }

        [Column(Name = "collector_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte CollectorId { get; set; }

        [Column(Name = "continent_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ContinentId { get; set; }
        
        /// <summary>
        /// CountryId, StateId, CityId and BgpPeerTypeId are the peer's nullable columns and may be
        /// left null; every other data column here is non-null.
        /// </summary>
        [Column(Name = "country_id", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? CountryId { get; set; }
        
        [Column(Name = "state_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? StateId { get; set; }
        
        [Column(Name = "city_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CityId { get; set; }

        [Column(Name = "bgp_peer_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? BgpPeerTypeId { get; set; }

        /// <summary>
        /// A non-null INT, so the flags hold 32 bit positions and a row with none set stores 0.
        /// </summary>
        [Column(Name = "bgp_peer_bit_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int BgpPeerBitFlags { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Unlike the contact ids on most classes in this file, both contact ids here use
        /// UpdateCheck.WhenChanged, so a modified contact id is compared against its original value
        /// in the update's concurrency check.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Neither IsDbGenerated nor AutoSync is set, so the object's value is inserted as is and
        /// is not refreshed from the database afterwards.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
    }

    [Table(Name = "bgp_peer_collector")]
    public class BgpPeerCollector : IChangeAndCreateDate
    {
        /// <summary>
        /// The primary key is not database-generated, so the caller must assign an id from 0 to 255
        /// before insert; two inserts with the same id collide on the key.
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id { get; set; }
        
        [Column(Name = "name", DbType = "NVARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        
        [Column(Name = "change_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }
        
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        
        [Column(Name = "create_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
    }

    [Table(Name = "bgp_peer_registry")]
    public class BgpPeerRegistry : IChangeAndCreateDate
    {
        /// <summary>
        /// Keyed the same way as BgpPeerCollector: a caller-assigned byte id from 0 to 255 that
        /// must be unique.
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id { get; set; }
        
        [Column(Name = "name", DbType = "NVARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        
        [Column(Name = "change_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }
        
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        
        [Column(Name = "create_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
    }

    /// <summary>
    /// Id is the primary key, so loaded rows can be updated through the table.
    /// </summary>
    [Table(Name = "dashboard_type")]
    public class DashboardType : IDataObject
    {
        #region IDataObject members

        /// <summary>
        /// Backing field that LINQ to SQL writes directly through Storage = "id", since the Id
        /// property has no setter.
        /// </summary>
        private byte id;

        /// <summary>
        /// Code outside the class cannot set Id, so a newly constructed DashboardType has Id 0;
        /// rows loaded from the table receive their key through the id field.
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, IsDbGenerated = false, Storage = "id")]
        public byte Id 
        { 
            get
            {
                return id;
            }
        }

        [Column(Name = "name", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name
        {
            get;
            set;
        }


        [Column(Name = "description", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Widens the byte key to long, so Id 3 gives ChangeLogId 3.
        /// </summary>
        public long ChangeLogId
        {
            get 
            { 
                return Id; 
            }
        }

        #endregion
    }

    /// <summary>
    /// Implements neither IDataObject nor IChangeAndCreateDate, and it has no contact id columns.
    /// </summary>
    [Table(Name = "location_from_rtt")]
    public class LocationFromRtt
    {
        /// <summary>
        /// The primary key is not database-generated, so the caller supplies Id before insert.
        /// </summary>
        [Column(Name = "id", CanBeNull = false, DbType = "INT", IsPrimaryKey = true, UpdateCheck=UpdateCheck.WhenChanged)]
        [MivoRia.Common.Core.IO.AutoMember]
        public int Id { get; set; }

        /// <summary>
        /// VARCHAR(45) limits the stored address text to 45 characters.
        /// </summary>
        [Column(Name="ip_address", CanBeNull = false, DbType = "VARCHAR(45)", UpdateCheck = UpdateCheck.WhenChanged)]
        [MivoRia.Common.Core.IO.AutoMember]
        public string IpAddress { get; set; }

        [Column(Name = "status_type_id", CanBeNull = false, DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        [MivoRia.Common.Core.IO.AutoMember]
        public byte StatusTypeId { get; set; }

        [Column(Name = "city_id", CanBeNull = true, DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        [MivoRia.Common.Core.IO.AutoMember]
        public int? CityId { get; set; }

        /// <summary>
        /// A TINYINT byte, so Flags holds at most 8 bits, values 0 through 255.
        /// </summary>
        [Column(Name = "flags", CanBeNull = false, DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        [MivoRia.Common.Core.IO.AutoMember]
        public byte Flags { get; set; }

        [Column(Name = "kilometers_from_boundary", CanBeNull = false, DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        [MivoRia.Common.Core.IO.AutoMember]
        public int KilometersFromBounday { get; set; }

        /// <summary>
        /// Generated by the database on insert and copied back; ChangeDate below has no such
        /// setting, so whatever value the object carries is what gets inserted.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", AutoSync = AutoSync.OnInsert, IsDbGenerated = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        [MivoRia.Common.Core.IO.AutoMember]
        public DateTime CreateDate { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        [MivoRia.Common.Core.IO.AutoMember]
        public DateTime ChangeDate { get; set; }
    }

    [Table(Name = "alert_instructions")]
    public class AlertInstructions : IDataObject, IChangeAndCreateDate
    {
        #region IDataObject Members

        /// <summary>
        /// Implemented explicitly, so ChangeLogId is reachable only through an IDataObject
        /// reference, not through a variable typed AlertInstructions; it returns Id widened to
        /// long.
        /// </summary>
        long IDataObject.ChangeLogId
        {
            get { return this.Id; }
        }

        #endregion

        /// <summary>
        /// Database-generated key, left out of the INSERT and read back by AutoSync.OnInsert, so it
        /// is 0 on a new object until submit.
        /// </summary>
        [Column(Name = "id", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, DbType = "INT")]
        [MivoRia.Common.Core.IO.AutoMember]
        public int Id { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        [MivoRia.Common.Core.IO.AutoMember]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        [MivoRia.Common.Core.IO.AutoMember]
        public long? ObjectId { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        [MivoRia.Common.Core.IO.AutoMember]
        public string Name { get; set; }

        /// <summary>
        /// Up to 2048 Unicode characters, and declared non-null.
        /// </summary>
        [Column(Name = "instructions", DbType = "NVARCHAR(2048)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        [MivoRia.Common.Core.IO.AutoMember]
        public string Instructions { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        [MivoRia.Common.Core.IO.AutoMember]
        public byte StatusTypeId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        [MivoRia.Common.Core.IO.AutoMember]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        [MivoRia.Common.Core.IO.AutoMember]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", AutoSync = AutoSync.OnInsert, IsDbGenerated = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        [MivoRia.Common.Core.IO.AutoMember]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        [MivoRia.Common.Core.IO.AutoMember]
        public int? CreateContactId { get; set; }
    }


    /// <summary>
    /// No Table attribute, and every mapped property has a private setter, so code outside the
    /// class can read these values but not assign them.
    /// </summary>
    public class PointsUsage : IDataObject
    {
        /// <summary>
        /// Returns the constant -1; the setter ignores any value assigned to it.
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                return -1;
            }
            set
            {
                //do nothing
            }
        }
        /// <summary>
        /// None of this class's columns is marked IsPrimaryKey, so no member identifies a row.
        /// </summary>
        [Column(Name = "id", DbType = "INT")]
        public int Id { get; private set; }

        [Column(Name = "division_id", DbType = "INT")]
        public long? DivisionId { get; private set; }
               
        [Column(Name = "product_id", DbType = "INT")]
        public long? ProductId { get; private set; }

        [Column(Name = "test_folder_id", DbType = "INT")]
        public long? FolderId { get; private set; }

        [Column(Name = "object_type_id", DbType = "TINYINT")]
        public byte ObjectTypeId { get; private set; }

        [Column(Name = "object_id", DbType = "BIGINT")]
        public long? ObjectId { get; private set; }
        
        /// <summary>
        /// The FLOAT column is read into a nullable double, so a row without a total yields null
        /// rather than 0.
        /// </summary>
        [Column(Name = "total_points", DbType = "FLOAT")]
        public double? Points { get; private set; }

        [Column(Name = "report_interval", DbType = "DATETIME")]
        public DateTime ReportInterval { get; private set; }

        [Column(Name = "name", DbType = "NVARCHAR(128)")]
        public string Name { get; private set; }
    }
}
