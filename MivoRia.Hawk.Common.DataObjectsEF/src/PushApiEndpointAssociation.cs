/*
 * Maps a push_api_endpoint_association row, which links a push API endpoint by its id to an object
 * named by a type code and a long object id.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("push_api_endpoint_association")]
    public class PushApiEndpointAssociation : ICreateDate
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// A long, so ObjectId can hold Int64 keys; it is read together with ObjectTypeId.
        /// </summary>
        [Column("object_id")]
        public long ObjectId { get; set; }

        [Column("push_api_endpoint_id")]
        public int PushApiEndpointId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

    }
}
