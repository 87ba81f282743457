/*
 * Maps test_transaction_step rows, each storing one step of a test with its own status, a URL and
 * a script text, plus audit dates, under a long identity key.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("test_transaction_step")]
    public class TestTransactionStep : IChangeAndCreateDate, ICreateDate
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
        public long Id { get; set; }

        [Column("test_id")]
        public long TestId { get; set; }

        /// <summary>
        /// A byte, so one TestId can use at most 256 distinct step values, 0 to 255. This mapping
        /// declares no unique constraint on the TestId and StepId pair, and the class imposes no
        /// ordering.
        /// </summary>
        [Column("step_id")]
        public byte StepId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("real_user_url")]
        public string RealUserUrl { get; set; }

        [Column("synthetic_script")]
        public string SyntheticScript { get; set; }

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
