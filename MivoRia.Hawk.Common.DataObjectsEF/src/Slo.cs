using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table slo
    /// </summary>
    [Table("slo")]
    public class Slo
    {
        /// <summary>
        /// 			Primary Key for table slo
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// Reference id for table division
        /// </summary>
        [Column("division_id")]
        public int DivisionId { get; set; }
        /// <summary>
        /// No length or required attribute is set here, so any limit on the name comes from the
        /// column itself.
        /// </summary>
        [Column("name")]
        public string Name { get; set; }
        [Column("description")]
        public string Description { get; set; }
        /// <summary>
        /// Reference id for table status_type
        /// </summary>
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// Reference id for table alert_group
        /// </summary>
        [Column("alert_group_id")]
        public int AlertGroupId { get; set; }
        /// <summary>
        /// Reference id for table goal_operator_type
        /// </summary>
        [Column("goal_operator_type_id")]
        public byte GoalOperatorTypeId { get; set; }
        /// <summary>
        /// Nullable, so a row may carry no goal; code comparing against it through
        /// GoalOperatorTypeId has to handle the null case.
        /// </summary>
        [Column("goal")]
        public float? Goal { get; set; }
        /// <summary>
        /// Both ends of the active window are nullable; a null end leaves that side of the window
        /// open.
        /// </summary>
        [Column("active_start_time")]
        public DateTime? ActiveStartTime { get; set; }
        [Column("active_end_time")]
        public DateTime? ActiveEndTime { get; set; }
        /// <summary>
        /// Maps to a non-nullable column, so a row saved without setting it writes
        /// DateTime.MinValue.
        /// </summary>
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }
        /// <summary>
        /// Non-nullable like ChangeDate; an unset value saves as DateTime.MinValue.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
