/*
 * Maps transaction_script_type as a lookup of name, description and creation date, keyed by a long
 * identity named ID in upper case. It implements no interfaces.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("transaction_script_type")]
    public class TransactionScriptType
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
        public long ID { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
