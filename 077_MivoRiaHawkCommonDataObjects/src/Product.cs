/*
 * Maps one row of the product table to an object for LINQ to SQL. Each column is an auto-property
 * whose ColumnAttribute sets its name, SQL type, nullability and concurrency role. Four
 * foreign-key columns (division, alert group, test schedule, maintenance schedule) are each paired
 * with an association property backed by a private EntityRef field, which LINQ to SQL fills lazily
 * once the object comes from a DataContext. On update, most columns join the optimistic check only
 * when changed, while IsDefaultForObject, ChangeContactId, CreateDate and CreateContactId are
 * never checked. Id and CreateDate come from the database and are read back after insert.
 */
#region

using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="product")]
	public class Product : IDataObject, ICanHaveAlertGroup, IChangeAndCreateDate, ICreateDate
	{
		
		/// <summary>
		/// Storage target of the Division association: LINQ to SQL puts its deferred loader into
		/// this field directly rather than going through the property.
		/// </summary>
		private EntityRef<Division> _divisionRef;
		
		private EntityRef<AlertGroup> _alertGroupRef;
		
		/// <summary>
		/// Both schedule references hold Schedule rows, and the associations tell them apart only
		/// by ThisKey: MaintenanceScheduleId here and TestScheduleId for the next field.
		/// </summary>
		private EntityRef<Schedule> _maintenanceScheduleRef;
		
		private EntityRef<Schedule> _testScheduleRef;

        /// <summary>
        /// Widens the int key to long, so Id 42 yields 42L; it stays 0 until the row is inserted
        /// and the generated key is copied back.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }
		
		/// <summary>
		/// Every reference starts empty, so the association getters return null until an entity is
		/// assigned or the object is loaded through a DataContext.
		/// </summary>
		public Product()
		{
			this._divisionRef = default(EntityRef<Division>);
			this._alertGroupRef = default(EntityRef<AlertGroup>);
			this._maintenanceScheduleRef = default(EntityRef<Schedule>);
			this._testScheduleRef = default(EntityRef<Schedule>);
		}
		
		/// <summary>
		/// Left out of the INSERT because it is database-generated; AutoSync.OnInsert copies the
		/// new value back after SubmitChanges.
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
		
		/// <summary>
		/// With no OtherKey, DivisionId is matched to Division's primary key; the setter stores
		/// only the entity and leaves DivisionId as it is.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_divisionRef", ThisKey="DivisionId")]
		public Division Division
		{
			get
			{
				return this._divisionRef.Entity;
			}
			set
			{
				this._divisionRef.Entity = value;
			}
		}

		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="NVARCHAR(128)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Never part of the optimistic concurrency WHERE clause, so a concurrent change to this
		/// flag alone raises no conflict; DefaultValue is metadata only and does not initialize the
		/// property.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="is_default_for_object", DbType="BIT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DefaultValue(false)]
		public bool IsDefaultForObject
		{
			get;
			set;
		}

		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		[DefaultValue((byte)0)]
		public byte StatusTypeId
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="real_user_enabled", DbType="BIT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public bool RealUserEnabled
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="real_user_sample_rate", DbType="SMALLINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public short? RealUserSampleRate
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="real_user_waterfall_sample_rate", DbType="SMALLINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public short? RealUserWaterfallSampleRate
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="real_user_track_jserrors", DbType="BIT", UpdateCheck=UpdateCheck.WhenChanged)]
		public bool? RealUserTrackJSErrors
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="real_user_jserrors_per_post", DbType="SMALLINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public short? RealUserJSErrorsPerPost
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="cookie_domain", DbType="NVARCHAR(128)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string CookieDomain
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="authentication_method_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte AuthenticationMethodTypeId
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="authentication_username", DbType="NVARCHAR(128)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string AuthenticationUserName
		{
			get;
			set;
		}

		/// <summary>
		/// Holds at most 64 raw bytes, like the key column below, and the class stores both without
		/// any conversion.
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
		
		/// <summary>
		/// BIGINT maps to long, giving 64 independent bits; this class assigns no meaning to any
		/// bit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="run_minute_bit_flags", DbType="BIGINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public long RunMinuteBitFlags
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="test_schedule_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? TestScheduleId
		{
			get;
			set;
		}
		
		/// <summary>
		/// A null TestScheduleId leaves this reference null.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_testScheduleRef", ThisKey="TestScheduleId")]
		public Schedule TestSchedule
		{
			get
			{
				return this._testScheduleRef.Entity;
			}
			set
			{
				this._testScheduleRef.Entity = value;
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="maintenance_schedule_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? MaintenanceScheduleId
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_maintenanceScheduleRef", ThisKey="MaintenanceScheduleId")]
		public Schedule MaintenanceSchedule
		{
			get
			{
				return this._maintenanceScheduleRef.Entity;
			}
			set
			{
				this._maintenanceScheduleRef.Entity = value;
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="alert_group_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? AlertGroupId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_alertGroupRef", ThisKey="AlertGroupId")]
		public AlertGroup AlertGroup
		{
			get
			{
				return this._alertGroupRef.Entity;
			}
			set
			{
				this._alertGroupRef.Entity = value;
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="round_robin_amount", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? RoundRobinAmount
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="round_robin_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? RoundRobinTypeId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="cross_level_test_bit_flags", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? CrossLevelTestBitFlags
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_network_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public byte SyntheticNetworkTypeId
		{
			get;
			set;
		}
		
		/// <summary>
		/// NUMERIC(5,2) holds at most 999.99 with two decimals, so the double is rounded on write;
		/// 33.333 is stored and read back as 33.33, and a value of 1000 or more overflows the
		/// column.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="allocated_pts_pct", DbType="NUMERIC(5,2)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public double DailyAllocatedPointsPct
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="settings_bit_flags", DbType="BIGINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public long SettingsBitFlags
		{
			get;
			set;
		}

		/// <summary>
		/// Not generated by the database, so the caller must set it before insert; the default
		/// DateTime.MinValue lies below the earliest value SQL Server DATETIME accepts, and the
		/// submit fails.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public System.DateTime ChangeDate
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
		/// Filled by the database on insert and copied back; any value set in code beforehand is
		/// not sent.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime CreateDate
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="data_webhook_push_api_endpoint_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? DataWebhookPushApiEndpointId
		{
			get;
			set;
		}
	}

}
