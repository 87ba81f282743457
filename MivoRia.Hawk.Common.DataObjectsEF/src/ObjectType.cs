/*
 * Maps the object_type lookup table: a byte id, a name and description with optional string key
 * ids, and a creation date. It implements IDataObject, and its ChangeLogId widens Id to long. The
 * byte key matches the byte ObjectTypeId columns in LocationFacility and
 * MobileUserAlertNotification.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("object_type")]
    public class ObjectType : IDataObject
    {
        /// <summary>
        /// Generated by the database. A byte caps it at 255.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public byte Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("description_string_key_id")]
        public int? DescriptionStringKeyId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Returns the byte Id as long, so 4 gives 4. It is unmapped because it has no setter.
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
