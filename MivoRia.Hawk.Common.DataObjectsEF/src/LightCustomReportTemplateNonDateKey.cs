using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Template key for non-date types (aka attributes that make Report entried unique - location, monitor type, etc...)
    /// that a Report Template can expect to display, configurable for further report shaping/scoping.
    /// </summary>
    [Table("light_custom_report_template_non_date_key")]
    public class LightCustomReportTemplateNonDateKey : IDataObject, IChangeAndCreateDate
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
        /// Points to the owning template.
        /// </summary>
        [Column("template_id")]
        public long TemplateId { get; set; }

        /// <summary>
        /// Signed shadow definition for the entity Framework wire object
        /// </summary>
        [Column("filter_type_id")]
        public short FilterTypeIdSigned
        {
            // This is an unchecked cast, so values above 32767 wrap around; for example, 65535 is
            // stored as -1.
            get { return (short)FilterTypeId; }
            // Casting back restores the original value, so -1 becomes 65535 again. The mapping is
            // lossless.
            set { FilterTypeId = (ushort)value; }
        }

        /// <summary>
        /// <see cref="TestType" />
        /// </summary>
        [NotMapped]
        public ushort FilterTypeId { get; set; }

        /// <summary>
        /// Sortable and user definable order action to be taken across values listed in a
        /// Given filter type
        /// </summary>
        [Column("order_number")]
        public byte OrderNumber { get; set; }

        /// <summary>
        /// Dependent against order by requirements. Takes an ID of the
        /// Objet filtered for, can be valueless if no GroupBy or OrderBy
        /// arguments were passed.
        /// </summary>
        [Column("filter_id")]
        public int? FilterId { get; set; }

        /// <summary>
        /// Optional string filter key value that is passed from the requesting SimpleReportRequest record
        /// for this field.
        /// </summary>
        [Column("filter_key")]
        public string FilterKey { get; set; }

        /// <summary>
        /// Additional options available for non-date grouped fields. <see cref="CustomReportTemplateNonDateKey.NonDateKeyFlag" />
        /// </summary>
        [Column("non_date_key_bit_flags")]
        public int? NonDateKeyBitFlags { get; set; }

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
