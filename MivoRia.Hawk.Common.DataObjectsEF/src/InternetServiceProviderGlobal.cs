/*
 * Entity Framework mapping of the internet_service_provider_global table: an identity key, a name
 * with an optional string key id, and a creation date. It implements no interface, so it has no
 * ChangeLogId and no change stamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF 
{
    /// <summary>
    /// Internet Service Provider (global)
    /// </summary>
    [Table("internet_service_provider_global")]
    public class InternetServiceProviderGlobal 
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
