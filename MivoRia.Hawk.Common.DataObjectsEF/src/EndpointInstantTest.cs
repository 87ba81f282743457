/*
 * Maps two related tables onto Entity Framework entities. EndpointInstantTest holds one test
 * header per row, with division, group, display and monitor types, status, flags and host.
 * EndpointInstantTestItem holds rows that each point at a targeted object by type and id. Both
 * implement ICreateDate and also keep a ChangeDate, but neither implements IDataObject, so neither
 * has a ChangeLogId.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("endpoint_instant_test")]
    public class EndpointInstantTest : ICreateDate
    {
        /// <summary>
        /// The database generates this long key on insert. Items refer to a test through a long
        /// InstantTestId of the same width.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }


        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("sonar_group_id")]
        public int SonarGroupId { get; set; }

        [Column("instant_test_type_display_id")]
        public byte InstantTestTypeDisplayId { get; set; }

        [Column("monitor_type_id")]
        public byte MonitorTypeId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// The flag set is a nullable long, so null is distinct from 0 and bits up to 63 fit.
        /// </summary>
        [Column("instant_test_bit_flags")]
        public long? InstantTestBitFlags { get; set; }

        [Column("host")]
        public string Host { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// ChangeDate is mapped but not covered by any interface this class implements. It is a
        /// non-nullable DateTime, so a value that is never set is stored as DateTime.MinValue.
        /// </summary>
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
    }

    /// <summary>
    /// No navigation property links an item to its test. The connection is only the InstantTestId
    /// value that the calling code assigns.
    /// </summary>
    [Table("endpoint_instant_test_item")]
    public class EndpointInstantTestItem : ICreateDate
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        [Column("instant_test_id")]
        public long InstantTestId { get; set; }

        [Column("targeted_object_type_id")]
        public byte TargetedObjectTypeId { get; set; }

        /// <summary>
        /// TargetedObjectTypeId and TargetedObjectId are both required, so every item names a
        /// target. Its status is a byte of its own, separate from the parent test's.
        /// </summary>
        [Column("targeted_object_id")]
        public long TargetedObjectId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
    }
}
