/*
 * Maps waterfall_template rows: an optional owning object, two flag columns, and audit columns.
 * ChangeLogId widens the int key to long.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("waterfall_template")]
    public class WaterfallTemplate : IDataObject, IChangeAndCreateDate
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        /// <summary>
        /// DisplayFieldBitFlags reads waterfall_display_fields_bit_flags as a non-nullable 64-bit
        /// long, so up to 64 flags fit and an unset value reads 0.
        /// </summary>
        [Column("waterfall_display_fields_bit_flags")]
        public long DisplayFieldBitFlags { get; set; }

        /// <summary>
        /// TemplateFlags reads waterfall_template_flags. It is nullable, so null is a separate
        /// state from 0 and callers must handle both.
        /// </summary>
        [Column("waterfall_template_flags")]
        public int? TemplateFlags { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        public long ChangeLogId => Id;

    }
}
