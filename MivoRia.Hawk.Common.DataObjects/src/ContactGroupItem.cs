using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Common.Core;
using MivoRia.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Linq Class for table contact_group_item.
    /// </summary>
    [Table(Name = "contact_group_item")]
    public class ContactGroupItem : ICreateDate
    {
        /// <summary>
        /// id field
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }
        /// <summary>
        /// contact_group_id field
        /// </summary>
        [Column(Name = "contact_group_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 ContactGroupId { get; set; }
        /// <summary>
        /// Defines the association to contact_group_id table
        /// </summary>
        private EntityRef<ContactGroup> _contactGroupRef;

        /// <summary>
        /// contact_group_id reference
        /// </summary>
        [Association(Storage = "_contactGroupRef", ThisKey = "ContactGroupId", IsForeignKey = true)]
        public ContactGroup ContactGroup
        {
            // Null until a group is attached or loaded for ContactGroupId.
            get { return _contactGroupRef.Entity; }
            // Assigning a group entity makes LINQ to SQL write its key into ContactGroupId on
            // submit.
            set { _contactGroupRef.Entity = value; }
        }
        /// <summary>
        /// contact_id field
        /// </summary>
        [Column(Name = "contact_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 ContactId { get; set; }
        /// <summary>
        /// Defines the association to contact_id table
        /// </summary>
        private EntityRef<Contact> _contactRef;

        /// <summary>
        /// contact_id reference
        /// </summary>
        [Association(Storage = "_contactRef", ThisKey = "ContactId", IsForeignKey = true)]
        public Contact Contact
        {
            // Null until a contact is attached or loaded for ContactId.
            get { return _contactRef.Entity; }
            // Assigning a contact entity makes LINQ to SQL take ContactId from it when changes are
            // submitted.
            set { _contactRef.Entity = value; }
        }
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
        /// Initializes the ContactGroupItem contact_id and contact_group_id references to the defaults
        /// </summary>
        public ContactGroupItem()
        {
            // The references are empty structs until an entity is set or loaded, so both getters
            // return null at first.
            _contactRef = new EntityRef<Contact>();
            _contactGroupRef = new EntityRef<ContactGroup>();
        }
    }
}
