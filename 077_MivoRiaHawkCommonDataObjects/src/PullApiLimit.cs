/*
 * Maps a pull_api_limit row for LINQ to SQL: a named limit with per-minute, per-hour and per-day
 * counts, plus audit columns.
 */
#region

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="pull_api_limit")]
	public class PullApiLimit
	{
		
		/// <summary>
		/// Not marked IsDbGenerated, so the caller supplies the key and it is sent in the INSERT.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int Id
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="VARCHAR(32)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name
		{
			get;
			set;
		}
		
		/// <summary>
		/// The three counts are stored as independent NOT NULL ints, and no relation between them
		/// is enforced in this class.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="per_hour", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int PerHour
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="per_day", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int PerDay
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="per_minute", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int PerMinute
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? ChangeContactId
		{
			get;
			set;
		}
		
		/// <summary>
		/// Generated by the database and read back after insert; this table has no change-date
		/// column.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? CreateContactId
		{
			get;
			set;
		}
	}

}
