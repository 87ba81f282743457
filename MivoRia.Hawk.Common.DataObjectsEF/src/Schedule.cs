/*
 * Maps a schedule row: a named schedule of a given type belonging to a division, with a status
 * code and create/change audit columns; ScheduleItem rows refer to it through ScheduleId.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("schedule")]
    public class Schedule : IDataObject , IChangeAndCreateDate , ICreateDate
    {
   
        /// <summary>
        /// Getter-only, so unmapped; it widens the int Id to long.
        /// </summary>
        public long ChangeLogId
        {
            get { return this.Id; }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("schedule_type_id")]
        public byte ScheduleTypeId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// DefaultValue is metadata only and assigns nothing; a new instance holds 0 from the byte
        /// default.
        /// </summary>
        [Column("status_type_id")]
        [DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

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
