using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table sla_purge_item_match
    /// </summary>
    [Table("sla_purge_item_match")]
    public class SLAPurgeItemMatch : IDataObject
    {
        /// <summary>
        /// The change log reads this row's key through this member; the int key widens to long
        /// without loss.
        /// </summary>
        public long ChangeLogId => Id;
        /// <summary>
        /// 			Primary Key for table sla_purge_item_match
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public int Id { get; set; }

        /// <summary>
        /// Reference id for table sla_purge_item
        /// </summary>
        [Column("sla_purge_item_id")]
        public int SLAPurgeItemId { get; set; }

        /// <summary>
        /// Reference id for table object_type
        /// </summary>
        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// No table is named for this id; it is read together with ObjectTypeId, which says what
        /// kind of object it points at.
        /// </summary>
        [Column("object_id")]
        public long ObjectId { get; set; }
    }

}
