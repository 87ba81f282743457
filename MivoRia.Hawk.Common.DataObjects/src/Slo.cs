/*
 * Maps a row of the slo table for LINQ to SQL: a named goal for a division, tied to an alert
 * group, with a comparison operator type, an optional numeric goal and an optional active time
 * window. Only the key is generated by the database; the dates and contact ids are written as the
 * object holds them. The class implements no interfaces, so it has no ChangeLogId.
 */
#region Imports

using System;
using System.Data.Linq.Mapping;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "slo")]
    public class Slo
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }

        /// <summary>
        /// Name is NVARCHAR(128) and required, while Description is VARCHAR(255) and may be null,
        /// since it alone omits CanBeNull = false.
        /// </summary>
        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "alert_group_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int AlertGroupId { get; set; }

        [Column(Name = "goal_operator_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte GoalOperatorTypeId { get; set; }

        /// <summary>
        /// REAL maps to a single-precision float; null leaves the row without a goal value.
        /// </summary>
        [Column(Name = "goal", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged)]
        public float? Goal { get; set; }

        /// <summary>
        /// Both bounds of the active window are nullable on their own and are compared only when
        /// changed.
        /// </summary>
        [Column(Name = "active_start_time", DbType = "datetime", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
        public DateTime? ActiveStartTime { get; set; }

        [Column(Name = "active_end_time", DbType = "datetime", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
        public DateTime? ActiveEndTime { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
    }
}
