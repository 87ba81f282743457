/*
 * Maps glimpse_event, a named and aliased event that can point at another object through an object
 * type id and object id pair, with status and audit fields. It implements the change and create
 * date interfaces but not IDataObject, so it defines no ChangeLogId.
 */
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("glimpse_event")]
    public partial class GlimpseEvent : MivoRia.Hawk.Common.Interfaces.DataObjects.IChangeAndCreateDate, MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
    {

        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Both parts of the object reference are nullable, so an event may be unattached, and
        /// nothing here requires the two to be set together.
        /// </summary>
        [Column("object_type_id")]
        public Nullable<byte> ObjectTypeId { get; set; }

        [Column("object_id")]
        public Nullable<long> ObjectId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("name_string_key_id")]
        public Nullable<int> NameStringKeyId { get; set; }

        [Column("alias")]
        public string Alias { get; set; }

        [Column("description")]
        public string Description { get; set; }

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
