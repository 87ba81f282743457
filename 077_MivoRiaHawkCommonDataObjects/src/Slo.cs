namespace MivoRia.Hawk.Common.DataObjects
{
	using System;
	using System.Data.Linq.Mapping;

	/// <summary>
	/// Represents an Slo record
	/// </summary>
	[Table(Name = "slo")]
	public class Slo
	{
		/// <summary>
		/// Gets or sets the Id.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the DivisionId.
		/// </summary>
		[Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int DivisionId { get; set; }

		/// <summary>
		/// Gets or sets the Name.
		/// </summary>
		[Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the Description.
		/// </summary>
		[Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.Never)]
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the StatusTypeId.
		/// </summary>
		[Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// Gets or sets the AlertGroupId.
		/// </summary>
		[Column(Name = "alert_group_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int AlertGroupId { get; set; }

		/// <summary>
		/// Gets or sets the GoalOperatorTypeId.
		/// </summary>
		[Column(Name = "goal_operator_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public byte GoalOperatorTypeId { get; set; }

		/// <summary>
		/// Gets or sets the Goal.
		/// </summary>
		[Column(Name = "goal", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
		public float? Goal { get; set; }

		/// <summary>
		/// Gets or sets the ActiveStartTime.
		/// </summary>
		[Column(Name = "active_start_time", DbType = "datetime", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
		public DateTime? ActiveStartTime { get; set; }

		/// <summary>
		/// Gets or sets the ActiveEndTime.
		/// </summary>
		[Column(Name = "active_end_time", DbType = "datetime", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
		public DateTime? ActiveEndTime { get; set; }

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
