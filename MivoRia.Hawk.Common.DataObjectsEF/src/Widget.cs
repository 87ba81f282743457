/*
 * Maps widget rows: an optional owning object, name and description, a widget type with an
 * optional associated id, a public flag, an optional generated date, and audit columns. Its key is
 * already a long, so ChangeLogId returns Id unchanged.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("widget")]
    public class Widget : IDataObject, IChangeAndCreateDate
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("widget_type_id")]
        public byte WidgetTypeId { get; set; }

        /// <summary>
        /// Nullable, so a widget type can be stored without any associated id.
        /// </summary>
        [Column("widget_type_associated_id")]
        public long? WidgetTypeAssociatedId { get; set; }

        /// <summary>
        /// Non-nullable, so a new instance starts as false until set.
        /// </summary>
        [Column("is_public")]
        public bool IsPublic { get; set; }

        /// <summary>
        /// Stays null unless set, whereas the non-nullable audit dates default to
        /// DateTime.MinValue.
        /// </summary>
        [Column("generated_date")]
        public DateTime? GeneratedDate { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        public long ChangeLogId => Id;

    }
}
