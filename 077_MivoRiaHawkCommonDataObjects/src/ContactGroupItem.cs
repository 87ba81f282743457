/*
 * Maps one contact_group_item row, which links one Contact to one ContactGroup. Each side's
 * ContactGroupItems set holds the rows that point at it by ContactId or ContactGroupId. Because it
 * implements only ICreateDate, it has no ChangeLogId.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "contact_group_item")]
    public class ContactGroupItem : ICreateDate
    {
        private EntityRef<Contact> _contactRef;
        private EntityRef<ContactGroup> _contactGroupRef;

        /// <summary>
        /// Both references start empty, so Contact and ContactGroup read null until they are loaded
        /// or assigned.
        /// </summary>
        public ContactGroupItem()
        {
            _contactRef = default(EntityRef<Contact>);
            _contactGroupRef = default(EntityRef<ContactGroup>);
        }

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "contact_group_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int ContactGroupId { get; set; }

        /// <summary>
        /// IsForeignKey marks this row as the holder of the key, which makes ContactGroup the
        /// parent side. The setter only assigns Entity on the reference.
        /// </summary>
        [Association(Storage = "_contactGroupRef", ThisKey = "ContactGroupId", IsForeignKey = true)]
        public ContactGroup ContactGroup
        {
            get { return _contactGroupRef.Entity; }
            set { _contactGroupRef.Entity = value; }
        }

        [Column(Name = "contact_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int ContactId { get; set; }

        /// <summary>
        /// Mirrors the group association: the reference resolves through ContactId, and this row
        /// holds the key.
        /// </summary>
        [Association(Storage = "_contactRef", ThisKey = "ContactId", IsForeignKey = true)]
        public Contact Contact
        {
            get { return _contactRef.Entity; }
            set { _contactRef.Entity = value; }
        }

        /// <summary>
        /// The database stamps it on insert and AutoSync reads it back. It is never part of the
        /// update check.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
