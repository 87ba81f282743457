/*
 * Maps one row of the internet_service_provider table for LINQ to SQL. The name and the
 * abbreviation are each stored as plain text, together with an optional string key id. Each key id
 * is linked through an EntityRef to a StringKey. NameStringKeyId also links through an EntitySet
 * to every LanguageString row that shares that key. The database generates Id and CreateDate on
 * insert, and LINQ to SQL copies both back onto the object.
 */
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table( Name = "internet_service_provider" )]
	public class InternetServiceProvider : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		/// <summary>
		/// Has no Column attribute, so it is not stored in the table; it returns Id widened to
		/// long, which is 0 on a new object until the insert copies the generated Id back.
		/// </summary>
		public long ChangeLogId { get { return Id; } }

		/// <summary>
		/// The database generates Id; AutoSync.OnInsert copies the new value onto this object once
		/// SubmitChanges has inserted the row.
		/// </summary>
		[Column( Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
		public int Id { get; set; }

		[Column( Name = "abbreviation", DbType = "VARCHAR(8)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public string Abbreviation { get; set; }

		[Column( Name = "abbreviation_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public int? AbbreviationStringKeyId { get; set; }

		EntityRef<StringKey> _abbreviationStringKeyRef;
		/// <summary>
		/// No OtherKey is given, so LINQ to SQL matches AbbreviationStringKeyId against StringKey's
		/// primary key.
		/// </summary>
		[Association( Storage = "_abbreviationStringKeyRef", ThisKey = "AbbreviationStringKeyId" )]
		public MivoRia.Hawk.Common.DataObjects.StringKey AbbreviationStringKey
		{
			get
			{
				return _abbreviationStringKeyRef.Entity;
			}
			set
			{
				_abbreviationStringKeyRef.Entity = value;
			}
		}

		[Column( Name = "name", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public string Name { get; set; }

		[Column( Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public int? NameStringKeyId { get; set; }

		EntityRef<StringKey> _nameStringKeyRef;
		[Association( Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId" )]
		public MivoRia.Hawk.Common.DataObjects.StringKey NameStringKey
		{
			get
			{
				return _nameStringKeyRef.Entity;
			}
			set
			{
				_nameStringKeyRef.Entity = value;
			}
		}

		EntitySet<LanguageString> _nameLanguageStrings;
		/// <summary>
		/// Collects every LanguageString whose StringKeyId equals NameStringKeyId, so one name key
		/// can yield many rows; the setter uses Assign to replace the contents while keeping the
		/// same mapped set instance.
		/// </summary>
		[Association( Storage = "_nameLanguageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId" )]
		public EntitySet<MivoRia.Hawk.Common.DataObjects.LanguageString> NameLanguageString
		{
			get
			{
				return _nameLanguageStrings;
			}
			set
			{
				_nameLanguageStrings.Assign( value );
			}
		}

		[Column( Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// The database does not generate ChangeDate, so the caller supplies it; UpdateCheck.Never
		/// leaves it out of the optimistic concurrency check.
		/// </summary>
		[Column( Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
		public DateTime ChangeDate { get; set; }

		[Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public int? ChangeContactId { get; set; }

		[Column( Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
		public DateTime CreateDate { get; set; }

		[Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public int? CreateContactId { get; set; }

		/// <summary>
		/// The EntitySet must exist before the getter or the Assign in the setter is used; the
		/// EntityRef fields are structs and need no construction.
		/// </summary>
		public InternetServiceProvider()
		{
			_nameLanguageStrings = new EntitySet<LanguageString>();
		}
	}
}
