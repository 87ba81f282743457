/*
 * Maps test_type as a byte-keyed lookup of name and description text, each paired with an optional
 * string-key id, plus a creation date. It implements no interfaces, so it has no ChangeLogId.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("test_type")]
    public class TestType
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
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

    }
}
