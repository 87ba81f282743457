/*
 * Maps a product_sub_domain row for LINQ to SQL: a sub-domain string tied to a product by
 * ProductId, plus status and audit columns. No association property is declared, so the product
 * row can be reached only through the raw id. Id is a BIGINT identity that is read back after
 * insert.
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
	[global::System.Data.Linq.Mapping.TableAttribute(Name="product_sub_domain")]
	public class ProductSubDomain : IChangeAndCreateDate, ICreateDate
	{
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="BIGINT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public long Id
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="product_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int ProductId
		{
			get;
			set;
		}
		
		/// <summary>
		/// Allows at most 64 characters; CanBeNull=false means the database rejects null, not this
		/// property.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="sub_domain", DbType="NVARCHAR(64)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string SubDomain
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte StatusTypeId
		{
			get;
			set;
		}

        /// <summary>
        /// ChangeDate is never concurrency-checked here, and because the database does not generate
        /// it, it must be set to a value SQL Server DATETIME accepts before insert.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? ChangeContactId
		{
			get;
			set;
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? CreateContactId
		{
			get;
			set;
		}
	}

}
