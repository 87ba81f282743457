/*
 * Maps the model table: a short-keyed record with a name, an internal flag, a free-text
 * specification and change/create audit fields. ChangeLogId widens Id to long.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("model")]
    public class Model : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Generated by the database. As a short, it tops out at 32767.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public short Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// A non-nullable bool, so a new instance reads false until set.
        /// </summary>
        [Column("is_internal")]
        public bool IsInternal { get; set; }

        [Column("specification")]
        public string Specification { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Returns the short Id as long, for example 120 gives 120. It is not mapped because it has
        /// no setter.
        /// </summary>
        public long ChangeLogId 
        { 
            get
            {
                return this.Id;
            }            
        }
    }
}
