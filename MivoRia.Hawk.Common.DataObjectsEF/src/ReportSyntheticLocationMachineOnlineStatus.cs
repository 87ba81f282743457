/*
 * Describes one row of report_synthetic_location_machine_online_status as an EF Core keyless
 * entity, so it can be queried but is not tracked or saved through the change tracker. Assigning
 * ReportInterval in code snaps it down to a five-minute boundary. The machine name is routed
 * through ConfigParameter.SetMember with a 64-character limit.
 */
using System;
using Microsoft.EntityFrameworkCore;
using MivoRia.Common.Core.Database;
using MivoRia.Common.Core.Configuration;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("report_synthetic_location_machine_online_status")]
    [Keyless]
    public class ReportSyntheticLocationMachineOnlineStatus
    {
        private DateTime _reportInterval;
        [Column("report_interval")]
        public DateTime ReportInterval {
            get => _reportInterval;
            set 
            {
                // Drops seconds and sub-seconds, then subtracts minutes % 5: 10:37:45 becomes
                // 10:35:00 and 10:40:59 becomes 10:40:00.
                int minutes = value.Minute;
                _reportInterval = value.Date.AddHours(value.Hour).AddMinutes(minutes - (minutes % 5));
            }
        }

        [Column("synthetic_location_id")]
        public int SyntheticLocationId { get; set; }

        private string _syntheticMachineName;
        [Column("synthetic_machine_name")]
        public string SyntheticMachineName {
            get => _syntheticMachineName;
            set => ConfigParameter.SetMember(ref _syntheticMachineName, value, 64, nameof(ReportSyntheticLocationMachineOnlineStatus) + "." + nameof(SyntheticMachineName), ConfigParameter.SetMemberOptions.None);
        }

        [Column("is_indeterminant")]
        public bool IsIndeterminant { get; set; }

        [Column("is_offline")]
        public bool IsOffline { get; set; }

        [Column("last_contact_time")]
        public DateTime? LastContactTime { get; set; }

    }
}
