/*
 * Maps visualization_associated_items rows, each tying a visualization id and a byte item id to a
 * string of item values. Its key is already a long, so ChangeLogId returns it unchanged.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF;

[Table("visualization_associated_items")]
public class VisualizationAssociatedItems : IDataObject
{
    [Column("id")]
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long Id { get; set; }

    [Column("visualization_id")]
    public int VisualizationId { get; set; }

    /// <summary>
    /// ItemId reads the visualization_setting_flags_id column, not an item_id column.
    /// </summary>
    [Column("visualization_setting_flags_id")]
    public byte ItemId { get; set; }

    [Column("item_values")]
    public string ItemValues { get; set; }

    public long ChangeLogId => Id;
}
