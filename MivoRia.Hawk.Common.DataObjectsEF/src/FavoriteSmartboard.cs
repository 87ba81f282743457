/*
 * Maps a favorite_smartboard row pairing a ContactId with a SmartboardId, plus the change and
 * create audit columns. ChangeLogId is declared last but, as elsewhere, returns the int identity
 * key widened to long.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("favorite_smartboard")]
    public class FavoriteSmartboard : IDataObject, IChangeAndCreateDate
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Both ids are nullable, so a row can be saved with either side missing. This class does
        /// not stop duplicate pairs.
        /// </summary>
        [Column("contact_id")]
        public int? ContactId { get; set; }

        [Column("smartboard_id")]
        public int? SmartboardId { get; set; }
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Getter-only, so it is not mapped, and it reads 0 until the database has assigned Id.
        /// </summary>
        public long ChangeLogId => Id;
    }
}
