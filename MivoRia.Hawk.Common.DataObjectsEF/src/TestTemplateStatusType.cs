/*
 * Maps test_template_status_type as a byte-keyed lookup of name, description and a creation date
 * only, with no change columns. ChangeLogId widens the byte Id to long, so Id 3 yields 3.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("test_template_status_type")]
    public class TestTemplateStatusType : IDataObject
    {
        public long ChangeLogId => Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
        public byte Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
