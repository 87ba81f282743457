/*
 * Maps each row of the alert_message_type table to an object through LINQ to SQL attributes. Each
 * row has a one-byte key, a required name, optional description text, optional ids for localized
 * name and description keys, and a creation date that the database sets.
 */
#region

using System;
using System.Data.Linq.Mapping;


#endregion

namespace MivoRia.Hawk.Common.DataObjects {
    [Table(Name = "alert_message_type")]
    public class AlertMessageType {
        [Column(Name = "id",
            DbType = "TINYINT",
            IsPrimaryKey = true,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id { get; set; }

        [Column(Name = "name",
            DbType = "VARCHAR(32)",
            CanBeNull = false,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "name_string_key_id",
            DbType = "INT",
            UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId { get; set; }

        [Column(Name = "description",
            DbType = "VARCHAR(255)",
            UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        [Column(Name = "description_string_key_id",
            DbType = "INT",
            UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DescriptionStringKeyId { get; set; }

        /// <summary>
        /// The database fills this value on insert, and AutoSync.OnInsert copies it back into the
        /// object after the insert. UpdateCheck.Never keeps it out of the concurrency check on
        /// updates.
        /// </summary>
        [Column(Name = "create_date",
            DbType = "DATETIME",
            IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert,
            CanBeNull = false,
            UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
    }
}
