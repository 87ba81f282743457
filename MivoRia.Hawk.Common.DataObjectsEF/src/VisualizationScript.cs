/*
 * Maps visualization_script rows that hold only an identity key and the script text. ChangeLogId
 * widens the int key to long, and no audit dates are kept.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("visualization_script")]
    public class VisualizationScript : IDataObject
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("script")]
        public string Script { get; set; }


        public long ChangeLogId => Id;

    }
}
