/*
 * Maps one row of the report_synthetic_location_machine_health table through LINQ to SQL
 * attributes: an hourly report interval, a location id, a machine name and id, and CPU, memory and
 * drive C and D usage figures. Two properties shape values on assignment: ReportInterval drops
 * everything below the hour, and SyntheticMachineName goes through ConfigParameter.SetMember with
 * the column's 64-character limit. Because both name a Storage field, LINQ to SQL reads and writes
 * those fields directly, so rows loaded from the database skip the setters.
 */
using System;
using System.Linq.Expressions;

using System.Data.Linq.Mapping;
using System.Data.Linq;

using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
    [Table(Name = "report_synthetic_location_machine_health")]
    public class ReportSyntheticLocationMachineHealth
    {
        [Column(Storage = "_reportInterval", Name = "report_interval", DbType = "DATETIME", IsPrimaryKey = false, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ReportInterval
        {
            get
            {
                return _reportInterval;
            }
            set
            {
                // Keeps the date and the whole hour only, so a value at 14:37:52 on some day
                // becomes 14:00:00 of that same day.
                _reportInterval = value.Date.AddHours(value.Hour);
            }
        }

        [Column(Name = "synthetic_location_id", DbType = "SMALLINT", IsPrimaryKey = false, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public short SyntheticLocationId { get; set; }

        [Column(Storage = "_syntheticMachineName", Name = "synthetic_machine_name", DbType = "VARCHAR(64)", IsPrimaryKey = false, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public string SyntheticMachineName
        {
            get
            {
                return _syntheticMachineName;
            }
            set
            {
                // The 64 matches the VARCHAR(64) column, and the string labels this property for
                // SetMember.
                ConfigParameter.SetMember(ref _syntheticMachineName, value, 64, "ReportSyntheticLocationMachineHealth.SyntheticMachineName", ConfigParameter.SetMemberOptions.None);
            }
        }

        [Column(Name = "usage_cpu", DbType = "REAL", IsPrimaryKey = false, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public float UsageCpu { get; set; }

        [Column(Name = "usage_memory", DbType = "REAL", IsPrimaryKey = false, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public float UsageMemory { get; set; }

        [Column(Name = "usage_drive_c", DbType = "REAL", IsPrimaryKey = false, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public float UsageDriveC { get; set; }

        /// <summary>
        /// Unlike the other usage figures, drive D usage may be null.
        /// </summary>
        [Column(Name = "usage_drive_d", DbType = "REAL", IsPrimaryKey = false, CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public float? UsageDriveD { get; set; }

        [Column(Name = "synthetic_machine_id", DbType = "INT", IsPrimaryKey = false, CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? SyntheticMachineId { get; set; }

        private DateTime _reportInterval;
        private string _syntheticMachineName;
    }
}
