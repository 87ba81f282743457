/*
 * Maps the machine_os_flavor lookup table. Each row has a byte id, a name, an optional string key
 * id, the operating system type it belongs to and a creation date. ChangeLogId is derived from Id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("machine_os_flavor")]
    public class MachineOperatingSystemFlavor : IDataObject 
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public byte Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        /// <summary>
        /// This column is an int, while Machine.OSTypeId and OperatingSystemType.Id are byte.
        /// Comparing them widens the byte side to int.
        /// </summary>
        [Column("os_type_id")]
        public int OperatingSystemTypeId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Returns Id as long, for example 5 gives 5. It is computed and not mapped.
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
