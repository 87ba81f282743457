/*
 * Maps test_type_schema rows that hold a named TestSchema text with an int Version, an optional
 * type-and-id owner pair and audit dates. The key is an int identity that ChangeLogId returns as a
 * long.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("test_type_schema")]
    public class TestTypeSchema : IDataObject
    {
        public long ChangeLogId => Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
        public int Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        /// <summary>
        /// Separate from Id, and this mapping declares no uniqueness across Name and Version.
        /// </summary>
        [Column("version")]
        public int Version { get; set; }

        [Column("test_schema")]
        public string TestSchema { get; set; }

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
