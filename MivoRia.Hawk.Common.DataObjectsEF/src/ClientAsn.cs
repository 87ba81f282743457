/*
 * Maps client_asn rows: an int ASN and a name attached to an object through ObjectTypeId and a
 * nullable ObjectId, with create and change dates but no contact ids.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("client_asn")]
    public class ClientAsn
    {
        /// <summary>
        /// Unlike most tables here, this one has no interfaces and no ChangeLogId.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("asn")]
        public int Asn { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
    }
}
