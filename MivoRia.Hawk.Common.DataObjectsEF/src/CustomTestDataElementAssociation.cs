/*
 * Maps a row of custom_test_data_element_association, which pairs a CustomTestDataElementId with
 * an ObjectTypeId and ObjectId. The class implements none of the shared interfaces and keeps only
 * creation data, with no change date or change contact.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("custom_test_data_element_association")]
    public class CustomTestDataElementAssociation
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("custom_test_data_element_id")]
        public int CustomTestDataElementId { get; set; }

        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// ObjectId is a long while the element id is an int, so the associated key can exceed the
        /// int range.
        /// </summary>
        [Column("object_id")]
        public long ObjectId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
