/*
 * Entity Framework mapping of internet_service_stack_map_data_association rows. Each row links a
 * service object (a type byte plus an int id) to another object (a type byte plus a long id), with
 * creation stamps only, through ICreateDate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("internet_service_stack_map_data_association")]
    public class InternetServiceStackMapDataAssociation : IDataObject, ICreateDate
    {
        /// <summary>
        /// Returns the LogRecord Id
        /// </summary>
        public long ChangeLogId
        {
            // The int Id widens to long for the change log.
            get
            {
                return Id;
            }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("service_object_type_id")]
        public byte ServiceObjectTypeId { get; set; }

        [Column("service_object_id")]
        public int ServiceObjectId { get; set; }

        /// <summary>
        /// Wider than ServiceObjectId: the linked object id is a long, so ids beyond the int range
        /// fit here.
        /// </summary>
        [Column("object_id")]
        public long ObjectId { get; set; }

        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
