/*
 * Entity Framework mapping of label_key rows: a named, described label belonging to a division,
 * with a color stored as an int and with change and create stamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Collection for all the labels of which Label Values are children 
    /// </summary>
    [Table("label_key")]
    public class LabelKey : IDataObject
    {
        /// <summary>
        /// The class implements only IDataObject, so the change and create columns below are not
        /// exposed through IChangeAndCreateDate. ChangeLogId is the int Id widened to long.
        /// </summary>
        public long ChangeLogId => Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("color")]
        public int Color { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
