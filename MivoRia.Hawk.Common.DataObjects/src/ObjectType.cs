/*
 * Maps the object_type lookup table to ObjectType. Rows use a caller-assigned one-byte key, which
 * is also exposed as a long through the IDataObject member ChangeLogId.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
	#region Using Directives

	using System;
	using System.Data.Linq.Mapping;

	using MivoRia.Hawk.Common.Interfaces.DataObjects;

	#endregion

	#region ObjectType

	[Table(Name = "object_type")]
	public class ObjectType : IDataObject
	{
		#region Auto-generated Properties

		/// <summary>
		/// A TINYINT key without IsDbGenerated. The inserter sets ids from 0 to 255, and nothing is
		/// written back.
		/// </summary>
		[Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte Id { get; set; }

		[Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }

		[Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		[Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId { get; set; }

		/// <summary>
		/// Set by the database on insert, copied back, and left out of update concurrency checks.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		#endregion

		#region Implementation of IDataObject

		/// <summary>
		/// Widens the byte Id to long, so Id 5 yields 5.
		/// </summary>
		public long ChangeLogId
		{
			get
			{
				return this.Id;
			}
		}

		#endregion
	}

	#endregion
}
