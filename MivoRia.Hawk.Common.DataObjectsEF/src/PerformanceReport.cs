/*
 * Maps performance_report rows and exposes them through the IDataObject and IChangeAndCreateDate
 * interfaces. The key is a 64-bit identity that the database assigns on insert.
 */
#pragma warning disable 108
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System; 
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    [Table("performance_report")]
    public class PerformanceReport : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// ChangeLogId returns Id directly, so it always equals the key and needs no conversion,
        /// because both are long.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        /// <summary>
        /// Test ids are held in one string column rather than a related table, and the class does
        /// no splitting or parsing of it.
        /// </summary>
        [Column("denormalized_test_ids")]
        public string DenormalizedTestIds { get; set; }

        [Column("type_id")]
        public byte TypeId { get; set; }

        /// <summary>
        /// LastEmailDate stays null until a value is set, unlike the required change and create
        /// dates.
        /// </summary>
        [Column("last_email_date")]
        public DateTime? LastEmailDate { get; set; }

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
