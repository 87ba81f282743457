using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF 
{
    /// <summary>
    /// Path to JavaScript File per Combination of Version and Command
    /// </summary>
    [Table("javascript_provider_file_path")]
    public class JavascriptProviderFilePath 
    {
        /// <summary>
        /// Each row pairs one version with one command, and the pair resolves to one file.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        /// <summary>
        /// The row has its own status, so one path can be disabled without touching its version or
        /// command.
        /// </summary>
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Id for the containing Javcascript Version object
        /// </summary>
        [Column("version_id")]
        public int VersionId { get; set; }

        /// <summary>
        /// Id for the containing command object.
        /// </summary>
        [Column("command_id")]
        public byte CommandId { get; set; }

        /// <summary>
        /// System path to file corresponding to this version and command combination
        /// </summary>
        [Column("file_path")]
        public string FilePath { get; set; }
    }
}
