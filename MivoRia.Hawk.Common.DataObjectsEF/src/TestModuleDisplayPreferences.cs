/*
 * Maps test_module_display_preferences rows that link one type-and-id reference,
 * TestModuleObjectTypeId with TestModuleObjectId, to a second one, ObjectTypeId with ObjectId. The
 * key is an int identity that ChangeLogId returns as a long.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("test_module_display_preferences")]
    public class TestModuleDisplayPreferences : IDataObject
    {
        public long ChangeLogId => Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
        public int Id { get; set; }

        /// <summary>
        /// Each pair is just two plain columns. The mapping declares neither which table an id
        /// points into nor any uniqueness over the combined pairs.
        /// </summary>
        [Column("test_module_object_type_id")]
        public byte TestModuleObjectTypeId { get; set; }

        [Column("test_module_object_id")]
        public long TestModuleObjectId { get; set; }

        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        [Column("object_id")]
        public long ObjectId { get; set; }

        /// <summary>
        /// The audit columns are mapped as ordinary properties here, since the class declares only
        /// IDataObject.
        /// </summary>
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
