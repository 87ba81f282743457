/*
 * Maps rows of the alert_group_item_filter table for LINQ to SQL, each row tying one filter to an
 * alert group item through the plain AlertGroupItemId column. No associations are declared, so
 * related rows have to be queried by that id. Id is assigned by the database and read back after
 * insert, and ChangeLogId exposes it as a long.
 */
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using MivoRia.Common.Core;
using MivoRia.Common.Interfaces;
using Mindbox.Data.Linq;
namespace MivoRia.Hawk.Common.DataObjects
{
	
		[global::System.Data.Linq.Mapping.TableAttribute(Name="alert_group_item_filter")]
		public class AlertGroupItemFilter : IDataObject
		{
			/// <summary>
			/// Reads 0 until SubmitChanges has synced the generated Id.
			/// </summary>
			public long ChangeLogId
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

			/// <summary>
			/// Holds the owning item's key as a value only; no EntityRef ties it to an
			/// AlertGroupItem object here.
			/// </summary>
			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="alert_group_item_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
			public int AlertGroupItemId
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

			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="filter_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
			public byte FilterTypeId
			{
				get;
				set;
			}

			/// <summary>
			/// Non-null column capped at 1024 characters, so the whole string must fit that length.
			/// </summary>
			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="filter_values_denormalized", DbType="NVARCHAR(1024)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
			public string FilterValuesDenormalized
			{
				get;
				set;
			}

			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="filter_associated_object_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
			public int? FilterAssociatedObjectId
			{
				get;
				set;
			}

			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="filter_associated_key", DbType="NVARCHAR(32)", UpdateCheck=UpdateCheck.WhenChanged)]
			public string FilterAssociatedKey
			{
				get;
				set;
			}

			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="regex_flags", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
			public int? RegexFlags
			{
				get;
				set;
			}

			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="filter_flags", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
			public int? FilterFlags
			{
				get;
				set;
			}

			/// <summary>
			/// Neither date in this class is generated by the database, so both must be set in code
			/// before insert. An unset DateTime holds DateTime.MinValue, which is below DATETIME's
			/// range.
			/// </summary>
			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
			public DateTime ChangeDate
			{
				get;
				set;
			}

			/// <summary>
			/// Unlike the dates, the contact ids use UpdateCheck.WhenChanged, so a changed contact
			/// id joins the concurrency check on update.
			/// </summary>
			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
			public int? ChangeContactId
			{
				get;
				set;
			}

			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
			public DateTime CreateDate
			{
				get;
				set;
			}

			[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
			public int? CreateContactId
			{
				get;
				set;
			}

		}
}
