using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Filter for an LightCustomReportRequest
    /// </summary>
    [Table("light_custom_report_request_filter")]
    public class LightCustomReportRequestFilter : IDataObject, IChangeAndCreateDate
    {
        #region mapping

        /// <summary>
        /// The key is a long, and ChangeLogId below returns it without any widening.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        /// <summary>
        /// Points to the owning LightCustomReportRequest.
        /// </summary>
        [Column("request_id")]
        public long RequestId { get; set; }

        /// <summary>
        /// Signed shadow definition for the entity Framework wire object
        /// </summary>
        [Column("filter_type_id")]
        public short FilterTypeIdSigned
        {
            // This is an unchecked cast, so values above 32767 wrap around; for example, a
            // FilterTypeId of 40000 is stored as -25536.
            get { return (short)FilterTypeId; }
            // Casting back restores the original value, so -25536 becomes 40000 again. This round
            // trip is lossless across the full ushort range.
            set { FilterTypeId = (ushort)value; }
        }

        /// <summary>
        /// <see cref="Test"/>
        /// </summary>
        [NotMapped]
        public ushort FilterTypeId { get; set; }

        /// <summary>
        /// If true, null or entire set passed to properties will be filtered out
        /// </summary>
        [Column("is_exclude")]
        public bool IsExclude { get; set; }

        /// <summary>
        /// Optional string, previously used to join Test and Folder Ids. Currently used
        /// for joining classification and DataFilter Key names.
        /// Default timing filters will re-use this field for joining combined
        /// filter strings.
        /// </summary>
        [Column("denormalized_keys")]
        public string DenormalizedKeys { get; set; }

        /// <summary>
        /// Some filters have an optional secondary identifier, which served to primary
        /// identifier field for ClassificationClassKeyAndSubClassKey and IpAddressCididr characteristics
        /// (ClassificationClassKey and IpAddressCidr, respectively)
        /// </summary>
        [Column("associated_id")]
        public int? AssociatedId { get; set; }

        /// <summary>
        /// Optional secondary identifier for keyed results - classifications and DataFilters
        /// </summary>
        [Column("associated_key")]
        public string AssociatedKey { get; set; }

        /// <summary>
        /// Combines the OR all of the sent flags. flags values correspond to
        /// Enumeration types for <see cref="LightCustomReportRequest.ItemFilter.DimensionType" />
        /// </summary>
        [Column("dimension_flags")]
        public int? DimensionFlags { get; set; }

        /// <summary>
        /// Adds enhancements around string matching for filters that are string based. <see cref="CustomReportRequestFilter.RegexFilterType"/>
        /// defines possible values
        /// </summary>
        [Column("regex_flags")]
        public int? RegexFlags { get; set; }

        /// <summary>
        /// The change and create columns below follow the same pattern as the other tracked
        /// entities.
        /// </summary>
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
        #endregion

        /// <summary>
        /// Use to record account info changes.
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                return Id;
            }
        }
    }
}
