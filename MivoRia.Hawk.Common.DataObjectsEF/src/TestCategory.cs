/*
 * Maps test_category rows, each linking a TestId to a CategoryId with its own status byte and
 * audit columns, under a separate long identity key.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("test_category")]
    public class TestCategory : IChangeAndCreateDate, ICreateDate
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
        public long Id { get; set; }

        /// <summary>
        /// This mapping declares no unique constraint on the TestId and CategoryId pair, so the
        /// same pair can appear in several rows unless the database itself prevents it.
        /// </summary>
        [Column("test_id")]
        public long TestId { get; set; }

        [Column("category_id")]
        public int CategoryId { get; set; }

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
