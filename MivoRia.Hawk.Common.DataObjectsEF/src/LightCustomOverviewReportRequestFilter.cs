/*
 * Entity Framework mapping of light_custom_overview_report_request_filter rows. Each row is
 * attached to a request by RequestId and holds test, folder and product ids as denormalized
 * strings, with change and create stamps. ChangeLogId exposes the long key directly.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Filter for an OverviewReportRequest
    /// </summary>
    [Table("light_custom_overview_report_request_filter")]
    public class LightCustomOverviewReportRequestFilter : IDataObject, IChangeAndCreateDate
    {
        #region mapping
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        [Column("request_id")]
        public long RequestId { get; set; }

        /// <summary>
        /// The ids are kept in a single text column rather than in child rows, so any splitting or
        /// joining of the list happens outside this class.
        /// </summary>
        [Column("denormalized_test_ids")]
        public string DenormalizedTestIds { get; set; }

        [Column("denormalized_folder_ids")]
        public string DenormalizedFolderIds { get; set; }

        /// <summary>
        /// The property is DenormalizeProductIds while the column is denormalized_product_ids.
        /// </summary>
        [Column("denormalized_product_ids")]
        public string DenormalizeProductIds { get; set; }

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
