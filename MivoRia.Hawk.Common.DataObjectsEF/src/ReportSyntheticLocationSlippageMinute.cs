/*
 * Maps a row of the minute-level slippage table as a keyless EF Core entity type, which EF Core
 * never tracks for changes and cannot insert, update or delete through SaveChanges. The only logic
 * is the ReportInterval setter; location, group and the three nullable counters pass through
 * unchanged, so a null counter stays distinct from zero.
 */
using System;
using Microsoft.EntityFrameworkCore;
using MivoRia.Common.Core.Database;
using MivoRia.Common.Core.Configuration;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Minute-level slippage counts. Same shape as the hourly table but always rounds to the
    /// minute.
    /// </summary>
    [Table("report_synthetic_location_slippage_minute")]
    [Keyless]
    public class ReportSyntheticLocationSlippageMinute
    {
        /// <summary>
        /// EF Core's default backing-field convention matches this name, so rows loaded from the
        /// database may be written here directly, skipping the setter's truncation.
        /// </summary>
        private DateTime _reportInterval;
        [Column("report_interval")]
        public DateTime ReportInterval {
            get => _reportInterval;
            // Truncates to the whole minute, so 10:37:45.9 becomes 10:37:00.
            set => _reportInterval = value.Date.AddHours(value.Hour).AddMinutes(value.Minute);
        }

        [Column("synthetic_location_id")]
        public short SyntheticLocationId { get; set; }

        [Column("monitor_group_number")]
        public byte MonitorGroupNumber { get; set; }

        [Column("count_ok")]
        public int? CountOK { get; set; }

        [Column("count_slippage_request")]
        public int? CountSlippageRequest { get; set; }

        [Column("count_slippage_response")]
        public int? CountSlippageResponse { get; set; }

    }
}
