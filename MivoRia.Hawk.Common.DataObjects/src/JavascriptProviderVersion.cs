/*
 * LINQ to SQL entity for javascript_provider_version, holding a status, a release name and a
 * three-part numeric version. The database generates Id. Nothing here is database-generated apart
 * from Id.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "javascript_provider_version")]
	public class JavascriptProviderVersion
	{
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }
		
		[Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }
		
		[Column(Name = "release_name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string ReleaseName { get; set; }
		
		/// <summary>
		/// Each version part is a TINYINT, so each is limited to 0 through 255.
		/// </summary>
		[Column(Name = "major", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte Major { get; set; }
		
		[Column(Name = "minor", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte Minor { get; set; }
		
		[Column(Name = "revision", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte Revision { get; set; }
		
		/// <summary>
		/// Not database-generated here, so the caller must set CreateDate before insert.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }
	}
}
