/*
 * Maps one row of a keyless report table holding a synthetic location's machine online state for a
 * five-minute interval: offline or indeterminate flags and an optional last contact time.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Configuration.Attributes;
using MivoRia.Hawk.Common.Interfaces.Link;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF.ReportEntities
{
  [Table("report_synthetic_location_machine_online_status")]
  [Keyless]
  public class ReportSyntheticLocationMachineOnlineStatus
  {
    private DateTime _reportInterval;
    private String _syntheticMachineName;

    [Column("report_interval")]       
    public DateTime ReportInterval {
      get {
        return _reportInterval;
      }
      set {
        int v = value.Minute;
        // Truncates to the start of its five-minute slot and drops seconds and sub-seconds; for
        // example, 14:37:42 becomes 14:35:00.
        _reportInterval = value.Date.AddHours(value.Hour).AddMinutes(v - v % 5);
      }
    }

    [Column("synthetic_location_id")]
    public int SyntheticLocationId { get; set; }

    [Column("synthetic_machine_name")]
    public String SyntheticMachineName {
      get {
        return _syntheticMachineName;
      }
      set {
        // The value is not stored directly but passed through ConfigParameter.SetMember with 64
        // and a qualified property label.
        ConfigParameter.SetMember(ref _syntheticMachineName, value, 64, "ReportSyntheticLocationMachineOnlineStatus.SyntheticMachineName");
      }
    }

    [Column("is_indeterminant")]
    public bool IsIndeterminant { get; set; }

    [Column("is_offline")]
    public bool IsOffline { get; set; }

    [Column("last_contact_time")]
    public DateTime? LastContactTime { get; set; }
  }
}
