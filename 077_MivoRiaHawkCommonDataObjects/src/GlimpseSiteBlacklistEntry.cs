using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{

    /// <summary>
    ///   A row in the glimpse_site_blacklist_entry table.
    /// </summary>
    [Table(Name = "glimpse_site_blacklist_entry")]
    public class GlimpseSiteBlacklistEntry
    {

        /// <summary>
        ///   Gets or sets the value of the ID column,
        ///   or 0 if the column in null.
        /// </summary>
        [Column(Name = @"id", DbType = @"INT", IsPrimaryKey = true, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        ///   Gets or sets the value of the OBJECT_TYPE_ID column.
        /// </summary>
        [Column(Name = @"object_type_id", DbType = @"TINYINT", CanBeNull = true,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }

        /// <summary>
        ///   Gets or sets the value of the OBJECT_ID column.
        /// </summary>
        [Column(Name = @"object_id", DbType = @"BIGINT", CanBeNull = true,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }

        /// <summary>
        ///   Gets or sets the value of the STATUS_TYPE_ID column,
        ///   or 0 if the column in null.
        /// </summary>
        [Column(Name = @"status_type_id", DbType = @"TINYINT", CanBeNull = false,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        ///   Gets or sets the value of the GLIMPSE_SITE_BLACKLIST_TYPE_ID column,
        ///   or 0 if the column in null.
        /// </summary>
        [Column(Name = @"glimpse_site_blacklist_type_id", DbType = @"TINYINT", CanBeNull = false,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public byte GlimpseSiteBlacklistTypeId { get; set; }

        /// <summary>
        ///   Gets or sets the value of the REGEX_PATTERN column.
        /// </summary>
        [Column(Name = @"regex_pattern", DbType = @"VARCHAR(255)", CanBeNull = false,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public string RegexPattern { get; set; }

        /// <summary>
        ///  Gets or sets the value of the REGEX_FLAGS column.
        /// </summary>
        [Column(Name = @"regex_flags", DbType = @"INT",
            UpdateCheck = UpdateCheck.WhenChanged)]
        public int? RegexFlags { get; set; }

        /// <summary>
        ///   Gets or sets the value of the CHANGE_DATE column,
        ///   or the earliest representable DateTime if the column in null.
        /// </summary>
        [Column(Name = @"change_date", DbType = @"DATETIME", CanBeNull = false,
            UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        ///   Gets or sets the value of the CHANGE_CONTACT_ID column.
        /// </summary>
        [Column(Name = @"change_contact_id", DbType = @"INT",
            UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        ///   Gets or sets the value of the CREATE_DATE column,
        ///   or the earliest representable DateTime if the column in null.
        /// </summary>
        [Column(Name = @"create_date", DbType = @"DATETIME", CanBeNull = false,
            UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        ///   Gets or sets the value of the CREATE_CONTACT_ID column.
        /// </summary>
        [Column(Name = @"create_contact_id", DbType = @"INT",
            UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
    }
}
