/*
 * Maps one row of the schedule_type table for LINQ to SQL: a byte key, a required name, an
 * optional description, optional string-key ids, and a create date that the database fills in.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
	//Table: schedule_type
	[global::System.Data.Linq.Mapping.Table(Name="schedule_type")]
	public class ScheduleType
	{
 		/// <summary>
 		/// The key is not marked as database-generated, so a new row is inserted with whatever Id
 		/// the caller sets, or 0 if none is set.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Column(Name="id", DbType="TINYINT", IsPrimaryKey=true, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged)]
		public byte Id { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="name", DbType="VARCHAR(64)", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged)]
		public string Name { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="name_string_key_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged)]
		public global::System.Nullable<int> NameStringKeyId { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="description", DbType="VARCHAR(255)", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged)]
		public string Description { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="description_string_key_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged)]
		public global::System.Nullable<int> DescriptionStringKeyId { get; set; }
 		/// <summary>
 		/// The database fills this on insert and AutoSync reads it back into the object; Never
 		/// keeps it out of concurrency checks.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Column(Name="create_date", DbType="DATETIME", AutoSync=global::System.Data.Linq.Mapping.AutoSync.OnInsert, IsDbGenerated=true, CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public System.DateTime CreateDate { get; set; }
	}
}
