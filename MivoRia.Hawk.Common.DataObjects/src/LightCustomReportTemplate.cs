using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// <table name="light_custom_report_template"></table>
    /// </summary>
    [Table(Name = "light_custom_report_template")]
    public class LightCustomReportTemplate : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Joins NameStringKeyId to the StringKey primary key. Because NameStringKeyId is nullable,
        /// a template can have no localized name key.
        /// </summary>
        private EntityRef<StringKey> _nameStringKeyRef;

        /// <summary>
        /// Every language string that shares this template's name key. It has one entry per
        /// translation of the same key, not one per template.
        /// </summary>
        private EntitySet<LanguageString> _languageStrings;

        /// <summary>
        /// Key rows owned by this template, joined by this template's Id against each row's
        /// TemplateId.
        /// </summary>
        private EntitySet<LightCustomReportTemplateNonDateKey> _nonDateKeys;

        #region IDataObject Members

        /// <summary>
        /// The same change log keying as the other data objects. The value is 0 before the insert
        /// and the database id after AutoSync.OnInsert.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        /// <summary>
        /// <column name="id" dbType="BIGINT" isPrimaryKey="true" isDbGenerated="true" autoSync="OnInsert"/>
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        // Primary key Template table
        // Secondary key Key table

        // Key list
        [Association(Storage = "_nonDateKeys", ThisKey = "Id", OtherKey = "TemplateId")]
        public EntitySet<LightCustomReportTemplateNonDateKey> NonDateKeys
        {
            // Returns the tracked set instance so edits are seen by the data context.
            get { return this._nonDateKeys; }
            // Assign replaces the contents in place, so tracking survives. The field must be
            // initialized first, which the constructor does.
            set { this._nonDateKeys.Assign(value); }
        }

        /// <summary>
        /// <column name="name" dbType="NVARCHAR(64) NOT NULL"/>
        /// </summary>
        [Column(Name = "name", DbType = "NVARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        /// <summary>
        /// <column name="name_string_key_id" dbType="INT"/>
        /// </summary>
        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId { get; set; }

        /// <summary>
        /// <association thisKey="NameStringKeyId" storage="_nameStringKeyRef" />
        /// </summary>
        [Association(Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId")]
        public StringKey NameStringKey
        {
            // Null when NameStringKeyId is null or the key is not loaded in a detached object.
            get { return this._nameStringKeyRef.Entity; }

            // Changes go through the EntityRef so the context records the new link. Setting
            // NameStringKeyId alone does not update an already loaded StringKey.
            set { this._nameStringKeyRef.Entity = value; }
        }

        /// <summary>
        /// <association thisKey="NameStringKeyId" storage="_languageStrings"  otherKey="StringKeyId" />
        /// </summary>
        [Association(Storage = "_languageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId")]
        public EntitySet<LanguageString> LanguageString
        {
            // Translations are reached directly through the shared key id, without going through
            // NameStringKey first.
            get { return this._languageStrings; }
            // In-place Assign, as with the other sets, keeps the instance the context is watching.
            set { this._languageStrings.Assign(value); }
        }

        /// <summary>
        /// <column name="object_type_id" dbType="TINYINT"/>
        /// </summary>
        [Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }

        /// <summary>
        /// <column name="object_id" dbType="INT"/>
        /// </summary>
        [Column(Name = "object_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ObjectId { get; set; }

        /// <summary>
        /// <column name="test_type_display_id" dbType="TINYINT"/>
        /// </summary>
        [Column(Name = "test_type_display_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? DisplayTestTypeId { get; set; }

        /// <summary>
        /// <column name="feature_flags" dbType="INT"/>
        /// </summary>
        [Column(Name = "feature_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? FeatureBitFlags { get; set; }

        /// <summary>
        /// <column name="status_type_id" dbType="TINYINT"/>
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// <column name="report_level_id" dbType="TINYINT"/>
        /// </summary>
        [Column(Name = "report_level_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ReportLevelId { get; set; }

        /// <summary>
        /// <column name="partition_report_type_id" dbType="TINYINT"/>
        /// </summary>
        [Column(Name = "partition_report_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? PartitionReportTypeId { get; set; }

        /// <summary>
        /// <column name="report_type_id" dbType="TINYINT"/>
        /// </summary>
        [Column(Name = "report_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ReportTypeId { get; set; }

        /// <summary>
        /// <column name="template_bit_flags" dbType="INT"/>
        /// </summary>
        [Column(Name = "template_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TemplateBitFlags { get; set; }

        /// <summary>
        /// <column name="histogram_intervals" dbType="SMALLINT"/>
        /// </summary>
        [Column(Name = "histogram_intervals", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? HistogramIntervals { get; set; }

        /// <summary>
        /// <column name="is_chartable" dbType="BIT NOT NULL"/>
        /// </summary>
        [Column(Name = "is_chartable", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public bool IsChartable { get; set; }

        /// <summary>
        /// <column name="histogram_interval_size" dbType="INT"/>
        /// </summary>
        [Column(Name = "histogram_interval_size", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? HistogramIntervalSize { get; set; }

        /// <summary>
        /// <column name="report_aggregation_id" dbType="TINYINT NOT NULL"/>
        /// </summary>
        [Column(Name = "report_aggregation_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ReportAggregationId { get; set; }

        /// <summary>
        /// <column name="json_query" dbType="NVARCHAR(MAX)"/>
        /// </summary>
        [Column(Name = "json_query", DbType = "NVARCHAR(MAX)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string JsonQuery { get; set; }

        /// <summary>
        /// <column name="change_date" dbType="DATETIME" canBeNull="false"  updateCheck="Never"/>
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// <column name="change_contact_id" dbType="INT" updateCheck="Never"/>
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// <column name="create_date" dbType="DATETIME" canBeNull="false" isDbGenerated="true" autoSync="OnInsert" updateCheck="Never"/>
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// <column name="create_contact_id" dbType="INT" updateCheck="Never"/>
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        #endregion

        /// <summary>
        /// Creates fresh association holders per template, so the set getters never return null and
        /// the Assign setters never throw.
        /// </summary>
        public LightCustomReportTemplate()
        {
            // Starts as an empty, unloaded reference, to be filled by deferred loading or by
            // assignment.
            this._nameStringKeyRef = new EntityRef<StringKey>();
            // One set per instance, so templates that share a name key still hold separate
            // collections.
            this._languageStrings = new EntitySet<LanguageString>();
            // An empty set means the template has no key rows yet, not that they failed to load.
            this._nonDateKeys = new EntitySet<LightCustomReportTemplateNonDateKey>();
        }
    }
}
