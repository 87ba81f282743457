/*
 * Maps a country_state_city row for LINQ to SQL. A city has a required country, an optional state
 * and an optional geography city id. It also has a name with an optional StringKey and
 * LanguageString rows, an optional latitude and longitude, and a status type. The database
 * generates Id and reads it back on insert. Unlike the neighbouring classes, CreateDate here is
 * not generated.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "country_state_city")] 
	public class CountryStateCity : IDataObject
	{
 		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false)]
		public int Id { get; set; }

 		[Column(Name = "country_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public short CountryId { get; set; }

 		/// <summary>
 		/// StateId and GeographyCityId are bare nullable keys with no reference properties, so
 		/// related rows have to be loaded separately.
 		/// </summary>
 		[Column(Name = "state_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? StateId { get; set; }

 		[Column(Name = "geography_city_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? GeographyCityId { get; set; }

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

 		/// <summary>
 		/// REAL maps to a 4-byte float, so coordinates keep about seven significant digits. Either
 		/// coordinate may be null on its own.
 		/// </summary>
 		[Column(Name = "latitude", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged)]
		public float? Latitude { get; set; }

 		[Column(Name = "longitude", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged)]
		public float? Longitude { get; set; }

 		[Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

 		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		public long ChangeLogId { get { return Id; } }

 		/// <summary>
 		/// Not generated by the database, so this property's value is written on insert and the
 		/// caller must set it, as with ChangeDate.
 		/// </summary>
 		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		public CountryStateCity()
		{
			this._nameStringKeyRef = default(EntityRef<StringKey>);
			this._nameLanguageStrings = new EntitySet<LanguageString>();
		}
	}
}
