/*
 * Maps one row of the stack_map_mapped_service table to a LINQ to SQL entity, with one property
 * per column and no logic beyond the ChangeLogId accessor. The Column attributes tell the data
 * context how to read each field and how to build INSERT and UPDATE statements. Id, CreateDate and
 * ChangeDate are filled in by the database on insert and then read back. Every other column is
 * sent as the caller set it.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.Common;
using System.Linq.Expressions;
using System.ComponentModel;

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="stack_map_mapped_service")]
	public class StackMapMappedService : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		public long ChangeLogId
		{
			// Widens the int Id to long for the change log key, so an Id of 42 gives 42L. A new
			// object still has Id 0 until its insert is submitted.
			get { return Id; }
		}

		/// <summary>
		/// UpdateCheck.Never keeps this column out of the optimistic concurrency check, so a
		/// concurrent change to it is not detected when this row is updated. The other Never
		/// columns in this class behave the same way.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="associated_internet_service_id", DbType="SMALLINT", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
        public System.Nullable<System.Int16> AssociatedInternetServiceId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="description", DbType="VARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="display_name", DbType="VARCHAR(128)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public string DisplayName { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="division_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public int DivisionId { get; set; }

        /// <summary>
        /// The database assigns Id on insert, and AutoSync.OnInsert copies it back into this object
        /// after SubmitChanges, so a value set beforehand is not sent.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
        public int Id { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="layer_id", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> LayerId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="service_object_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public byte ServiceObjectTypeId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="service_object_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public int ServiceObjectId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="stack_map_utilize_apdex_threshold_setting_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte StackMapUtilizeApdexThresholdSettingTypeId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// CreateDate is generated by the database and read back on insert, so whatever a caller
        /// puts here before inserting is ignored.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
        public Nullable<int> CreateContactId { get; set; }

        /// <summary>
        /// Like CreateDate, this is read back only on insert, so after an update the in-memory
        /// value stays as it was until the row is loaded again.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
        public Nullable<int> ChangeContactId { get; set; }
	}
}
