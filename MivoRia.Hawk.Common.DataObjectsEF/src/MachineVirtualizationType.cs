/*
 * Maps the machine_virtualization_type lookup table: a byte id, a name, an optional string key id
 * and a creation date. ChangeLogId is derived from the byte Id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("machine_virtualization_type")]
    public class MachineVirtualizationType : IDataObject
    {
        /// <summary>
        /// Generated by the database. As a byte, it caps ids at 255.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public byte Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Widens the byte Id to long, so id 2 gives 2. Having no setter, it is not mapped.
        /// </summary>
        public long ChangeLogId 
        { 
            get
            {
                return this.Id;
            }            
        }
    }
}
