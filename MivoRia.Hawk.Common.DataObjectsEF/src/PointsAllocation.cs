/*
 * Maps points_allocation rows, each tying an object type, and optionally one object, to a points
 * amount with an enforcement date, a start date and audit columns.
 */
#pragma warning disable 108
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.ComponentModel.DataAnnotations;

    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    [Table("points_allocation")]
    public class PointsAllocation : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Returns the int Id widened to long, so id 7 yields 7L with no risk of overflow.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// ObjectTypeId is required while ObjectId is a nullable long, so a row can name an object
        /// type without a specific object.
        /// </summary>
        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        /// <summary>
        /// Allocated points are a nullable double, so a fractional amount such as 2.5 fits, and
        /// null stays distinct from 0.
        /// </summary>
        [Column("allocated_points")]
        public double? AllocatedPoints { get; set; }

        [Column("point_enforced_date")]
        public DateTime? PointEnforcedDate { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// This column is declared after the audit columns, but the Column attribute binds it by
        /// name, so declaration order does not affect the mapping.
        /// </summary>
        [Column("points_allocation_start_date")]
        public DateTime? PointsAllocationStartDate { get; set; }
    }
}
