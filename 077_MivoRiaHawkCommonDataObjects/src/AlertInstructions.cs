/*
 * Maps rows of the alert_instructions table for LINQ to SQL: a named block of instruction text
 * tied to an object through ObjectTypeId and ObjectId, with a status and audit columns. Id and
 * CreateDate are produced by the database and synced back on insert.
 */
using System;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using MivoRia.Common.Core;
using MivoRia.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Mindbox.Data.Linq;
namespace MivoRia.Hawk.Common.DataObjects
{
	
		[global::System.Data.Linq.Mapping.TableAttribute(Name="alert_instructions")]
		public class AlertInstructions : IDataObject, IChangeAndCreateDate, ICreateDate
		{
			/// <summary>
			/// Explicit implementation that widens Id to long; ChangeLogId is reachable only
			/// through an IDataObject reference, not through an AlertInstructions variable.
			/// </summary>
			long IDataObject.ChangeLogId
			{
				get
				{
					return Id;
				}
			}

			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
			public int Id
			{
				get;
				set;
			}

			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_type_id", CanBeNull=false, DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
			public byte ObjectTypeId
			{
				get;
				set;
			}

			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_id", CanBeNull=false, DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
			public long? ObjectId
			{
				get;
				set;
			}

			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", CanBeNull=false, DbType="NVARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
			public string Name
			{
				get;
				set;
			}

			/// <summary>
			/// Text of up to 2048 characters, the same width as AlertGroupItem's
			/// AlertInstructionsCustom column.
			/// </summary>
			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="instructions", CanBeNull=false, DbType="NVARCHAR(2048)", UpdateCheck=UpdateCheck.WhenChanged)]
			public string Instructions
			{
				get;
				set;
			}

			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", CanBeNull=false, DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
			public byte StatusTypeId
			{
				get;
				set;
			}

			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", CanBeNull=false, DbType="DATETIME", UpdateCheck=UpdateCheck.Never)]
			public DateTime ChangeDate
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
			/// Generated by the database, so an assigned value is not inserted; the new value is
			/// read back after SubmitChanges.
			/// </summary>
			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", CanBeNull=false, DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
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
