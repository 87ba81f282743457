/*
 * Describes one row of report_synthetic_location_machine_stats as an EF Core keyless entity. Per
 * location, machine and monitor type, it carries a test count, an SSL test count and failure
 * counts split into separate columns. Only the machine name setter does any work; ReportDate is
 * stored as assigned, with its time part kept.
 */
using System;
using Microsoft.EntityFrameworkCore;
using MivoRia.Common.Core.Database;
using MivoRia.Common.Core.Configuration;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("report_synthetic_location_machine_stats")]
    [Keyless]
    public class ReportSyntheticLocationMachineStats
    {
        [Column("report_date")]
        public DateTime ReportDate { get; set; }

        /// <summary>
        /// Declared as short here, while the online status entity uses int for the same column
        /// name, so this type cannot hold values above 32767.
        /// </summary>
        [Column("synthetic_location_id")]
        public short SyntheticLocationId { get; set; }

        private string _syntheticMachineName;
        [Column("synthetic_machine_name")]
        public string SyntheticMachineName {
            get => _syntheticMachineName;
            set => ConfigParameter.SetMember(ref _syntheticMachineName, value, 64, nameof(ReportSyntheticLocationMachineStats) + "." + nameof(SyntheticMachineName), ConfigParameter.SetMemberOptions.None);
        }

        [Column("monitor_type_id")]
        public byte MonitorTypeId { get; set; }

        [Column("count_tests")]
        public int CountTests { get; set; }

        [Column("count_tests_ssl")]
        public int CountTestsSsl { get; set; }

        [Column("count_failures_dns")]
        public int CountFailuresDns { get; set; }

        [Column("count_failures_connection")]
        public int CountFailuresConnection { get; set; }

        [Column("count_failures_ssl")]
        public int CountFailuresSsl { get; set; }

        [Column("count_failures_wait")]
        public int CountFailuresWait { get; set; }

        [Column("count_failures_response")]
        public int CountFailuresResponse { get; set; }

        [Column("count_failures_system_limit")]
        public int CountFailuresSystemLimit { get; set; }

        [Column("count_failures_other")]
        public int CountFailuresOther { get; set; }

        /// <summary>
        /// The only nullable count in this entity, so a NULL column reads back as null rather than
        /// 0.
        /// </summary>
        [Column("count_failures_timeout")]
        public int? CountFailuresTimeout { get; set; }

    }
}
