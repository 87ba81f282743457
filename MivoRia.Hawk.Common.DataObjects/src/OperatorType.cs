/*
 * Maps the operator_type lookup table. Each row pairs a caller-assigned one-byte id with a name,
 * an optional description, optional string key ids and a short operator text.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
	#region Using Directives

	using System;
	using System.Data.Linq.Mapping;

	#endregion

	#region OperatorType

	[Table(Name = "operator_type")]
	public class OperatorType
	{
		#region Auto-generated Properties

		/// <summary>
		/// Supplied by the inserter rather than the database, limited to 0 to 255.
		/// </summary>
		[Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte Id { get; set; }

		[Column(Name = "name", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }

		[Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		[Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId { get; set; }

		/// <summary>
		/// VARCHAR(3) and non-null, so every row needs an operator text of at most three
		/// characters.
		/// </summary>
		[Column(Name = "operator", DbType = "VARCHAR(3)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Operator { get; set; }

		/// <summary>
		/// Database-set on insert, copied back, and excluded from update checks.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		#endregion
	}

	#endregion
}
