/*
 * Binds rows of capture_server_synthetic_population to objects, each pairing a
 * SyntheticPopulationId with a MachineId, a status byte and two URL strings, plus the change and
 * create stamps carried by the other tracked tables.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("capture_server_synthetic_population")]
    public class CaptureServerSyntheticPopulation : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        public long ChangeLogId
        {
            get { return Id; }
        }

        /// <summary>
        /// Identity means the database assigns the key on insert: Entity Framework leaves Id out of
        /// the INSERT and writes the generated value back after saving, so a new object shows 0
        /// until then.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("synthetic_population_id")]
        public short SyntheticPopulationId { get; set; }

        [Column("machine_id")]
        public int MachineId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("capture_server_url")]
        public string CaptureServerUrl { get; set; }

        [Column("backup_capture_server_url")]
        public string BackupCaptureServerUrl { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
