/*
 * LINQ to SQL entity for test_bulk_urls, storing one uploaded file's bytes against a test id.
 * Through its interfaces it exposes change and create dates along with the contact ids. The server
 * generates Id, StreamId and CreateDate.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "test_bulk_urls")]
	public class TestBulkUrls : IChangeAndCreateDate, ICreateDate
	{
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, AutoSync = AutoSync.OnInsert, IsDbGenerated = true)]
		public int Id { get; set; }
		
		/// <summary>
		/// Never part of the concurrency check, so updates do not conflict on it.
		/// </summary>
		[Column(Name = "test_id", DbType = "BIGINT", IsDbGenerated = false, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public long TestId { get; set; }
		
		[Column(Name = "file_name", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string FileName { get; set; }
		
		/// <summary>
		/// Database-generated, so LINQ to SQL leaves it out of the insert and the server supplies
		/// the Guid.
		/// </summary>
		[Column(Name = "stream_id", DbType = "UNIQUEIDENTIFIER", IsDbGenerated = true, CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Guid StreamId { get; set; }
		
		/// <summary>
		/// Raw bytes with no declared structure; null is allowed, and a large body is loaded along
		/// with the row.
		/// </summary>
		[Column(Name = "urls", DbType = "VARBINARY(MAX)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte[] Urls { get; set; }
		
		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }
		
		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }
		
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }
		
		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }
	}
}
