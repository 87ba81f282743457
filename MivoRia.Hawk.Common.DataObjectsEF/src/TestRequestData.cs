/*
 * Maps test_request_data rows that hold a Data text for a test, together with audit dates and an
 * optional transaction script type.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("test_request_data")]
    public class TestRequestData : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Returns TestId rather than Id, so change-log identity follows the owning test. For
        /// example, a row with Id 7 and TestId 1200 has ChangeLogId 1200.
        /// </summary>
        public long ChangeLogId => TestId;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
        public int Id { get; set; }

        [Column("test_id")]
        public long TestId { get; set; }

        [Column("data")]
        public string Data { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// The property name and the column name differ here. The Column attribute decides which
        /// column is used, so renaming the property leaves the table unchanged.
        /// </summary>
        [Column("transaction_script_type_id")]
        public byte? ApiTransactionScriptTypeId { get; set; }
    }
}
