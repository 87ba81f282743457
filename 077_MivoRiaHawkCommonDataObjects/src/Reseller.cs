/*
 * Maps one reseller row through LINQ to SQL. A row holds name, status, time zone, language and
 * week-start settings, a contact address and phone block, a parallel billing block, and change and
 * create audit columns. Each block's country is held twice: as a SMALLINT key column and as a
 * Country entity loaded through an EntityRef field named in the matching Association attribute.
 * Only Id and CreateDate are generated by the database; every other column goes out as set on the
 * object.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name="reseller")]
    public class Reseller : IChangeAndCreateDate
    {
	    /// <summary>
	    /// Two separate references to the same Country type, one for each address block. The mapper
	    /// fills each through the Storage name in its Association attribute.
	    /// </summary>
	    private EntityRef<Country> _billingCountryRef;
	    private EntityRef<Country> _contactCountryRef;
        /// <summary>
        /// Database-generated key, read back after insert by AutoSync.OnInsert, so a new Reseller
        /// has Id 0 until SubmitChanges.
        /// </summary>
        [Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
        public int Id
        {
            get;
            set;
        }
        /// <summary>
        /// WhenChanged puts a column's original value into the update's concurrency check only when
        /// that column was modified, so editing only Name checks only Name.
        /// </summary>
        [Column(Name="name", DbType="NVARCHAR(128)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string Name
        {
            get;
            set;
        }
        /// <summary>
        /// DefaultValue from System.ComponentModel does not assign the property. A new Reseller
        /// already holds 0 through the byte default, which is the same value.
        /// </summary>
        [Column(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        [DefaultValue((byte)0)]
        public byte StatusTypeId
        {
            get;
            set;
        }
        [Column(Name="timezone_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte TimeZoneId
        {
            get;
            set;
        }
        [Column(Name="language_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte LanguageId
        {
            get;
            set;
        }
        [Column(Name="is_start_of_week_monday", DbType="BIT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public bool IsStartOfWeekMonday
        {
            get;
            set;
        }
        
        [Column(Name="contact_address", DbType="NVARCHAR(128)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string ContactAddress
        {
            get;
            set;
        }
        
        [Column(Name="contact_address2", DbType="NVARCHAR(128)", UpdateCheck=UpdateCheck.WhenChanged)]
        public string ContactAddress2
        {
            get;
            set;
        }
        [Column(Name="contact_city", DbType="NVARCHAR(128)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string ContactCity
        {
            get;
            set;
        }
        [Column(Name="contact_country_state", DbType="NVARCHAR(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string ContactCountryState
        {
            get;
            set;
        }
        /// <summary>
        /// Postal codes and phone numbers use VARCHAR, not NVARCHAR like the names and addresses,
        /// and postal codes are capped at 16 characters.
        /// </summary>
        [Column(Name="contact_postal_code", DbType="VARCHAR(16)", UpdateCheck=UpdateCheck.WhenChanged)]
        public string ContactPostalCode
        {
            get;
            set;
        }
        [Column(Name="contact_country_id", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public short ContactCountryId
        {
            get;
            set;
        }
        /// <summary>
        /// No OtherKey is given, so ContactCountryId is matched against Country's primary key. The
        /// setter swaps only the entity and leaves ContactCountryId as it was.
        /// </summary>
        [Association(Storage="_contactCountryRef", ThisKey="ContactCountryId")]
        public Country ContactCountry
        {
	       get { return _contactCountryRef.Entity; }
	       set 
	       { 
	          _contactCountryRef.Entity = value; 
	       }
        }
        [Column(Name="contact_work_phone", DbType="VARCHAR(32)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string ContactWorkPhone
        {
            get;
            set;
        }
        [Column(Name="contact_fax", DbType="VARCHAR(32)", UpdateCheck=UpdateCheck.WhenChanged)]
        public string ContactFax
        {
            get;
            set;
        }
        [Column(Name="billing_name", DbType="NVARCHAR(128)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string BillingName
        {
            get;
            set;
        }
        [Column(Name="billing_address", DbType="NVARCHAR(128)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string BillingAddress
        {
            get;
            set;
        }
        [Column(Name="billing_address2", DbType="NVARCHAR(128)", UpdateCheck=UpdateCheck.WhenChanged)]
        public string BillingAddress2
        {
            get;
            set;
        }
        [Column(Name="billing_city", DbType="NVARCHAR(128)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string BillingCity
        {
            get;
            set;
        }
        [Column(Name="billing_country_state", DbType="NVARCHAR(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string BillingCountryState
        {
            get;
            set;
        }
        [Column(Name="billing_postal_code", DbType="VARCHAR(16)", UpdateCheck=UpdateCheck.WhenChanged)]
        public string BillingPostalCode
        {
            get;
            set;
        }
        [Column(Name="billing_country_id", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public short BillingCountryId
        {
            get;
            set;
        }
        /// <summary>
        /// Works like ContactCountry but is keyed by BillingCountryId, so the two addresses may
        /// point at different countries.
        /// </summary>
        [Association(Storage="_billingCountryRef", ThisKey="BillingCountryId")]
        public Country BillingCountry
        {
	       get { return _billingCountryRef.Entity; }
	       set 
	       { 
	          _billingCountryRef.Entity = value; 
	       }
        }
        [Column(Name="billing_work_phone", DbType="VARCHAR(32)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string BillingWorkPhone
        {
            get;
            set;
        }
        [Column(Name="billing_fax", DbType="VARCHAR(32)", UpdateCheck=UpdateCheck.WhenChanged)]
        public string BillingFax
        {
            get;
            set;
        }
        /// <summary>
        /// ChangeDate is not generated by the database and is sent as set on the object. An unset
        /// value is DateTime.MinValue, which is earlier than the 1753 start of SQL DATETIME.
        /// </summary>
        [Column(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime ChangeDate
        {
            get;
            set;
        }
        /// <summary>
        /// The contact ids are nullable and, like the dates, are kept out of concurrency checks by
        /// UpdateCheck.Never.
        /// </summary>
        [Column(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
        public int? ChangeContactId
        {
            get;
            set;
        }
        [Column(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
        public DateTime CreateDate
        {
            get;
            set;
        }
        [Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
        public int? CreateContactId
        {
            get;
            set;
        }
        /// <summary>
        /// Starts both country references empty. Entity returns null from each until the mapper
        /// attaches a loader or a setter assigns a country.
        /// </summary>
        public Reseller()
        {
	        _billingCountryRef = default(EntityRef<Country>);
	        _contactCountryRef = default(EntityRef<Country>);
        }
    }
}
