using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table synthetic_location_group
    /// </summary>
    [Table("synthetic_location_group")]
    public class SyntheticLocationGroup : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Change log id taken from the int key.
        /// </summary>
        public long ChangeLogId => Id;
        /// <summary>
        /// 			Primary Key for table synthetic_location_group
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// Reference id for table division
        /// </summary>
        [Column("division_id")]
        public int? DivisionId { get; set; }
        /// <summary>
        /// DivisionId is nullable, so a group need not belong to a division.
        /// </summary>
        [Column("name")]
        public string Name { get; set; }
        /// <summary>
        /// Optional free text.
        /// </summary>
        [Column("description")]
        public string Description { get; set; }
        /// <summary>
        /// Reference id for table status_type
        /// </summary>
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Not stored in the table. It stays 0 unless the code that loads the group fills it in,
        /// for example from a count of its items.
        /// </summary>
        [NotMapped]
        public int NodeCount { get; set; }
        /// <summary>
        /// Reference id for table synthetic_network_type
        /// </summary>
        [Column("synthetic_network_type_id")]
        public byte SyntheticNetworkTypeId { get; set; }
        /// <summary>
        /// Required by IChangeAndCreateDate and non-nullable.
        /// </summary>
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }
        /// <summary>
        /// Non-nullable; an unset value saves as DateTime.MinValue.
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
