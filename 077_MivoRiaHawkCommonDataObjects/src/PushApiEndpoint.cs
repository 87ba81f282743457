/*
 * Maps a push_api_endpoint row for LINQ to SQL: an endpoint URL with type, format, protocol and
 * HTTP-method ids, a template id, bit flags, alerting settings and optional authentication fields.
 * It declares no associations, so related rows are reached only through their raw ids. Only Id is
 * generated by the database; ChangeDate and CreateDate are plain columns the caller fills before
 * insert. ChangeLogId reports Id widened to long.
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
	[global::System.Data.Linq.Mapping.TableAttribute(Name="push_api_endpoint")]
	public class PushApiEndpoint : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		
		/// <summary>
		/// With no entity references to set up, the constructor has nothing to initialize.
		/// </summary>
		public PushApiEndpoint()
		{
		}

        public long ChangeLogId
        {
            get { return Id; }
        }
		
		/// <summary>
		/// Identity key, copied back after insert through AutoSync.OnInsert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="division_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int DivisionId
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="endpoint_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? EndpointTypeId
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="format_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? FormatTypeId
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="template_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? TemplateId
		{
			get;
			set;
		}

		/// <summary>
		/// A nullable INT flag set; this class does not interpret the bits.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="push_api_endpoint_bit_flags", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int? PushApiEndpointBitFlags
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="VARCHAR(64)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// NVARCHAR(1024) allows up to 1024 Unicode characters, and the class neither parses nor
		/// validates the URL.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="url", DbType="NVARCHAR(1024)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string Url
		{
			get;
			set;
		}
		
		/// <summary>
		/// A NOT NULL byte in the range 0–255; the nullable alert group id below may be null while
		/// this count is still stored.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="api_post_url_alerts_num_of_attempts_before_alert", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte ApiPostUrlAlertsNumOfAttemptsBeforeAlert
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="api_post_url_alerts_alert_group_id", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int? ApiPostUrlAlertsAlertGroupId
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="authentication_method_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? AuthenticationMethodTypeId
		{
			get;
			set;
		} 
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="authentication_username", DbType="NVARCHAR(128)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string AuthenticationUsername
		{
			get;
			set;
		}
		
		/// <summary>
		/// Up to 64 raw bytes each for the password and its key column, stored without conversion.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="authentication_password", DbType="VARBINARY(64)", UpdateCheck=UpdateCheck.WhenChanged)]
		public byte[] AuthenticationPassword
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="authentication_password_key", DbType="VARBINARY(64)", UpdateCheck=UpdateCheck.WhenChanged)]
		public byte[] AuthenticationPasswordKey
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="protocol_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public byte ProtocolTypeId
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ChangeDate
		{
			get;
			set;
		}
		
		/// <summary>
		/// Both contact ids here use WhenChanged, so a changed value joins the optimistic
		/// concurrency check on update.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? ChangeContactId
		{
			get;
			set;
		}
		
		/// <summary>
		/// Unlike every other CreateDate in these classes, this one is not IsDbGenerated, so the
		/// value set in code is inserted; left at DateTime.MinValue, it falls below the SQL Server
		/// DATETIME range and the submit fails.
		/// </summary>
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="http_method_type_id", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? HttpMethodTypeId
		{
			get;
			set;
		}
	}
}
