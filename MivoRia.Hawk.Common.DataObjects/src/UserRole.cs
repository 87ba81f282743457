/*
 * Maps one row of user_role and wires three LINQ to SQL associations: the contacts that refer to
 * the role, its name string key, and the language strings that share that key. Private EntityRef
 * and EntitySet fields back these associations, and the constructor must initialise them before
 * the properties are used. Two plain properties have no Column attribute, so they are carried in
 * memory only and are never read from or written to the table.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Collections.Generic;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    [Table(Name = "user_role")]
    public class UserRole : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Widens the int key to long, so Id 7 yields 7.
        /// </summary>
        public long ChangeLogId
        {
            get 
			{
				return Id;
			}
        }
        
        [Column(Name = "id", DbType = ("INT"), IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        /// <summary>
        /// The association has no ThisKey, so it matches this role's primary key Id against
        /// Contact.UserRoleId.
        /// </summary>
        [Association(Storage = "_contacts", OtherKey = "UserRoleId")]
        public EntitySet<Contact> Contacts
        {
            get
            {
                return _contacts;
            }
            // Assign replaces the contents of the existing set instead of swapping in the passed
            // instance, so the tracked set stays the same object.
            set
            {
                _contacts.Assign(value);
            }
        }
        [Column(Name = "object_type_id", DbType = ("TINYINT"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }
        /// <summary>
        /// Nullable. Together with ObjectTypeId it optionally ties the role to an object, and a
        /// role with no object stores NULL.
        /// </summary>
        [Column(Name = "object_id", DbType = ("INT"), UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ObjectId { get; set; }
        /// <summary>
        /// Has no Column or Association attribute, so LINQ to SQL never populates or saves it. Its
        /// value lives only as long as this instance.
        /// </summary>
        public IDataObject ObjectIdReference { get; set; }
        /// <summary>
        /// Also unmapped. It is keyed by a byte and holds long totals, and anything set here is not
        /// persisted.
        /// </summary>
        public IDictionary<byte, long> AggregateSummary { get; set; }
        [Column(Name = "name", DbType = ("NVARCHAR(128)"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        [Column(Name = "name_string_key_id", DbType = ("INT"), UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId { get; set; }
        /// <summary>
        /// Matches NameStringKeyId against the StringKey primary key. When NameStringKeyId is null,
        /// the reference holds no entity.
        /// </summary>
        [Association(Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId")]
        public StringKey NameStringKey
        {
            get
            {
                // Reading Entity through the backing EntityRef resolves the referenced StringKey
                // from the association.
                return _nameStringKeyRef.Entity;
            }
            set
            {
                _nameStringKeyRef.Entity = value;
            }
        }
        /// <summary>
        /// Matches NameStringKeyId against LanguageString.StringKeyId, so the set holds every
        /// language string that shares the role's name key.
        /// </summary>
        [Association(Storage = "_languageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId")]
        public EntitySet<LanguageString> LanguageString
        {
            get
            {
                return _languageStrings;
            }
            set
            {
                _languageStrings.Assign(value);
            }
        }
        [Column(Name = "change_date", DbType = ("DATETIME"), CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
        [Column(Name = "create_date", DbType = ("DATETIME"), IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// The association attributes name these fields as Storage, so LINQ to SQL reads and writes
        /// them directly.
        /// </summary>
        private EntityRef<StringKey> _nameStringKeyRef;
        private EntitySet<Contact> _contacts;
        private EntitySet<LanguageString> _languageStrings;

        /// <summary>
        /// The EntitySet fields must be created here: the getters return them and the setters call
        /// Assign on them.
        /// </summary>
        public UserRole()
        {
            // A default EntityRef holds no entity until one is assigned or loaded.
            _nameStringKeyRef = default(EntityRef<StringKey>);
			_contacts = new EntitySet<Contact>();
			_languageStrings = new EntitySet<LanguageString>();
        }
    }
}
