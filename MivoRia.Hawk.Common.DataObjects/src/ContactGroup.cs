using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Common.Core;
using MivoRia.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Linq Class for table contact_group.
    /// </summary>
    [Table(Name = "contact_group")]
    public class ContactGroup : IDataObject, IChangeAndCreateDate
    {
        #region IChangeLog Members
        /// <summary>
        /// ID can be changelog too
        /// </summary>
        public long ChangeLogId
        {
            // Group ids are INT, so the widening to long is exact and equals the primary key.
            get
            {
                // Zero until the database generates the id on insert, so change logging must
                // follow the save to get the real id.
                return Id;
            }
        }
        #endregion
        /// <summary>
        /// id field
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }
        /// <summary>
        /// Container for the contact_group_item column.
        /// This should be populated by the SP if the externally is requried otherwise use ContactGroupItems allways.
        /// </summary>
        private EntitySet<ContactGroupItem> _contactGroupItems;

        /// <summary>
        /// Container's references
        /// </summary>
        [Association(Storage = "_contactGroupItems", OtherKey = "ContactGroupId")]
        public EntitySet<ContactGroupItem> ContactGroupItems
        {
            // The constructor always creates this set, so it is never null, though it is empty
            // until items are loaded or added.
            get { return _contactGroupItems; }
            // Assign copies items into the existing set so LINQ to SQL keeps tracking the same
            // collection object.
            set { _contactGroupItems.Assign(value); }
        }
        /// <summary>
        /// object_type_id field
        /// </summary>
        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte ObjectTypeId { get; set; }
        /// <summary>
        /// object_id field
        /// </summary>
        [Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? ObjectId { get; set; }
        /// <summary>
        /// Reference Holder for ObjectId.
        /// ObjectId is composite reference to several tables compending on the value of the ObjectTypeId:
        /// 0x02 - client
        /// 0x04 - contact
        /// 0x08 - user_role report group and user role
        /// 0x0a - Account
        /// </summary>
        public IDataObject ObjectIdReference { get; set; }


        /// <summary>
        /// Container for aggregate MonitorUserObject used to keep aggregated result out of database
        /// </summary>
        public IDictionary<Byte, Int64> AggregateSummary { get; set; }
        /// <summary>
        /// name field
        /// </summary>
        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public String Name { get; set; }
        /// <summary>
        /// status_type_id field
        /// </summary>
        [DefaultValue(typeof(Byte), "0")]
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte StatusTypeId { get; set; }
        /// <summary>
        /// comments field
        /// </summary>
        [Column(Name = "comments", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public String Comments { get; set; }
        /// <summary>
        /// change_date field
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// change_contact_id field
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }
        /// <summary>
        /// create_date field
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// create_contact_id field
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }

        /// <summary>
        /// Initializes the ContactGroup properties and their references to the defaults
        /// </summary>
        public ContactGroup()
        {
            // Creating the set up front is required because the setter calls Assign on it, and a
            // null field would throw there.
            _contactGroupItems = new EntitySet<ContactGroupItem>();
        }
    }
}
