/*
 * Maps a dashboard_widget row, which places one widget on a dashboard by section and display
 * index, with its size, paging, timeframe and flag settings. ChangeLogId returns the long key
 * directly, and the four audit columns satisfy IChangeAndCreateDate.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("dashboard_widget")]
    public class DashboardWidget : IDataObject , IChangeAndCreateDate
    {
        public long ChangeLogId => Id;

        /// <summary>
        /// The key here is a long, while DashboardId is an int. It is generated by the database on
        /// insert.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }
        [Column("dashboard_id")]
        public int DashboardId { get; set; }
        [Column("widget_id")]
        public long WidgetId { get; set; }
        [Column("name")]
        public string Name { get; set; }
        [Column("url")]
        public string Url { get; set; }
        /// <summary>
        /// DisplayIndex and SectionIndex are bytes, so each position is limited to 0–255. Assigning
        /// a larger value needs an explicit cast, which wraps rather than fails in an unchecked
        /// context.
        /// </summary>
        [Column("display_index")]
        public byte DisplayIndex { get; set; }
        /// <summary>
        /// PixelHeight and PercentHeight are both nullable. This class does not choose between them
        /// or prevent both from being set.
        /// </summary>
        [Column("pixel_height")]
        public int? PixelHeight { get; set; }
        [Column("percent_height")]
        public int? PercentHeight { get; set; }
        [Column("section_index")]
        public byte SectionIndex { get; set; }
        [Column("dashboard_widget_bit_flags")]
        public int DashboardWidgetBitFlags { get; set; }
        [Column("timeframe_bit_flags")]
        public int TimeframeBitFlags { get; set; }
        [Column("page_size")]
        public int? PageSize { get; set; }
        [Column("test_type_id")]
        public byte? TestTypeId { get; set; }
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
        /// <summary>
        /// The property name differs from its column, so raw SQL must use sort_id while LINQ
        /// queries use SortBy.
        /// </summary>
        [Column("sort_id")]
        public byte? SortBy { get; set; }
    }
}
