/*
 * Maps a country_state row for LINQ to SQL. A row holds a state or region within a country, with
 * an abbreviation, FIPS and ISO region codes, a name and a status type. The abbreviation and the
 * name can each point at a StringKey, and the name also loads the LanguageString rows that share
 * NameStringKeyId. CountryId is a plain short column of the same type as Country.Id, with no
 * reference property to the country.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "country_state")] 
	public class CountryState : IDataObject
	{
 		/// <summary>
 		/// Supplied by the caller, not generated. ChangeLogId returns it widened to long, so 1204
 		/// becomes 1204L.
 		/// </summary>
 		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int Id { get; set; }

 		[Column(Name = "country_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public short CountryId { get; set; }

 		/// <summary>
 		/// Unlike Name, these code columns may be null. Because CHAR columns are fixed-width,
 		/// shorter values come back padded with spaces.
 		/// </summary>
 		[Column(Name = "abbreviation", DbType = "CHAR(2)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Abbreviation { get; set; }

 		[Column(Name = "fips_region_code", DbType = "CHAR(2)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string FipsRegionCode { get; set; }

 		[Column(Name = "iso_region_code", DbType = "CHAR(3)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string IsoRegionCode { get; set; }

 		[Column(Name = "abbreviation_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? AbbreviationStringKeyId { get; set; }

		[Association(Storage = "_abbreviationStringKeyRef", ThisKey = "AbbreviationStringKeyId")]
		public StringKey AbbreviationStringKey
		{
		    get { return _abbreviationStringKeyRef.Entity; }
		    set { _abbreviationStringKeyRef.Entity = value; }
		}
		
		private EntityRef<StringKey> _abbreviationStringKeyRef;

 		[Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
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

 		[Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

 		/// <summary>
 		/// Required and not generated, so the caller must set it before insert. A default DateTime
 		/// lies earlier than any value the DATETIME type accepts.
 		/// </summary>
 		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		public long ChangeLogId { get { return Id; } }

 		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Creates the EntitySet used by NameLanguageString and leaves both StringKey references
		/// unloaded until they are first accessed.
		/// </summary>
		public CountryState()
		{
			this._nameStringKeyRef = default(EntityRef<StringKey>);
			this._abbreviationStringKeyRef = default(EntityRef<StringKey>);
			this._nameLanguageStrings = new EntitySet<LanguageString>();
		}
	}
}
