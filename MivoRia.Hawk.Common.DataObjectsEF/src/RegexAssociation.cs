/*
 * Maps a regex_association row that attaches a pattern to an object named by a type code and long
 * id, with an IsRegex switch and optional flags.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("regex_association")]
    public class RegexAssociation   : IDataObject
    {

        /// <summary>
        /// No setter, so Entity Framework maps no column for it; it returns the int Id widened to
        /// Int64.
        /// </summary>
        public Int64 ChangeLogId
        {
            get { return this.Id; }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        [Column("object_id")]
        public long ObjectId { get; set; }

        [Column("is_regex")]
        public bool IsRegex { get; set; }

        [Column("regex_flags")]
        public int? RegexFlags { get; set; }

        /// <summary>
        /// The class does no parsing or validation of RegexPattern and only carries the stored
        /// string.
        /// </summary>
        [Column("regex_pattern")]
        public string RegexPattern { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

    }
   
}
