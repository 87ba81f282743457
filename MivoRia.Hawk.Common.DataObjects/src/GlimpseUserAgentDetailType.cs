/*
 * Maps each row of glimpse_user_agent_detail_type to an object for LINQ to SQL. Besides plain
 * columns, it holds two lazily resolved links through the nullable DetailNameStringKeyId: one to a
 * single StringKey and one to every LanguageString that shares that key. A DataContext fills the
 * properties on query and writes changed values back on SubmitChanges. The UpdateCheck settings
 * decide which original values go into the optimistic-concurrency WHERE clause.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "glimpse_user_agent_detail_type")]
    public class GlimpseUserAgentDetailType
    {
        /// <summary>
        /// Holds the StringKey loaded on demand; as a default struct it carries no entity until a
        /// context attaches it or the setter assigns one.
        /// </summary>
        private EntityRef<StringKey> _detailNameStringKeyRef = default(EntityRef<StringKey>);
        /// <summary>
        /// Created once and never replaced, so the context's change tracking stays wired to this
        /// instance; the setter below copies items into it instead.
        /// </summary>
        private EntitySet<LanguageString> _detailNameLanguageStrings = new EntitySet<LanguageString>();

        /// <summary>
        /// The database assigns id; AutoSync.OnInsert copies the new value back into Id after
        /// SubmitChanges inserts the row.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte StatusTypeId { get; set; }

        [Column(Name = "detail_category_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte DetailCategoryId { get; set; }

        [Column(Name = "detail_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte DetailId { get; set; }

        [Column(Name = "detail_name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public String DetailName { get; set; }

        /// <summary>
        /// Nullable key shared by both associations below; when it is null, no StringKey is linked.
        /// </summary>
        [Column(Name = "detail_name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? DetailNameStringKeyId { get; set; }

        /// <summary>
        /// No OtherKey is given, so DetailNameStringKeyId is matched against the primary key of
        /// StringKey.
        /// </summary>
        [Association(Storage = "_detailNameStringKeyRef", ThisKey = "DetailNameStringKeyId")]
        public StringKey DetailNameStringKey
        {
            get { return this._detailNameStringKeyRef.Entity; }
            set { this._detailNameStringKeyRef.Entity = value; }
        }

        /// <summary>
        /// One-to-many link: every LanguageString whose StringKeyId equals this row's
        /// DetailNameStringKeyId, rather than rows keyed by this type's own Id.
        /// </summary>
        [Association(Storage = "_detailNameLanguageStrings", ThisKey = "DetailNameStringKeyId", OtherKey = "StringKeyId")]
        public EntitySet<LanguageString> DetailNameLanguageString
        {
            get { return this._detailNameLanguageStrings; }
            // Assign replaces the set's contents with the given items while keeping the same
            // EntitySet instance.
            set { this._detailNameLanguageStrings.Assign(value); }
        }

        [Column(Name = "order_number", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte OrderNumber { get; set; }

        [Column(Name = "parent_detail_category_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte? ParentDetailCategoryId { get; set; }

        [Column(Name = "parent_detail_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte? ParentDetailId { get; set; }

        [Column(Name = "regex_pattern", DbType = "VARCHAR(4000)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public String RegexPattern { get; set; }

        [Column(Name = "regex_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? RegexFlags { get; set; }

        [Column(Name = "glimpse_site_type_bit_flags", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte GlimpseSiteTypeBitFlags { get; set; }

        /// <summary>
        /// Not generated by the database, so it has to be set before insert, because the default
        /// DateTime value lies below the SQL DATETIME range; UpdateCheck.Never keeps it out of
        /// concurrency checks.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? CreateContactId { get; set; }

    }
}
