/*
 * Maps test_template rows, each a named template with a string Version and a RequestData text
 * body. It carries byte and int references such as status type, application group and schema, an
 * optional type-and-id owner pair, and audit dates. Id is an int identity that ChangeLogId exposes
 * widened to long.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("test_template")]
    public class TestTemplate : IDataObject
    {
        public long ChangeLogId => Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
        public int Id { get; set; }

        /// <summary>
        /// A string here, unlike the byte on Test and the int on TestTypeSchema, so any ordering on
        /// it is textual: in ordinal order "10" comes before "9".
        /// </summary>
        [Column("version")]
        public string Version { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("test_template_status_type_id")]
        public byte TestTemplateStatusTypeId { get; set; }

        [Column("test_template_application_group_id")]
        public byte TestTemplateApplicationGroupId { get; set; }

        [Column("parent_test_type_display_id")]
        public byte ParentTestTypeDisplayId { get; set; }

        /// <summary>
        /// Non-nullable and of the same type as TestTypeSchema.Id. No navigation or foreign-key
        /// attribute is declared, so the mapping itself checks nothing against that table.
        /// </summary>
        [Column("test_type_schema_id")]
        public int TestTypeSchemaId { get; set; }

        [Column("request_data")]
        public string RequestData { get; set; }

        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// ObjectId is nullable while ObjectTypeId is not, so a row can carry a type with no id.
        /// </summary>
        [Column("object_id")]
        public long? ObjectId { get; set; }

        [Column("transaction_script_type_id")]
        public byte? TransactionScriptTypeId { get; set; }

        /// <summary>
        /// IsLocked and DeprecationDate are plain stored values, and this class enforces neither.
        /// </summary>
        [Column("is_locked")]
        public bool IsLocked { get; set; }

        [Column("deprecation_date")]
        public DateTime? DeprecationDate { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
