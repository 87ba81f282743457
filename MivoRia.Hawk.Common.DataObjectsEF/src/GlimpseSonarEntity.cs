/*
 * Maps glimpse_sonar_entity, a named entity with a host name and flags that is tied to another
 * object by an object type id and object id, with status and audit fields. It does not implement
 * IDataObject and has no ChangeLogId.
 */
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("glimpse_sonar_entity")]
    public partial class GlimpseSonarEntity : MivoRia.Hawk.Common.Interfaces.DataObjects.IChangeAndCreateDate, MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// The type id is nullable but ObjectId is a required long, so a row always holds an object
        /// id, 0 on a new instance, even when no type is set.
        /// </summary>
        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        [Column("object_id")]
        public long ObjectId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("host_name")]
        public string HostName { get; set; }

        [Column("entity_flags")]
        public int EntityFlags { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("change_date")]
        public System.DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public Nullable<int> ChangeContactId { get; set; }

        [Column("create_date")]
        public System.DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public Nullable<int> CreateContactId { get; set; }
    }
}
