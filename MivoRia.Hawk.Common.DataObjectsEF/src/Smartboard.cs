using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table smartboard
    /// </summary>
    [Table("smartboard")]
    public class Smartboard : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// The change log keys entries by this long, copied from the int primary key.
        /// </summary>
        public long ChangeLogId => Id;
        /// <summary>
        /// 			Primary Key for table smartboard
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// Owner columns ClientId, DivisionId and ContactId are all nullable, so a board need not
        /// belong to any one of them.
        /// </summary>
        [Column("name")]
        public string Name { get; set; }
        /// <summary>
        /// Reference id for table client
        /// </summary>
        [Column("client_id")]
        public int? ClientId { get; set; }
        /// <summary>
        /// Reference id for table division
        /// </summary>
        [Column("division_id")]
        public int? DivisionId { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("contact_id")]
        public int? ContactId { get; set; }
        /// <summary>
        /// Reference id for table smartboard_type
        /// </summary>
        [Column("smartboard_type_id")]
        public byte SmartboardTypeId { get; set; }
        /// <summary>
        /// Reference id for table smartboard_folder
        /// </summary>
        [Column("smartboard_folder_id")]
        public int? SmartboardFolderId { get; set; }
        /// <summary>
        /// Stored as free text; the shape of its contents is set by whatever code writes it, not by
        /// this mapping.
        /// </summary>
        [Column("page_level_settings")]
        public string PageLevelSettings { get; set; }
        /// <summary>
        /// Also free text with no length limit declared here.
        /// </summary>
        [Column("token_payload")]
        public string TokenPayload { get; set; }
        /// <summary>
        /// Comes from IChangeAndCreateDate; it maps to a non-nullable column.
        /// </summary>
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }
        /// <summary>
        /// Non-nullable; it stays DateTime.MinValue unless it is set before saving.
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
