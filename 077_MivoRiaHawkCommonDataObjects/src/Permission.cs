/*
 * Maps the permission table through LINQ to SQL and adds three associations. UserRolePermission
 * holds the rows whose PermissionId equals Id. NameStringKey holds the single StringKey addressed
 * by NameStringKeyId. LanguageString holds the rows whose StringKeyId matches that same
 * NameStringKeyId. The constructor creates the association storage, so the collection getters
 * return a set as soon as the object exists.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name="permission")]
	public class Permission : IDataObject
	{
		/// <summary>
		/// Widens the int Id to long. Because it is unmapped, it is never persisted.
		/// </summary>
		public long ChangeLogId { get { return this.Id; } }
		
		/// <summary>
		/// Each Association names one of these fields as Storage, so LINQ to SQL fills the field
		/// directly instead of calling the property setter.
		/// </summary>
		private EntityRef<StringKey> _nameStringKeyRef;
		private EntitySet<UserRolePermission> _userRolePermissions;
		private EntitySet<LanguageString> _languageStrings;
		
		public Permission()
		{
			// A default EntityRef holds no entity, so NameStringKey reads null until one is loaded
			// or assigned.
			this._nameStringKeyRef = default(EntityRef<StringKey>);
			// The sets are created up front so the getters never return null and Assign in the
			// setters always has a target.
			this._userRolePermissions = new EntitySet<UserRolePermission>();
			this._languageStrings = new EntitySet<LanguageString>();
		}
		
		/// <summary>
		/// The id is set by the caller, not generated by the database.
		/// </summary>
		[Column(Name="id", DbType="INT", IsPrimaryKey=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int Id { get; set; }
		
		[Association(Storage="_userRolePermissions", ThisKey="Id", OtherKey="PermissionId")]
		public EntitySet<UserRolePermission> UserRolePermission
		{
			get { return this._userRolePermissions; }
			// Assign replaces the contents of the existing set instead of swapping in the given
			// instance, which keeps change tracking on the original set.
			set { this._userRolePermissions.Assign(value); }
		}
		
		[Column(Name="name", DbType="VARCHAR(128)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name { get; set; }
		
		[Column(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }
		
		/// <summary>
		/// OtherKey is omitted, so the match falls on the primary key of StringKey. A null
		/// NameStringKeyId leaves this property null.
		/// </summary>
		[Association(Storage="_nameStringKeyRef", ThisKey="NameStringKeyId")]
		public StringKey NameStringKey
		{
			get { return this._nameStringKeyRef.Entity; }
			set { this._nameStringKeyRef.Entity = value; }
		}
		
		/// <summary>
		/// The join uses the name's string key, not DescriptionStringKeyId, so these strings belong
		/// to Name only.
		/// </summary>
		[Association(Storage="_languageStrings", ThisKey="NameStringKeyId", OtherKey="StringKeyId")]
		public EntitySet<LanguageString> LanguageString
		{
			get { return this._languageStrings; }
			set { this._languageStrings.Assign(value); }
		}
		
		[Column(Name="description", DbType="VARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string Description { get; set; }
		
		[Column(Name="description_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId { get; set; }
		
		/// <summary>
		/// Nullable TINYINT, so a permission can have no object type at all.
		/// </summary>
		[Column(Name="object_type_id", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? ObjectTypeId { get; set; }
		
		[Column(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }
		
		[Column(Name="permission_bit_flag_potentials", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? PermissionBitFlagPotentials { get; set; }
		
		/// <summary>
		/// The database sets this column at insert, and it is copied back afterwards.
		/// </summary>
		[Column(Name="create_date", AutoSync=AutoSync.OnInsert, DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }
	}
}
