/*
 * Maps certificate_data rows, each holding raw bytes in BinaryData with a name, a type byte, a
 * 64-bit flag field and an effective and expiration date. Columns are bound by name, so
 * StatusTypeId sitting last among the properties changes nothing in the mapping.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("certificate_data")]
    public class CertificateData : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        public long ChangeLogId
        {
            get { return Id; }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Nullable here, unlike the non-null ObjectTypeId on most other tables, so a row may have
        /// neither a type nor an id.
        /// </summary>
        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        [Column("certificate_type_id")]
        public byte CertificateTypeId { get; set; }
        
        [Column("binary_data")]
        public byte[] BinaryData { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("certificate_flags")]
        public long CertificateFlags { get; set; }

        /// <summary>
        /// Both dates are non-nullable DateTime values, so an object whose date is never set
        /// carries DateTime.MinValue, not null.
        /// </summary>
        [Column("effective_date")]
        public DateTime EffectiveDate { get; set; }

        [Column("expiration_date")]
        public DateTime ExpirationDate { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }
    }
}
