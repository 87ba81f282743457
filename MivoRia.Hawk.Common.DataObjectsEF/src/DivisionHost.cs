/*
 * Maps a division_host row, attaching one Host string to a DivisionId with the standard change and
 * create audit columns. ChangeLogId widens the int identity key to long for IDataObject.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("division_host")]
    public class DivisionHost : IDataObject, IChangeAndCreateDate
    {
        public long ChangeLogId => Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        /// <summary>
        /// The host is stored exactly as assigned. This class does not trim it, change its case or
        /// check its format, so near-duplicates can coexist unless the database prevents them.
        /// </summary>
        [Column("host")]
        public string Host { get; set; }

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
