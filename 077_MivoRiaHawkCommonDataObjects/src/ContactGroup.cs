/*
 * Maps a contact_group row: a named group with a status that is tied to an object by a type code
 * and an id. Its members are the ContactGroupItem rows whose ContactGroupId equals this Id. The
 * constructor creates that set, so the property is never null. ObjectIdReference and
 * AggregateSummary have no Column attribute, so LINQ to SQL neither loads nor saves them, and
 * other code must fill them.
 */
using MivoRia.Hawk.Common.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "contact_group")]
    public class ContactGroup : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        private EntitySet<ContactGroupItem> _contactGroupItems;

        public ContactGroup()
        {
            _contactGroupItems = new EntitySet<ContactGroupItem>();
        }

        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Association(Storage = "_contactGroupItems", OtherKey = "ContactGroupId")]
        public EntitySet<ContactGroupItem> ContactGroupItems
        {
            get { return _contactGroupItems; }
            // Assign copies the given items into the tracked set instead of replacing it, so
            // change tracking stays on the same instance.
            set { _contactGroupItems.Assign(value); }
        }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }

        public IDataObject ObjectIdReference { get; set; }

        /// <summary>
        /// Maps byte keys to long values. It starts null until other code assigns it, and it is
        /// never persisted.
        /// </summary>
        public IDictionary<byte, long> AggregateSummary { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        [DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "comments", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Comments { get; set; }

        /// <summary>
        /// Not database-generated but not nullable, so it must be set before each insert.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// The database generates it and AutoSync reads it back after insert, so a value assigned
        /// beforehand does not reach the table.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
