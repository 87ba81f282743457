/*
 * Maps one row of the location_facility table through data annotations. Every property names its
 * column explicitly, so changing the C# property names or their order does not change the mapping.
 * The class implements no interface and has no ChangeLogId member.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("location_facility")]
    public class LocationFacility
    {
        /// <summary>
        /// The database fills Id on insert. A new instance that has not been saved holds the int
        /// default, 0.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// ObjectTypeId and ObjectId are separately nullable, so a row may carry either one, both
        /// or neither.
        /// </summary>
        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        [Column("object_id")]
        public int? ObjectId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("geography_city_id")]
        public int GeographyCityId { get; set; }
    }
}
