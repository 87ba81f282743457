using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF 
{
    /// <summary>
    /// Javascript Provider Command
    /// </summary>
    [Table("javascript_provider_command")]
    public class JavascriptProviderCommand 
    {
        /// <summary>
        /// Because the key is a byte, there can be at most 256 commands.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public byte Id { get; set; }

        /// <summary>
        /// Display name for command
        /// </summary>
        [Column("name")]
        public string Name { get; set; }
    }
}
