/*
 * Maps the file_reference table to an Entity Framework entity whose properties bind to snake_case
 * columns through Column attributes. Each row holds file content and its checksum as byte arrays,
 * together with a name, a type, an optional owning object and audit fields. The database generates
 * the identity key on insert.
 */
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("file_reference")]
    public partial class FileReference : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject
    {
        /// <summary>
        /// Has only a getter, so Entity Framework's convention of mapping properties with both a
        /// getter and a setter leaves it unmapped. It widens the int key, so Id 42 yields 42L.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// The property name differs from its column u_id, so raw SQL must use u_id while LINQ
        /// queries use StreamId.
        /// </summary>
        [Column("u_id")]
        public Guid StreamId { get; set; }

        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        [Column("object_id")]
        public Nullable<long> ObjectId { get; set; }

        [Column("file_name")]
        public string FileName { get; set; }

        [Column("file_type")]
        public string FileType { get; set; }

        [Column("ref_name")]
        public string RefName { get; set; }

        [Column("description")]
        public string Description { get; set; }

        /// <summary>
        /// The whole file is a mapped column, so loading a full entity reads all of its bytes into
        /// memory.
        /// </summary>
        [Column("file_data")]
        public byte[] FileData { get; set; }

        [Column("checksum")]
        public byte[] Checksum { get; set; }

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
