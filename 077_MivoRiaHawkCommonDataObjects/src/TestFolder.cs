using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;


using Mindbox.Data.Linq;
using Mindbox.Data.Linq.Mapping;


using System.ComponentModel;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.DataObjects.Schema;
using MivoRia.Hawk.Common.Enums;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// Maps to the Db Table "[dbo].[test_folder]"
	/// </summary> 
	[Table( Name = "test_folder" )]
	public class TestFolder : IDataObject, ICanHaveAlertGroup, IChangeAndCreateDate
	{
	#region properties
		/// <summary>
		/// Maps to column "id".
		/// </summary>
		[Column( Name = "id", DbType = "INT", IsPrimaryKey = true, AutoSync = AutoSync.OnInsert, IsDbGenerated = true )]
		public Int32 Id { get; set; }

		/// <summary>
		/// The ChangeLogId is the part of the version which fits into an Int64 (i.e. the Id)
		/// </summary>
		public Int64 ChangeLogId { get { return this.Id; } }

		/// <summary>
		/// Maps to column "division_id".
		/// </summary>
		[Column( Name = "division_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Int32 DivisionId { get; set; }

		/// <summary>
		/// Maps to column "product_id".
		/// </summary>
		[Column( Name = "product_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Int32 ProductId { get; set; }

		/// <summary>
		/// Maps to column "parent_id".
		/// </summary>
		[Column( Name = "parent_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public Int32? ParentId { get; set; }

		/// <summary>
		/// Maps to column "name".
		/// </summary>
		[Column( Name = "name", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public string Name { get; set; }

		/// <summary>
		/// Maps to column "authentication_method_type_id".
		/// </summary>
		[Column( Name = "authentication_method_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
		public Byte? AuthenticationMethodTypeId { get; set; }

		/// <summary>
		/// Maps to column "authentication_username".
		/// </summary>
		[Column( Name = "authentication_username", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged )]
		public string AuthenticationUserName { get; set; }

		/// <summary>
		/// Maps to column "authentication_password".
		/// </summary>
		[Column( Name = "authentication_password", DbType = "VARBINARY(64)", UpdateCheck = UpdateCheck.WhenChanged )]
		public Byte[] AuthenticationPassword { get; set; }

		/// <summary>
		/// Maps to column "authentication_password_key".
		/// </summary>
		[Column( Name = "authentication_password_key", DbType = "VARBINARY(64)", UpdateCheck = UpdateCheck.WhenChanged )]
		public Byte[] AuthenticationPasswordKey { get; set; }

		/// <summary>
		/// Maps to column "run_minute_bit_flags".
		/// </summary>
		[Column( Name = "run_minute_bit_flags", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged )]
		public Int64? RunMinuteBitFlags { get; set; }

		/// <summary>
		/// Maps to column "test_schedule_id".
		/// </summary>
		[Column( Name = "test_schedule_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public Int32? TestScheduleId { get; set; }

		/// <summary>
		/// Maps to column "maintenance_schedule_id".
		/// </summary>
		[Column( Name = "maintenance_schedule_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public Int32? MaintenanceScheduleId { get; set; }

		/// <summary>
		/// Maps to column "alert_group_id".
		/// </summary>
		[Column( Name = "alert_group_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public Int32? AlertGroupId { get; set; }

		/// <summary>
		/// Maps to column "utilize_advanced_setting_type_id".
		/// </summary>
		[Column( Name = "utilize_advanced_setting_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Byte UtilizeAdvancedSettingTypeId { get; set; }

		/// <summary>
		/// Maps to column "utilize_request_setting_type_id".
		/// </summary>
		[Column( Name = "utilize_request_setting_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Byte UtilizeRequestSettingTypeId { get; set; }

		/// <summary>
		/// Maps to column "utilize_schedule_setting_type_id".
		/// </summary>
		[Column( Name = "utilize_schedule_setting_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Byte UtilizeScheduleSettingTypeId { get; set; }

		/// <summary>
		/// Maps to column "utilize_alert_setting_type_id".
		/// </summary>
		[Column( Name = "utilize_alert_setting_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Byte UtilizeAlertSettingTypeId { get; set; }

		/// <summary>
		/// Maps to column "utilize_custom_test_data_setting_type_id".
		/// </summary>
		[Column( Name = "utilize_custom_test_data_setting_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Byte UtilizeCustomTestDataSettingTypeId { get; set; }

		/// <summary>
		/// Maps to column "round_robin_amount".
		/// </summary>
		[Column( Name = "round_robin_amount", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
		public Byte? RoundRobinAmount { get; set; }

		/// <summary>
		/// Maps to column "round_robin_type_id".
		/// </summary>
		[Column( Name = "round_robin_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
		public Byte? RoundRobinTypeId { get; set; }

		/// <summary>
		/// Maps to column "cross_level_test_bit_flags".
		/// </summary>
		[Column( Name = "cross_level_test_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public Int32? CrossLevelTestBitFlags { get; set; }

		/// <summary>
		/// Maps to column "synthetic_network_type_id".
		/// </summary>
		[Column( Name = "synthetic_network_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
		public Byte? SyntheticNetworkTypeId { get; set; }

		/// <summary>
		/// Maps to column "change_date".
		/// </summary>
		[Column( Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Maps to column "change_contact_id".
		/// </summary>
		[Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
		public Int32? ChangeContactId { get; set; }

		/// <summary>
		/// Maps to column "create_date".
		/// </summary>
		[Column( Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, AutoSync = AutoSync.OnInsert, IsDbGenerated = true, CanBeNull = false )]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Maps to column "create_contact_id".
		/// </summary>
		[Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
		public Int32? CreateContactId { get; set; }

		/// <summary>
		/// This backing field is named in the Storage of the Division association, so renaming it
		/// breaks the mapping.
		/// </summary>
		private EntityRef<Division> _divisionRef;
		/// <summary>
		/// Maps via an association on foreign key "FK_test_folder_division_division_id" from (source) "dbo.test_folder.division_id"
		/// to (target) "dbo.division.id"
		/// </summary>
		[Association( Storage = "_divisionRef", ThisKey = "DivisionId" )]
		public Division Division
		{
			// Returns whatever the EntityRef holds, so this is null on a new object until a
			// Division is assigned or loaded through the context.
			get { return _divisionRef.Entity; }
			// Only the referenced object is stored here. DivisionId is not written by this setter,
			// so keep the key and the object consistent when assigning either one.
			set { _divisionRef.Entity = value; }
		}

		/// <summary>
		/// This backing field is named in the Storage of the Product association, so renaming it
		/// breaks the mapping.
		/// </summary>
		private EntityRef<Product> _productRef;
		/// <summary>
		/// Maps via an association on foreign key "FK_test_folder_product1_product_id1" from (source) "dbo.test_folder.product_id"
		/// to (target) "dbo.product.id"
		/// </summary>
		[Association( Storage = "_productRef", ThisKey = "ProductId" )]
		public Product Product
		{
			get { return _productRef.Entity; }
			// Stores the Product object only. ProductId is left as it was, and the caller must
			// keep it matching.
			set { _productRef.Entity = value; }
		}
		
		/// <summary>
		/// This backing field is named in the Storage of the AlertGroup association, so renaming it
		/// breaks the mapping.
		/// </summary>
		private EntityRef<AlertGroup> _alertGroupRef;
		/// <summary>
		/// Maps via an association on foreign key "FK_test_folder_alert_group_alert_group_id" from (source) "dbo.test_folder.alert_group_id"
		/// to (target) "dbo.alert_group.id"
		/// </summary>
		[Association( Storage = "_alertGroupRef", ThisKey = "AlertGroupId" )]
		public AlertGroup AlertGroup
		{
			// Null whenever AlertGroupId is null, because the association is keyed on that
			// nullable column.
			get { return _alertGroupRef.Entity; }
			// Assigning null or another group does not clear or change AlertGroupId. That column
			// is mapped separately and is what gets saved.
			set { _alertGroupRef.Entity = value; }
		}

		/// <summary>
		/// Both schedule references point at the same Schedule table. They are told apart only by
		/// ThisKey, so swapping MaintenanceScheduleId and TestScheduleId would swap their meaning.
		/// </summary>
		private EntityRef<Schedule> _maintenanceScheduleRef;
		/// <summary>
		/// Maps via an association on foreign key "FK_test_folder_schedule_maintenance_schedule_id" from (source) "dbo.test_folder.maintenance_schedule_id"
		/// to (target) "dbo.schedule.id"
		/// </summary>
		[Association( Storage = "_maintenanceScheduleRef", ThisKey = "MaintenanceScheduleId" )]
		public Schedule MaintenanceSchedule
		{
			// Null when MaintenanceScheduleId is null, which is allowed because the key column is
			// nullable.
			get { return _maintenanceScheduleRef.Entity; }
			// Does not touch MaintenanceScheduleId. Set the id as well if the change must be
			// persisted through the key column.
			set { _maintenanceScheduleRef.Entity = value; }
		}

		/// <summary>
		/// The Storage name must match this field's name exactly, because the mapping finds the
		/// backing EntityRef by that string.
		/// </summary>
		private EntityRef<Schedule> _testScheduleRef;
		/// <summary>
		/// Maps via an association on foreign key "FK_test_folder_schedule_test_schedule_id" from (source) "dbo.test_folder.test_schedule_id"
		/// to (target) "dbo.schedule.id"
		/// </summary>
		[Association( Storage = "_testScheduleRef" , ThisKey = "TestScheduleId" )]
		public Schedule TestSchedule
		{
			// Null when TestScheduleId is null or the schedule has not been loaded.
			get { return _testScheduleRef.Entity; }
			// Stores the Schedule object only. TestScheduleId keeps its current value.
			set { _testScheduleRef.Entity = value; }
		}

		/// <summary>
		/// Maps to column "test_folder_type_id".
		/// </summary>
		[Column( Name = "test_folder_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
		[DefaultValue( (Byte)1 )]
		public Byte TestFolderTypeId { get; set; }
	#endregion

		/// <summary>
		/// Each reference starts as an empty EntityRef holding no entity. Navigation properties
		/// return null until the data context loads or attaches the related row, or a caller
		/// assigns one.
		/// </summary>
		public TestFolder()
		{
			// Division and Product rely on non-null key columns, so once loaded from the database
			// these two should resolve to a row. The other three rely on nullable keys and may
			// stay null.
			_divisionRef = default( EntityRef<Division> );
			_alertGroupRef = default( EntityRef<AlertGroup> );
			_productRef = default( EntityRef<Product> );
			_maintenanceScheduleRef = default( EntityRef<Schedule> );
			_testScheduleRef = default( EntityRef<Schedule> );
		}
	}
}
