namespace MivoRia.Hawk.Common.DataObjects
{
	using System;
	using System.Data.Linq.Mapping;

	using MivoRia.Hawk.Common.Interfaces.DataObjects;

	/// <summary>
	/// Represents Spotlight (For Category) Record
	/// </summary>
	[Table(Name = "spotlight")]
	public class Spotlight : IChangeAndCreateDate
	{
		/// <summary>
		/// Gets or sets the Id.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the SpotlightTypeId.
		/// </summary>
		[Column(Name = "spotlight_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public byte SpotlightTypeId { get; set; }

		/// <summary>
		/// Gets or sets the ObjectTypeId.
		/// </summary>
		[Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public byte ObjectTypeId { get; set; }

		/// <summary>
		/// Gets or sets the ObjectId.
		/// </summary>
		[Column(Name = "object_id", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public long? ObjectId { get; set; }

		/// <summary>
		/// Gets or sets the MetricTypeId.
		/// </summary>
		[Column(Name = "metric_type_id", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public short? MetricTypeId { get; set; }

		/// <summary>
		/// Gets or sets the JsonParameters.
		/// </summary>
		[Column(Name = "json_parameters", DbType = "NVARCHAR(4000)", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public string JsonParameters { get; set; }

		/// <summary>
		/// Gets or sets the StatusTypeId.
		/// </summary>
		[Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// Gets or sets the ChangeDate.
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Gets or sets the ChangeContactId.
		/// </summary>
		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// Gets or sets the CreateDate.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Gets or sets the CreateContactId.
		/// </summary>
		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }
	}
}
