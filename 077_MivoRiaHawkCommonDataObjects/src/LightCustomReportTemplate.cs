/*
 * Maps a row of light_custom_report_template for LINQ to SQL and links it to related rows through
 * three associations. These are the non-date keys that point back by TemplateId, the StringKey
 * named by NameStringKeyId, and the LanguageString rows that share that string key id. The
 * constructor prepares the backing fields those associations load into. The collection properties
 * copy into those fields with Assign rather than replacing them, so the same tracked sets last as
 * long as the object. Scalar columns carry ids, flags and histogram settings; Id and create_date
 * come from the database on insert.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "light_custom_report_template")]
    public class LightCustomReportTemplate : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Backing storage named by the Storage value of the associations below; LINQ to SQL writes
        /// loaded related rows straight into these fields.
        /// </summary>
        private EntityRef<StringKey> _nameStringKeyRef;
        private EntitySet<LanguageString> _languageStrings;
        private EntitySet<LightCustomReportTemplateNonDateKey> _nonDateKeys;

        /// <summary>
        /// Not mapped: gives Id under the change-log name, and is 0 until the insert syncs the
        /// generated Id back.
        /// </summary>
        public long ChangeLogId { get { return Id; } }
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }
        /// <summary>
        /// The set holds every LightCustomReportTemplateNonDateKey row whose TemplateId equals this
        /// template's Id; no key for it is stored in this row.
        /// </summary>
        [Association(Storage = "_nonDateKeys", OtherKey = "TemplateId", ThisKey = "Id")]
        public EntitySet<LightCustomReportTemplateNonDateKey> NonDateKeys
        {
            get { return this._nonDateKeys; }
            // Assign copies the given items into the existing set instead of swapping the field,
            // so the set created in the constructor remains the one tracked.
            set { this._nonDateKeys.Assign(value); }
        }
        [Column(Name = "name", DbType = "NVARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public string Name { get; set; }
        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId { get; set; }
        [Association(Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId")]
        public StringKey NameStringKey
        {
            get { return this._nameStringKeyRef.Entity; }
            set { this._nameStringKeyRef.Entity = value; }
        }
        /// <summary>
        /// Joins on the string key id rather than on this template's Id: for NameStringKeyId 12 it
        /// holds the LanguageString rows with StringKeyId 12.
        /// </summary>
        [Association(Storage = "_languageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId")]
        public EntitySet<LanguageString> LanguageString
        {
            get { return this._languageStrings; }
            set { this._languageStrings.Assign(value); }
        }
        [Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }
        [Column(Name = "object_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ObjectId { get; set; }
        [Column(Name = "test_type_display_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
        public byte? DisplayTestTypeId { get; set; }
        [Column(Name = "feature_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? FeatureBitFlags { get; set; }
        [Column(Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public byte StatusTypeId { get; set; }
        [Column(Name = "report_level_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public byte ReportLevelId { get; set; }
        [Column(Name = "partition_report_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
        public byte? PartitionReportTypeId { get; set; }
        [Column(Name = "report_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public byte ReportTypeId { get; set; }
        [Column(Name = "template_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TemplateBitFlags { get; set; }
        [Column(Name = "histogram_intervals", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? HistogramIntervals { get; set; }
        [Column(Name = "is_chartable", DbType = "BIT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public bool IsChartable { get; set; }
        [Column(Name = "histogram_interval_size", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? HistogramIntervalSize { get; set; }
        [Column(Name = "report_aggregation_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public byte ReportAggregationId { get; set; }
        [Column(Name = "json_query", DbType = "NVARCHAR(MAX)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
        public string JsonQuery { get; set; }
        [Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public int? ChangeContactId { get; set; }
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public int? CreateContactId { get; set; }

        #region Constructors

        /// <summary>
        /// Creates both entity sets up front, because the NonDateKeys and LanguageString setters
        /// call Assign on these fields and would throw on a null set.
        /// </summary>
        public LightCustomReportTemplate()
        {
            // default gives an empty reference, so NameStringKey is null until an entity is
            // assigned or loaded.
            this._nameStringKeyRef = default(EntityRef<StringKey>);
            this._languageStrings = new EntitySet<LanguageString>();
            this._nonDateKeys = new EntitySet<LightCustomReportTemplateNonDateKey>();
        }

        #endregion
    }
}
