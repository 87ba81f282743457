/*
 * Maps one row of user_role_permission, which links a role to a permission and carries an integer
 * of permission bit flags. UserRoleId and PermissionId are the stored foreign keys. The UserRole
 * and Permission properties expose the linked entities through EntityRef fields that the
 * constructor resets. The database generates Id and CreateDate on insert.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    [Table(Name = "user_role_permission")]
    public class UserRolePermission : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Widens the int key to long for change logging. It is 0 before insert.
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
        /// Non-null foreign key. The UserRole association below matches it against the role's
        /// primary key.
        /// </summary>
        [Column(Name = "user_role_id", DbType = ("INT"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int UserRoleId { get; set; }
        /// <summary>
        /// ThisKey names UserRoleId on this class. With no OtherKey, the match is against the
        /// primary key of UserRole.
        /// </summary>
        [Association(Storage = "_userRoleRef", ThisKey = "UserRoleId")]
        public UserRole UserRole
        {
            get
            {
                return _userRoleRef.Entity;
            }
            set
            {
                // Stores the entity in the backing reference only. This setter does not change
                // UserRoleId.
                _userRoleRef.Entity = value;
            }
        }
        /// <summary>
        /// Non-null foreign key used by the Permission association.
        /// </summary>
        [Column(Name = "permission_id", DbType = ("INT"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int PermissionId { get; set; }
        /// <summary>
        /// Matches PermissionId against the Permission primary key. With a default EntityRef, the
        /// getter returns whatever entity the reference holds.
        /// </summary>
        [Association(Storage = "_permissionRef", ThisKey = "PermissionId")]
        public Permission Permission
        {
            get
            {
                return _permissionRef.Entity;
            }
            set
            {
                _permissionRef.Entity = value;
            }
        }
        /// <summary>
        /// A single INT column, so one row can hold up to 32 flags.
        /// </summary>
        [Column(Name = "permission_bit_flags", DbType = ("INT"), UpdateCheck = UpdateCheck.WhenChanged)]
        public int PermissionBitFlags { get; set; }
        [Column(Name = "change_date", DbType = ("DATETIME"), CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
        [Column(Name = "create_date", DbType = ("DATETIME"), IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// The Storage fields named by the two associations. Because they are structs, default()
        /// leaves each without an entity.
        /// </summary>
        private EntityRef<Permission> _permissionRef;
        private EntityRef<UserRole> _userRoleRef;

        public UserRolePermission()
        {
            _permissionRef = default(EntityRef<Permission>);
            _userRoleRef = default(EntityRef<UserRole>);
        }
    }
}
