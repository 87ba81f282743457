using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// User agent detail category
	/// </summary>
	[Table(Name = "glimpse_user_agent_detail_category")]
	public class GlimpseUserAgentDetailCategory
	{
		#region ____________________________________________________________ Main fields

		/// <summary>
		/// Id
		/// </summary>
		[Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte Id { get; set; }

		/// <summary>
		/// Name
		/// </summary>
		[Column(Name = "name", DbType = "VARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public string Name { get; set; }

		/// <summary>
		/// String key id
		/// </summary>
		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }

		#endregion ____________________________________________________________ Main fields

		#region ____________________________________________________________ Tracking fields

		/// <summary>
		/// Change date
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Change contact id
		/// </summary>
		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// Create date
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Create contact id
		/// </summary>
		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public int? CreateContactId { get; set; }

		#endregion ____________________________________________________________ Tracking fields
	}
}
