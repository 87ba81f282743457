namespace MivoRia.Hawk.Common.DataObjects
{
	using System;
	using System.Data.Linq.Mapping;

	using MivoRia.Common.Core.IO;

	/// <summary>
	/// Represents service-related incidents reported via isdown.app
	/// </summary>
	[Table(Name = "service_isdown_incident")]
	public class ServiceIsDownIncident : BaseVersionedDataAutoMember
	{
		/// <summary>
		/// primary key
		/// </summary>
		[AutoMember]
		[Column(Name = "id", CanBeNull = false, DbType = "INT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
		public int Id { get; set; }

		/// <summary>
		/// isdown.app incident id
		/// </summary>
		[AutoMember]
		[Column(Name = "incident_id", CanBeNull = false, DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int IncidentId { get; set; }

		/// <summary>
		/// Gets or sets the ID of the incident type.
		/// </summary>
		[AutoMember]
		[Column(Name = "incident_type_id", CanBeNull = false, DbType = "TINYINT", UpdateCheck = UpdateCheck.Never)]
		public byte IncidentTypeId { get; set; }

		/// <summary>
		/// service that isdown.app tracks
		/// </summary>
		[AutoMember]
		[Column(Name = "service_name", CanBeNull = false, DbType = "NVARCHAR(2048)", UpdateCheck = UpdateCheck.Never)]
		public string ServiceName { get; set; }

		/// <summary>
		/// components of the service that are affected, if any
		/// </summary>
		[AutoMember]
		[Column(Name = "components_affected", CanBeNull = true, DbType = "NVARCHAR(8000)", UpdateCheck = UpdateCheck.Never)]
		public string ComponentsAffected { get; set; }

		/// <summary>
		/// isdown.app page for the service
		/// </summary>
		[AutoMember]
		[Column(Name = "isdown_url", CanBeNull = true, DbType = "NVARCHAR(2048)", UpdateCheck = UpdateCheck.Never)]
		public string IsDownUrl { get; set; }

		/// <summary>
		/// service's own status reporting page (may be absent)
		/// </summary>
		[AutoMember]
		[Column(Name = "service_status_url", CanBeNull = true, DbType = "NVARCHAR(2048)", UpdateCheck = UpdateCheck.Never)]
		public string ServiceStatusUrl { get; set; }

		/// <summary>
		/// web address for the actual incident (may be absent)
		/// </summary>
		[AutoMember]
		[Column(Name = "url", CanBeNull = true, DbType = "NVARCHAR(2048)", UpdateCheck = UpdateCheck.Never)]
		public string Url { get; set; }

		/// <summary>
		/// short one-line description of the incident
		/// </summary>
		[AutoMember]
		[Column(Name = "title", CanBeNull = false, DbType = "NVARCHAR(2048)", UpdateCheck = UpdateCheck.Never)]
		public string Title { get; set; }

		/// <summary>
		/// full description provided on isdown.app's incident link.
		/// </summary>
		[AutoMember]
		[Column(Name = "description", CanBeNull = true, DbType = "NVARCHAR(8000)", UpdateCheck = UpdateCheck.Never)]
		public string Description { get; set; }

		/// <summary>
		/// Has the incident been resolved?
		/// </summary>
		[AutoMember]
		[Column(Name = "resolved", CanBeNull = true, DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
		public bool IsResolved { get; set; }

		/// <summary>
		/// Has someone submitted the incident (so not verified as one by isdown.app)
		/// </summary>
		[AutoMember]
		[Column(Name = "user_generated", CanBeNull = true, DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
		public bool IsUserGenerated { get; set; }

		/// <summary>
		/// isdown.app incident timestamp of reporting
		/// </summary>
		[AutoMember]
		[Column(Name = "created_at", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreatedAt { get; set; }

		/// <summary>
		/// isdown.app incident timestamp of resolution
		/// </summary>
		[AutoMember]
		[Column(Name = "resolved_at", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public DateTime? ResolvedAt { get; set; }

		/// <summary>
		/// isdown.app incident timestamp of latest update
		/// </summary>
		[AutoMember]
		[Column(Name = "updated_at", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime UpdatedAt { get; set; }

		/// <summary>
		/// isdown.app's incident status
		/// </summary>
		[AutoMember]
		[Column(Name = "incident_status_id")]
		public byte IncidentStatusId { get; set; }

		/// <summary>
		/// Gets or sets the ID of the status type.
		/// </summary>
		[AutoMember]
		[Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// Gets or sets the ChangeDate.
		/// </summary>
		[AutoMember]
		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Gets or sets the CreateDate.
		/// </summary>
		[AutoMember]
		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime CreateDate { get; set; }
	}
}
