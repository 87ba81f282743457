/*
 * Maps the internet_service_provider_global table. Name can hold up to 255 Unicode characters, and
 * an optional string key links to a StringKey and to that key's LanguageString rows, joined the
 * same way as in InternetServiceProvider. Unlike that class, it implements no interfaces. The
 * database generates Id but not CreateDate.
 */
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table( Name = "internet_service_provider_global" )]
	public class InternetServiceProviderGlobal
	{
		[Column( Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false )]
		public int Id { get; set; }

		[Column( Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public string Name { get; set; }

		[Column( Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public int? NameStringKeyId { get; set; }

		EntityRef<StringKey> _nameStringKeyRef;
		[Association( Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId" )]
		public MivoRia.Hawk.Common.DataObjects.StringKey NameStringKey
		{
			get
			{
				return this._nameStringKeyRef.Entity;
			}
			set
			{
				this._nameStringKeyRef.Entity = value;
			}
		}

		EntitySet<LanguageString> _nameLanguageStrings;
		[Association( Storage = "_nameLanguageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId" )]
		public EntitySet<LanguageString> NameLanguageString
		{
			get
			{
				return this._nameLanguageStrings;
			}
			set
			{
				this._nameLanguageStrings.Assign( value );
			}
		}

		/// <summary>
		/// Not marked IsDbGenerated, so the caller must set CreateDate before inserting; nothing is
		/// synced back.
		/// </summary>
		[Column( Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Creates the EntitySet up front so that NameLanguageString and its Assign-based setter
		/// never work on a null set.
		/// </summary>
		public InternetServiceProviderGlobal()
		{
			this._nameLanguageStrings = new EntitySet<LanguageString>();
		}
	}
}
