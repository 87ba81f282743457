/*
 * Maps a row of internet_service for LINQ to SQL: a named service with a description, a provider,
 * a type and a status, optionally under a parent service. The key and both dates come from the
 * database on insert and are synced back, so dates set beforehand are not written. ChangeLogId
 * widens the short key for IDataObject.
 */
#region Imports

using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "internet_service")]
    public class InternetService : IDataObject, IChangeAndCreateDate
    {
        #region IDataObject Members

        /// <summary>
        /// Returns Id as a long; 0 before the generated key is synced.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        #endregion

        [Column(Name = "id", DbType = "SMALLINT", IsPrimaryKey = true,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public short Id { get; set; }

        /// <summary>
        /// Nullable, so null marks a service with no parent. With no UpdateCheck given it uses the
        /// default Always check, and AutoSync.OnInsert re-reads it from the database after insert.
        /// </summary>
        [Column(Name = "parent_internet_service_id", DbType = "SMALLINT", CanBeNull = true,
            AutoSync = AutoSync.OnInsert)]
        public short? ParentInternetServiceId { get; set; }

        [Column(Name = "name", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "description", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        [Column(Name = "internet_service_provider", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string InternetServiceProvider { get; set; }

        /// <summary>
        /// The type id uses UpdateCheck.Never while name, description, provider and status use
        /// WhenChanged, so only edits this object made to those four take part in conflict
        /// detection.
        /// </summary>
        [Column(Name = "internet_service_type_id", DbType = "TINYINT", CanBeNull = false,
            UpdateCheck = UpdateCheck.Never)]
        public byte InternetServiceTypeId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }


        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT",
            UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT",
            UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
    }
}
