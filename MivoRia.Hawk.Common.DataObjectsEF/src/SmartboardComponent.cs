using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table smartboard_component
    /// </summary>
    [Table("smartboard_component")]
    public class SmartboardComponent : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// 			Primary Key for table smartboard_component
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("contact_id")]
        public int? ContactId { get; set; }
        /// <summary>
        /// Reference id for table smartboard
        /// </summary>
        [Column("smartboard_id")]
        public int? SmartboardId { get; set; }
        /// <summary>
        /// Reference id for table component
        /// </summary>
        [Column("component_id")]
        public int ComponentId { get; set; }
        /// <summary>
        /// Position and size are short, so each ranges from -32768 to 32767 and values outside that
        /// range will not fit.
        /// </summary>
        [Column("x_position")]
        public short XPosition { get; set; }
        /// <summary>
        /// Read together with XPosition to place the component on its board.
        /// </summary>
        [Column("y_position")]
        public short YPosition { get; set; }
        /// <summary>
        /// Height and Width use the same short range as the position fields.
        /// </summary>
        [Column("height")]
        public short Height { get; set; }
        /// <summary>
        /// Its units are whatever the board layout code uses; nothing here fixes them.
        /// </summary>
        [Column("width")]
        public short Width { get; set; }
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
        /// <summary>
        /// Placed after the columns, but it works just as it does elsewhere: the int key widened
        /// for the change log.
        /// </summary>
        public long ChangeLogId => Id;
    }
}
