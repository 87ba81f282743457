/*
 * Maps incident records, with their service name, links, text, resolution flags and timestamps,
 * onto a LINQ to SQL table on top of the BaseVersionedDataAutoMember base class. Every property
 * carries AutoMember alongside its Column mapping. Unlike the entity classes in
 * InternetServiceDetails.cs, the key is assigned by the caller, and the incident's own created,
 * updated and resolved times are kept apart from the CreateDate and ChangeDate audit columns.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Common.Core.IO;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// Represents service_isdown_incident table
	/// </summary>
	[Table(Name = "service_isdown_incident")]
	public partial class ServiceIsDownIncident: BaseVersionedDataAutoMember
	{
		/// <summary>
		/// Not IsDbGenerated, so the Id set before insert is the key written. Two new objects with
		/// the same Id clash on the primary key.
		/// </summary>
		[AutoMember]
		[Column(Name = "id", CanBeNull = false, IsPrimaryKey = true, DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int Id { get; set; }

		[AutoMember]
		[Column(Name = "incident_id", CanBeNull = false, DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int IncidentId { get; set; }

		[AutoMember]
		[Column(Name = "incident_type_id", CanBeNull = false, DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]		
		public byte IncidentTypeId {get; set;}

		[AutoMember]
		[Column(Name = "service_name", CanBeNull = false, DbType = "NVARCHAR(2048)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string ServiceName { get; set; }

		[AutoMember]
		[Column(Name = "components_affected", CanBeNull = true, DbType = "NVARCHAR(8000)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string ComponentsAffected { get; set; }

		[AutoMember]
		[Column(Name = "isdown_url", CanBeNull = true, DbType = "NVARCHAR(2048)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string IsDownUrl { get; set; }

		[AutoMember]
		[Column(Name = "service_status_url", CanBeNull = true, DbType = "NVARCHAR(2048)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string ServiceStatusUrl { get; set; }

		[AutoMember]
		[Column(Name = "url", CanBeNull = true, DbType = "NVARCHAR(2048)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Url { get; set; }

		[AutoMember]
		[Column(Name = "title", CanBeNull = false, DbType = "NVARCHAR(2048)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Title { get; set; }

		[AutoMember]
		[Column(Name = "description", CanBeNull = true, DbType = "NVARCHAR(8000)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		[AutoMember]
		[Column(Name = "resolved", CanBeNull = true, DbType = "BIT", UpdateCheck = UpdateCheck.WhenChanged)]
		public bool IsResolved { get; set; }

		[AutoMember]
		[Column(Name = "user_generated", CanBeNull = true, DbType = "BIT", UpdateCheck = UpdateCheck.WhenChanged)]
		public bool IsUserGenerated { get; set; }

		[AutoMember]
		[Column(Name = "created_at", CanBeNull = false, DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime CreatedAt { get; set; }

		/// <summary>
		/// The only nullable timestamp here; null is stored as SQL NULL.
		/// </summary>
		[AutoMember]
		[Column(Name = "resolved_at", CanBeNull = true, DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime? ResolvedAt { get; set; }

		[AutoMember]
		[Column(Name = "updated_at", CanBeNull = false, DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime UpdatedAt { get; set; }

		/// <summary>
		/// No DbType or UpdateCheck is given, so the type is inferred from byte and the default
		/// UpdateCheck.Always applies. Its original value goes into every UPDATE's WHERE clause,
		/// not only when it changes.
		/// </summary>
		[AutoMember]
		[Column(Name = "incident_status_id")]
		public byte IncidentStatusId { get; set; }

		[AutoMember]
		[Column(Name = "status_type_id", CanBeNull = false, DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]		
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// Not generated by the database, so it must be set before insert. A default DateTime is
		/// below the DATETIME minimum of 1753-01-01.
		/// </summary>
		[AutoMember]
		[Column(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Filled by the database on insert and copied back by AutoSync.OnInsert.
		/// </summary>
		[AutoMember]
		[Column(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }
	}
}
