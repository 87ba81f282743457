/*
 * Maps a keyless report row giving, for one synthetic location and machine name at a five-minute
 * interval, whether the machine was offline or indeterminant and when it was last contacted. The
 * interval setter normalizes each assigned time, and the name setter routes through
 * ConfigParameter.SetMember with a limit of 64.
 */
using MivoRia.Common.Core.Configuration;
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF.ReportEntities
{
    [Table(name: "report_synthetic_location_machine_online_status")]
    [Keyless]
    public class ReportSyntheticLocationMachineOnlineStatus
    {
        private DateTime _reportInterval;
        private string _syntheticMachineName;

        [Column("report_interval")]
        public DateTime ReportInterval
        {
            get { return _reportInterval; }
            // Truncates to the start of its five-minute bucket, dropping seconds and fractions, so
            // 10:37:42 is stored as 10:35:00.
            set { _reportInterval = value.Date.AddHours(value.Hour).AddMinutes(value.Minute - value.Minute % 5); }
        }

        [Column("synthetic_location_id")] public int SyntheticLocationId { get; set; }

        [Column("synthetic_machine_name")]
        public string SyntheticMachineName
        {
            get { return _syntheticMachineName; }
            set { ConfigParameter.SetMember(ref _syntheticMachineName, value, 64, "ReportSyntheticLocationMachineOnlineStatus.SyntheticMachineName", ConfigParameter.SetMemberOptions.None); }
        }

        [Column("is_indeterminant")] public bool IsIndeterminant { get; set; }

        [Column("is_offline")] public bool IsOffline { get; set; }

        [Column("last_contact_time")] public DateTime? LastContactTime { get; set; }
    }
}
