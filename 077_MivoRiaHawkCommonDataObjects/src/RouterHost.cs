/*
 * Maps one router_host row through LINQ to SQL: a country, an optional state and city, a single
 * text column of hosts or IP ranges, a status, and change and create audit columns. Only Id is
 * generated by the database.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name="router_host")]
    public class RouterHost
    {
        [Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
        public int Id
        {
            get;
            set;
        }
        /// <summary>
        /// Country is capped at four characters and state at two, both VARCHAR, while City is
        /// NVARCHAR.
        /// </summary>
        [Column(Name="country_abbreviation", DbType="VARCHAR(4)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string CountryAbbreviation
        {
            get;
            set;
        }
        [Column(Name="state_abbreviation", DbType="VARCHAR(2)", UpdateCheck=UpdateCheck.WhenChanged)]
        public string StateAbbreviation
        {
            get;
            set;
        }
        [Column(Name="city", DbType="NVARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
        public string City
        {
            get;
            set;
        }
        /// <summary>
        /// Held as one VARCHAR(MAX) string declared non-nullable. This class neither splits nor
        /// parses it.
        /// </summary>
        [Column(Name="denormalized_hosts_or_ip_ranges", DbType="VARCHAR(MAX)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string DenormalizedHostsOrIpRanges
        {
            get;
            set;
        }
        [Column(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte StatusTypeId
        {
            get;
            set;
        }
        [Column(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime ChangeDate
        {
            get;
            set;
        }
        /// <summary>
        /// The contact ids here use UpdateCheck.WhenChanged, so changing one adds its original
        /// value to the update's concurrency check.
        /// </summary>
        [Column(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public int? ChangeContactId
        {
            get;
            set;
        }
        /// <summary>
        /// Not generated by the database, so it is written as set on the object and is
        /// DateTime.MinValue when unset.
        /// </summary>
        [Column(Name="create_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime CreateDate
        {
            get;
            set;
        }
        [Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public int? CreateContactId
        {
            get;
            set;
        }
    }
}
