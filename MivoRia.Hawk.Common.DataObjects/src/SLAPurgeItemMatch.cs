/*
 * Maps one sla_purge_item_match row, which names an object by its type and a 64-bit id and belongs
 * to the SLAPurgeItem given by SLAPurgeItemId. It is the child side of
 * SLAPurgeItem.AssociatedPurgeObjects, and SlaPurgeItem loads that parent through the same key.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "sla_purge_item_match")]
    public class SLAPurgeItemMatch : IDataObject
    {
        #region IDataObject

        /// <summary>
        /// Widens Id to long, which is 0 until Id is set or synced back after insert.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        #endregion

        #region Base Properties (Entity Columns)

        [Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "sla_purge_item_id", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int SLAPurgeItemId { get; set; }

        [Column(Name = "object_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "bigint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long ObjectId { get; set; }

        #endregion

        #region Associations

        /// <summary>
        /// Storage refers to this field by name, and a new instance holds an empty reference, so
        /// SlaPurgeItem returns null until it is assigned or loaded.
        /// </summary>
        private EntityRef<SLAPurgeItem> _slaPurgeItem = new EntityRef<SLAPurgeItem>();

        [Association(Storage = "_slaPurgeItem", ThisKey = "SLAPurgeItemId")]
        public SLAPurgeItem SlaPurgeItem
        {
            get { return _slaPurgeItem.Entity; }
            set { _slaPurgeItem.Entity = value; }
        }

        #endregion
    }
}
