namespace MivoRia.Hawk.Common.DataObjects
{
	using System;
	using System.Data.Linq.Mapping;

	/// <summary>
	/// A Schedule type of annual, auto, manual etc.
	/// </summary>
	[Table(Name = "schedule_type")]
	public class ScheduleType
	{
		/// <summary>
		/// Gets or sets the Id.
		/// </summary>
		[Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
		public byte Id { get; set; }

		/// <summary>
		/// Gets or sets the Name.
		/// </summary>
		[Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the NameStringKeyId.
		/// </summary>
		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? NameStringKeyId { get; set; }

		/// <summary>
		/// Gets or sets the Description.
		/// </summary>
		[Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.Never)]
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the DescriptionStringKeyId.
		/// </summary>
		[Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? DescriptionStringKeyId { get; set; }

		/// <summary>
		/// Gets or sets the CreateDate.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime CreateDate { get; set; }
	}
}
