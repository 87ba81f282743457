/*
 * Maps change_log rows, each recording one change by change type, contact id, time, object type
 * and object id, with the change body held as a string in ChangeData.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("change_log")]
    public class ChangeLog : IDataObject
    {
        /// <summary>
        /// Id is already a long here, so ChangeLogId returns it unchanged.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }
        
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_type_id")]
        public byte ChangeTypeId { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// A non-nullable long, unlike the long? ObjectId on the other tables, so every entry names
        /// an object id.
        /// </summary>
        [Column("object_id")]
        public long ObjectId { get; set; }

        [Column("format_version")]
        public int FormatVersion { get; set; }

        /// <summary>
        /// Stored per row beside FormatVersion; this class does not interpret either value.
        /// </summary>
        [Column("change_data")]
        public string ChangeData { get; set; }

        [Column("division_id")]
        public int? DivisionId { get; set; }
    }
}
