namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// This entities links the existing machines and newly registered onprem applications
  /// </summary>
  [Table("application_machine")]
  public partial class ApplicationMachine : IChangeAndCreateDate, ICreateDate
  {
    /// <summary>
    /// ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// ApplicationType ID
    /// </summary>
    [Column("application_type_id")]
    public Int16 ApplicationTypeId { get; set; }

    /// <summary>
    /// Machine ID
    /// </summary>
    [Column("machine_id")]
    public int MachineId { get; set; }

    /// <summary>
    /// StatusTypeID
    /// </summary>
    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

    /// <summary>
    /// Used to know which drive to monitor for the disk usage
    /// </summary>
    [Column("root_directory_drive_letter")]
    public char? RootDirectoryDriveLetter { get; set; }

    /// <summary>
    /// Partition Type Bit Flags
    /// </summary>
    [Column("partition_type_bit_flags")]
    public Int16? PartitionTypeBitFlags { get; set; }

    /// <summary>
    /// Change date
    /// </summary>
    [Column("change_date")]
    public DateTime ChangeDate { get; set; }

    /// <summary>
    /// Change Contact ID
    /// </summary>
    [Column("change_contact_id")]
    public int? ChangeContactId { get; set; }

    /// <summary>
    /// Create date
    /// </summary>
    [Column("create_date")]
    public DateTime CreateDate { get; set; }

    /// <summary>
    /// Create Contact ID
    /// </summary>
    [Column("create_contact_id")]
    public int? CreateContactId { get; set; }
  }
}
