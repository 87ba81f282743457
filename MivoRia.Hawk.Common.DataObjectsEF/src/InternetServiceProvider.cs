/*
 * Entity Framework mapping of one row of the internet_service_provider table. Each row holds an
 * abbreviation and a name, each paired with an optional string key id, plus a status byte and
 * who/when change and create stamps. The class exposes its identity through IDataObject and its
 * audit stamps through IChangeAndCreateDate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Internet Service Provider
    /// </summary>
    [Table("internet_service_provider")]
    public class InternetServiceProvider : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Returns the LogRecord Id
        /// </summary>
        public long ChangeLogId
        {
            // Read-only and computed from Id, so it is not a stored field. The int Id widens to
            // long here; for example, Id 42 yields ChangeLogId 42.
            get
            {
                return Id;
            }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("abbreviation")]
        public string Abbreviation { get; set; }

        [Column("abbreviation_string_key_id")]
        public int? AbbreviationStringKeyId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }        

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
