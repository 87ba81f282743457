/*
 * Maps a geography_ip_address_override row that ties an IP address string, scoped by an optional
 * client and division, to an optional city, state and country plus an anycast flag. No member is
 * marked IsPrimaryKey, so LINQ to SQL treats the type as read-only: it can be queried but not
 * inserted, updated or deleted through a DataContext. The class implements no interface.
 */
using System;
using System.Data.Linq.Mapping;

using Mindbox.Data.Linq;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "geography_ip_address_override")]
	public class GeographyIpAddressOverride
	{
		#region public members
		/// <summary>
		/// Id is neither a key nor database-generated here, so it is only a plain value read from
		/// the row.
		/// </summary>
		[Column(Name = "id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public int Id { get; set; }

		[Column(Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte StatusTypeId { get; set; }

		[Column(Name = "client_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public int? ClientId { get; set; }

		[Column(Name = "division_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public int? DivisionId { get; set; }

		/// <summary>
		/// The address is held as VARCHAR(64) text rather than a number, so matching on it compares
		/// strings.
		/// </summary>
		[Column(Name = "ip_address", DbType = "VARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public string IpAddress { get; set; }

		/// <summary>
		/// The private setter lets only LINQ to SQL materialization assign this, so code outside
		/// the class can read the flag but not change it.
		/// </summary>
		[Column(Name = "is_anycast", DbType = "BIT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public bool IsAnycast { get; private set; }

		[Column(Name = "city_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public int? CityId { get; set; }

		#region Foreign Keys

		[Column(Name = "state_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public int? StateId { get; set; }

		/// <summary>
		/// CountryId is a nullable short to match SMALLINT, while StateId and CityId are INT.
		/// </summary>
		[Column(Name = "country_id", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public short? CountryId { get; set; }

		#endregion // Foreign Keys

		[Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public int? ChangeContactId { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public int? CreateContactId { get; set; }
		#endregion // public members
	} // class
} // namespace
