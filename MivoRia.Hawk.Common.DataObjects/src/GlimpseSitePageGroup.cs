using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// Page group
	/// </summary>
	[Table(Name = "glimpse_site_page_group")]
	public class GlimpseSitePageGroup : IDataObject, IChangeAndCreateDate
	{
		#region ____________________________________________________________ Main fields

		/// <summary>
		/// Id
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>
		/// For change log
		/// </summary>
		public long ChangeLogId
		{
			// Widens the int Id to the long key the change log expects; it stays 0 until the
			// database assigns the id on insert, then AutoSync fills it back.
			get
			{
				// Valid only after insert; PageGroupIndex and OrderNumber are TINYINT, so both
				// stay within 0 to 255 for a single site.
				return this.Id;
			}
		}

		/// <summary>
		/// Division id
		/// </summary>
		[Column(Name = "division_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public int DivisionId { get; set; }

		/// <summary>
		/// Site id - site.id
		/// </summary>
		[Column(Name = "site_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public int SiteId { get; set; }

		/// <summary>
		/// Status type id
		/// </summary>
		[Column(Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// Name
		/// </summary>
		[Column(Name = "name", DbType = "VARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public string Name { get; set; }

		/// <summary>
		/// Token
		/// </summary>
		[Column(Name = "token", DbType = "VARCHAR(60)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public string Token { get; set; }

		/// <summary>
		/// Page group index
		/// </summary>
		[Column(Name = "page_group_index", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte PageGroupIndex { get; set; }

		/// <summary>
		/// Path regex pattern
		/// </summary>
		[Column(Name = "path_regex_pattern", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public string PathRegexPattern { get; set; }

		/// <summary>
		/// Path regex flags
		/// </summary>
		[Column(Name = "path_regex_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public int? PathRegexFlags { get; set; }

		/// <summary>
		/// Order number
		/// </summary>
		[Column(Name = "order_number", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte OrderNumber { get; set; }

		#endregion ____________________________________________________________ Main fields

		#region ____________________________________________________________ Tracking fields

		/// <summary>
		/// Change date
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Change contact id
		/// </summary>
		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// Create date
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, AutoSync = AutoSync.OnInsert, CanBeNull = false, IsDbGenerated = true)]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Create contact id
		/// </summary>
		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
		public int? CreateContactId { get; set; }

		#endregion ____________________________________________________________ Tracking fields
	}
}
