/*
 * Maps one row of the associated_request_header table through LINQ to SQL attributes, tying a
 * request header name and value to an object given by the ObjectTypeId and ObjectId pair. Id and
 * CreateDate are filled by the database and copied back onto the instance after insert. ChangeDate
 * must be set by the caller before submitting. Columns marked WhenChanged take part in the
 * optimistic concurrency check only when their value changed since loading, while the audit
 * columns are marked Never and are left out of it.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    #region AssociatedRequestHeader Table

    [Table(Name = "associated_request_header")]
    public class AssociatedRequestHeader : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Widens the identity key to Int64 for the IDataObject contract. Before the row is
        /// inserted Id is still 0, so this returns 0; after insert, an identity of 57 comes back as
        /// 57.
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

        [Column(Name = "object_type_id",
                DbType = "TINYINT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte ObjectTypeId
        { get; set; }

        [Column(Name = "object_id",
                DbType = "BIGINT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64 ObjectId
        { get; set; }

        [Column(Name = "request_header_type_id",
                DbType = "TINYINT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte RequestHeaderTypeId
        { get; set; }

        [Column(Name = "header_name",
                DbType = "NVARCHAR(32)",
                CanBeNull = true,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public String HeaderName
        { get; set; }

        [Column(Name = "request_value",
                DbType = "NVARCHAR(1024)",
                CanBeNull = true,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public String RequestValue
        { get; set; }

        [Column(Name = "child_host_pattern",
                DbType = "NVARCHAR(255)",
                CanBeNull = true,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public String ChildHostPattern
        { get; set; }

        /// <summary>
        /// This column is required and not generated by the database, so a new row needs it set.
        /// The default DateTime.MinValue lies below the range a SQL Server DATETIME can hold and
        /// would be refused on submit.
        /// </summary>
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

    #endregion AssociatedRequestHeader Table
}
