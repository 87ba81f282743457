/*
 * Maps one row of the report_synthetic_location_slippage table: a report interval, a location id,
 * a monitor group number and nullable counts of OK results and of request and response slippage. A
 * flag fixed at construction decides whether assigning ReportInterval keeps whole hours or whole
 * minutes, and the parameterless constructor chooses hours. The flag is not a mapped column, and
 * LINQ to SQL loads ReportInterval through its Storage field, so the rounding applies only to
 * values that code assigns.
 */
using System;
using System.Linq.Expressions;

using System.Data.Linq.Mapping;
using System.Data.Linq;

using MivoRia.Common.Core.Configuration;


namespace MivoRia.Hawk.Common.ReportDataObjects
{
    [Table(Name = "report_synthetic_location_slippage")]
    public class ReportSyntheticLocationSlippage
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
                // With the flag off, 14:37:52 becomes 14:37:00; with it on, it becomes 14:00:00.
                if (_byHour)
                    _reportInterval = value.Date.AddHours(value.Hour); // minutes portion is always zero 
                else
                    _reportInterval = value.Date.AddHours(value.Hour).AddMinutes(value.Minute);
            }
        }
        [Column(Name = "synthetic_location_id", DbType = "SMALLINT", IsPrimaryKey = false, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public short SyntheticLocationId { get; set; }
		[Column(Name = "monitor_group_number", DbType = "TINYINT", IsPrimaryKey = false, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte MonitorGroupNumber { get; set; }
		[Column(Name = "count_ok", DbType = "INT", IsPrimaryKey = false, CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CountOK { get; set; }
		[Column(Name = "count_slippage_request", DbType = "INT", IsPrimaryKey = false, CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CountSlippageRequest { get; set; }
		[Column(Name = "count_slippage_response", DbType = "INT", IsPrimaryKey = false, CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CountSlippageResponse { get; set; }

        public bool ByHour { get { return _byHour; } }

        public ReportSyntheticLocationSlippage() : this(true) { }

        /// <summary>
        /// Pass false to keep minutes in ReportInterval. The flag must be set before ReportInterval
        /// is assigned, which holds for object initializers because they run after the constructor.
        /// </summary>
        public ReportSyntheticLocationSlippage(bool byHour)
        {
            _byHour = byHour;
        }

        private DateTime _reportInterval;
        private bool _byHour;
    }
}
