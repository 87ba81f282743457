/*
 * Maps a domain_global row with an identity key, a name and a create date. It implements no shared
 * interface, so it has no ChangeLogId and no contact or change columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("domain_global")]
    public class DomainGlobal
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
