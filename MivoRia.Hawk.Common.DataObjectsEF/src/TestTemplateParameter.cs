/*
 * Maps test_template_parameter rows, each giving a template a display name, a macro name and a
 * default value. The int identity Id is also returned as ChangeLogId.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("test_template_parameter")]
    public class TestTemplateParameter : IDataObject
    {
        public long ChangeLogId => Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
        public int Id { get; set; }

        [Column("display_name")]
        public string DisplayName { get; set; }

        [Column("macro_name")]
        public string MacroName { get; set; }

        /// <summary>
        /// Non-nullable, so each parameter always names a template id. This mapping declares no
        /// uniqueness of MacroName within a template.
        /// </summary>
        [Column("test_template_id")]
        public int TestTemplateId { get; set; }

        [Column("default_value")]
        public string DefaultValue { get; set; }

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
