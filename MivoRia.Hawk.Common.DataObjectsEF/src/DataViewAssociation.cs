/*
 * Maps a data_view_association row, which links a DataViewId to an optional object type and id. It
 * implements ICreateDate rather than IChangeAndCreateDate and keeps no change date or change
 * contact. ChangeLogId widens the key.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("data_view_association")]
    public class DataViewAssociation : ICreateDate, IDataObject
    {
        public long ChangeLogId => Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }
        [Column("data_view_id")]
        public int DataViewId { get; set; }

        /// <summary>
        /// Both halves of the object reference are nullable. A row may therefore carry a DataViewId
        /// with no associated object at all.
        /// </summary>
        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }
        [Column("object_id")]
        public long? ObjectId { get; set; }
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
