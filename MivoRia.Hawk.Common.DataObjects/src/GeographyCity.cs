/*
 * Maps a row of the geography_city table for LINQ to SQL, pairing its columns with associations
 * that resolve the country, state, the name and abbreviation string keys, and the language strings
 * of the name. Each association reads through a private EntityRef or EntitySet field. LINQ to SQL
 * fills that field on demand from the foreign key column named in ThisKey, so those key properties
 * decide which related objects appear.
 */
using System;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name="geography_city")]
	public class GeographyCity : IDataObject
	{
		private EntityRef<StringKey> _nameStringKeyRef;
		private EntityRef<StringKey> _abbreviationStringKeyRef;
		/// <summary>
		/// Initialised here so NameLanguageString has a set to return and to Assign into even
		/// before LINQ to SQL attaches one.
		/// </summary>
		private EntitySet<LanguageString> _nameLanguageStrings = new EntitySet<LanguageString>();
		private EntityRef<Country> _countryRef;
		private EntityRef<CountryState> _stateRef;

		#region Columns

		/// <summary>
		/// Widens Id to long for the IDataObject contract; a city with Id 42 reports ChangeLogId
		/// 42.
		/// </summary>
		public long ChangeLogId
		{
			get
			{
				return Id;
			}
		}

		/// <summary>
		/// The database assigns the key, and AutoSync.OnInsert copies it back into Id after
		/// SubmitChanges inserts the row, so a new object's Id is 0 until then.
		/// </summary>
		[Column(Name="id", IsPrimaryKey = true, 
			DbType="INT", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false)]
		public int Id { get; set; }

		[Column(Name="country_id", DbType="SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public short CountryId { get; set; }

		[Column(Name="state_id", DbType="INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? StateId { get; set; }

		[Column(Name="abbreviation", DbType="CHAR(8)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Abbreviation { get; set; }

		[Column(Name = "abbreviation_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? AbbreviationStringKeyId { get; set; }

		[Column(Name="name", DbType="VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }

		[Column(Name="latitude", DbType="REAL", UpdateCheck = UpdateCheck.WhenChanged)]
		public float? Latitude { get; set; }

		[Column(Name="longitude", DbType="REAL", UpdateCheck = UpdateCheck.WhenChanged)]
		public float? Longitude { get; set; }

		/// <summary>
		/// UpdateCheck.Never keeps ChangeDate out of the optimistic concurrency comparison, so a
		/// differing stored change date alone never causes an update conflict.
		/// </summary>
		[Column(Name="change_date", DbType="DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[Column(Name="change_contact_id", DbType="INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? ChangeContactId { get; set; }

		[Column(Name="create_date", DbType="DATETIME", CanBeNull = false, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name="create_contact_id", DbType="INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? CreateContactId { get; set; }

		#endregion

		[Association(Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId")]
		public StringKey NameStringKey
		{
			get
			{
				return _nameStringKeyRef.Entity;
			}
			set { _nameStringKeyRef.Entity = value; }
		}

		[Association(Storage = "_abbreviationStringKeyRef", ThisKey = "AbbreviationStringKeyId")]
		public StringKey AbbreviationStringKey
		{
			get
			{
				return _abbreviationStringKeyRef.Entity;
			}
			set { _abbreviationStringKeyRef.Entity = value; }
		}

		/// <summary>
		/// Joins NameStringKeyId to StringKeyId on LanguageString, so the set holds every language
		/// string sharing the name key; the setter refills the existing tracked set through Assign
		/// instead of replacing the field.
		/// </summary>
		[Association(Storage = "_nameLanguageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId")]
		public EntitySet<LanguageString> NameLanguageString
		{
			get
			{
				return _nameLanguageStrings;
			}
			set
			{
				_nameLanguageStrings.Assign(value);
			}
		}

		[Association(Storage = "_countryRef", ThisKey = "CountryId")]
		public Country Country
		{
			get
			{
				return _countryRef.Entity;
			}
			set { _countryRef.Entity = value; }
		}

		[Association(Storage = "_stateRef", ThisKey = "StateId")]
		public CountryState State
		{
			get
			{
				return _stateRef.Entity;
			}
			set { _stateRef.Entity = value; }
		}
	}
}
