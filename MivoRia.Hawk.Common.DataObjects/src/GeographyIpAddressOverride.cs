/*
 * Maps rows of geography_ip_address_override, each holding an IP address string with optional
 * client and division ids and optional city, state and country ids. No column is marked as primary
 * key, so LINQ to SQL can read these rows but will not submit inserts, updates or deletes for
 * them.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name="geography_ip_address_override")]
	public class GeographyIpAddressOverride
	{
		#region Columns

		[Column(Name="id", DbType="INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int Id { get; set; }

		[Column(Name="status_type_id", DbType="TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

		[Column(Name="client_id", DbType="INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? ClientId { get; set; }

		[Column(Name="division_id", DbType="INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? DivisionId { get; set; }

		[Column(Name="ip_address", DbType="VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string IpAddress { get; set; }

		/// <summary>
		/// The private setter means only LINQ to SQL, when it materialises a row, sets IsAnycast;
		/// other code can only read it.
		/// </summary>
		[Column(Name="is_anycast", DbType="BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public bool IsAnycast { get; private set; }

		[Column(Name="city_id", DbType="INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? CityId { get; set; }

		[Column(Name="state_id", DbType="INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? StateId { get; set; }

		[Column(Name="country_id", DbType="SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public short? CountryId { get; set; }

		/// <summary>
		/// Unlike the audit dates of the other mapped tables, ChangeDate and CreateDate here have
		/// no database generation and are non-nullable, so an object built in code reads
		/// DateTime.MinValue until they are set.
		/// </summary>
		[Column(Name="change_date", DbType="DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime ChangeDate { get; set; }

		[Column(Name="change_contact_id", DbType="INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? ChangeContactId { get; set; }

		[Column(Name="create_date", DbType="DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime CreateDate { get; set; }

		[Column(Name="create_contact_id", DbType="INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? CreateContactId { get; set; }

		#endregion
	}
}
