using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// A Language
    /// </summary>
    [Table("language")]
    public class Language : IDataObject
    {
        /// <summary>
        /// Returns the LogRecord Id
        /// </summary>
        public long ChangeLogId
        {
            // The byte Id is widened to long for the change log.
            get
            {
                return Id;
            }
        }

        /// <summary>
        /// Because the key is a byte, there can be at most 256 languages.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public byte Id { get; set; }

        /// <summary>
        /// Display name for language (non-localized)
        /// </summary>
        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so a language can exist without a localized name of its own.
        /// </summary>
        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        /// <summary>
        /// .NET culture name for this language
        /// </summary>
        [Column("culture_name")]
        public string CultureName { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
