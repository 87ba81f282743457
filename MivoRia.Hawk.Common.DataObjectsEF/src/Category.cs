/*
 * Maps the category table, where each row has a DivisionId, a Name and a StatusTypeId besides the
 * shared key and audit columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("category")]
    public class Category : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Read-only, so it is not mapped to a column; it gives the int Id as a long, the same type
        /// as ChangeLog.ObjectId.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// A byte column, so only values 0 to 255 fit.
        /// </summary>
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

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
