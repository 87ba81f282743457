using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table stack_map_mapped_service_association
    /// </summary>
    [Table("stack_map_mapped_service_association")]
    public class StackMapMappedServiceAssociation : IDataObject, ICreateDate
    {
        /// <summary>
        /// Change log id taken from the int key.
        /// </summary>
        public long ChangeLogId => Id;
        /// <summary>
        /// 			Primary Key for table stack_map_mapped_service_association
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// Reference id for table stack_map_mapped_service
        /// </summary>
        [Column("stack_map_mapped_service_id")]
        public int StackMapMappedServiceId { get; set; }
        /// <summary>
        /// Reference id for table service_association_type
        /// </summary>
        [Column("service_association_type_id")]
        public byte ServiceAssociationTypeId { get; set; }
        /// <summary>
        /// Reference id for table stack_map_mapped_service
        /// </summary>
        [Column("associated_stack_map_mapped_service_id")]
        public int AssociatedStackMapMappedServiceId { get; set; }
        /// <summary>
        /// Only the create audit columns are here, because the class implements ICreateDate and not
        /// the change variant.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
