namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.ComponentModel;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// Provides and encapsulates an entity representing the `data_view` table.
    /// </summary>
    [Table(Name = "data_view")]
    public class DataView : IDataObject, IChangeAndCreateDate
    {
        #region IDataObject Members

        /// <summary>
        /// Gets the change-log identifier for this instance.
        /// </summary>
        public long ChangeLogId => this.Id;

        #endregion

        /// <summary>
        /// Gets or sets the `id` of this instance.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the `object_type_id` of this instance.
        /// </summary>
        [Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }

        /// <summary>
        /// Gets or sets the `description` of this instance.
        /// </summary>
        [Column(Name = "description", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the `glimpse_site_type_id` of this instance.
        /// </summary>
        [Column(Name = "glimpse_site_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte GlimpseSiteTypeId { get; set; }

        /// <summary>
        /// Gets or sets the `object_id` of this instance.
        /// </summary>
        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }

        /// <summary>
        /// Gets or sets the `name` of this instance.
        /// </summary>
        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the `status_type_id` of this instance.
        /// </summary>
        [DefaultValue((byte)0)]
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Gets or sets the `additional_metric_data_type_id` of this instance.
        /// </summary>
        [Column(Name = "additional_metric_data_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? AdditionalMetricDataTypeId { get; set; }

        /// <summary>
        /// Gets or sets the `report_type_id` of this instance.
        /// </summary>
        [Column(Name = "report_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ReportTypeId { get; set; }

        /// <summary>
        /// Gets or sets the `flags` of this instance.
        /// </summary>
        [Column(Name = "flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? Flags { get; set; }

        /// <summary>
        /// Gets or sets the `category_id` of this instance.
        /// </summary>
        [Column(Name = "category_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte CategoryId { get; set; }

        /// <summary>
        /// Gets or sets the `change_date` of this instance.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Gets or sets the `change_contact_id` of this instance.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        #region ICreateDate Members

        /// <summary>
        /// Gets or sets the `create_date` of this instance.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never, IsDbGenerated = true)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Gets or sets the `create_contact_id` of this instance.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }

        #endregion ICreateDate Members
    }
}
