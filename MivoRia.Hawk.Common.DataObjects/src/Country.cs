/*
 * Maps a country row for LINQ to SQL. A row carries a short Id set by the caller, an is-country
 * flag, an abbreviation and a name that can each be tied to a StringKey, a sort order, an optional
 * continent and an optional internet service region id. The continent link follows ContinentId to
 * Continent.Id. The name link also yields the LanguageString rows that share NameStringKeyId.
 * ChangeLogId widens Id to long, and CreateDate is set by the database on insert.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "country")] 
	public class Country : IDataObject
	{
 		/// <summary>
 		/// Not generated by the database, so a new Country needs its Id assigned before insert.
 		/// SMALLINT limits it to the range -32768 through 32767.
 		/// </summary>
 		[Column(Name = "id", DbType = "SMALLINT", IsPrimaryKey = true, CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public short Id { get; set; }

 		/// <summary>
 		/// DefaultValue does not assign the property. A new instance holds false only because that
 		/// is the default for bool. UpdateCheck.Never keeps this column out of conflict detection.
 		/// </summary>
 		[Column(Name = "is_country", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		[DefaultValue(false)]
		public bool IsCountry { get; set; }

 		[Column(Name = "abbreviation", DbType = "VARCHAR(4)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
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

 		[Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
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

 		[Column(Name = "sort_order", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public short? SortOrder { get; set; }

 		[Column(Name = "continent_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? ContinentId { get; set; }

		/// <summary>
		/// ContinentId is nullable, so a null value gives a null Continent. A value such as 3 loads
		/// the Continent whose Id is 3.
		/// </summary>
		[Association(Storage = "_continentRef", ThisKey = "ContinentId")]
		public Continent Continent
		{
		    get { return _continentRef.Entity; }
		    set { _continentRef.Entity = value; }
		}
		
		private EntityRef<Continent> _continentRef;

 		[Column(Name = "internet_service_region_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? InternetServiceRegionId { get; set; }

		public long ChangeLogId { get { return Id; } }

 		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Sets up all three references and the EntitySet. The set must exist before
		/// NameLanguageString is used, because its setter calls Assign on the field.
		/// </summary>
		public Country()
		{
			this._nameStringKeyRef = default(EntityRef<StringKey>);
			this._abbreviationStringKeyRef = default(EntityRef<StringKey>);
			this._continentRef = default(EntityRef<Continent>);
			this._nameLanguageStrings = new EntitySet<LanguageString>();
		}
	}
}
