/*
 * Maps a content_zone row for LINQ to SQL. A zone has a required name, an optional description and
 * an optional link to an object by type and id. The name and the description each have their own
 * key column, an EntityRef to a StringKey row and an EntitySet of the LanguageString rows that
 * share that key. The constructor must create both EntitySets before they are read or assigned. Id
 * and CreateDate are filled in by the database on insert, while the caller must set ChangeDate.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "content_zone")] 
	public class ContentZone : IDataObject, IChangeAndCreateDate, ICreateDate
	{
 		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

 		[Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? ObjectTypeId { get; set; }

 		[Column(Name = "object_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? ObjectId { get; set; }

 		[Column(Name = "name", DbType = "NVARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

 		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }

		/// <summary>
		/// No OtherKey is given, so NameStringKeyId is matched against StringKey's primary key. A
		/// null NameStringKeyId gives a null NameStringKey.
		/// </summary>
		[Association(Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId")]
		public StringKey NameStringKey
		{
		    get { return _nameStringKeyRef.Entity; }
		    set { _nameStringKeyRef.Entity = value; }
		}
		
		private EntityRef<StringKey> _nameStringKeyRef;
		
		/// <summary>
		/// Holds the LanguageString rows whose StringKeyId equals NameStringKeyId. The setter
		/// copies the given items into the existing set through Assign instead of replacing the
		/// field, so the set stays the one the context tracks.
		/// </summary>
		[Association(Storage = "_nameLanguageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId")]
		public EntitySet<LanguageString> NameLanguageString
		{
		    get { return _nameLanguageStrings; }
		    set { _nameLanguageStrings.Assign( value ); }
		}
		
		private EntitySet<LanguageString> _nameLanguageStrings;

 		[Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }

 		[Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId { get; set; }

		[Association(Storage = "_descriptionStringKeyRef", ThisKey = "DescriptionStringKeyId")]
		public StringKey DescriptionStringKey
		{
		    get { return _descriptionStringKeyRef.Entity; }
		    set { _descriptionStringKeyRef.Entity = value; }
		}
		
		private EntityRef<StringKey> _descriptionStringKeyRef;
		
		/// <summary>
		/// Works the same way as NameLanguageString, but follows DescriptionStringKeyId. The name
		/// and the description can therefore resolve to different key rows.
		/// </summary>
		[Association(Storage = "_descriptionLanguageStrings", ThisKey = "DescriptionStringKeyId", OtherKey = "StringKeyId")]
		public EntitySet<LanguageString> DescriptionLanguageString
		{
		    get { return _descriptionLanguageStrings; }
		    set { _descriptionLanguageStrings.Assign( value ); }
		}
		
		private EntitySet<LanguageString> _descriptionLanguageStrings;

 		[Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

 		/// <summary>
 		/// Neither generated by the database nor nullable, so it must be set before insert.
 		/// UpdateCheck.Never leaves it out of the optimistic concurrency comparison when an update
 		/// is submitted.
 		/// </summary>
 		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

 		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

 		/// <summary>
 		/// Generated by the database, so it is left out of the insert and read back afterwards
 		/// through AutoSync.OnInsert.
 		/// </summary>
 		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

 		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }

		public long ChangeLogId { get { return Id; } }

		public ContentZone()
		{
			this._nameStringKeyRef = default(EntityRef<StringKey>);
			this._nameLanguageStrings = new EntitySet<LanguageString>();
			this._descriptionStringKeyRef = default(EntityRef<StringKey>);
			this._descriptionLanguageStrings = new EntitySet<LanguageString>();
		}
	}
}
