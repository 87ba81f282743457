/*
 * Entity Framework mapping of level_default rows. Each row links an optional owning object (a type
 * byte plus a long id) to a required chart template, with optional display test type and test
 * content filter ids. It is exposed as IDataObject with IChangeAndCreateDate stamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Default Report definition(s) for an Entity type (eg, User, Team or Customer level)
    /// </summary>    
    [Table("level_default")]
    public class LevelDefault : IDataObject, IChangeAndCreateDate
    {
        #region mapping

        /// <summary>
        /// Returns the LogRecord Id
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                return Id;
            }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Both owner columns are nullable, so a row can exist without a specific owning object.
        /// </summary>
        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        [Column("chart_template_id")]
        public int ChartTemplateId { get; set; }

        /// <summary>
        /// Property and column names differ here and in the next field: DisplayTestTypeId maps
        /// test_type_display_id, and TestContentFilter maps chart_test_content_filter_id.
        /// </summary>
        [Column("test_type_display_id")]
        public byte? DisplayTestTypeId { get; set; }

        [Column("chart_test_content_filter_id")]
        public byte? TestContentFilter { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        #endregion
    }
}
