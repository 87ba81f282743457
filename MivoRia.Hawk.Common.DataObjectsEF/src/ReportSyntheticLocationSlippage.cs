/*
 * Describes one row of report_synthetic_location_slippage, a keyless EF Core entity that holds OK
 * and slippage counts per location and monitor group. The truncation applied to ReportInterval is
 * fixed at construction: the parameterless constructor chooses hourly, and the bool constructor
 * lets callers pick per-minute.
 */
using System;
using Microsoft.EntityFrameworkCore;
using MivoRia.Common.Core.Database;
using MivoRia.Common.Core.Configuration;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("report_synthetic_location_slippage")]
    [Keyless]
    public class ReportSyntheticLocationSlippage
    {
        private DateTime _reportInterval;
        private bool _byHour;
        [Column("report_interval")]
        public DateTime ReportInterval {
            get => _reportInterval;
            // With _byHour, 14:27:50 becomes 14:00:00; without it, it becomes 14:27:00. The mode
            // cannot change later, since _byHour is only set by a constructor.
            set => _reportInterval = _byHour? value.Date.AddHours(value.Hour): value.Date.AddHours(value.Hour).AddMinutes(value.Minute);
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

        public bool ByHour { get => _byHour; }

        public ReportSyntheticLocationSlippage() : this(true)
        {
        }
        public ReportSyntheticLocationSlippage(bool byHour)
        {
            _byHour = byHour;
        }
    }
}
