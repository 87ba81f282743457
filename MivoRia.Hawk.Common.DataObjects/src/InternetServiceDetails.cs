/*
 * Maps six LINQ to SQL entity classes onto internet-service tables: per-service identity details,
 * overrides and weather configs keyed by an object type and id pair, custom services,
 * service-to-object associations, and stack-map mapped services. Each class implements IDataObject
 * by widening its int primary key to the long ChangeLogId. Five classes carry create and change
 * audit columns; the association class carries only create columns. Keys and most audit dates are
 * filled by the database and copied back by AutoSync.OnInsert, so they hold real values only after
 * SubmitChanges. Columns marked WhenChanged enter an UPDATE's WHERE clause only when edited, and
 * columns marked Never are not checked, so a change conflict can come only from an edited
 * WhenChanged column.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.Table(Name="internet_service_details")]
	public partial class InternetServiceDetails : IDataObject, IChangeAndCreateDate
	{
		/// <summary>
		/// Nullable, so a null here is written as SQL NULL. Being UpdateCheck.Never, edits to it
		/// never take part in the concurrency check.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="custom_internet_service_id", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> CustomInternetServiceId { get; set; }

		/// <summary>
		/// Database identity: any value set before insert is not sent, and AutoSync.OnInsert copies
		/// the generated key back. A new object therefore reads Id 0 until SubmitChanges, then,
		/// say, 57.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id { get; set; }

		#region IDataObject implementation
		/// <summary>
		/// Read-only and computed from Id on each read, so it follows the key: 0 before insert, 57
		/// once the database assigns 57. The int to long widening cannot overflow.
		/// </summary>
		public long ChangeLogId
		{
			get { return Id; }
		}
		#endregion

		[global::System.Data.Linq.Mapping.Column(Name="identity_type_id ", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public byte IdentityTypeId { get; set; }

		/// <summary>
		/// Required text of unbounded length. Because it is WhenChanged, editing it adds its
		/// original value to the UPDATE's WHERE clause, so a concurrent change to the same column
		/// makes SubmitChanges report a conflict.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="identity", DbType="VARCHAR(MAX)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Identity { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// SMALLINT maps to short, so only values from -32768 to 32767 fit.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="internet_service_id", DbType="SMALLINT", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
		public Nullable<short> InternetServiceId { get; set; }

		/// <summary>
		/// Generated by the database on insert and read back by AutoSync.OnInsert. A date assigned
		/// in code before insert is not written.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Nullable&lt;int&gt; needs no CanBeNull flag to accept NULL. Whatever the caller sets is
		/// written on insert, since nothing generates it.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> CreateContactId { get; set; }

		/// <summary>
		/// Here the change date is also produced by the database on insert. In
		/// InternetServiceOverride and InternetWeatherConfig the caller must supply it.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="change_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> ChangeContactId { get; set; }
	}




	[global::System.Data.Linq.Mapping.Table(Name="internet_service_override")]
	public partial class InternetServiceOverride : IDataObject, IChangeAndCreateDate
	{
		[global::System.Data.Linq.Mapping.Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id { get; set; }

		#region IDataObject implementation
		public long ChangeLogId
		{
			get { return Id; }
		}
		#endregion

		/// <summary>
		/// Together with ObjectId, refers to a row elsewhere by type and key. Both are WhenChanged,
		/// so retargeting an override is checked against concurrent edits.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="object_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte ObjectTypeId { get; set; }

		/// <summary>
		/// BIGINT maps to long, so this key can exceed the int range of the Id columns in these
		/// classes.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="object_id", DbType="BIGINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public long ObjectId { get; set; }

		/// <summary>
		/// Uses the short Column form brought in by the using directive. The property name differs
		/// from the column, so queries in code must name OverrideType, not OverrideTypeId.
		/// </summary>
		[Column(Name="override_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte OverrideType { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// Not database generated, so the caller's value is inserted as is. ChangeDate must be set
		/// before insert: default(DateTime), 0001-01-01, is below the SQL DATETIME minimum of
		/// 1753-01-01 and is rejected.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> ChangeContactId { get; set; }

		/// <summary>
		/// Only the create date is generated on insert here. ChangeDate comes from the caller.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> CreateContactId { get; set; }
	}



	[global::System.Data.Linq.Mapping.Table(Name="internet_weather_config")]
	public partial class InternetWeatherConfig : IDataObject, IChangeAndCreateDate
	{
		[global::System.Data.Linq.Mapping.Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id { get; set; }

		#region IDataObject implementation
		public long ChangeLogId
		{
			get { return Id; }
		}
		#endregion

		/// <summary>
		/// Same object type and id pairing as InternetServiceOverride, without an override type.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="object_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte ObjectTypeId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="object_id", DbType="BIGINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public long ObjectId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// As in InternetServiceOverride, it must be set before insert, because a default DateTime
		/// is out of DATETIME range.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> ChangeContactId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> CreateContactId { get; set; }
	}




	[global::System.Data.Linq.Mapping.Table(Name="custom_internet_service")]
	public partial class CustomInternetService : IDataObject, IChangeAndCreateDate
	{
		/// <summary>
		/// SMALLINT as short, nullable; the range is -32768 to 32767.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="associated_internet_service_id", DbType="SMALLINT", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
		public Nullable<short> AssociatedInternetServiceId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="description", DbType="VARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		/// <summary>
		/// Required and UpdateCheck.Never, so moving a row to another division is never checked for
		/// conflicts.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="division_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public int DivisionId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id { get; set; }

		#region IDataObject implementation
		public long ChangeLogId
		{
			get { return Id; }
		}
		#endregion

		[global::System.Data.Linq.Mapping.Column(Name="internet_custom_service_type_id", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public Nullable<int> InternetCustomServiceTypeId { get; set; }

		/// <summary>
		/// BIT maps directly to bool and cannot be null.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="is_include", DbType="BIT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public bool IsInclude { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="logo_url", DbType="VARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string LogoUrl { get; set; }

		/// <summary>
		/// Required, up to 255 characters. Unlike Description, it must not be null.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="name", DbType="VARCHAR(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		/// <summary>
		/// TINYINT maps to byte, so only 0 to 255 can be stored.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="stack_map_utilize_apdex_threshold_setting_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte StackMapUtilizeApdexThresholdSettingTypeId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> CreateContactId { get; set; }

		/// <summary>
		/// Generated on insert like CreateDate, as in InternetServiceDetails.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="change_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> ChangeContactId { get; set; }
	}



	[global::System.Data.Linq.Mapping.Table(Name="internet_service_stack_map_data_association")]
	public partial class InternetServiceStackMapDataAssociation : IDataObject, ICreateDate
	{
		[global::System.Data.Linq.Mapping.Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id { get; set; }

		#region IDataObject implementation
		public long ChangeLogId
		{
			get { return Id; }
		}
		#endregion

		/// <summary>
		/// All four link columns use UpdateCheck.Never, so updates to this class never raise a
		/// change conflict on them. The class has create columns only.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="service_object_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public byte ServiceObjectTypeId { get; set; }

		/// <summary>
		/// INT here, while ObjectId below is BIGINT. A service key must fit in int; the other key
		/// may use the full long range.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="service_object_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public int ServiceObjectId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="object_id", DbType="BIGINT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public long ObjectId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="object_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public byte ObjectTypeId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> CreateContactId { get; set; }
	}



	[global::System.Data.Linq.Mapping.Table(Name="stack_map_mapped_service")]
	public partial class StackMapMappedService : IDataObject, IChangeAndCreateDate
	{
		[global::System.Data.Linq.Mapping.Column(Name="associated_internet_service_id", DbType="SMALLINT", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
		public Nullable<short> AssociatedInternetServiceId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="description", DbType="VARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		/// <summary>
		/// Capped at 128 characters, shorter than Description's 255.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="display_name", DbType="VARCHAR(128)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string DisplayName { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="division_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public int DivisionId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id { get; set; }

		#region IDataObject implementation
		public long ChangeLogId
		{
			get { return Id; }
		}
		#endregion

		/// <summary>
		/// Nullable and WhenChanged, so reassigning the layer is checked against concurrent edits.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="layer_id", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public Nullable<int> LayerId { get; set; }

		/// <summary>
		/// The service object pair is UpdateCheck.Never, as in
		/// InternetServiceStackMapDataAssociation.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="service_object_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public byte ServiceObjectTypeId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="service_object_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public int ServiceObjectId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="stack_map_utilize_apdex_threshold_setting_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte StackMapUtilizeApdexThresholdSettingTypeId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> CreateContactId { get; set; }

		/// <summary>
		/// Database generated on insert, so the caller need not set it before SubmitChanges.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="change_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> ChangeContactId { get; set; }
	}
}
