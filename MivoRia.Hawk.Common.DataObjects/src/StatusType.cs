/*
 * Maps a status_type lookup row for LINQ to SQL: a byte key set by the caller, a required name, an
 * optional description and string-key ids, and a create date filled by the database.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	//Table: status_type
	[global::System.Data.Linq.Mapping.Table(Name="status_type")]
	public class StatusType : IDataObject
	{
		/// <summary>
		/// Widens the byte key to long, so a status with Id 3 reports ChangeLogId 3.
		/// </summary>
		public long ChangeLogId { get { return this.Id; } }
		/// <summary>
		/// With WhenChanged, LINQ to SQL compares the original value in its update check only if
		/// this member was modified.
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
		/// Read back into the object after insert because of AutoSync.OnInsert.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="create_date", DbType="DATETIME", AutoSync=global::System.Data.Linq.Mapping.AutoSync.OnInsert, IsDbGenerated=true, CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public System.DateTime CreateDate { get; set; }
	}
}
