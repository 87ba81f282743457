/*
 * Maps one integration row for a division for LINQ to SQL, holding its type, its status, an
 * optional endpoint URL and optional account columns. The database generates Id and CreateDate and
 * syncs them back on insert, and ChangeLogId exposes that Id as a long. ChangeDate is not
 * generated, so code that saves a row must set it.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "integration")]
    public class Integration : IDataObject
    {
        #region IDataObject

        /// <summary>
        /// Returns 0 until the row has been inserted and its Id synced back.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        #endregion

        #region Entity Columns

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }

        [Column(Name = "integration_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte IntegrationTypeId { get; set; }

        /// <summary>
        /// Column lengths are enforced only by the database, because nothing here trims or checks
        /// them, so a Name over 32 characters or a Url over 2048 reaches the database unchanged.
        /// </summary>
        [Column(Name = "url", DbType = "NVARCHAR(2048)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Url { get; set; }

        [Column(Name = "name", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "account_name", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string AccountName { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "default_application", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string DefaultApplication { get; set; }

        /// <summary>
        /// Queries must use the lowercase property name, while the mapping goes by the Column name,
        /// so the database column is username either way.
        /// </summary>
        [Column(Name = "username", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string username { get; set; }

        [Column(Name = "password", DbType = "VARCHAR(128)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Password { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        #endregion
    }
}
