/*
 * Maps a row of category: a named entry tied to a division, with a status, plus change and
 * creation audit columns. Id and CreateDate come back from the database after insert, and
 * ChangeDate must be supplied by the caller.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    #region Category Table

    [Table(Name = "category")]
    public class Category : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Gives the IDataObject contract the Int32 Id as Int64. It reads 0 until the insert sets
        /// Id.
        /// </summary>
        public Int64 ChangeLogId
        {
            get { return this.Id; }
        }

        [Column(Name = "id",
                DbType = "INT",
                IsPrimaryKey = true,
                IsDbGenerated = true,
                AutoSync = AutoSync.OnInsert)]
        public Int32 Id
        { get; set; }

        /// <summary>
        /// A required INT key with no association property here, so only the raw division id is
        /// loaded.
        /// </summary>
        [Column(Name = "division_id",
                DbType = "INT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 DivisionId
        { get; set; }

        /// <summary>
        /// This column is non-null NVARCHAR(128), so a null Name cannot be stored and the text may
        /// hold up to 128 characters.
        /// </summary>
        [Column(Name = "name",
                DbType = "NVARCHAR(128)",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public String Name
        { get; set; }

        /// <summary>
        /// A byte status code from 0 to 255, compared on update only when it was changed.
        /// </summary>
        [Column(Name = "status_type_id",
                DbType = "TINYINT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte StatusTypeId
        { get; set; }

        [Column(Name = "change_date",
                DbType = "DATETIME",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate
        { get; set; }

        [Column(Name = "change_contact_id",
                DbType = "INT",
                UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId
        { get; set; }

        [Column(Name = "create_date",
                DbType = "DATETIME",
                CanBeNull = false,
                IsDbGenerated = true,
                AutoSync = AutoSync.OnInsert,
                UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate
        { get; set; }

        [Column(Name = "create_contact_id",
                DbType = "INT",
                UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId
        { get; set; }
    }

    #endregion Category Table
}
