/*
 * Maps one row of the synthetic location machine health report table to properties, snapping the
 * interval timestamp to a five-minute boundary on assignment and routing the machine name through
 * ConfigParameter.SetMember with the value 64.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF;

[Table("report_synthetic_location_machine_health")]
[Keyless]
public class ReportSyntheticLocationMachineHealth
{
    /// <summary>
    /// Holds the already-truncated time, so reading ReportInterval returns the bucket start rather
    /// than the assigned value; the DateTimeKind carries over from value.Date.
    /// </summary>
    private DateTime _reportInterval;
    private string _syntheticMachineName;
    [Column("report_interval")]
    public DateTime ReportInterval
    {
        get => _reportInterval;
        // Rounds down to a 5-minute bucket and drops seconds, so 14:37:42 becomes 14:35:00.
        set { var date = value.Date; date = date.AddHours(value.Hour); _reportInterval =  date.AddMinutes(value.Minute - (value.Minute % 5));}
    }

    [Column("synthetic_location_id")]
    public short SyntheticLocationId { get;set; }

    [Column("synthetic_machine_id")]
    public int? SyntheticMachineId { get;set; }
    /// <summary>
    /// The label passed to SetMember is built with nameof, so it follows renames of the class or
    /// property.
    /// </summary>
    [Column("synthetic_machine_name")]
    public string SyntheticMachineName { get => _syntheticMachineName; set => ConfigParameter.SetMember(ref _syntheticMachineName, value, 64, $"{nameof(ReportSyntheticLocationMachineHealth)}.{nameof(SyntheticMachineName)}", ConfigParameter.SetMemberOptions.None); }
    
    [Column("usage_cpu")]
    public float UsageCpu { get;set; }
    [Column("usage_memory")]
    public float UsageMemory { get;set; }
    [Column("usage_drive_c")]
    public float UsageDriveC { get;set; }
    /// <summary>
    /// Drive D is nullable because a machine may have no D drive; drive C is always present.
    /// </summary>
    [Column("usage_drive_d")]
    public float? UsageDriveD { get;set; }
}
