/*
 * Maps api_push_template rows for LINQ to SQL and exposes them through IDataObject and
 * IChangeAndCreateDate, so shared code can handle templates alongside other data objects. The
 * Column attributes alone drive loading and saving; the class holds no logic beyond widening its
 * key for ChangeLogId.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;

    using System.Data.Linq.Mapping;

    using Interfaces.DataObjects;

    [Table(Name = "api_push_template")]
    public class ApiPushTemplate : IDataObject, IChangeAndCreateDate
    {
        #region IDataObject Properties
        /// <summary>
        /// Widens the int Id to long to fit the IDataObject key. Before insert Id is 0, so
        /// ChangeLogId stays 0 until the database id is synced back.
        /// </summary>
        public long ChangeLogId => this.Id;
        #endregion

        #region IChangeAndCreateDate Properties
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        [Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }
        [Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }
        [Column(Name = "api_push_template_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ApiPushTemplateTypeId { get; set; }
        [Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// FormatData is unbounded NVARCHAR(MAX) and mapped as not null, so it needs a non-null
        /// string before insert.
        /// </summary>
        [Column(Name = "format_data", DbType = "NVARCHAR(MAX)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string FormatData { get; set; }
        [Column(Name = "format_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte FormatTypeId { get; set; }
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? ChangeContactId { get; set; }
        /// <summary>
        /// The database fills create_date on insert and AutoSync reads it back, so a CreateDate set
        /// in code is not sent on insert.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? CreateContactId { get; set; }
        #endregion
    }
}
