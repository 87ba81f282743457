/*
 * Maps a pull_api_usage row for LINQ to SQL: a usage count for a client at a given date,
 * optionally linked to a consumer and a version. It is the many side of
 * PullApiConsumer.PullApiUsages.
 */
#region

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="pull_api_usage")]
	public class PullApiUsage : IDataObject
	{
		
		/// <summary>
		/// Widens the int key to long for IDataObject; this class has no audit columns.
		/// </summary>
		public long ChangeLogId
        {
            get { return Id; }
        }

		/// <summary>
		/// Generated by the database, so it is left out of the INSERT.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int Id
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="client_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int ClientId
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="usage", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int Usage
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="usage_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public DateTime UsageDate
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="is_day", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int IsDay
		{
			get;
			set;
		}
		
		/// <summary>
		/// The foreign key that the consumer's EntitySet matches on; null leaves this row outside
		/// every consumer's set.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="pull_api_consumer_id", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int? PullApiConsumerId
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="version", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? Version
		{
			get;
			set;
		}
	}

}
