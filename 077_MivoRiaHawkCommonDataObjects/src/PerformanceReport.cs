/*
 * Maps performance_report rows through LINQ to SQL and implements IDataObject and
 * IChangeAndCreateDate. The database generates the 64-bit key and the creation date, while the
 * caller supplies the change date and the contact ids.
 */
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name="performance_report")]
	public class PerformanceReport : IDataObject, IChangeAndCreateDate
	{
		/// <summary>
		/// Unmapped, so LINQ to SQL neither reads nor writes it. It simply mirrors Id and stays 0
		/// until an insert fills Id in.
		/// </summary>
		public long ChangeLogId { get { return this.Id; } }
		
		[Column(Name="id", AutoSync= AutoSync.OnInsert, DbType="BIGINT", IsDbGenerated=true, IsPrimaryKey=true)]
		public long Id { get; set; }
		
		[Column(Name="division_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int DivisionId { get; set; }
		
		/// <summary>
		/// A nullable string of up to 255 characters. Values longer than that are rejected by the
		/// column.
		/// </summary>
		[Column(Name="denormalized_test_ids", DbType="VARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string DenormalizedTestIds { get; set; }
		
		[Column(Name="type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte TypeId { get; set; }
		
		[Column(Name="last_email_date", DbType="DATETIME", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public DateTime? LastEmailDate { get; set; }
		
		[Column(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }
		
		/// <summary>
		/// UpdateCheck.Never keeps the contact ids out of the concurrency WHERE clause, unlike the
		/// WhenChanged columns above.
		/// </summary>
		[Column(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }
		
		/// <summary>
		/// Generated by the server on insert, so the caller's value is not used.
		/// </summary>
		[Column(Name="create_date", AutoSync=AutoSync.OnInsert, DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }
		
		[Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? CreateContactId { get; set; }
	}
}
