/*
 * Maps a Continent row for LINQ to SQL. Each row has a two-character abbreviation and a name, and
 * each of these can be linked to a StringKey. Only the name also loads its LanguageString rows.
 * Unlike the neighbouring classes, it implements no interface and has neither a ChangeLogId nor a
 * change date. Id is a byte key that the caller assigns.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "Continent")] 
	public class Continent
	{
 		/// <summary>
 		/// Not generated by the database, so the caller supplies a value from 0 to 255.
 		/// Country.ContinentId uses the same byte type to refer to it.
 		/// </summary>
 		[Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte Id { get; set; }

 		[Column(Name = "abbreviation", DbType = "CHAR(2)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Abbreviation { get; set; }

 		[Column(Name = "abbreviation_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? AbbreviationStringKeyId { get; set; }

		[Association(Storage = "_abbreviationStringKeyRef", ThisKey = "AbbreviationStringKeyId")]
		public StringKey AbbreviationStringKey
		{
		    get { return _abbreviationStringKeyRef.Entity; }
		    set { _abbreviationStringKeyRef.Entity = value; }
		}
		
		private EntityRef<StringKey> _abbreviationStringKeyRef;

 		[Column(Name = "name", DbType = "VARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

 		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }

		[Association(Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId")]
		public StringKey NameStringKey
		{
		    get { return _nameStringKeyRef.Entity; }
		    set { _nameStringKeyRef.Entity = value; }
		}
		
		private EntityRef<StringKey> _nameStringKeyRef;
		
		[Association(Storage = "_nameLanguageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId")]
		public EntitySet<LanguageString> NameLanguageString
		{
		    get { return _nameLanguageStrings; }
		    set { _nameLanguageStrings.Assign( value ); }
		}
		
		private EntitySet<LanguageString> _nameLanguageStrings;

 		[Column(Name = "sort_order", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public short? SortOrder { get; set; }

 		/// <summary>
 		/// Filled in by the database on insert and synced back. UpdateCheck.Never keeps it out of
 		/// update conflict checks.
 		/// </summary>
 		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Creates the name EntitySet up front, because its getter returns the field directly and
		/// its setter calls Assign on it.
		/// </summary>
		public Continent()
		{
			this._nameStringKeyRef = default(EntityRef<StringKey>);
			this._abbreviationStringKeyRef = default(EntityRef<StringKey>);
			this._nameLanguageStrings = new EntitySet<LanguageString>();
		}
	}
}
